/*
 * Plans a ladder of orders for one trading pair and the single counter order that would close it.
 * With strateg 0 each level sells Val1 at a price one step above the previous level. With strateg
 * 1 each level buys Val1 one step below. CalcQuantity turns the configured deposit into a level-0
 * quantity in Val1 units. CalcJob then builds the levels from that quantity, a start price and any
 * levels already filled, keeping running totals per currency. For each level it calls
 * CalcBackForProfit to price the counter order that closes all levels so far at the configured
 * profit, with GetComission supplying every fee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
 

namespace Lesenka.Bot
{
    public class CalcLesenka
    {
        /// <summary>
        /// One ladder level as built by CalcJob. sumVal1 and sumVal2 are running totals over this
        /// level and every earlier one. quantityBack and priceBack describe the counter order that
        /// closes all of them, and sumRoundVal is what that order's rounding leaves over. sumProfit
        /// is the gain after the counter order's fee: in Val1 for strateg 0 and in Val2 otherwise.
        /// </summary>
        public class Job
        {
            public int id { get; set; }
            public decimal quantity { get; set; }//докупить
            public decimal quantityBack { get; set; }//продать
            /// <summary>
            /// What this level's order yields in the other currency after its fee: Val2 for strateg
            /// 0, Val1 for strateg 1.
            /// </summary>
            public decimal quantityOther { get; set; }
            public decimal price { get; set; }//цена
            /// <summary>
            /// Display text "left / right" of this level's fees; coms2Txt holds the same for the
            /// counter order.
            /// </summary>
            public string coms1Txt { get; set; }
            public string coms2Txt { get; set; }
            public decimal comission1Left { get; set; }//с количество Ordre
            public decimal comission1Right { get; set; }//с количество Ordre
            public decimal comission2Left { get; set; }//с количество Ordre
            public decimal comission2Right { get; set; }//с количество Ordre
            public decimal priceBack { get; set; }//цена обратки
            public decimal sumVal1 { get; set; }//валюта1 сколько нужно всего
            public decimal sumVal2 { get; set; }//валюта2 сколько нужно всего
            public decimal sumProfit { get; set; }//выйграша 
            public decimal sumRoundVal { get; set; }
        }


        /// <summary>
        /// Turns setting.depositOrder, given in setting.depositOrderVal, into a level-0 quantity in
        /// Val1 units. BTC and the bot's USD name go through priceBtcUsdt, and also through
        /// priceVal1Btc when Val1 is neither. A Val2 deposit is divided by the level-0 price. Any
        /// other currency is taken as already being Val1. Any exception is passed to
        /// Dbg.SendLogExept and rethrown with its stack intact.
        /// </summary>
        public static void CalcQuantity(SettingWork setting, SettingKomsa sk, decimal priceBtcUsdt, decimal priceVal1Btc, decimal priceVal1Val2, IBot bot, out decimal quantity)
        {
            Dbg dbg = new Dbg(setting, priceBtcUsdt, priceVal1Btc, priceVal1Val2);
            quantity = 0;
            try
            {
                decimal depositBtc = 0, depositUsd = 0;
                decimal depositOrder = setting.depositOrder;
                if ((setting.depositOrderVal == "BTC") | (setting.depositOrderVal == bot.GetNameUSD()))
                {
                    if (setting.depositOrderVal == "BTC")
                    {
                        depositBtc = depositOrder;
                        depositUsd = depositBtc * priceBtcUsdt;
                    }
                    else
                    {
                        depositUsd = depositOrder;
                        depositBtc = depositUsd / priceBtcUsdt;
                    }

                    // Example: a deposit of 100 USD at priceBtcUsdt 50000 is 0.002 BTC; with Val1
                    // neither USD nor BTC and priceVal1Btc 0.0001, the quantity is 20.
                    if (setting.Val1 == bot.GetNameUSD())
                        quantity = depositUsd;
                    else
                    if (setting.Val1 == "BTC")
                        quantity = depositBtc;
                    else
                        quantity = depositBtc / priceVal1Btc;
                }
                else
                {
                    if (setting.depositOrderVal == setting.Val2)
                    {
                        // Applies the same firstStep shift CalcJob uses for level 0 with no
                        // history, so the quantity matches the price that level will get. Example:
                        // strateg 0, firstStep 1, price 200 gives 202, and a deposit of 404 gives
                        // quantity 2.
                        priceVal1Val2 *= 1 + (setting.strateg == 0 ? 1 : (-1)) * setting.firstStep / 100;

                        depositOrder = depositOrder / priceVal1Val2;
                    }

                    quantity = depositOrder;
                }
            }
            catch (Exception ex)
            {
                dbg.SendLogExept(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a new SettingKomsa in which every fee equal to -1 becomes comission and every
        /// other fee is kept. sk itself is left unchanged.
        /// </summary>
        public static SettingKomsa ConvertSettingKomsa(SettingKomsa sk, decimal comission)
        {
            return new SettingKomsa
            {
                Sell1 = sk.Sell1 == -1 ? comission : sk.Sell1,
                Sell2 = sk.Sell2 == -1 ? comission : sk.Sell2,
                Buy1 = sk.Buy1 == -1 ? comission : sk.Buy1,
                Buy2 = sk.Buy2 == -1 ? comission : sk.Buy2,
            };
        }

        /// <summary>
        /// Fee as a percentage of the traded amount. It is in Val1 units (quantity) when
        /// firstValute is true, and in Val2 units (quantity × price) otherwise. Buy uses Buy1 and
        /// Buy2; any other side uses Sell1 and Sell2. Example: Sell2 0.1, quantity 2, price 50
        /// gives 0.1. A price of 0 makes the Val2 fee 0.
        /// </summary>
        public static decimal GetComission(decimal quantity,decimal price, OrderSide side, SettingKomsa setting, bool firstValute)
        {
            if (side == OrderSide.Buy)
            {
                if (firstValute)
                {
                    return setting.Buy1/100 * quantity;
                }
                else
                {
                    return setting.Buy2/100 * quantity * price;
                }
            }
            else
            {
                if (firstValute)
                {
                    return setting.Sell1/100 * quantity;
                }
                else
                {
                    return setting.Sell2/100 * quantity * price;
                }
            }
        }

        //априори знаем на каком уровне остановиться
        public static void CalcJob(SettingWork setting, SettingKomsa sk, decimal firstQuantity,decimal firstPrice, int levelMax,  List<Worker.JobCalc> historyJob,decimal korrDepo, out List<Job> listJob, out bool flEnd)
        { 
            // Builds levels until one of three limits: levelMax (-1 means no bound), level 200, or
            // the deposit limit. Each level's price and quantity derive from the previous level,
            // and its running totals feed CalcBackForProfit. flEnd is set only when the deposit
            // limit stops a ladder whose levelMax is bounded. Any exception goes to
            // Dbg.SendLogExept and is rethrown.
            Dbg dbg = new Dbg(setting, firstQuantity, firstPrice, levelMax,  historyJob, korrDepo);
            listJob=new List<Job>() ;
            flEnd = false;
            try
            {
                int i = 0;
                // There are three starts. With no history, level 0 is firstPrice shifted by
                // firstStep. If history begins at level 0, that entry's price is reused unshifted,
                // and its quantity too when firstQuantity is 0. If history begins higher, all of
                // it is folded into one summary job and the loop resumes at the next level.
                if (historyJob == null||historyJob.Count==0)
                    firstPrice *= 1 + (setting.strateg == 0 ? 1 : (-1)) * setting.firstStep / 100;
                else
                    if (historyJob[0].Level == 0)
                {
                    firstPrice = historyJob[0].Price;
                    if (firstQuantity == 0) firstQuantity = historyJob[0].Quantity;
                }
                else
                {
                    // Summary of filled levels. historyJob[0] supplies the price and quantity that
                    // the next level is derived from, while the sums run over every history entry.
                    Job job = new Job();
                    job.price = historyJob[0].Price;
                    job.quantity = historyJob[0].Quantity;
                    if (setting.strateg == 0)
                    {
                        job.comission1Left = GetComission(job.quantity, job.price, OrderSide.Sell, sk, true);
                        job.comission1Right = GetComission(job.quantity, job.price, OrderSide.Sell, sk, false);
                        job.coms1Txt = string.Format("{0} / {1}", HelperType.ToStringTrim(job.comission1Left), HelperType.ToStringTrim(job.comission1Right));
                        // Val1 sold and Val2 received, each less its own sell fee, summed over all
                        // history entries.
                        job.sumVal1 = historyJob.Sum(x => x.Quantity - GetComission(x.Quantity, x.Price, OrderSide.Sell, sk, true));
                        job.sumVal2 = historyJob.Sum(x => x.Quantity * x.Price - GetComission(x.Quantity, x.Price, OrderSide.Sell, sk, false));
                        job.quantityOther = job.quantity * job.price - job.comission1Right;
                        decimal quantityBack;
                        decimal priceBack;
                        bool testMinNotional;
                        CalcBackForProfit(setting,  sk, job.sumVal1, job.sumVal2,  out quantityBack,out priceBack, out testMinNotional);
                        job.priceBack = priceBack;
                        job.quantityBack = quantityBack;
                        job.sumRoundVal = job.sumVal2 - job.priceBack * job.quantityBack;
                        job.comission2Left = GetComission(job.quantityBack, 0, OrderSide.Buy, sk, true);
                        job.comission2Right = GetComission(job.quantityBack, 0, OrderSide.Buy, sk, false);
                        job.sumProfit = job.quantityBack - job.comission2Left - job.sumVal1;
                    }
                    else
                        if (setting.strateg == 1)
                    {
                        // For buying, sumVal2 is the gross Val2 spent and sumVal1 is the Val1
                        // received less the Val1 buy fee.
                        job.sumVal2 = historyJob.Sum(x => x.Quantity * x.Price);
                        job.sumVal1 = historyJob.Sum(x => x.Quantity - GetComission(x.Quantity, 0, OrderSide.Buy, sk, true));
                        job.comission1Left = GetComission(job.quantity, job.price, OrderSide.Buy, sk, true);
                        job.comission1Right = GetComission(job.quantity, job.price, OrderSide.Buy, sk, false);
                        job.coms1Txt = string.Format("{0} / {1}", HelperType.ToStringTrim(job.comission1Left), HelperType.ToStringTrim(job.comission1Right));
                        job.quantityOther = job.quantity - job.comission1Left;
                        decimal quantityBack;
                        decimal priceBack;
                        bool testMinNotional;
                        CalcBackForProfit(setting, sk, job.sumVal1, job.sumVal2, out quantityBack, out priceBack, out testMinNotional);
                        job.priceBack = priceBack;
                        job.quantityBack = quantityBack;
                        job.sumRoundVal = job.sumVal1 - job.quantityBack;
                        job.comission2Left = GetComission(job.quantityBack, job.priceBack, OrderSide.Sell, sk, true);
                        job.comission2Right = GetComission(job.quantityBack, job.priceBack, OrderSide.Sell, sk, false);
                        job.sumProfit = job.priceBack * job.quantityBack - job.comission2Right - job.sumVal2;
                    }
                    // The id and the next loop index come from historyJob[0].Level, so new levels
                    // continue its numbering.
                    job.id = historyJob[0].Level;
                    listJob.Add(job);
                    i = historyJob[0].Level + 1;
                }



                // With levelMax -1 the loop ends only at level 200 or at the deposit limit.
                while (i <= levelMax|levelMax==-1)
                {
                    Job job = new Job();
                    job.id = i;
                    // No level from 200 on is built; the job just created is dropped.
                    if (i >=200)
                    {
                       break;
                    }


                    // For level 0, prew stays an empty Job, so its zero sums start the running
                    // totals.
                    Job prew = new Job();
                    if (i == 0)
                    {
                        // Level 0 is only rounded to tick and lot step by the static GetCorrect,
                        // without the min/max clamp of GetCorrectPrice and GetCorrectQuantity.
                        job.price = SettingSymbolExchange.GetCorrect( firstPrice, setting.SVal.PriceFilter.TickSize);
                        job.quantity = SettingSymbolExchange.GetCorrect( firstQuantity,setting.SVal.LotSizeFilter.StepSize);
                    }
                    else
                    {
                        prew = listJob[listJob.Count - 1];
                        // The step widens by plusStep per level. Example: orderStep 1 and plusStep
                        // 0.5 give +1% at level 1, +1.5% at level 2 and +2% at level 3; strateg 1
                        // subtracts these instead. A level-0 price of 100 becomes 101 at level 1.
                        job.price = prew.price*(1+(setting.strateg == 0 ? 1 : (-1)) * (setting.orderStep + setting.plusStep * (job.id - 1)) / 100);
                        job.price = setting.SVal.GetCorrectPrice(job.price);
                        // The quantity grows geometrically. Example: martingale 10 turns 1 into
                        // 1.1 and then 1.21, each before lot-step rounding.
                        job.quantity =  setting.SVal.GetCorrectQuantity(prew.quantity * (1 + setting.martingale / 100));


                    }
                    if (setting.strateg == 0)
                    {
                        job.comission1Left = GetComission(job.quantity, job.price, OrderSide.Sell, sk, true);
                        job.comission1Right = GetComission(job.quantity, job.price, OrderSide.Sell, sk, false);
                        job.coms1Txt = string.Format("{0} / {1}", HelperType.ToStringTrim(job.comission1Left), HelperType.ToStringTrim(job.comission1Right));
                        // Running total of Val1 sold, each level less its Val1 sell fee.
                        job.sumVal1 = job.quantity - job.comission1Left + prew.sumVal1;

                    }
                    else
                    {
                        // These fees get price 0, so comission1Right is 0 and sumVal2 below adds
                        // the full quantity × price.
                        job.comission1Left = GetComission(job.quantity, 0, OrderSide.Buy, sk, true);
                        job.comission1Right = GetComission(job.quantity, 0, OrderSide.Buy, sk, false);
                        job.coms1Txt = string.Format("{0} / {1}", HelperType.ToStringTrim(job.comission1Left), HelperType.ToStringTrim(job.comission1Right));
                        job.sumVal2 = job.quantity * job.price - job.comission1Right + prew.sumVal2;
                    }

                    // The level whose running total of the spent currency exceeds limitDeposit +
                    // korrDepo is not added; that currency is Val1 for strateg 0 and Val2
                    // otherwise. Example: limit 100, korrDepo 0 and totals of 60 then 120 keep
                    // only the first level.
                    if ((setting.strateg == 0 ? job.sumVal1 : job.sumVal2) > setting.limitDeposit+ korrDepo)
                    {

                        if (levelMax != -1)
                            flEnd = true;
                        break;
                    }
                    if (setting.strateg == 0)
                    {
                        // Val2 received for this level after its Val2 sell fee, added to the
                        // running Val2 total.
                        job.quantityOther = job.quantity * job.price - job.comission1Right;
                        job.sumVal2 = job.quantityOther + prew.sumVal2;
                        decimal quantityBack;
                        decimal priceBack;
                        bool testMinNotional;
                        CalcBackForProfit(setting, sk, job.sumVal1, job.sumVal2, out quantityBack, out priceBack, out testMinNotional);
                        job.priceBack = priceBack;
                        job.quantityBack = quantityBack;
                         

                         
                        // Val2 left after buying back quantityBack at priceBack. The price loop in
                        // CalcBackForProfit keeps that cost at or below sumVal2.
                        job.sumRoundVal = job.sumVal2 - job.priceBack * job.quantityBack;
                        job.comission2Left = GetComission(job.quantityBack, 0, OrderSide.Buy, sk, true);
                        job.comission2Right = GetComission(job.quantityBack, 0, OrderSide.Buy, sk, false);
                        job.coms2Txt = string.Format("{0} / {1}", HelperType.ToStringTrim(job.comission2Left), HelperType.ToStringTrim(job.comission2Right));
                        // Profit in Val1: the Val1 bought back less its buy fee, minus all Val1
                        // sold.
                        job.sumProfit = job.quantityBack - job.comission2Left - job.sumVal1;

                    }
                    else
                        if (setting.strateg == 1)
                        {
                            // Val1 received for this level after its Val1 buy fee, added to the
                            // running Val1 total.
                            job.quantityOther = job.quantity - job.comission1Left;
                            job.sumVal1 = job.quantityOther + prew.sumVal1;
                            decimal quantityBack;
                            decimal priceBack;
                            bool testMinNotional;
                            CalcBackForProfit(setting, sk, job.sumVal1, job.sumVal2, out quantityBack, out priceBack, out testMinNotional);
                            job.priceBack = priceBack;
                            job.quantityBack = quantityBack;
                           


                            // Val1 held but not sold back, because quantityBack is kept at or
                            // below sumVal1 on the lot step.
                            job.sumRoundVal = job.sumVal1 - job.quantityBack;
                            job.comission2Left = GetComission(job.quantityBack, job.priceBack, OrderSide.Sell, sk, true);
                            job.comission2Right = GetComission(job.quantityBack, job.priceBack, OrderSide.Sell, sk, false);
                            job.coms2Txt = string.Format("{0} / {1}", HelperType.ToStringTrim(job.comission2Left), HelperType.ToStringTrim(job.comission2Right));
                            // Profit in Val2: proceeds of the counter sale less its Val2 fee,
                            // minus all Val2 spent.
                            job.sumProfit = job.priceBack * job.quantityBack - job.comission2Right - job.sumVal2;

                        }


                    i++;

                    listJob.Add(job);
                }

                // An empty ladder is an error, for example when level 0 already exceeds the
                // deposit limit.
                if (listJob.Count == 0)
                    throw new Exception("Нехватает данных для создания лесенки (Возможно нужно увеличить депозит) !!!");
            }
            catch (Exception ex)
            {
                dbg.SendLogExept(ex);
                throw;
            }

        }

        /// <summary>
        /// Finds the one counter order that closes every level so far. With strateg 0 it buys back
        /// at least sumVal1 plus profit and Buy1 percent, at the highest tick price whose cost fits
        /// in sumVal2. Otherwise it sells at most sumVal1 at the lowest tick price whose proceeds
        /// reach sumVal2 plus profit and Sell2 percent. Loops move one step or tick at a time and
        /// throw on leaving the filter range.
        /// </summary>
        public static void CalcBackForProfit(SettingWork setting, SettingKomsa sk, decimal sumVal1, decimal sumVal2, out decimal quantityBack, out decimal priceBack,out bool testMinNotional)
        {
            if (setting.strateg == 0)
            {
                var minQuantityBack = sumVal1 * (1 + (setting.profit + sk.Buy1) / 100);
                quantityBack = setting.SVal.GetCorrectQuantity(minQuantityBack);
                // Rounding can land below the target, so step up. Example: sumVal1 1, profit 1 and
                // Buy1 0.1 give 1.011; a step of 0.01 rounds that to 1.01, and the loop raises it
                // to 1.02.
                while (minQuantityBack>quantityBack)
                { quantityBack = quantityBack + setting.SVal.LotSizeFilter.StepSize;
                    if (quantityBack > setting.SVal.LotSizeFilter.MaxQuantity)
                        throw new Exception("quantityBack > setting.SVal.LotSizeFilter.MaxQuantity (void CalcProfit)");
                }
                priceBack = setting.SVal.GetCorrectPrice(sumVal2 / quantityBack);
                // Continuing the example: sumVal2 100 / 1.02 rounds to 98.04, which costs
                // 100.0008, so one tick down gives 98.03, costing 99.9906.
                while (priceBack * quantityBack> sumVal2)
                {
                    priceBack = priceBack- setting.SVal.PriceFilter.TickSize;
                    if (priceBack < setting.SVal.PriceFilter.MinPrice)
                        throw new Exception("priceBack < setting.SVal.PriceFilter.MinPrice (void CalcProfit)");
                }
            }
            else
            {
                quantityBack = setting.SVal.GetCorrectQuantity(sumVal1);
                // A round-up would sell more Val1 than was received, so it is undone one step at a
                // time.
                while (quantityBack > sumVal1)
                {
                    quantityBack = quantityBack - setting.SVal.LotSizeFilter.StepSize;
                    if (quantityBack< setting.SVal.LotSizeFilter.MinQuantity)
                        throw new Exception("quantityBack < setting.SVal.LotSizeFilter.MinQuantity (void CalcProfit)");
                }
                var minProceeds = sumVal2 * (1 + (setting.profit + sk.Sell2) / 100);
                priceBack = setting.SVal.GetCorrectPrice(minProceeds/ quantityBack);
                // A round-down of the price is undone one tick at a time until the proceeds reach
                // minProceeds.
                while (minProceeds> priceBack * quantityBack)
                {
                    priceBack = priceBack + setting.SVal.PriceFilter.TickSize;
                    if (priceBack > setting.SVal.PriceFilter.MaxPrice)
                        throw new Exception("priceBack > setting.SVal.PriceFilter.MaxPrice (void CalcProfit)");
                }
            }
            priceBack = setting.SVal.GetCorrectPrice(priceBack);
            quantityBack = setting.SVal.GetCorrectQuantity(quantityBack);
            // testMinNotional is false when the final price × quantity is below MinNotional.
            if (quantityBack * priceBack < setting.SVal.MinNotionalFilter.MinNotional)
            {
                 testMinNotional = false;
            }
            else
                testMinNotional = true;
        }

    }
}
