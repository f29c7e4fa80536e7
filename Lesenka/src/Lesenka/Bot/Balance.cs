/*
 * Holds one asset's free and locked amounts, with Total as their sum and WaitPlus and WaitMinus
 * counters that start at zero.
 */
namespace Lesenka.Bot
{
    public class Balance
    {
        public string Asset { get; set; } = "";
        public decimal Free { get; set; }
        public decimal Locked { get; set; }
        public decimal Total
        {
            get
            {
                return Free + Locked;
            }
        }

        public decimal WaitPlus { get; set; }
        public decimal WaitMinus { get; set; }

        public Balance()
        {
            WaitPlus = 0;
            WaitMinus = 0;
        }
    }

}
