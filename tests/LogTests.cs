/*
 * Checks the log that ManagedClass.ForwardTransaction writes, using a settings copy that logs at
 * Debug, keeps at most three lines and blocks order 123456, so each call stops before any DMS
 * request.
 */
using System.IO;
using ManagedCSharp;
using Xunit;

public class LogTests
{
    /// <summary>Three blocked transactions: each returns 1 and logs two lines, without asking the DMS.</summary>
    static string[] ForwardBlocked(string logFileName)
    {
        string settings = Path.GetTempFileName();
        File.Copy(Path.Combine(Servers.Folder, "GDS_Rest.xml"), settings, true);
        Servers.Write(settings, "Log_SeverityLevel", "Debug", "Log_MaxLines", "3", "Log_FileName", logFileName, "ForwardTransaction_BlockOrder", "123456");
        for (int call = 0; call < 3; call++)
            Assert.Equal(1, ManagedClass.ForwardTransaction(settings, "T" + call, "123456", "", "", "", "", "", "", "", "", "1", "1", "", "", "", "", "", "", "", ""));
        return File.ReadAllLines(logFileName);
    }

    [Fact]
    public void LogHoldsLogMaxLinesEndingWithTheNewest()
    {
        string[] log = ForwardBlocked(Path.GetTempFileName() + ".log");
        // Three calls of two lines each write six lines; only the newest three remain, so the last
        // one is the third call's block warning.
        Assert.Equal(3, log.Length);
        Assert.EndsWith("[Warning] ForwardTransaction: WO[123456] matched the settings for ForwardTransaction_BlockOrder. No transaction will be sent to connected DMS", log[2]);
    }

    [Fact]
    public void LogFileNameWithoutDotLogHoldsTheMessages()
    {
        // A name that ends in gds_rest.txt and has no .log extension must still receive the
        // messages.
        string[] log = ForwardBlocked(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + "gds_rest.txt"));
        Assert.Contains(log, line => line.EndsWith("[Info] Read settings from xml file --> SUCCESS"));
    }
}
