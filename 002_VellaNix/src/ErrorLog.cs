/*
 * Keeps a process-wide list of logged exceptions with their context text, and can display a fatal
 * message for one of them. BuildReport turns the list into a table: a header row of seven resolved
 * strings, one row per entry, and one extra row for each inner exception. The table is then
 * rendered as an XmlDocument by XmlMenuBuilder.
 */
using System;
using System.Collections.Generic;
using System.Xml;

internal static class ErrorLog
{
	private sealed class ErrorEntry
	{
		internal readonly Exception Error;
		internal readonly string Context;
		internal ErrorEntry(Exception error, string context) {
			Error = error;
			Context = context;
		}
	}
	
	private static readonly List<ErrorLog.ErrorEntry> Entries = new List<ErrorEntry>();

	/// <summary>
	/// Any failure while recording is swallowed so that logging never throws back to the caller.
	/// </summary>
	internal static void LogError(Exception error, string context) {
		try {
			Entries.Add(new ErrorEntry(error, context));
		} catch {
		}
	}
	
	internal static void LogErrorWithMessage(Exception error, string context, bool showDetails) {
		try {
			LogError(error, context);
			// With showDetails set, the exception message goes on a second line after the context.
			ErrorReporter.ShowFatalMessage(showDetails ? context + Environment.NewLine + error.Message : context);
			
		} catch {
		}
	}
	
	internal static XmlDocument BuildReport() {
		var rows = new List<List<string>>();
		var header = new List<string>();
		header.Add(StringResources.ResolveString(-2069680669));
		header.Add(StringResources.ResolveString(-2069680651));
		header.Add(StringResources.ResolveString(-2069680702));
		header.Add(StringResources.ResolveString(-2069680680));
		header.Add(StringResources.ResolveString(-2069681104));
		header.Add(StringResources.ResolveString(-2069681145));
		header.Add(StringResources.ResolveString(-2069681121));
		rows.Add(header);
		var number = 0;
		foreach (var entry in Entries) {
			if (entry != null) {
				rows.Add(CreateRow(entry.Context, entry.Error, number, null));
				var level = 0;
				// The outer row leaves the level column empty. The first inner exception gets
				// level 0, the next level 1, and so on down the chain.
				for(var inner = entry.Error != null ? entry.Error.InnerException : null; inner != null; inner = inner.InnerException) {
					rows.Add(CreateRow(string.Empty , inner, number, level++));
				}
				number++;
				// Entries are numbered 0 through 999. Any further entries are dropped, and one
				// overflow row numbered 1000 is added in their place.
				if (number >= 1000) {
					rows.Add(CreateRow(StringResources.ResolveString(-2069681045),new OverflowException(), number, null));
					break;
				}
			}
		}
		var builder = new XmlMenuBuilder(rows);
		return builder.Document;
	}
	
	private static List<string> CreateRow(string context, Exception error, int number, int? innerLevel) {
		var row = new List<string>();
		row.Add(number.ToString());
		// The timestamp is the time the report is built, not the time the error was logged.
		row.Add(ExtensionHelpers.ToDateTimeText(DateTime.Now));
		row.Add(innerLevel.HasValue ? innerLevel.ToString() : string.Empty);
		row.Add(context);
		row.Add(error != null ? error.GetType().Name : string.Empty);
		row.Add(error != null ? error.Message : string.Empty);
		row.Add(error != null ? error.StackTrace : string.Empty);
		return row;
	}
}
