/*
 * Checks that GetLocalizedMessage returns an exception's own message unchanged when the UI culture
 * is en-US.
 */
using System;
using System.Globalization;
using System.Threading;
using Xunit;

public class ErrorMessageTests
{
    [Fact]
    public void AnEnglishUserGetsThePlainMessage()
    {
        var saved = Thread.CurrentThread.CurrentUICulture;
        Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
        try
        {
            Assert.Equal("plain", new InvalidOperationException("plain").GetLocalizedMessage());
        }
        finally
        {
            // Restored in finally, so a failed assertion doesn't leave en-US set on the thread.
            Thread.CurrentThread.CurrentUICulture = saved;
        }
    }
}
