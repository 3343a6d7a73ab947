using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;

namespace McProcessManagerService.Tests;

/// <summary>A program of the test output started as its own process, with what it prints.</summary>
public sealed class LoggedProcess : IDisposable
{
    readonly StringBuilder log = new();
    readonly Process process;

    public int Id => process.Id;

    public LoggedProcess(string workingDirectory, IDictionary<string, string> environment, string program, params string[] args)
    {
        var info = new ProcessStartInfo("dotnet") { WorkingDirectory = workingDirectory, RedirectStandardOutput = true, StandardOutputEncoding = Encoding.UTF8 };
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program));
        foreach (var arg in args)
        {
            info.ArgumentList.Add(arg);
        }
        foreach (var (name, value) in environment)
        {
            info.Environment[name] = value;
        }
        process = Process.Start(info)!;
        process.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        process.BeginOutputReadLine();
    }

    /// <summary>What it printed once that fulfils the condition, or after 30 s.</summary>
    public string WaitFor(Func<string, bool> condition)
    {
        var end = DateTime.Now.AddSeconds(30);
        while (DateTime.Now < end)
        {
            lock (log)
            {
                if (condition(log.ToString()))
                {
                    return log.ToString();
                }
            }
            Thread.Sleep(100);
        }
        lock (log) return log.ToString();
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            process.Kill(true);
            process.WaitForExit();
        }
    }
}

/// <summary>
/// Peers (stubs/Peers) on free loopback ports: the IMS web service, the printer and the mail server.
/// </summary>
public sealed class PeersRun : IDisposable
{
    public readonly int ImsPort = FreePort(), PrinterPort = FreePort(), SmtpPort = FreePort();
    public readonly LoggedProcess Process;

    public PeersRun(string statusDocument)
    {
        Process = new LoggedProcess(AppContext.BaseDirectory, new Dictionary<string, string>(), "Peers.dll",
            ImsPort.ToString(), PrinterPort.ToString(), SmtpPort.ToString(), statusDocument);
        Assert.Contains("Peers listening", Process.WaitFor(text => text.Contains("Peers listening")));
    }

    static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose() => Process.Dispose();
}

/// <summary>
/// Starts the built service as its own process in a new working directory, with a settings file
/// holding the given tasks and a TPAdmin.db made from src/TPAdmin.sql, and collects what it logs.
/// </summary>
public sealed class ServiceRun : IDisposable
{
    public readonly string Dir = Directory.CreateTempSubdirectory("autocheck").FullName;
    public readonly Dictionary<string, string> Environment = new();
    public bool Upload;
    public bool Mail;
    public int SmtpPort = 25;
    public string Receivers = "admin@localhost";
    public LoggedProcess Process;

    public ServiceRun()
    {
        Sql(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "TPAdmin.sql")));
    }

    /// <summary>HHmm of the minute the service starts in.</summary>
    public static string Now
    {
        get
        {
            // Leaves room before the minute ends, so that the first pass runs in this minute.
            if (DateTime.Now.Second >= 50)
            {
                Thread.Sleep((61 - DateTime.Now.Second) * 1000);
            }
            return DateTime.Now.ToString("HHmm");
        }
    }

    /// <summary>A task of the settings file; its tpdev is "dev" + id.</summary>
    public static string Task(string time, string id, string type, string name, string content, string remark = "") =>
        $"<Task><time>{time}</time><id>{id}</id><type>{type}</type><name>{name}</name><content>{content}</content>" +
        $"<checkname>check</checkname><tpdev>dev{id}</tpdev><remark>{remark}</remark></Task>";

    /// <summary>Runs the SQL against TPAdmin.db with the sqlite3 program.</summary>
    public void Sql(string sql)
    {
        var info = new ProcessStartInfo("sqlite3", "TPAdmin.db") { WorkingDirectory = Dir, RedirectStandardInput = true };
        using var sqlite = System.Diagnostics.Process.Start(info)!;
        sqlite.StandardInput.Write(sql);
        sqlite.StandardInput.Close();
        sqlite.WaitForExit();
        Assert.Equal(0, sqlite.ExitCode);
    }

    /// <summary>
    /// Starts the service with the tasks and returns its log once it holds the given number of
    /// result lines, or after 30 s.
    /// </summary>
    public string Start(int results, params string[] tasks)
    {
        File.WriteAllText(Path.Combine(Dir, "McProcessManagerService.xml"),
            $"<McProcessManagerService><TimeInterval>1</TimeInterval><WebService><IsUpload>{Upload.ToString().ToLower()}</IsUpload></WebService>" +
            $"<Email><IsSendEmail>{Mail.ToString().ToLower()}</IsSendEmail><EmailHostName>localhost</EmailHostName><EmailPort>{SmtpPort}</EmailPort>" +
            $"<EmailSendAddress>autocheck@localhost</EmailSendAddress><EmailReceiveAddress>{Receivers}</EmailReceiveAddress></Email>" +
            $"<TaskList>{string.Concat(tasks)}</TaskList></McProcessManagerService>");
        Process = new LoggedProcess(Dir, Environment, "McProcessManagerService.dll");
        return Process.WaitFor(text => Regex.Matches(text, "检查结果:").Count >= results);
    }

    /// <summary>The result that the log holds for the task of this name.</summary>
    public static string Result(string log, string name)
    {
        var match = Regex.Match(log, $"检查项:{Regex.Escape(name)};\\s*检查结果:(.*)");
        Assert.True(match.Success, $"no result for {name} in:\n{log}");
        return match.Groups[1].Value.Trim();
    }

    public void Dispose()
    {
        Process?.Dispose();
        Directory.Delete(Dir, true);
    }
}
