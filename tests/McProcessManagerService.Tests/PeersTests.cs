/*
 * xUnit tests that run the service against Peers on free loopback ports and check what reaches
 * them: the JSON events posted to the IMS web service, the printer status that the ink check
 * reads, and the mail sent for a pass. Peers prints each request it gets, so most asserts read its
 * output through WaitFor.
 */
using System.Text.Json;
using System.Text.RegularExpressions;

namespace McProcessManagerService.Tests;

/// <summary>
/// Jobs 6 to 8: the service started as its own process against Peers, the stand-in for the IMS
/// web service, the printer and the mail server.
/// </summary>
public class PeersTests
{
    static readonly string SampleDocument = Path.Combine(AppContext.BaseDirectory, "ConsumableStatus.xml");

    [Fact]
    public void UploadPostsOneEventPerTaskThatRan()
    {
        using var peers = new PeersRun(SampleDocument);
        using var run = new ServiceRun { Upload = true };
        // The stub TPStoreConfig reads this as MyStoreId.
        run.Environment["TP_STORE_ID"] = "101";
        // The active IMSWebService row for store 101, whose URL points at Peers.
        run.Sql("insert into RetailStore values (101), (102);" +
            $"insert into WebServiceConfig values (101, 'IMSWebService', 'http://localhost:{peers.ImsPort}/ims', -1);");
        var now = ServiceRun.Now;

        // The untimed task gives no event; the other two give one each.
        run.Start(2,
            ServiceRun.Task("", "01", "TERMINAL_CHECKDB", "untimed", "select 1"),
            ServiceRun.Task(now, "02", "TERMINAL_CHECKDB", "stores", "select lRetailStoreID from RetailStore order by 1"),
            ServiceRun.Task(now, "03", "TERMINAL_CHECKPROCESS", "missing", "tp-no-such-process"));
        // Peers numbers events from 1, so "IMS event 2:" means both have arrived.
        var output = peers.Process.WaitFor(text => text.Contains("IMS event 2:"));

        var events = Regex.Matches(output, "IMS event \\d+: (.*)")
            .Select(match => JsonDocument.Parse(match.Groups[1].Value).RootElement).ToList();
        string[] Field(string name) => events.Select(e => e.GetProperty(name).GetString()!).ToArray();
        // terminalId is T plus the task id, and type is the task's tpdev, which ServiceRun sets to
        // dev plus the id.
        Assert.Equal(new[] { "T02", "T03" }, Field("terminalId"));
        Assert.Equal(new[] { "stores", "missing" }, Field("inspectionItem"));
        Assert.Equal(new[] { "101,102", "Error" }, Field("messages"));
        Assert.Equal(new[] { "101", "101" }, Field("storeInfo"));
        Assert.Equal(new[] { "dev02", "dev03" }, Field("type"));
        Assert.All(Field("checkDate"), date => Assert.Matches("^\\d{4}-\\d\\d-\\d\\d \\d\\d:\\d\\d:\\d\\d$", date));
        // Each upload reads WebServiceConfig on a connection of its own and closes it again.
        run.Process.WaitFor(text => text.Contains("CheckProcess End."));
        // On Linux, /proc/<pid>/fd links each open descriptor to its file, so no link to
        // TPAdmin.db means the pass left no connection open.
        Assert.DoesNotContain(Directory.GetFiles($"/proc/{run.Process.Id}/fd"), fd => new FileInfo(fd).LinkTarget?.EndsWith("TPAdmin.db") == true);
    }

    [Fact]
    public void UploadPostsNothingWithoutAnActiveRowForTheStore()
    {
        using var peers = new PeersRun(SampleDocument);
        using var run = new ServiceRun { Upload = true };
        var url = $"http://localhost:{peers.ImsPort}/ims";
        // Each row misses in one way: store 9000's IMS row has 0 in the last column, the active
        // IMS row belongs to store 101, and the active 9000 row is CartridgeURL.
        run.Sql($"insert into WebServiceConfig values (9000, 'IMSWebService', '{url}', 0), (101, 'IMSWebService', '{url}', -1), (9000, 'CartridgeURL', '{url}', -1);");
        var now = ServiceRun.Now;

        run.Start(1, ServiceRun.Task(now, "01", "TERMINAL_CHECKDB", "one", "select 1"));
        var log = run.Process.WaitFor(text => text.Contains("CheckDataBase End."));

        // The event is still built and logged for store 9000, though never sent.
        Assert.Contains("\"storeInfo\":\"9000\"", log);
        Assert.DoesNotContain("URL:", log);
        // A condition that always holds returns Peers' output as it stands.
        Assert.DoesNotContain("IMS event", peers.Process.WaitFor(_ => true));
    }

    [Fact]
    public void InkCheckListsTheConsumablesOfThePrintersDocument()
    {
        using var run = new ServiceRun();
        var document = Path.Combine(run.Dir, "status.xml");
        // The third consumable, Cyan, has no EstimatedPagesRemaining.
        File.WriteAllText(document,
            "<pudyn:ProductUsageDyn xmlns:pudyn=\"http://www.hp.com/schemas/imaging/con/ledm/productusagedyn/2007/12/11\" " +
            "xmlns:dd=\"http://www.hp.com/schemas/imaging/con/dictionaries/1.0/\">" +
            "<pudyn:Consumable><dd:MarkerColor>Yellow</dd:MarkerColor><dd:EstimatedPagesRemaining>42</dd:EstimatedPagesRemaining></pudyn:Consumable>" +
            "<pudyn:Consumable><dd:MarkerColor>Magenta</dd:MarkerColor><dd:EstimatedPagesRemaining>7</dd:EstimatedPagesRemaining></pudyn:Consumable>" +
            "<pudyn:Consumable><dd:MarkerColor>Cyan</dd:MarkerColor></pudyn:Consumable>" +
            "</pudyn:ProductUsageDyn>");
        using var peers = new PeersRun(document);
        // The CartridgeURL row of store 9000 gives the printer's address.
        run.Sql($"insert into WebServiceConfig values (9000, 'CartridgeURL', 'http://localhost:{peers.PrinterPort}/consumables', -1);");
        var now = ServiceRun.Now;

        var log = run.Start(1, ServiceRun.Task(now, "01", "TERMINAL_CHECKINK", "ink", ""));

        // Colour and pages for each consumable in document order, with 0 for Cyan, whose count is
        // absent.
        Assert.Equal("Yellow:42; Magenta:7; Cyan:0;", ServiceRun.Result(log, "ink"));
    }

    [Fact]
    public void MailSummarisesThePassToEachReceiver()
    {
        using var peers = new PeersRun(SampleDocument);
        // Two receivers in one comma-separated setting; the mail's To holds both.
        using var run = new ServiceRun { Mail = true, SmtpPort = peers.SmtpPort, Receivers = "ops@localhost,boss@localhost" };
        run.Sql("insert into RetailStore values (101);");
        var now = ServiceRun.Now;

        run.Start(2,
            ServiceRun.Task(now, "01", "TERMINAL_CHECKDB", "stores", "select lRetailStoreID from RetailStore"),
            ServiceRun.Task("", "02", "TERMINAL_CHECKDB", "untimed", "select 1"),
            ServiceRun.Task(now, "03", "TERMINAL_CHECKPROCESS", "missing", "tp-no-such-process"));
        // The missing task's line is the last of the body, so by then the mail has been printed in
        // full.
        var output = peers.Process.WaitFor(text => text.Contains("检查项:missing"));

        // Lines from the first mail on, without trailing spaces.
        var mail = output.Substring(output.IndexOf("Mail from")).Split('\n').Select(line => line.TrimEnd()).ToArray();
        Assert.Matches("^Mail from autocheck@localhost to ops@localhost, boss@localhost; subject: 每日例检--\\d{4}年", mail[0]);
        // The body opens with the checking server's IPv4 address.
        Assert.Matches("^  本次检查服务器IP地址：\\d+\\.\\d+\\.\\d+\\.\\d+$", mail[1]);
        Assert.Equal("  检查项:stores;  检查结果:101", mail[2]);
        // The untimed task 02 is left out, and the timed ones follow in id order.
        Assert.Equal("  检查项:missing;  检查结果:Error", mail[3]);
        // One mail for the whole pass, not one per task.
        Assert.Single(Regex.Matches(output, "Mail from"));
    }
}
