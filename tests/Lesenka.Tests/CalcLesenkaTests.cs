/*
 * Checks CalcLesenka.CalcJob on a fixed ETH/USDT setting under ru-RU. It covers the prices,
 * quantities and totals of a fresh ladder, the cut flag when the deposit stops a longer ladder, a
 * ladder resumed from filled levels matching the fresh one, and refusal when the first order alone
 * is over limitDeposit.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using Lesenka.Bot;
using Xunit;

public class CalcLesenkaTests
{
    private static SettingWork Setting()
    {
        // Quantity steps of 0.001 and a price tick of 0.01 give the rounding that the expected
        // numbers depend on.
        var s = new SettingWork { Val1 = "ETH", Val2 = "USDT", strateg = 1, firstStep = 1, orderStep = 1, plusStep = 0.5m, martingale = 50, profit = 1, limitDeposit = 1000 };
        s.SVal.LotSizeFilter.StepSize = 0.001m;
        s.SVal.LotSizeFilter.MinQuantity = 0.001m;
        s.SVal.PriceFilter.TickSize = 0.01m;
        return s;
    }

    public CalcLesenkaTests()
    {
        Thread.CurrentThread.CurrentCulture = CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("ru-RU");
    }

    [Fact]
    public void TheLadderStepsDownWithGrowingStepsAndQuantitiesUntilTheDepositLimit()
    {
        CalcLesenka.CalcJob(Setting(), new SettingKomsa(), 1, 100, -1, null, 0, out var jobs, out var cut);
        // The expected prices fit steps of 1 %, 1 %, 1.5 % and 2 % rounded to the tick: for
        // example, 98.01 × 0.985 = 96.53985 gives 96.54. Each quantity is 1.5 times the one before
        // (martingale 50).
        Assert.Equal(new[] { 99m, 98.01m, 96.54m, 94.61m }, jobs.Select(j => j.price));
        Assert.Equal(new[] { 1m, 1.5m, 2.25m, 3.375m }, jobs.Select(j => j.quantity));
        // 99×1 + 98.01×1.5 + 96.54×2.25 + 94.61×3.375 = 782.53875. A fifth level of 5.0625 would
        // take the total past the 1000 limit.
        Assert.Equal(782.53875m, jobs.Last().sumVal2);
        // The sell-back of all four levels: the whole quantity for at least the spend plus 1 %.
        Assert.Equal(8.125m, jobs.Last().quantityBack);
        // 8.125 is the sum of the four quantities. 782.53875 × 1.01 / 8.125 ≈ 97.2756, which goes
        // up to the tick as 97.28.
        Assert.Equal(97.28m, jobs.Last().priceBack);
        Assert.False(cut);

        // Asking for five levels still yields four because of the deposit limit, so cut is
        // expected to be true, whereas the call with -1 left it false.
        CalcLesenka.CalcJob(Setting(), new SettingKomsa(), 1, 100, 5, null, 0, out jobs, out cut);
        Assert.Equal(4, jobs.Count);
        Assert.True(cut);
    }

    [Fact]
    public void ALadderResumedFromItsFilledLevelsCountsTheirSellFeesAsTheFreshLadderDoes()
    {
        var s = Setting();
        s.strateg = 0;
        var sk = new SettingKomsa { Sell1 = 0.1m };
        CalcLesenka.CalcJob(s, sk, 1, 100, 3, null, 0, out var fresh, out _);
        // The worker hands the filled levels, the highest first.
        var filled = fresh.Take(2).Reverse().Select(j => new Worker.JobCalc { Level = j.id, Price = j.price, Quantity = j.quantity }).ToList();
        CalcLesenka.CalcJob(s, sk, 0, 0, 3, filled, 0, out var resumed, out _);
        // The resumed ladder is expected to equal fresh levels 2 and 3, so its first entry is the
        // second filled level, and it carries the same sell-back quantity.
        Assert.Equal(fresh.Skip(1).Select(j => j.sumVal1), resumed.Select(j => j.sumVal1));
        Assert.Equal(fresh[1].quantityBack, resumed[0].quantityBack);
    }

    [Fact]
    public void ALadderWhoseFirstOrderIsOverTheLimitIsRefused()
    {
        var s = Setting();
        // The first order alone costs 99 × 1 = 99, which is more than 50.
        s.limitDeposit = 50;
        Assert.ThrowsAny<System.Exception>(() => CalcLesenka.CalcJob(s, new SettingKomsa(), 1, 100, -1, null, 0, out _, out _));
    }
}
