/// <summary>
/// Declares a callback that receives one string named sender.
/// </summary>
public delegate void MessageHandler(string sender);
