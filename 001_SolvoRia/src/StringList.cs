/*
 * A list of strings that joins its items with a separator, which follows every item, including the
 * last one.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal sealed class StringList : List<string>
{
	internal StringList()
	{
	}

	internal StringList(IEnumerable<string> items) : base(items)
	{
	}

	public override string ToString()
	{
		return this.BuildLines().ToString();
	}

	internal string JoinWith(string separator)
	{
		return this.BuildJoined(separator).ToString();
	}

	internal StringBuilder BuildLines()
	{
		return this.BuildJoined(Environment.NewLine);
	}

	/// <summary>
	/// Example: "a","b" joined with "," gives "a,b,", and an empty list gives "". ToString uses
	/// Environment.NewLine, so every item ends with a line break.
	/// </summary>
	internal StringBuilder BuildJoined(string separator)
	{
		StringBuilder stringBuilder = new StringBuilder();
		foreach (string item in this)
		{
			stringBuilder.Append(item);
			stringBuilder.Append(separator);
		}
		return stringBuilder;
	}
}
