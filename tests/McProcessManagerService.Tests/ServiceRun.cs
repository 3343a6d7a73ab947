using System.Diagnostics;
using System.Text;
using System.Text.RegularExpressions;

namespace McProcessManagerService.Tests;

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
    readonly StringBuilder log = new();
    Process process;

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

    public static string Task(string time, string id, string type, string name, string content, string remark = "") =>
        $"<Task><time>{time}</time><id>{id}</id><type>{type}</type><name>{name}</name><content>{content}</content>" +
        $"<checkname>check</checkname><tpdev>Server</tpdev><remark>{remark}</remark></Task>";

    /// <summary>Runs the SQL against TPAdmin.db with the sqlite3 program.</summary>
    public void Sql(string sql)
    {
        var info = new ProcessStartInfo("sqlite3", "TPAdmin.db") { WorkingDirectory = Dir, RedirectStandardInput = true };
        using var sqlite = Process.Start(info)!;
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

        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "McProcessManagerService.dll"))
        {
            WorkingDirectory = Dir,
            RedirectStandardOutput = true,
            StandardOutputEncoding = Encoding.UTF8
        };
        foreach (var (name, value) in Environment)
        {
            info.Environment[name] = value;
        }
        process = Process.Start(info)!;
        process.OutputDataReceived += (_, e) => { lock (log) log.AppendLine(e.Data); };
        process.BeginOutputReadLine();
        return WaitFor(text => Regex.Matches(text, "检查结果:").Count >= results);
    }

    /// <summary>The log once it fulfils the condition, or after 30 s.</summary>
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

    /// <summary>The result that the log holds for the task of this name.</summary>
    public static string Result(string log, string name)
    {
        var match = Regex.Match(log, $"检查项:{Regex.Escape(name)};\\s*检查结果:(.*)");
        Assert.True(match.Success, $"no result for {name} in:\n{log}");
        return match.Groups[1].Value.Trim();
    }

    public void Dispose()
    {
        if (process != null && !process.HasExited)
        {
            process.Kill(true);
            process.WaitForExit();
        }
        Directory.Delete(Dir, true);
    }
}
