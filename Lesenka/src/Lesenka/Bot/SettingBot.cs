/*
 * Holds the configuration of one ladder job and the exchange trading rules for its symbol.
 * SettingWork carries the pair, the direction in strateg, the step, deposit and profit
 * percentages, and a SettingSymbolExchange. The ladder calculation rounds prices and quantities
 * through that exchange object's lot, price and notional filters. SWC is a smaller set of the
 * numeric parameters with a compact ToString. Both SettingWork and SWC can be filled from any
 * object with matching property names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;

namespace Lesenka.Bot
{
    public class SettingWork
    {
        public int Birga { get; set; }
        public int KolOrder { get; set; }
        public string Val1 { get; set; }
        public string Val2 { get; set; }
        public SettingSymbolExchange SVal { get; set; }
        /// <summary>
        /// 0 selects the direction that sells Val1 as the price rises; every other value selects
        /// the opposite branch in the properties below.
        /// </summary>
        public byte strateg { get; set; }
        public decimal firstStep { get; set; }
        public decimal orderStep { get; set; }
        public decimal plusStep { get; set; }
        public string depositOrderVal { get; set; }
        public decimal depositOrder { get; set; }
        public decimal martingale { get; set; }
        public decimal profit { get; set; }
        public decimal trailing { get; set; }
        public decimal trailingProc { get; set; }
        public decimal trailingProcUp { get; set; }
        public decimal reload { get; set; }
        public decimal limitDeposit { get; set; }
        public string Primechanie { get; set; }


        /// <summary>
        /// These derived properties are recomputed from Val1, Val2 and strateg and are left out of
        /// XML serialization.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string Symbol
        {
            get
            {
                // The pair name is plain concatenation: Val1 "ETH" and Val2 "BTC" give "ETHBTC".
                return Val1 + Val2;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public string ValDown
        {
            get
            {
                return strateg == 0 ? Val2 : Val1;
            }
        }

        /// <summary>
        /// ValUp is the currency in which profit is counted (Val1 for strateg 0, Val2 otherwise),
        /// matching the " up " part of Description. ValDown is the other currency.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public string ValUp
        {
            get
            {
                return strateg == 0 ? Val1 : Val2;
            }
        }

        /// <summary>
        /// Side of the ladder orders: Sell for strateg 0, Buy otherwise. SideOtkup is the opposite
        /// side, used by the closing order.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public OrderSide SideNormal
        {
            get
            {
                return strateg == 0 ? OrderSide.Sell : OrderSide.Buy;
            }
        }
        [System.Xml.Serialization.XmlIgnore]
        public OrderSide SideOtkup
        {
            get
            {
                return strateg == 0 ? OrderSide.Buy : OrderSide.Sell;
            }
        }

        [System.Xml.Serialization.XmlIgnore]
        public string Description
        {
            get
            {
                return CreateDescription(Val1, Val2, strateg);
            }
        }

        /// <summary>
        /// Example: CreateDescription("ETH", "BTC", 0) returns "ETHBTC up ETH"; with strateg 1 it
        /// ends in "BTC".
        /// </summary>
        public static string CreateDescription(string val1, string val2, byte strateg)
        {
            return val1 + val2 + " up " + (strateg == 0 ? val1 : val2);
        }

        public SettingWork()
        {
            // Creating SVal and empty strings here lets Symbol, Description and the filters work
            // before anything is loaded.
            SVal = new SettingSymbolExchange();
            Val1 = "";
            Val2 = "";
            depositOrderVal = "";
            KolOrder = 1;
            reload = 0.5m;
            trailingProc = 0;
            trailingProcUp = 0;
        }
        /// <summary>
        /// Copies every writable public property whose name also exists on obj, so it works on any
        /// object with matching names. Properties missing on obj keep the constructor defaults. A
        /// same-named property of another type makes InvokeMember throw.
        /// </summary>
        public static SettingWork FromObject(object obj)
        {
            SettingWork setting = new SettingWork();
            foreach (PropertyInfo modelProperty in setting.GetType().GetProperties())
            {
                if (!modelProperty.CanWrite || obj.GetType().GetProperty(modelProperty.Name) == null)
                    continue;
                object val = obj.GetType().InvokeMember(modelProperty.Name, BindingFlags.GetProperty, null, obj, null);
                // Reference values such as SVal are assigned as they are, so the new setting
                // shares that instance with obj.
                setting.GetType().InvokeMember(modelProperty.Name,
                    BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public,
                    null,
                    setting,
                    new object[] { val });
            }
            return setting;
        }
    }

    /// <summary>
    /// Numeric ladder parameters and the deposit currency, without the pair, the direction or
    /// symbol rules.
    /// </summary>
    public class SWC
    {
        public int KolOrder { get; set; }
        public decimal firstStep { get; set; }
        public decimal orderStep { get; set; }
        public decimal plusStep { get; set; }
        public decimal depositOrder { get; set; }
        public decimal martingale { get; set; }
        public decimal profit { get; set; }
        public decimal trailing { get; set; }
        public decimal trailingProc { get; set; }
        public decimal trailingProcUp { get; set; }
        public decimal reload { get; set; }
        public decimal limitDeposit { get; set; }
        public string depositOrderVal { get; set; }


        /// <summary>
        /// Works like SettingWork.FromObject but skips the CanWrite check, which every property
        /// here passes. A property on obj with the same name but another type makes InvokeMember
        /// throw. Properties missing on obj stay at 0 or null.
        /// </summary>
        public static SWC FromObject(object obj)
        {
            SWC setting = new SWC();
            foreach (PropertyInfo modelProperty in setting.GetType().GetProperties())
            {
                if (obj.GetType().GetProperty(modelProperty.Name) == null)
                    continue;
                object val = obj.GetType().InvokeMember(modelProperty.Name, BindingFlags.GetProperty, null, obj, null);
                setting.GetType().InvokeMember(modelProperty.Name,
                    BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public,
                    null,
                    setting,
                    new object[] { val });
            }
            return setting;
        }

        /// <summary>
        /// Layout is order(deposit +
        /// currency)step(first/order/plus)depo(limit)mpc(martingale/profit/trailing), with each
        /// number formatted by HelperType.ToStringTrim. The trailing(...) part is appended only
        /// when trailingProc is not 0.
        /// </summary>
        public override string ToString()
        {
            StringBuilder strBuilder = new StringBuilder();
            strBuilder.Append( string.Format("order({0}{1})step({2}/{3}/{4})depo({5})mpc({6}/{7}/{8})", HelperType.ToStringTrim ( depositOrder), depositOrderVal, HelperType.ToStringTrim(firstStep), HelperType.ToStringTrim(orderStep), HelperType.ToStringTrim(plusStep), HelperType.ToStringTrim(limitDeposit), HelperType.ToStringTrim(martingale), HelperType.ToStringTrim(profit), HelperType.ToStringTrim(trailing)));
            if (trailingProc != 0)
                strBuilder.Append(string.Format("trailing({0}/{1})", HelperType.ToStringTrim(trailingProc), HelperType.ToStringTrim(trailingProcUp)));
            return strBuilder.ToString();
        }
    }


    /// <summary>
    /// Container of per-symbol exchange rules; the list starts empty rather than null.
    /// </summary>
    public class SettingSumbol
    {
        public List<SettingSymbolExchange> ListSymbol { get; set; }

        public SettingSumbol()
        {
            ListSymbol = new List<SettingSymbolExchange>();
        }
    }



    /// <summary>
    /// Exchange trading rules for one symbol. The three filters are public fields, created in the
    /// constructor so they are not null after construction.
    /// </summary>
    public class SettingSymbolExchange
    {
        public string Symbol { get; set; }
        public SymbolLotSizeFilter LotSizeFilter;
        public SymbolPriceFilter PriceFilter;
        public SymbolMinNotionalFilter MinNotionalFilter;

        public SettingSymbolExchange()
        {
            LotSizeFilter = new SymbolLotSizeFilter();
            PriceFilter = new SymbolPriceFilter();
            MinNotionalFilter = new SymbolMinNotionalFilter();
        }

        public class SymbolLotSizeFilter
        {
            public decimal MinQuantity { get; set; }
            public decimal MaxQuantity { get; set; }
            public decimal StepSize { get; set; }

            /// <summary>
            /// Defaults allow quantities from 0.01 to 100000000 in steps of 0.01.
            /// </summary>
            public SymbolLotSizeFilter()
            {
                MinQuantity = 0.01m;
                MaxQuantity = 100000000m;
                StepSize = 0.01m;
            }
        }

        public class SymbolPriceFilter
        {
            public decimal MinPrice { get; set; }
            public decimal MaxPrice { get; set; }
            public decimal TickSize { get; set; }

            public SymbolPriceFilter()
            {
                MinPrice = 0.01m;
                MaxPrice = 10000000m;
                TickSize = 0.01m;
            }
        }


        public class SymbolMinNotionalFilter
        {
            public decimal MinNotional { get; set; }
            public bool ApplyToMarketOrders { get; set; }
            public int AveragePriceMinutes { get; set; }

            /// <summary>
            /// Only MinNotional gets a default; ApplyToMarketOrders and AveragePriceMinutes stay
            /// false and 0.
            /// </summary>
            public SymbolMinNotionalFilter()
            {
                MinNotional = 0.01m;
            }
        }

        /// <summary>
        /// Rounds num to the number of decimals in step, not to a multiple of step. Zeros and a
        /// leading comma are stripped from the step's text: 0.01 printed as "0,01" leaves "01",
        /// which trims to "1", so num is rounded to 2 decimals. A step of 1 rounds to whole
        /// numbers, and a step such as 0.05 leaves "5" and throws. The parse expects the current
        /// culture to use a comma decimal separator. Math.Round rounds halves to even, so 0.125
        /// becomes 0.12.
        /// </summary>
        public static decimal GetCorrect(decimal num, decimal step)
        {
            string strStep = step.ToString().Trim(new char[] { '0' }).TrimStart(new char[] {','});
            if (strStep.Trim(new char[] {'0'}) == "1" && step != 1)
            {
                return Math.Round(num, strStep.Length);
            }
            else
            {
                if (step == 1)
                    return Math.Round(num, 0);
            }
            throw new Exception("Проблемма в public decimal GetCorrect() тут не 0,...");
        }

        /// <summary>
        /// Uses the same decimal rounding as GetCorrect with LotSizeFilter.StepSize, then clamps to
        /// MinQuantity..MaxQuantity. With the defaults, 0.004 rounds to 0 and is raised to 0.01,
        /// while 200000000 is lowered to 100000000.
        /// </summary>
        public decimal GetCorrectQuantity(decimal num)
        {
            string strStep = LotSizeFilter.StepSize.ToString().Trim(new char[] { '0'}).TrimStart(new char[] { ',' });
            decimal rounded = 0;
            if (strStep.Trim(new char[] { '0'}) == "1" && LotSizeFilter.StepSize != 1)
            {
                rounded= Math.Round(num, strStep.Length);
            }
            else
            {
                if (LotSizeFilter.StepSize == 1)
                    rounded= Math.Round(num, 0);
                else
                    throw new Exception("Проблемма в public decimal GetCorrectQuantity() тут не 0,...");
            }

            // Max is checked before min, so if MinQuantity were above MaxQuantity the result would
            // be MinQuantity.
            if (rounded > LotSizeFilter.MaxQuantity)
                rounded = LotSizeFilter.MaxQuantity;

            if (rounded < LotSizeFilter.MinQuantity)
                rounded = LotSizeFilter.MinQuantity;

            return rounded;
        }

        /// <summary>
        /// Uses the same rounding with PriceFilter.TickSize, then clamps to MinPrice..MaxPrice.
        /// With the defaults, 98.0392 becomes 98.04, and 0.001 rounds to 0 and is raised to 0.01.
        /// </summary>
        public decimal GetCorrectPrice(decimal num)
        {
            string strStep = PriceFilter.TickSize.ToString().Trim(new char[] { '0'}).TrimStart(new char[] { ',' });
            decimal rounded =0;
            if (strStep.Trim(new char[] { '0' }) == "1" && PriceFilter.TickSize != 1)
            {
                rounded= Math.Round(num, strStep.Length);
            }
            else
            {
                if (PriceFilter.TickSize == 1)
                    rounded = Math.Round(num, 0);
                else
                    throw new Exception("Проблемма в public decimal GetCorrectPrice() тут не 0,...");
            }

            if (rounded > PriceFilter.MaxPrice)
                rounded = PriceFilter.MaxPrice;

            if (rounded < PriceFilter.MinPrice)
                rounded = PriceFilter.MinPrice;

            return rounded;
        }
    }
}
