/*
 * Plain record of the best bid and ask price and quantity for a symbol, with an update id and
 * time.
 */
using System;

namespace Lesenka.Bot
{
    public class BookPrice
    {
        public string Symbol { get; set; } = "";
        public long UpdateId { get; set; }
        public decimal BestBidPrice { get; set; }
        public decimal BestBidQuantity { get; set; }
        public decimal BestAskPrice { get; set; }
        public decimal BestAskQuantity { get; set; }
        public DateTime TimeUpdate { get; set; }
    }

}
