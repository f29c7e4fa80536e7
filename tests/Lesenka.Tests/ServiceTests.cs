using System;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using Lesenka;
using TypeLib;
using TypeLib.ServiceTelvoRa;
using Xunit;

// These talk to the stand-in server that test.sh starts (stubs/StandInServer, its output in StandInServer.log).
public class ServiceTests
{
    private static string Dir => Application.StartupPath;

    /// <summary>
    /// Without the databases and the Backup folder, Start runs as on a first start.
    /// </summary>
    private static void FreshStartFolder()
    {
        foreach (var f in new[] { "Data.mdb", "Order.mdb", "OrderTmp.mdb" })
            File.Delete(Path.Combine(Dir, f));
        if (Directory.Exists(Path.Combine(Dir, "Backup")))
            Directory.Delete(Path.Combine(Dir, "Backup"), true);
    }

    [Fact]
    public void StartSeedsBothDatabasesFromClearBacksUpOrderAndOpensBoth()
    {
        FreshStartFolder();
        MyProg.Start();
        Assert.True(File.Exists(Path.Combine(Dir, "Data.mdb")));
        // Start backs up Order into exactly one Order_*.mdb.
        Assert.Single(Directory.GetFiles(Path.Combine(Dir, "Backup"), "Order_*.mdb"));
        // On failure the message is the connection's last error.
        Assert.True(MyProg.sqlBot.GetDataTable("Select * From [Work] where 1=2").Columns.Contains("Birga"), MyProg.sqlBot.LastError());
        Assert.Equal(1, MyProg.sqlRevision.GetScalarInt("Select 1"));
    }

    [Fact]
    public void StartUpgradesAnOrderDatabaseOfTheOldShape()
    {
        FreshStartFolder();
        var old = new SQL.AdoDB();
        old.SetConnectionString("Data Source = " + Dir + "\\Order.mdb");
        // The old shape: Work has no Birga column; Work_Job still has Trailing and Setting.
        old.RunSql("CREATE TABLE [Work] ([keyWork] INTEGER PRIMARY KEY AUTOINCREMENT, [Val1] VARCHAR(20))");
        old.RunSql("CREATE TABLE [Work_Job] ([keyWork] INT, [Side] TINYINT, [Trailing] NUMERIC(21, 10), [Setting] TEXT)");
        old.RunSql("INSERT INTO [Work] ([Val1]) VALUES ('BTC')");
        // Two jobs for the same worker, one per side.
        old.RunSql("INSERT INTO [Work_Job] VALUES (1, 0, 0.1, 'a'), (1, 1, 0.25, 'b')");

        MyProg.Start();

        // The added Birga column is 0 for rows that were already there.
        Assert.Equal(0, Convert.ToInt32(MyProg.sqlBot.GetDataTable("Select * From [Work]").Rows[0]["Birga"]));
        var jobs = MyProg.sqlBot.GetDataTable("Select * From [Work_Job] Order By Side");
        Assert.False(jobs.Columns.Contains("Trailing"));
        Assert.False(jobs.Columns.Contains("Setting"));
        // Trailing moves into Comission1 for side 0 and Comission2 for side 1; the other
        // commission is 0.
        Assert.Equal(new[] { 0.1m, 0m }, new[] { Convert.ToDecimal(jobs.Rows[0]["Comission1"]), Convert.ToDecimal(jobs.Rows[0]["Comission2"]) });
        Assert.Equal(new[] { 0m, 0.25m }, new[] { Convert.ToDecimal(jobs.Rows[1]["Comission1"]), Convert.ToDecimal(jobs.Rows[1]["Comission2"]) });
        // The temporary database used by the upgrade is removed afterwards.
        Assert.False(File.Exists(Path.Combine(Dir, "OrderTmp.mdb")));
    }

    [Fact]
    public void AServiceThatDoesNotAnswerGivesItsError()
    {
        var rp = new GetParam<Responce>("http://127.0.0.1:5199/XComBot/", "GetBot/1");
        Assert.False(rp.DownloadOk);
        Assert.NotEqual("", rp.Error);
    }

    [Fact]
    public void TheBotServiceReportsItsConnectionAndUrl()
    {
        Assert.Equal("http://server.example:5123/XComBot/", XCoinBotSrv.Srv.CurrentUrl());
        Assert.True(XCoinBotSrv.Srv.LastConnect());
    }

    [Fact]
    public void AServiceFoundDownIsTestedAgainAfterTheDelay()
    {
        int tests = 0;
        // The check fails on its first call and succeeds from the second on.
        var srv = new ServiceContainer("http://127.0.0.1", "5123/XComBot", true, "test", a => ++tests > 1);
        Assert.False(srv.Connect);
        srv.StartCheck(100);
        // Polls for up to 5 seconds while the check repeats every 100 ms.
        for (int i = 0; i < 50 && !srv.Connect; i++)
            Thread.Sleep(100);
        Assert.True(srv.Connect);
    }

    [Fact]
    public void SignalRConnectsToTheHubWithTheInfoAndItsHubDeliversACommand()
    {
        var info = new SerializableDictionary<string, string>();
        info.SetParameter("idBot", "1234567890");
        info.SetParameter("externalip", HelperLan.GetExternalIp());
        var connected = new ManualResetEventSlim();
        var signalR = new SignalR(info);
        // Connection is read from the state text, which holds "new: Connected".
        signalR.ConnectionStateChanged += (o, s) => { if (s.Contains("new: Connected")) connected.Set(); };
        Assert.True(connected.Wait(20000));

        // The Guid makes the text unique, so the log match belongs to this run.
        var text = "Профит " + Guid.NewGuid();
        var command = new SerializableDictionary<string, string> { { "CommandForServer", "SendTelegram" }, { "TextTelegram", text } };
        signalR.Hub.RunToServer_HUB(command);

        var log = File.ReadAllText(Path.Combine(Dir, "StandInServer.log"));
        Assert.Contains("idBot=1234567890 externalip=127.0.0.1", log);
        Assert.Contains("CommandForServer: SendTelegram", log);
        Assert.Contains("TextTelegram: " + text, log);
    }
}
