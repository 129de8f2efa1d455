/*
 * An exception type with only the default and message constructors.
 */
using System;

public sealed class ProcessException : Exception
{
	public ProcessException()
	{
	}

	public ProcessException(string message) : base(message)
	{
	}
}
