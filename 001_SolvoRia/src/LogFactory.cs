using System;

/// <summary>
/// Hands out the loggers of the storage classes; they all write through FileLogger.Instance,
/// which Configure opens and Shutdown closes.
/// </summary>
internal static class LogFactory
{
	public static IMemberInvoker GetLogger(Type type)
	{
		return new FileLogWriter(type.Name);
	}

	public static void Configure(string path, int maxSizeKb, bool enabled)
	{
		FileLogger.Instance.Open(path, maxSizeKb, enabled);
	}

	public static void Shutdown()
	{
		FileLogger.Instance.Close();
	}

	/// <summary>
	/// Logs the sender as the message and the arguments as its details, under the name of the
	/// event, while the log is enabled.
	/// </summary>
	private sealed class FileLogWriter : IMemberInvoker
	{
		private readonly string source;

		public FileLogWriter(string source)
		{
			this.source = source;
		}

		public void RaiseChanged(object sender, object[] args)
		{
			Log("Changed", sender, args);
		}

		public void RaiseChanging(object sender, object[] args)
		{
			Log("Changing", sender, args);
		}

		public void RaiseAdded(object sender, object[] args)
		{
			Log("Added", sender, args);
		}

		public void RaiseRemoved(object sender, object[] args)
		{
			Log("Removed", sender, args);
		}

		public void RaiseReset(object sender, object[] args)
		{
			Log("Reset", sender, args);
		}

		private void Log(string category, object sender, object[] args)
		{
			if (FileLogger.Instance.IsEnabled())
			{
				FileLogger.Instance.Log(category, source, category, string.Concat(sender), args);
			}
		}
	}
}
