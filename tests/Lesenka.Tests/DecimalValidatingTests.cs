/*
 * Checks DecimalValidating on KeyBox under ru-RU. A box gets the "decimal" tag unless it already
 * has one, takes an arithmetic expression, has it evaluated on Validating, and an empty box
 * becomes 0.
 */
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using Lesenka;
using Xunit;

public class DecimalValidatingTests
{
    public DecimalValidatingTests()
    {
        Thread.CurrentThread.CurrentCulture = new CultureInfo("ru-RU");
    }

    [Fact]
    public void ABoxTakesAnExpressionAndKeepsItsValue()
    {
        var box = new KeyBox();
        new DecimalValidating(box);
        Assert.Equal("decimal", box.Tag);
        // The typed dot becomes a comma and " руб" is refused; 1,5*2+0,25 evaluates to 3,25.
        Assert.Equal("1,5*2+0,25", box.Type("1.5*2+0,25 руб"));
        Assert.True(box.Validate());
        Assert.Equal("3,25", box.Text);
    }

    [Fact]
    public void AnEmptyBoxBecomesZero()
    {
        var box = new KeyBox { Tag = "price" };
        new DecimalValidating(new TextBox[] { box });
        Assert.True(box.Validate());
        Assert.Equal("0", box.Text);
        Assert.Equal("price", box.Tag);
    }
}
