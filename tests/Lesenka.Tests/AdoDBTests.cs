/*
 * Checks SQL.AdoDB on a fresh copy of the Clear/Order.mdb database through the Jet OLE DB
 * provider. One test writes a Work_Job row with typed parameters and reads it back with the casts
 * callers use. The other runs queries on a missing table and expects a false result, the error
 * text and the given defaults rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Lesenka.Bot;
using Xunit;

public class AdoDBTests
{
    private static SQL.AdoDB OpenCopyOfClearOrder()
    {
        // Each test gets its own copy under a new GUID name in the temp folder, so its inserts
        // never reach the shipped database or another test's copy.
        var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".mdb");
        File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Clear", "Order.mdb"), file);
        var db = new SQL.AdoDB();
        db.SetConnectionString("Provider=Microsoft.Jet.OlEDB.4.0;Data Source = " + file);
        return db;
    }

    [Fact]
    public void AnOrderRowComesBackWithTheTypesTheWorkerCastsTo()
    {
        var db = OpenCopyOfClearOrder();
        var time = new DateTime(2026, 1, 2, 3, 4, 5);
        // Bound by position as OleDb does: the names need not match the query's.
        Assert.True(db.RunSql("Insert Into [Work_Job] ([keyWork],[OrderId],[Side],[Status],[Level],[mode],[CreateTime],[Price]) VALUES (@keyWork,@OrderId,@Side,@Status,@Level,@mode,@CreateTime,@Price)",
            new Dictionary<string, object> { { "@KeyWork", 7 }, { "@OrderId", 5000000000L }, { "@Side", OrderSide.Sell }, { "@Status", OrderStatus.Filled }, { "@Level", -1 }, { "@mode", (byte)1 }, { "@CreateTime", time }, { "@Price", 0.00012345m } }), db.LastError());
        var row = db.GetDataTable("Select * From [Work_Job] Where keyWork = 7").Rows[0];
        // Side and Status come back as byte columns, so the enums are cast through byte; Level
        // comes back as int.
        Assert.Equal(OrderSide.Sell, (OrderSide)(byte)row["Side"]);
        Assert.Equal(OrderStatus.Filled, (OrderStatus)(byte)row["Status"]);
        Assert.Equal(-1, (int)row["Level"]);
        Assert.Equal(time, (DateTime)row["CreateTime"]);
        // 5000000000 is beyond the int range; Convert.ToInt64 accepts whichever numeric type the
        // column returns.
        Assert.Equal(5000000000L, Convert.ToInt64(row["OrderId"]));
        Assert.Equal(0.00012345m, Convert.ToDecimal(row["Price"]));
        // No row has keyWork 8, so SUM(1) yields no number, and GetScalarInt is expected to give
        // 0.
        Assert.Equal(0, db.GetScalarInt("Select SUM(1) From [Work_Job] Where keyWork = 8"));
    }

    [Fact]
    public void AFailingQueryReportsItsErrorAndGivesTheDefault()
    {
        var db = OpenCopyOfClearOrder();
        Assert.False(db.RunSql("Update [NoSuchTable] Set a = 1"));
        Assert.Contains("NoSuchTable", db.LastError());
        // The third argument is what GetScalarInt returns when the query fails, -5 here.
        Assert.Equal(-5, db.GetScalarInt("Select x From [NoSuchTable]", null, -5));
        Assert.Equal(0, db.GetDataTable("Select x From [NoSuchTable]").Rows.Count);
    }
}
