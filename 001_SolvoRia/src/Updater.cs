/*
 * Runs the ClickOnce update check and install with message boxes, mapping each outcome to an
 * UpdateResult. After a successful update the application shuts down, and when the Programs-menu
 * shortcut exists it is started on exit so the new version launches. It also reports the current
 * version, detects ClickOnce deployment and derives the shortcut path from the assembly's company
 * and product attributes.
 */
using System;
using System.Deployment.Application;
using System.IO;
using System.Reflection;
using System.Windows;

public static partial class Updater
{
    public static UpdateResult CheckAndInstallUpdate()
    {
        // Si l'application n'est pas déployée par ClickOnce.
        if (!ApplicationDeployment.IsNetworkDeployed)
        {
            MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916790625)));
            return UpdateResult.Cannot;
        }

        UpdateCheckInfo info = null;
        ApplicationDeployment deployment = null;

        try
        {
            // Reached only after IsNetworkDeployed, since CurrentDeployment throws when the
            // application is not network-deployed.
            deployment = ApplicationDeployment.CurrentDeployment;
        }
        catch (Exception ex)
        {
            ErrorLog.LogErrorWithMessage(ex, StringResources.ResolveString(916790732), true);
            return UpdateResult.NoDeployment;
        }

        try
        {
            // The catch clauses run from specific to general, so the final Exception handler only
            // sees errors the others did not map.
            info = deployment.CheckForDetailedUpdate();
        }
        catch (DeploymentDownloadException dde)
        {
            ErrorLog.LogErrorWithMessage(dde, StringResources.ResolveString(916787879), true);

            return UpdateResult.Failed;
        }
        catch (InvalidDeploymentException ide)
        {
            ErrorLog.LogErrorWithMessage(ide, StringResources.ResolveString(916788015), true);

            return UpdateResult.Unreachable;
        }
        catch (InvalidOperationException ioe)
        {
            ErrorLog.LogErrorWithMessage(ioe, StringResources.ResolveString(916788120), true);

            return UpdateResult.NotNetDeployed;
        }
        catch (Exception ex)
        {
            ErrorLog.LogErrorWithMessage(ex, StringResources.ResolveString(916788172), true);

            return UpdateResult.CheckFailed;
        }

        if (info.UpdateAvailable)
        {
            bool install = true;

            // An optional update asks Yes/No, and anything but Yes cancels. A required one only
            // informs, shows MinimumRequiredVersion, and installs anyway.
            if (!info.IsUpdateRequired)
            {
                MessageBoxResult answer = MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916787236)),
                    ExceptionMessages.LocalizeText(StringResources.ResolveString(916787280)), MessageBoxButton.YesNo);
                if (MessageBoxResult.Yes != answer)
                {
                    install = false;
                }
            }
            else
            {
                MessageBox.Show(ExceptionMessages.FormatArg(StringResources.ResolveString(916787275),
                                     info.MinimumRequiredVersion.ToString()), ExceptionMessages.LocalizeText(StringResources.ResolveString(916787280)), MessageBoxButton.OK, MessageBoxImage.Information);
            }

            if (install)
            {
                try
                {
                    // Only DeploymentDownloadException from the update is caught here; any other
                    // error propagates to the caller.
                    deployment.Update();
                    string shortcut = GetShortcutPath();

                    if (string.IsNullOrEmpty(shortcut) || !File.Exists(shortcut))
                    {
                        MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916787489)));
                    }
                    else
                    {
                        MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916787551)));

                        // The shortcut is started from the Exit handler so the new instance
                        // launches after this one has shut down.
                        Application.Current.Exit += delegate
                        {
                            System.Diagnostics.Process.Start(shortcut);
                        };
                    }

                    Application.Current.Shutdown();

                    return UpdateResult.Succeeded;
                }
                catch (DeploymentDownloadException dde)
                {
                    ErrorLog.LogErrorWithMessage(dde, StringResources.ResolveString(916787614), true);

                    return UpdateResult.Failed;
                }
            }
            else
            {
                return UpdateResult.Canceled;
            }
        }
        else
        {
            MessageBox.Show(ExceptionMessages.LocalizeText(StringResources.ResolveString(916788758)));

            return UpdateResult.Good;
        }
    }

    public static string GetCurrentVersion()
    {
        try
        {
            // An empty string stands for "not deployed or failed", and the error is logged.
            return ApplicationDeployment.CurrentDeployment.CurrentVersion.ToString();
        }
        catch (Exception ex)
        {
            ErrorLog.LogError(ex, null);
            return string.Empty;
        }
    }

    /// <summary>
    /// True only when the deployment flag is set and CurrentDeployment can be read.
    /// </summary>
    public static bool IsClickOnceDeployed()
    {
        // Si l'application n'est pas déployée par ClickOnce.
        if (!ApplicationDeployment.IsNetworkDeployed)
        {
            return false;
        }

        try
        {
            var deployment = ApplicationDeployment.CurrentDeployment;
        }
        catch
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds Programs\company\product\executable name with one substring of the name replaced. It
    /// returns null when either assembly attribute is absent.
    /// </summary>
    public static string GetShortcutPath()
    {
        object[] attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
        if (attributes.Length == 0)
        {
            return null;
        }

        string company = ((AssemblyCompanyAttribute)attributes[0]).Company;

        attributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
        if (attributes.Length == 0)
        {
            return null;
        }

        string product = ((AssemblyProductAttribute)attributes[0]).Product;

        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Programs), company, product, Path.GetFileName(FileSystemHelper.executablePath).Replace(StringResources.ResolveString(916789290), StringResources.ResolveString(916789265)));
    }
}
