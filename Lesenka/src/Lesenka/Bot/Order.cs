/*
 * Holds one exchange order's identity, price, quantities, side, status and timestamps. The
 * parameterless constructor stamps both times with local now. The copying constructor duplicates
 * another order property by property through reflection.
 */
using System;
using System.Reflection;

namespace Lesenka.Bot
{
    public class Order
    {
        public long OrderId { get; set; }
        public string ClientOrderId { get; set; }
        public string Symbol { get; set; }
        public decimal Quantity { get; set; }
        public decimal QuantityFilled { get; set; }
        public decimal Price { get; set; }
        public OrderSide Side { get; set; }
        public DateTime CreateTime { get; set; }
        public DateTime DateCached { get; set; }
        public TimeInForce TimeInForce { get; set; }
        public OrderStatus Status { get; set; }
        public OrderType Type { get; set; }
        public ExecutionType ExecutionType { get; set; }


        /// <summary>
        /// Both times start at local now; DateCached is later compared with other local times.
        /// </summary>
        public Order()
        {
            DateCached = DateTime.Now;
            CreateTime = DateTime.Now;
        }

        /// <summary>
        /// This constructor does not run the parameterless one, so both times come from the source.
        /// Properties are listed from the source's runtime type. A derived source with extra
        /// properties therefore makes the set call throw when this is a plain Order.
        /// </summary>
        public Order(Order order)
        {
             
            foreach (PropertyInfo modelProperty in order.GetType().GetProperties())
            {
                object val = order.GetType().InvokeMember(modelProperty.Name, BindingFlags.GetProperty, null, order, null);
                this.GetType().InvokeMember(modelProperty.Name,
                    BindingFlags.SetProperty | BindingFlags.Instance | BindingFlags.Public,
                    null,
                    this,
                    new object[] { val });
            }
        }
    }
}
