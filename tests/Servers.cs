using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using ManagedCSharp;

/// <summary>
/// Starts the DMS stand-in and the SMTP server (aiosmtpd) on free ports, and writes settings files
/// from the GDS_Rest.xml that ships beside ManagedCSharp.dll, pointed at them.
/// </summary>
public sealed class Servers : IDisposable
{
    public static readonly string Folder = Path.GetDirectoryName(typeof(ManagedClass).Assembly.Location);
    readonly int dmsPort = FreePort(), smtpPort = FreePort();
    readonly Process dms, smtp;
    readonly StringBuilder smtpOutput = new StringBuilder();

    public Servers()
    {
        dms = Start(Path.Combine(Folder, "DmsStandIn.exe"), dmsPort + " gds-client gds-secret", dmsPort, false);
        smtp = Start("aiosmtpd", "-n -l 127.0.0.1:" + smtpPort, smtpPort, true);
    }

    static readonly string TransactionsFile = Path.Combine(Folder, "Transactions.txt");

    public string Transactions => File.Exists(TransactionsFile) ? File.ReadAllText(TransactionsFile) : "";

    /// <summary>
    /// The mails that the SMTP server printed, each its headers and its body, decoded from the base64
    /// transfer encoding that SmtpClient uses for UTF-8.
    /// </summary>
    public string[] Mails()
    {
        for (int tries = 0; tries < 100 && !SmtpOutput.Contains("END MESSAGE"); tries++)
            Thread.Sleep(100);
        return SmtpOutput.Split(new[] { "---------- MESSAGE FOLLOWS ----------" }, StringSplitOptions.None).Skip(1).Select(mail =>
        {
            int bodyStart = mail.IndexOf("\n\n") + 2;
            string body = mail.Substring(bodyStart, mail.IndexOf("------------ END MESSAGE") - bodyStart).Replace("\n", "");
            return mail.Substring(0, bodyStart) + Encoding.UTF8.GetString(Convert.FromBase64String(body));
        }).ToArray();
    }

    string SmtpOutput
    {
        get { lock (smtpOutput) return smtpOutput.ToString(); }
    }

    /// <summary>
    /// A settings file for the stand-ins and a log of its own, with a password changed today that
    /// expires in 90 days, and the given parameter names and values changed.
    /// </summary>
    public string Settings(params string[] nameValues)
    {
        string path = Path.GetTempFileName();
        File.WriteAllText(path, File.ReadAllText(Path.Combine(Folder, "GDS_Rest.xml")).Replace("127.0.0.1:8085", "127.0.0.1:" + dmsPort));
        Write(path, new[] { "OCPmail_SmtpPort", smtpPort.ToString(), "Log_FileName", path + ".log",
            "Custom_TorronixPasswordLastChangedDate", DateTime.Today.ToString("yyyy-MM-dd"), "Custom_TorronixPasswordChangeInterval", "90" }.Concat(nameValues).ToArray());
        return path;
    }

    public static void Write(string path, params string[] nameValues)
    {
        XDocument settings = XDocument.Load(path);
        for (int i = 0; i < nameValues.Length; i += 2)
            settings.Root.Elements("Parameter").Single(p => p.Element("ParameterName").Value == nameValues[i]).Element("ParameterValue").Value = nameValues[i + 1];
        settings.Save(path);
    }

    Process Start(string fileName, string arguments, int port, bool readOutput)
    {
        var start = new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, RedirectStandardOutput = readOutput };
        start.EnvironmentVariables["PYTHONUNBUFFERED"] = "1";
        Process process = Process.Start(start);
        if (readOutput)
        {
            process.OutputDataReceived += (sender, e) => { lock (smtpOutput) smtpOutput.Append(e.Data + "\n"); };
            process.BeginOutputReadLine();
        }
        for (int tries = 0; ; tries++)
        {
            try
            {
                using (new TcpClient("127.0.0.1", port))
                    return process;
            }
            catch (SocketException) when (tries < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        dms.Kill();
        smtp.Kill();
    }
}
