using System;
using System.Globalization;
using System.Threading;
using Lesenka.Bot;
using Xunit;

public class SettingBotTests
{
    public SettingBotTests()
    {
        // The rounding (SettingSymbolExchange.GetCorrect*) trims with the comma of the users' Russian culture.
        Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
    }

    [Fact]
    public void QuantityAndPriceAreRoundedToTheStepAndKeptInsideTheFilter()
    {
        var s = new SettingSymbolExchange();
        s.LotSizeFilter.StepSize = 0.001m;
        s.LotSizeFilter.MinQuantity = 0.01m;
        s.PriceFilter.TickSize = 0.10m;
        s.PriceFilter.MaxPrice = 1000;
        // Rounded to the nearest step, not cut: 1.23456 becomes 1.235.
        Assert.Equal(1.235m, s.GetCorrectQuantity(1.23456m));
        // A quantity below MinQuantity is raised to it.
        Assert.Equal(0.01m, s.GetCorrectQuantity(0.0004m));
        // 123.456 at a tick of 0.10 becomes 123.5.
        Assert.Equal(123.5m, s.GetCorrectPrice(123.456m));
        // A price above MaxPrice is cut down to it.
        Assert.Equal(1000m, s.GetCorrectPrice(5000m));
    }

    [Fact]
    public void AStepOfOneRoundsToWholeNumbers()
    {
        var s = new SettingSymbolExchange();
        s.LotSizeFilter.StepSize = 1m;
        // Trailing zeros in the tick still count as a step of one.
        s.PriceFilter.TickSize = 1.00000000m;
        Assert.Equal(3m, s.GetCorrectQuantity(3.4m));
        Assert.Equal(57m, s.GetCorrectPrice(56.7m));
        // 1.6 goes to the nearer whole number, 2.
        Assert.Equal(2m, SettingSymbolExchange.GetCorrect(1.6m, 1m));
    }

    [Fact]
    public void SettingsAreCopiedFromAnotherSettingWithTheirComputedNames()
    {
        var copy = SettingWork.FromObject(new SettingWork { Val1 = "ETH", Val2 = "BTC", profit = 1.5m });
        // The description is built from Val1 and Val2 as "ETHBTC up ETH".
        Assert.Equal("ETHBTC up ETH", copy.Description);
        Assert.Equal(1.5m, copy.profit);
    }

    [Fact]
    public void AStepThatIsNotAPowerOfTenIsRefused()
    {
        // Assert.Throws wants exactly Exception, not a subtype.
        Assert.Throws<Exception>(() => SettingSymbolExchange.GetCorrect(1.23m, 0.05m));
    }
}
