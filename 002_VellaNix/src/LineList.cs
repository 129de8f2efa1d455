/*
 * A list of strings that joins its lines with a chosen separator, Environment.NewLine by default.
 */
using System;
using System.Collections.Generic;
using System.Text;

internal sealed class LineList : List<string>
{
    internal LineList()
    {
    }

    internal LineList(IEnumerable<string> lines) : base(lines)
    {
    }

    public override string ToString()
    {
        return ToNewLineBuilder().ToString();
    }

    internal string JoinLines(string separator)
    {
        return BuildJoined(separator).ToString();
    }

    internal StringBuilder ToNewLineBuilder()
    {
        return BuildJoined(Environment.NewLine);
    }

    /// <summary>
    /// The separator follows every line, including the last: ["a","b"] with "," gives "a,b,"; an
    /// empty list gives an empty string.
    /// </summary>
    internal StringBuilder BuildJoined(string separator)
    {
        StringBuilder builder = new StringBuilder();
        foreach (string line in this)
        {
            builder.Append(line);
            builder.Append(separator);
        }

        return builder;
    }
}
