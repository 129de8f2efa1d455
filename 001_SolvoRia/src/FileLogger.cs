/*
 * Buffers formatted log records in a queue and writes them to one file from a 500 ms timer,
 * rolling the file over by size or by age. Log formats each record on the calling thread and
 * enqueues it; FlushQueue, run by the timer and by Close, drains the queue while holding the same
 * lock, so file writes happen on the timer thread. Open must run first, because it replaces the
 * queue, which drops anything logged earlier, and it is what starts the timer. Close stops the
 * timer, drains what is left and closes the writer, after which FlushQueue returns at once. The
 * enabled flag is stored and reported but not checked by Log.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading;
using System.Timers;

internal sealed class FileLogger
{
	/// <summary>
	/// Private, so Instance is the only object; callers set it up through Open.
	/// </summary>
	private FileLogger()
	{
	}

	public bool IsEnabled()
	{
		return this.enabled;
	}

	public void Open(string path, int maxSizeKb, bool enabled)
	{
		this.queue = new Queue();
		this.enabled = enabled;
		this.maxSizeKb = maxSizeKb;
		this.filePath = path;
		// For a bare name such as "app.log" the directory stays empty, so rolled-over names are
		// relative to the working directory, like filePath itself.
		this.directory = Path.GetDirectoryName(path);
		if (this.directory != string.Empty)
		{
			// CreateDirectory makes any missing folders and returns the full path; the trailing
			// separator added below lets FlushQueue append a file name directly.
			this.directory = Directory.CreateDirectory(this.directory).FullName;
			if (!this.directory.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				this.directory = this.directory + Path.DirectorySeparatorChar.ToString();
			}
		}
		// Opens in append mode, and currentSize starts at the existing length, so old content
		// counts toward the size limit.
		this.writer = new StreamWriter(path, true);
		FileInfo fileInfo = new FileInfo(path);
		this.currentSize = fileInfo.Length;
		// Starting from the last write time means an existing file at least a day old rolls over
		// at the first flush.
		this.fileDate = fileInfo.LastWriteTime;
		this.timer = new System.Timers.Timer(500.0);
		this.timer.Elapsed += new ElapsedEventHandler(this.OnTimerElapsed);
		this.timer.Enabled = true;
		// AutoReset keeps the 500 ms callback repeating on thread-pool threads until Close stops
		// it.
		this.timer.AutoReset = true;
	}

	private void OnTimerElapsed(object sender, ElapsedEventArgs e)
	{
		this.FlushQueue();
	}

	public void Close()
	{
		// A callback that is already running can still be inside FlushQueue; the queue lock
		// serialises it with the final drain.
		this.timer.Stop();
		this.FlushQueue();
		lock (this.queue)
		{
			if (this.writer != null)
			{
				this.writer.Flush();
				this.writer.Close();
				this.writer = null;
			}
		}
	}

	private void FlushQueue()
	{
		// Checked without the lock so timer ticks after Close return without waiting.
		if (this.writer == null)
		{
			return;
		}
		lock (this.queue)
		{
			while (this.queue.Count > 0)
			{
				object entry = this.queue.Dequeue();
				if (this.writer != null && entry != null)
				{
					if (this.maxSizeKb > 0)
					{
						// Counts characters of the record, not encoded bytes, against maxSizeKb *
						// 1000; a maxSizeKb of 0 or less turns size rollover off. Example: limit 5
						// gives 5000, and a file at 4990 plus a 20-character record reaches 5010,
						// so the file is renamed before the record is written.
						this.currentSize += string.Concat(entry).Length;
						if (this.currentSize > (long)(this.maxSizeKb * 1000))
						{
							this.writer.Flush();
							this.writer.Close();
							int number = 1;
							// Picks the first numbered name not yet on disk; the separator and
							// number format come from StringResources.
							while (File.Exists(this.directory + Path.GetFileNameWithoutExtension(this.filePath) + StringResources.ResolveString(916789412) + number.ToString(StringResources.ResolveString(916786447))))
							{
								number++;
							}
							File.Move(this.filePath, this.directory + Path.GetFileNameWithoutExtension(this.filePath) + StringResources.ResolveString(916789412) + number.ToString(StringResources.ResolveString(916786447)));
							this.writer = new StreamWriter(this.filePath, true);
							this.currentSize = 0L;
						}
					}
					// Days counts whole 24-hour spans, not calendar days. Written yesterday at
					// 23:00 and checked today at 08:00 gives 9 hours, so no rollover yet.
					if (DateTime.Now.Subtract(this.fileDate).Days > 0)
					{
						this.writer.Flush();
						this.writer.Close();
						int number = 1;
						// Each existing numbered file gets the old fileDate appended. The current
						// file then takes the first free number plus that date.
						while (File.Exists(this.directory + Path.GetFileNameWithoutExtension(this.filePath) + StringResources.ResolveString(916789412) + number.ToString(StringResources.ResolveString(916786447))))
						{
							File.Move(this.directory + Path.GetFileNameWithoutExtension(this.filePath) + StringResources.ResolveString(916789412) + number.ToString(StringResources.ResolveString(916786447)), this.directory + Path.GetFileNameWithoutExtension(this.filePath) + StringResources.ResolveString(916789412) + number.ToString(StringResources.ResolveString(916786447)) + StringResources.ResolveString(916789412) + this.fileDate.ToString(StringResources.ResolveString(916786554)));
							number++;
						}
						File.Move(this.filePath, this.directory + Path.GetFileNameWithoutExtension(this.filePath) + StringResources.ResolveString(916789412) + number.ToString(StringResources.ResolveString(916786447)) + StringResources.ResolveString(916789412) + this.fileDate.ToString(StringResources.ResolveString(916786554)));
						this.writer = new StreamWriter(this.filePath, true);
						this.fileDate = DateTime.Now;
						this.currentSize = 0L;
					}
					// Written after any rollover, so the record lands in the fresh file.
					this.writer.Write(entry);
				}
			}
			// One flush per drain pushes the whole batch to disk on each tick.
			if (this.writer != null)
			{
				this.writer.Flush();
			}
		}
	}

	/// <summary>
	/// Builds one record: timestamp, category, managed thread id, source and member separated by
	/// '|', then a separator from StringResources, the message and a line break. Each detail
	/// follows on its own line, and a null element gives an empty line. Because this runs inside
	/// Log, the thread id is the caller's and not the timer's.
	/// </summary>
	private string FormatEntry(string category, string source, string member, string message, object[] details)
	{
		StringBuilder stringBuilder = new StringBuilder();
		stringBuilder.Append(DateTime.Now.ToString(StringResources.ResolveString(916786539)));
		stringBuilder.Append('|');
		stringBuilder.Append(category);
		stringBuilder.Append('|');
		stringBuilder.Append(Thread.CurrentThread.ManagedThreadId.ToString());
		stringBuilder.Append('|');
		stringBuilder.Append(source);
		stringBuilder.Append('|');
		stringBuilder.Append(member);
		stringBuilder.Append(StringResources.ResolveString(916786497));
		stringBuilder.AppendLine(message);
		if (details != null)
		{
			foreach (object obj in details)
			{
				stringBuilder.AppendLine(string.Concat(obj));
			}
		}
		return stringBuilder.ToString();
	}

	public void Log(string category, string source, string member, string message, object[] details)
	{
		lock (this.queue)
		{
			this.queue.Enqueue(this.FormatEntry(category, source, member, message, details));
		}
	}

	/// <summary>
	/// Also serves as the lock that guards both the queue and the writer.
	/// </summary>
	private Queue queue = new Queue();

	private StreamWriter writer;

	private string filePath;

	private int maxSizeKb;

	/// <summary>
	/// Characters written since the file was opened or last rolled over.
	/// </summary>
	private long currentSize;

	/// <summary>
	/// Start of the current file's age, compared with the current time on every record.
	/// </summary>
	private DateTime fileDate;

	private bool enabled;

	private System.Timers.Timer timer;

	private string directory = string.Empty;

	public static readonly FileLogger Instance = new FileLogger();
}
