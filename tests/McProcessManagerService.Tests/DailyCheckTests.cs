/*
 * xUnit tests that start the service through ServiceRun with a settings file of tasks, wait until
 * its log holds a given number of result lines, and read each task's result back by name. Tasks
 * are timed with ServiceRun.Now so that the first pass runs them, and the service, process, file
 * and database checks get fixtures made in the run's directory, through environment settings or
 * with sqlite3.
 */
using System.Diagnostics;

namespace McProcessManagerService.Tests;

/// <summary>
/// Jobs 1 to 5: the service started as its own process runs the tasks timed for the current
/// minute and logs one result line for each.
/// </summary>
public class DailyCheckTests
{
    [Fact]
    public void RunsOnlyTheTasksTimedForTheCurrentMinute()
    {
        using var run = new ServiceRun();
        var now = ServiceRun.Now;
        // Thirty minutes ahead is never the current minute, even when HHmm wraps past midnight,
        // e.g. 2345 to 0015.
        var later = DateTime.Now.AddMinutes(30).ToString("HHmm");

        // Start returns as soon as one result line is logged, so the asserts below see the log of
        // that moment.
        var log = run.Start(1,
            ServiceRun.Task("", "01", "TERMINAL_CHECKDB", "untimed", "select 1"),
            ServiceRun.Task("9am", "02", "TERMINAL_CHECKDB", "not numeric", "select 1"),
            ServiceRun.Task(later, "03", "TERMINAL_CHECKDB", "later", "select 1"),
            ServiceRun.Task(now, "04", "TERMINAL_CHECKDB", "due", "select 1"));

        // All four tasks are read, including the untimed one and the one whose time is not
        // numeric.
        Assert.Contains("Task Count is 4", log);
        Assert.Equal("1", ServiceRun.Result(log, "due"));
        Assert.Single(log.Split('\n'), line => line.Contains("检查结果:"));
        // The task with an empty time is reported, not run.
        Assert.Contains("-- Not set Exec time --", log);
    }

    [Fact]
    public void APassThatRunsIntoTheNextMinuteStillRunsThatMinutesTasks()
    {
        using var run = new ServiceRun();
        var initd = Directory.CreateDirectory(Path.Combine(run.Dir, "init.d")).FullName;
        var script = Path.Combine(initd, "tpslow");
        File.WriteAllText(script, "#!/bin/sh\nsleep 21\n");
        // Mode 0755, so the script can be run.
        File.SetUnixFileMode(script, (UnixFileMode)0b111_101_101);
        run.Environment["TP_INITD_DIR"] = initd;
        // The first pass starts late in its minute, and its slow service check ends in the next
        // one, after the task of the next minute has been passed over.
        while (DateTime.Now.Second < 40 || DateTime.Now.Second > 50)
        {
            Thread.Sleep(200);
        }
        var start = DateTime.Now;

        // Waits for both result lines: the slow check's and the one for the task timed at start
        // plus one minute.
        var log = run.Start(2,
            ServiceRun.Task(start.AddMinutes(1).ToString("HHmm"), "01", "TERMINAL_CHECKDB", "next minute", "select 1"),
            ServiceRun.Task(start.ToString("HHmm"), "02", "TERMINAL_CHECKSERVICE", "slow", "tpslow"));

        Assert.Equal("1", ServiceRun.Result(log, "next minute"));
    }

    [Fact]
    public void ServiceCheckReadsTheStatusOfTheInitScript()
    {
        using var run = new ServiceRun();
        var initd = Directory.CreateDirectory(Path.Combine(run.Dir, "init.d")).FullName;
        // The status argument exits 0 for tprunning and 3 for tpstopped; the stub
        // ServiceController counts any nonzero exit as Stopped, and tpmissing has no script at
        // all.
        foreach (var (name, exit) in new[] { ("tprunning", 0), ("tpstopped", 3) })
        {
            var script = Path.Combine(initd, name);
            File.WriteAllText(script, $"#!/bin/sh\n[ \"$1\" = status ] && exit {exit}\nexit 1\n");
            File.SetUnixFileMode(script, (UnixFileMode)0b111_101_101);
        }
        run.Environment["TP_INITD_DIR"] = initd;
        var now = ServiceRun.Now;

        var log = run.Start(3,
            ServiceRun.Task(now, "01", "TERMINAL_CHECKSERVICE", "running", "tprunning"),
            ServiceRun.Task(now, "02", "TERMINAL_CHECKSERVICE", "stopped", "tpstopped"),
            ServiceRun.Task(now, "03", "TERMINAL_CHECKSERVICE", "missing", "tpmissing"));

        Assert.Equal("Running", ServiceRun.Result(log, "running"));
        Assert.Equal("Error", ServiceRun.Result(log, "stopped"));
        Assert.Equal("Error", ServiceRun.Result(log, "missing"));
    }

    [Fact]
    public void ProcessCheckFindsARunningProcessByName()
    {
        using var run = new ServiceRun();
        // A child sleep process that the check can find by its name.
        using var sleep = Process.Start("sleep", "60");
        try
        {
            var now = ServiceRun.Now;
            var log = run.Start(2,
                ServiceRun.Task(now, "01", "TERMINAL_CHECKPROCESS", "running", "sleep"),
                ServiceRun.Task(now, "02", "TERMINAL_CHECKPROCESS", "missing", "tp-no-such-process"));

            Assert.Equal("Running", ServiceRun.Result(log, "running"));
            Assert.Equal("Error", ServiceRun.Result(log, "missing"));
        }
        finally
        {
            // Killed even when an assert fails, so it does not live on for its 60 s.
            sleep.Kill();
        }
    }

    [Fact]
    public void FileCheckCountsTheFilesOfEachLayout()
    {
        using var run = new ServiceRun();
        run.Sql("insert into RetailStore values (101), (102);");
        var now = ServiceRun.Now;
        var today = DateTime.Now.ToString("yyyyMMdd");
        void Touch(params string[] path)
        {
            var file = Path.Combine(run.Dir, Path.Combine(path));
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            File.WriteAllText(file, "");
        }
        Touch("tree", "a.txt");
        Touch("tree", "sub", "b.txt");
        Touch("tree", "sub", "deeper", "c.txt");
        Touch("stores", "101", today, "a.txt");
        Touch("stores", "101", today, "b.txt");
        Touch("stores", "102", today, "a.txt");
        // Under Store\Day only 101/today and 102/today count; the 20000101 folder and store 103,
        // which is not in RetailStore, do not.
        Touch("stores", "101", "20000101", "old.txt");
        Touch("stores", "103", today, "other.txt");
        Touch("days", today, "a.txt");
        Touch("days", "20000101", "old.txt");

        var log = run.Start(4,
            ServiceRun.Task(now, "01", "TERMINAL_CHECKFILE", "tree", "tree"),
            ServiceRun.Task(now, "02", "TERMINAL_CHECKFILE", "stores", "stores", "Store\\Day"),
            ServiceRun.Task(now, "03", "TERMINAL_CHECKFILE", "days", Path.Combine(run.Dir, "days"), "Day"),
            ServiceRun.Task(now, "04", "TERMINAL_CHECKFILE", "absent", "absent"));

        // Three files at three depths: the tree layout counts subfolders too.
        Assert.Equal("3", ServiceRun.Result(log, "tree"));
        // Two files for 101 plus one for 102, today.
        Assert.Equal("3", ServiceRun.Result(log, "stores"));
        // Given as an absolute path; only today's folder counts.
        Assert.Equal("1", ServiceRun.Result(log, "days"));
        Assert.Equal("0", ServiceRun.Result(log, "absent"));
        // A relative path that does not exist is created and counts 0.
        Assert.True(Directory.Exists(Path.Combine(run.Dir, "absent")));
    }

    [Fact]
    public void DatabaseCheckJoinsTheFirstColumnOrSaysNone()
    {
        using var run = new ServiceRun();
        run.Sql("insert into RetailStore values (101), (102);");
        var now = ServiceRun.Now;

        var log = run.Start(2,
            ServiceRun.Task(now, "01", "TERMINAL_CHECKDB", "stores", "select lRetailStoreID, 'x' from RetailStore order by 1"),
            ServiceRun.Task(now, "02", "TERMINAL_CHECKDB", "failing", "select * from NoSuchTable"));

        // Only the first column, joined with commas in row order; the 'x' column is left out.
        Assert.Equal("101,102", ServiceRun.Result(log, "stores"));
        // A query that fails gives None.
        Assert.Equal("None", ServiceRun.Result(log, "failing"));
    }
}
