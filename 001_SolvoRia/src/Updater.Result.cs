public static partial class Updater
{
    /// <summary>
    /// How CheckAndInstallUpdate ended.
    /// </summary>
    public enum UpdateResult
    {
        /// <summary>
        /// Members take their values by order from 0, so Cannot is 0 and Good is 8.
        /// </summary>
        Cannot,
        NoDeployment,
        Failed,
        Unreachable,
        NotNetDeployed,
        CheckFailed,
        Succeeded,
        Canceled,
        Good
    }
}
