using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using ManagedCSharp;
using Xunit;

public class ManagedClassTests : IClassFixture<Servers>
{
    readonly Servers servers;
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own number;
    /// Transactions.txt keeps growing across tests, and a reused number would be answered
    /// Duplicate.
    /// </summary>
    readonly string transNo = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);

    public ManagedClassTests(Servers servers)
    {
        this.servers = servers;
    }

    /// <summary>
    /// Fixed transaction data dated 2026-12-13 08:30:00, day 347; only the settings and the work
    /// order vary.
    /// </summary>
    int Forward(string settings, string wo)
    {
        return ManagedClass.ForwardTransaction(settings, transNo, wo, "", "42", "Ann Operator", "R7", "S3", "T2", "Gear Oil", "PRE.4711", "20.456", "12.5",
            "347", "2026", "26", "12", "13", "08", "30", "00");
    }

    [Theory]
    [InlineData("000123456", "10", 1)] // open, once its leading zeros are removed
    [InlineData("123456", "30", 0)]
    [InlineData("999999", "NA", 0)]
    public void IsJobValidAsksTheDmsWithTheTokenOfTheDecodedSecret(string wo, string jobno, int expected)
    {
        Assert.Equal(expected, ManagedClass.IsJobValid(servers.Settings(), wo, jobno));
    }

    [Fact]
    public void WrongSecretGetsNoTokenAndIsLogged()
    {
        string settings = servers.Settings("Custom_ClientSecret", "76e6f62777");
        Assert.Equal(0, ManagedClass.IsJobValid(settings, "123456", "10"));
        Assert.Contains("GetAccessToken: Request failed, message: Unknown client id or secret", File.ReadAllText(settings + ".log"));
    }

    [Fact]
    public void UnreadableSettingsFileReturnsNeedsAttention()
    {
        Assert.Equal(3, ManagedClass.IsJobValid("missing.xml", "123456", "10"));
        Assert.Equal(2, ManagedClass.ForwardTransaction("missing.xml", transNo, "123456", "", "", "", "", "", "", "", "", "1", "1", "", "", "", "", "", "", "", ""));
    }

    [Fact]
    public void ForwardTransactionStoresTheFilledBody()
    {
        Assert.Equal(1, Forward(servers.Settings(), "123456.010"));
        // Traced from Forward: "123456.010" splits into workOrder 123456 and orderjobno 10,
        // RVolume 12.5 becomes volumeCl 1250.0, Dvolume 20.456 becomes defaultVolume 20.46, and
        // "PRE.4711" gives prefix PRE and code 4711.
        Assert.Contains("{\"transactionNo\":\"" + transNo + "\",\"keyId\":\"S3\",\"operatorId\":\"42\",\"operatorName\":\"Ann Operator\",\"reelId\":\"R7\",\"tankNo\":\"T2\"," +
            "\"workOrder\":\"123456\",\"volumeCl\":1250.0,\"defaultVolume\":20.46,\"time\":\"2026-12-13T08:30:00\",\"dayNo\":\"347\",\"productName\":\"Gear Oil\"," +
            "\"productPrefix\":\"PRE\",\"productCode\":\"4711\",\"orderjobno\":10}", servers.Transactions);
    }

    [Fact]
    public void ForwardTransactionAddsTheJobNumberToTheOuterObjectOnly()
    {
        // As the stored body shows, the template's %@01, %@07 and %@23 take the transaction
        // number, the order and the product code.
        string settings = servers.Settings("ForwardTransaction_Body", "{\"transactionNo\": \"%@01\", \"workOrder\": \"%@07\", \"product\": {\"code\": \"%@23\"}}");
        Assert.Equal(1, Forward(settings, "123456.10"));
        Assert.Contains("{\"transactionNo\":\"" + transNo + "\",\"workOrder\":\"123456\",\"product\":{\"code\":\"4711\"},\"orderjobno\":10}", servers.Transactions);
    }

    [Fact]
    public void RepeatedTransactionSucceedsWithOneWarningMail()
    {
        string settings = servers.Settings();
        Assert.Equal(1, Forward(settings, "123456.10"));
        Assert.Equal(1, Forward(settings, "123456.10"));
        string mail = Assert.Single(servers.Mails());
        Assert.Contains("Subject: Transaction warning for work order 123456", mail);
        Assert.Contains("Work order 123456 job 10: 12.5 l Gear Oil (4711) by Ann Operator on 2026-12-13 08:30. DMS status Duplicate: Transaction " + transNo + " is already stored", mail);
    }

    [Fact]
    public void UnknownOrderFails()
    {
        Assert.Equal(0, Forward(servers.Settings(), "777"));
    }

    [Fact]
    public void BlockedOrderSucceedsWithoutSending()
    {
        Assert.Equal(1, Forward(servers.Settings("ForwardTransaction_BlockOrder", "123456"), "123456.10"));
        Assert.DoesNotContain(transNo, servers.Transactions);
    }

    [Theory]
    [InlineData(-85, 1)] // expires in 5 days of its 90
    [InlineData(-30, 0)]
    public void IsJobValidStartsTheWarningWindowBesideTheLibraryWhenThePasswordExpiresWithinTenDays(int changedDays, int windows)
    {
        // With the 90-day interval from servers.Settings, a change 85 days ago leaves 5 days and
        // starts one window, while a change 30 days ago leaves 60 days and starts none.
        string settings = servers.Settings("Custom_TorronixPasswordLastChangedDate", DateTime.Today.AddDays(changedDays).ToString("yyyy-MM-dd"));
        Assert.Equal(1, ManagedClass.IsJobValid(settings, "123456", "10"));
        Thread.Sleep(2000);
        Process[] started = Process.GetProcesses().Where(p => CommandLine(p).Contains(Path.Combine(Servers.Folder, "PasswordChangeWarning.exe"))).ToArray();
        // The windows are killed before the assert, so a wrong count still leaves none of them
        // running.
        foreach (Process window in started)
            window.Kill();
        Assert.Equal(windows, started.Length);
    }

    static string CommandLine(Process process)
    {
        try
        {
            // This works only on Linux. The command line in /proc separates its arguments with NUL
            // characters, but Contains on the full path still matches.
            return File.ReadAllText("/proc/" + process.Id + "/cmdline");
        }
        catch (IOException)
        {
            // A process whose entry can't be read, for example one that has already exited, counts
            // as not matching.
            return "";
        }
    }
}
