using System.Diagnostics;
using System.IO;
using Xunit;

public class PasswordChangeWarningTests
{
    [Fact]
    public void ShowsLastChangedAndEndDateFromSettingsFile()
    {
        string exe = typeof(Program).Assembly.Location;
        File.WriteAllText(Path.Combine(Path.GetDirectoryName(exe), "GDS_Rest.xml"),
            "<MELVOLIX><Parameter><ParameterName>Custom_TorronixPasswordLastChangedDate</ParameterName><ParameterValue>2026-01-20</ParameterValue><ParameterType>String</ParameterType></Parameter>" +
            "<Parameter><ParameterName>Custom_TorronixPasswordChangeInterval</ParameterName><ParameterValue>30</ParameterValue><ParameterType>String</ParameterType></Parameter></MELVOLIX>");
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
