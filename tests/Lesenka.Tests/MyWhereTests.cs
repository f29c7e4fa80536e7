using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Windows.Forms;
using Lesenka;
using Xunit;

public class MyWhereTests
{
    private readonly MyWhere _where = new MyWhere();
    private readonly TextBox _name = new TextBox { Text = "BTC" };
    private readonly TextBox _count = new TextBox();
    private readonly CheckBox _active = new CheckBox { Checked = true };

    public MyWhereTests()
    {
        // Named "birga" so it can later be switched off by that name.
        _where.AddWhere(true, "Birga = @birga", new[] { new SqlParameter("@birga", SqlDbType.Int) { Value = 1 } }, "birga");
        // One filter over two controls: the values go to @name and @cnt in that order.
        _where.AddWhereCtrl("Name = @name AND Cnt > @cnt", MyWhere.CreateWhereCtrlSub(new object[] { _name, _count },
            new[] { "@name", "@cnt" }, null, new[] { "System.String", "System.Int32" }), true);
        _where.AddWhereCtrl("Active = @act", MyWhere.CreateWhereCtrlSub(new object[] { _active },
            new[] { "@act" }, null, new[] { "System.Boolean" }), true, "active");
    }

    [Fact]
    public void TheWhereTextAndItsParametersComeFromTheControls()
    {
        _where.CreateWhereAndParameters(out var where, out var par);
        // Filters are joined with " And " in the order they were added.
        Assert.Equal("Birga = @birga And Name = @name AND Cnt > @cnt And Active = @act", where);
        // An empty Int32 box is sent as 0.
        Assert.Equal(new object[] { 1, "BTC", 0, true }, par.Select(p => p.Value));
        // A Boolean control is sent as Bit.
        Assert.Equal(SqlDbType.Bit, par[3].SqlDbType);

        // A filter given again by name with enabled false drops out of the text and the
        // parameters.
        _where.AddWhereCtrl(null, null, false, "active");
        _where.AddWhere(false, null, null, "birga");
        _name.Text = "ETH";
        _where.CreateWhereAndParameters(out where, out par);
        // With the first filters off, the remaining text keeps a leading space.
        Assert.Equal(" Name = @name AND Cnt > @cnt", where);
        Assert.Equal(new object[] { "ETH", 0 }, par.Select(p => p.Value));

        // A text filter on a combo with nothing selected is sent as an empty text: SqlClient takes null for a missing parameter.
        _where.AddWhereCtrl("Pair = @pair", MyWhere.CreateWhereCtrlSub(new object[] { new ComboBox() }, new[] { "@pair" }, null, new[] { "System.String" }), true);
        _where.CreateWhereAndParameters(out where, out par);
        // Index 2, since @name and @cnt come before @pair.
        Assert.Equal("", par[2].Value);
    }

    [Fact]
    public void AChangedControlAsksForTheListAgainUnlessTaggedNotEvent()
    {
        int changes = 0;
        _where.ChangeWhere += (s, e) => changes++;
        _name.Text = "ETH";
        _active.Checked = false;
        // The tag is set before the change, so that change raises no ChangeWhere.
        _count.Tag = "NotEvent";
        _count.Text = "5";
        // Only the name box and the checkbox counted.
        Assert.Equal(2, changes);

        // The filter given again under its name with another box listens to that box alone.
        var other = new CheckBox();
        _where.AddWhereCtrl("Active = @act", MyWhere.CreateWhereCtrlSub(new object[] { other },
            new[] { "@act" }, null, new[] { "System.Boolean" }), true, "active");
        _active.Checked = true;
        Assert.Equal(2, changes);
        other.Checked = true;
        Assert.Equal(3, changes);
    }
}
