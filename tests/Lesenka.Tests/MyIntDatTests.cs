/*
 * Tests drive the MyIntDat date-interval control through its context menu and date pickers. The
 * host form's name, FrmIntDatTest, is part of the control's stored-setting file, which the
 * constructor deletes so every test is a first start. NormaStart is set to 08:00 today before
 * Start. Choose clicks a menu item by its exact text and returns ToString, the period text the
 * assertions compare.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using MyLib;
using Xunit;

public class MyIntDatTests : IDisposable
{
    /// <summary>
    /// The form's name must match the file name deleted in the constructor.
    /// </summary>
    private readonly Form _form = new Form { Name = "FrmIntDatTest" };
    private readonly MyIntDat _intDat = new MyIntDat();

    public MyIntDatTests()
    {
        // A first start: no stored interval.
        File.Delete(Path.Combine(Application.StartupPath, "Tmp", "MyIntDatSettingFrmIntDatTest.xml"));
        _form.Controls.Add(_intDat);
        _form.Show();
        // The shift starts at 08:00.
        MyIntDat.NormaStart = DateTime.Today.AddHours(8);
        // Start runs after the control sits on a shown form and NormaStart is set.
        _intDat.Start();
    }

    public void Dispose() => _form.Dispose();

    private string Choose(string item)
    {
        _intDat.ContextMenuStrip.Items.OfType<ToolStripMenuItem>().Single(i => i.Text == item).PerformClick();
        return _intDat.ToString();
    }

    private static string Period(DateTime from, DateTime to) => $"с {from:dd.MM.yyyy} 00:00:00 по {to:dd.MM.yyyy} 23:59:59";

    [Fact]
    public void EachMenuItemShowsItsPeriod()
    {
        var today = DateTime.Today;
        // The first start shows today, midnight to midnight.
        Assert.Equal($"с {today:dd.MM.yyyy} 00:00:00 по {today.AddDays(1):dd.MM.yyyy} 00:00:00", _intDat.ToString());
        // This is the days back to Monday: Wednesday (3) gives (3 + 6) % 7 = 2, and Sunday (0)
        // gives 6.
        var monday = today.AddDays(-(((int)today.DayOfWeek + 6) % 7));
        Assert.Equal(Period(monday, monday.AddDays(6)), Choose("Показать текущую неделю"));
        var month = new DateTime(today.Year, today.Month, 1);
        // Last month runs from the first of the previous month to the day before the first of this
        // one.
        Assert.Equal(Period(month.AddMonths(-1), month.AddDays(-1)), Choose("Показать прошлый месяц"));
        Assert.Equal(Period(today.AddDays(-1), today.AddDays(-1)), Choose("Показать вчерашний день"));

        _intDat.EnabledInterval = false;
        // With the interval off, CreateBetween returns an always-true SQL condition, and ToString
        // shows only the start.
        Assert.Equal("(1=1)", _intDat.CreateBetween("CreateTime"));
        Assert.Equal($"{today.AddDays(-1):dd.MM.yyyy} 00:00:00", _intDat.ToString());
    }

    [Fact]
    public void AFrozenIntervalMovesBothEndsAndAnEndNeverPassesTheOther()
    {
        // GetCtrl(1) and GetCtrl(2) are cast to the start and end pickers.
        var start = (DateTimePicker)_intDat.GetCtrl(1);
        var end = (DateTimePicker)_intDat.GetCtrl(2);
        Choose("Показать текущую неделю");
        var week = (start.Value, end.Value);

        Choose("Заморозить / разморозить интервал");
        // While frozen, moving the start two days moves the end two days as well.
        start.Value = week.Item1.AddDays(2);
        Assert.Equal(week.Item2.AddDays(2), end.Value);

        Choose("Заморозить / разморозить интервал");
        // Unfrozen, a start set past the end pulls the end along to the same value.
        start.Value = end.Value.AddDays(1);
        Assert.Equal(start.Value, end.Value);
    }

    [Fact]
    public void TheShiftCorrectionMovesTheRangeAndKeepsItsLength()
    {
        var today = DateTime.Today;
        // The 08:00 shift start moves both ends by eight hours and keeps the 24-hour length.
        Assert.Equal($"с {today:dd.MM.yyyy} 08:00:00 по {today.AddDays(1):dd.MM.yyyy} 08:00:00", Choose("Корректировать на начало смены"));
    }
}
