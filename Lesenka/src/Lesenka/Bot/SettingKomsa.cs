
/*
 * Four fee percentages by side and currency, all defaulting to zero.
 */
namespace Lesenka.Bot
{
    public class SettingKomsa
    {
        public decimal Sell1 = 0;
        public decimal Sell2 = 0;
        public decimal Buy1 = 0;
        public decimal Buy2 = 0;
    }
}
