using System.Data.SqlClient;
using System.Threading;
using Xunit;

// SqlConnect against a SQL Server that can't be reached: nothing listens on the port.
public class SqlConnectTests
{
    /// <summary>
    /// Port 1 on the local host, where nothing listens.
    /// </summary>
    private static SqlConnect Down() => new SqlConnect("Data Source=127.0.0.1,1;Initial Catalog=Cafe;User ID=u;Password=p");

    [Fact]
    public void AQueryThatDoesNotWaitForTheServerReportsItsFailure()
    {
        var sql = Down();
        // -5 is the value given back when the query fails.
        Assert.Equal(-5, sql.GetScalar("Select 1", null, -5, false, 10, 1, true));
        Assert.True(sql.LastError);
    }

    [Fact]
    public void AQueryWithParametersGoesOnWaitingForTheServer()
    {
        var sql = Down();
        // This query never returns on its own, so it runs on a thread that can be aborted.
        var query = new Thread(() => sql.GetScalar("Select a From T Where b = @b", new[] { new SqlParameter("@b", 1) }, null, false));
        query.Start();
        Thread.Sleep(2000);
        // Still running after two seconds means it is still waiting for the server.
        Assert.True(query.IsAlive, sql.LastTextError);
        query.Abort();
    }
}
