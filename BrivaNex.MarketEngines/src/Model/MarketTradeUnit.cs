/*
 * Record of one recent trade on a market: trade id, type string, price, amount and time, each held
 * in a plain get/set property with no validation.
 */
using System;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 最近成交
    /// </summary>
    public class MarketTradeUnit
    {
        private string tid;

        private string type;

        private double price;

        private double amount;

        private DateTime date;

        public string Tid
        {
            set { this.tid=value;}
            get {return this.tid;}
        }

        public string Type
        {
            set { this.type = value; }
            get { return this.type; }
        }

        public double Price
        {
            set { this.price = value; }
            get { return this.price; }
        }

        public double Amount
        {
            set { this.amount = value; }
            get { return this.amount; }
        }

        /// <summary>
        /// Date has no default, so an unset trade reports DateTime.MinValue.
        /// </summary>
        public DateTime Date
        {
            set { this.date = value; }
            get { return this.date; }
        }

        public class MarketTradeUnitType
        {
            /// <summary>
            /// These are static read-write fields, not const, so any code can reassign them at
            /// runtime.
            /// </summary>
            public static String Sell = "sell";
            public static String Buy = "buy";
        }
    }
}
