/*
 * Runs this test assembly's own Program as a separate process after writing GDS_Rest.xml beside
 * it. The printed label must show the last change, 2026-01-20, and the end date 30 days later,
 * 2026-02-19.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

public class PasswordChangeWarningTests
{
    [Fact]
    public void ShowsLastChangedAndEndDateFromSettingsFile()
    {
        string exe = typeof(Program).Assembly.Location;
        Servers.Write(Path.Combine(Path.GetDirectoryName(exe), "GDS_Rest.xml"),
            "Custom_TorronixPasswordLastChangedDate", "2026-01-20", "Custom_TorronixPasswordChangeInterval", "30");
        var start = new ProcessStartInfo(exe) { UseShellExecute = false, RedirectStandardOutput = true };
        using (var process = Process.Start(start))
        {
            string label = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Contains("2026-01-20", label);
            Assert.Contains("2026-02-19", label);
        }
    }
}
