/*
 * Holds plain setting containers: a list of per-pair items plus one flag. `ItemLesenka` fills its
 * numeric and flag properties with defaults in its constructor.
 */
using System.Collections.Generic;
namespace Lesenka
{
    public class SettingLesenka
    {
        /// <summary>
        /// The inline initializer means a new `SettingLesenka` has an empty list rather than null.
        /// </summary>
        public List<ItemLesenka> Items = new List<ItemLesenka>();
        public bool setBUSDkomsaNol = true;
    }

    public class ItemLesenka
    {
        /// <summary>
        /// These defaults apply to every new item. `Val1` and `Val2` are left null.
        /// </summary>
        public ItemLesenka()
        {
            this.martingale = 10;
            this.depositOrder = 20;
            this.limitDeposit = 3000;
            this.firstStep = 0.1m;
            // `0.75m / 100` is decimal division giving 0.0075, so `orderStep` and `plusStep` hold
            // that value rather than 0.75.
            this.orderStep = 0.75m / 100;
            this.plusStep = 0.75m / 100;
            this.profit = 0.7m;
            this.trailing = 0.3m;
            this.cena = 3.1227m;
            this.strateg = 1;
            this.orderUp = true;
            this.komsaFromBNB = true;
        }
        public string Val1 { get; set; }
        public string Val2 { get; set; }
        public decimal firstStep { get; set; }
        public decimal orderStep { get; set; }
        public decimal plusStep { get; set; }
        public decimal depositOrder { get; set; }
        public decimal martingale { get; set; }
        public decimal profit { get; set; }
        public decimal trailing { get; set; }
        public decimal limitDeposit { get; set; }

        public decimal cena { get; set; }
        public byte strateg { get; set; }
        public bool komsaFromBNB { get; set; }
        public bool orderUp { get; set; }
    }
}
