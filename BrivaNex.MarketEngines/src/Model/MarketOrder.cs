/*
 * Holds one order leg on an exchange: a local GUID Id, the exchange's OrderId once known, the
 * HedgePairId of its partner leg, side, operation, prices, remaining and original amounts, fees,
 * currencies, the rate to the local currency, and status. Several read-only figures are derived
 * from these stored values. DealAmount is the original amount minus the remaining amount;
 * DealMoney and LocalDealMoney multiply it by DealPrice and RateToLocal; the Local fee and trade
 * money properties also scale by RateToLocal. StatusString and TypeString translate values for
 * display, and IsEndStatus tells whether the status is terminal.
 */
using System;
using BrivaNex.Utility;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 市场的委托信息
    /// </summary>
    public class MarketOrder
    {
        public MarketOrder()
        {
        }

        /// <summary>
        /// 子委托的状态
        /// </summary>
        public class OrderStatus
        {
            /// <summary>
            /// 新建委托订单：仅在内存中形成了未提交给交易所的委托订单数据，数据库中没有
            /// </summary>
            public const string New = "new";
            /// <summary>
            /// 未成交：委托订单没有被执行，买卖双方没有成交, 即当前委托未成交
            /// </summary>
            public const string Open = "open"; 
            /// <summary>
            /// 完全成交：委托订单已执行，买卖双方已经成交
            /// </summary>
            public const string Closed = "closed";
            /// <summary>
            /// 处理中：委托订单未被执行，正在处理尚未进入交易所的委托单
            /// </summary>
            public const string InHande = "inhand"; 
            /// <summary>
            /// 已取消 
            /// </summary>
            public const string Cancelled = "cancelled";
            /// <summary>
            /// 订单失败
            /// </summary>
            public const string Failed = "failed"; 
            /// <summary>
            /// 部分成交： 买卖双方已经部分成交
            /// </summary>
            public const string Partly = "partly"; 
            /// <summary>
            /// 订单已删除: 在软件内部已删除，交易所未删除
            /// </summary>
            public const string Deleted = "deleted"; 
        }

        /// <summary>
        /// 委托的类型，包括买类型、卖类型和取消类型。
        /// 　　1)买入类型，代表这是一个买入委托的请求，这时委托数量amount表示买入的数量，委托价格price表示希望买入的单价；
        /// 　　2)卖出类型，代表这是一个卖出委托的请求，这时委托数量amount表示卖出的数量，委托价格price表示希望卖出的单价；
        /// 　　3)取消类型，代表这是一个取消委托的请求。
        /// </summary>
        public class OrderType
        {
            /// <summary>
            /// 买
            /// </summary>
            public const string Bid = "bid";
            /// <summary>
            /// 卖
            /// </summary>
            public const string Ask = "ask";
            /// <summary>
            /// 取消
            /// </summary>
            public const string Cancel = "cancel";
        }

        /// <summary>
        /// 定单主键
        /// </summary>
        public class Key
        {
            private string id;
            /// <summary>
            /// ID
            /// </summary>
            public string Id
            {
                get { return id; }
                set { id = value; }
            }

            /// <summary>
            /// 初始化定单主键
            /// </summary>
            /// <param name="Id"></param>
            public Key(string Id)
            {
                // Assigns through the Id property, which has no checks, so null is accepted.
                this.Id = Id;
            }
        }

        /// <summary>
        /// 操作类型，下单还是取消
        /// </summary>
        public enum OperationType
        {
            /// <summary>
            /// None exists as a value, but a new order's operation defaults to Trade through the
            /// operation field below.
            /// </summary>
            None,
            Trade, // 交易
            Cancel, // 取消
        }

        #region attributes
        /// <summary>
        /// Each new order gets a fresh GUID string as its local id, independent of the exchange's
        /// OrderId. OrderId stays empty until set, and ChBtcMarketAgent treats an empty OrderId as
        /// not yet known.
        /// </summary>
        private string id = Guid.NewGuid().ToString();
        private string orderId="";
        private string hedgePairId = "";
        private string marketCode = "";
        private string type;
        private OperationType operation = OperationType.Trade;
        private double price;
        private double dealPrice;
        /// <summary>
        /// Nullable, so an unknown remaining amount stays null; DealAmount and the money properties
        /// below pass that null through.
        /// </summary>
        private Nullable<double> amount;
        private double amountOriginal;
        private double tradeMoney;
        private CurrencyType currency;
        private CurrencyType localCurrency;
        private double rateToLocal;
        private double fee;
        /// <summary>
        /// Stamped with the local time at construction, not the time the exchange accepted the
        /// order.
        /// </summary>
        private DateTime date = DateTime.Now;
        /// <summary>
        /// No default, so a new order's Status is null until assigned; IsEndStatus then returns
        /// false, and StatusString returns null.
        /// </summary>
        private string status;
        #endregion

        /// <summary>
        /// Null means no deal fee is set, and LocalDealFee is then null too.
        /// </summary>
        public Nullable<double> DealFee { get; set; }

        public Nullable<double> LocalDealFee
        {
            get
            {
                if (DealFee.HasValue)
                {
                    // Example: a DealFee of 0.02 with RateToLocal 6.5 gives 0.13; an unset DealFee
                    // gives null rather than 0.
                    return DealFee.Value * RateToLocal;
                }
                return null;
            }
        }

        public double SafeQty
        {
            get;
            set;
        }

        #region public property

        public double DepthNum
        {
            get;
            set;
        }

        /// <summary>
        /// Id
        /// </summary>
        public string Id
        {
            get { return id; }
            set { id = value; }
        }
        
        /// <summary>
        /// 子委托对应给交易所的订单Id
        /// </summary>
        public string OrderId
        {
            get { return orderId; }
            set { orderId = value; }
        }

        /// <summary>
        /// 配对的另一个子委托的ID，两个子委托才构成一个完整的对冲委托
        /// </summary>
        public string HedgePairId
        {
            get { return hedgePairId; }
            set { hedgePairId = value; }
        }

        public string MarketCode
        {
            get { return marketCode; }
            set { marketCode = value; }
        }

        /// <summary>
        /// 委托类型，
        /// 取值至MarketOrder.OrderType
        /// </summary>
        public string Type
        {
            get { return type; }
            set { type = value; }
        }

        /// <summary>
        /// 操作类型，下单还是取消
        /// </summary>
        public OperationType Operation
        {
            get { return operation; }
            set { operation = value; }
        }

        /// <summary>
        /// 子委托类型的显示字符串
        /// </summary>
        public string TypeString
        {
            get
            {
                // Any Type outside the three OrderType constants, including null, gives an empty
                // display string.
                switch (Type)
                {
                    case OrderType.Ask:
                        return "卖出";
                    case OrderType.Bid:
                        return "买入";
                    case OrderType.Cancel:
                        return "取消";
                }
                return "";
            }
        }

        /// <summary>
        /// 子委托的下单价格
        /// </summary>
        public double Price
        {
            get { return price; }
            set { price = value; }
        }

        /// <summary>
        /// 子委托的下单时对应的成交价格
        /// </summary>
        public double DealPrice
        {
            get { return dealPrice; }
            set { dealPrice = value; }
        }

        /// <summary>
        /// 子委托的委托数量,amount表示委托时剩余的交易量，初始时与“委托的交易量”amount_original相等，当有成交时，amount 代表当前的交易量
        /// </summary>
        public Nullable<double> Amount
        {
            get { return amount; }
            set { amount = value; }
        }

        /// <summary>
        /// 子委托的初始委托量，amount_original表示完全没有成交时委托的交易量，该项保持不变
        /// </summary>
        public double AmountOriginal
        {
            get { return amountOriginal; }
            set { amountOriginal = value; }
        }

        /// <summary>
        /// 成交量
        /// </summary>
        public Nullable<double> DealAmount
        {
            // Example: AmountOriginal 10 with a remaining Amount of 4 gives a DealAmount of 6. A
            // null Amount gives null, and the result is not clamped.
            get { if (Amount.HasValue) return AmountOriginal - Amount.Value; else return null; }
        }

        /// <summary>
        /// 交易额 = 委托量 * 价格
        /// </summary>
        public double TradeMoney
        {
            // Stored as the caller sets it; nothing here recomputes it from Amount and Price.
            get { return tradeMoney; }
            set { tradeMoney = value; }
        }

        /// <summary>
        /// 本地币种下的交易额 = 交易额 * 汇率
        /// </summary>
        public double LocalTradeMoney
        {
            // RateToLocal defaults to 0, so every Local-prefixed figure is 0 until a rate is
            // assigned.
            get { return TradeMoney * RateToLocal; }
        }

        /// <summary>
        /// 实际成交额 = 成交量 * 成交价格
        /// </summary>
        public Nullable<double> DealMoney
        {
            // Continuing the example, a DealAmount of 6 at a DealPrice of 2.5 gives a DealMoney of
            // 15.
            get { if (DealAmount.HasValue) return DealAmount.Value * DealPrice; else return null; }
        }

        /// <summary>
        /// 本地币种下的实际成交额 = 成交额 * 汇率
        /// </summary>
        public Nullable<double> LocalDealMoney
        {
            // Uses lifted nullable arithmetic, so a null DealAmount makes the whole product null.
            // Otherwise, with RateToLocal 6.5, the example above gives 97.5.
            get { return DealAmount * DealPrice * RateToLocal; }
        }

        /// <summary>
        /// 币种
        /// </summary>
        public CurrencyType Currency
        {
            get { return currency; }
            set { currency = value; }
        }

        /// <summary>
        /// 本地币种
        /// </summary>
        public CurrencyType LocalCurrency
        {
            get { return localCurrency; }
            set { localCurrency = value; }
        }

        /// <summary>
        /// 相对于本地币种的汇率
        /// </summary>
        public double RateToLocal
        {
            get { return rateToLocal; }
            set { rateToLocal = value; }
        }

        /// <summary>
        /// 手续费
        /// </summary>
        public double Fee
        {
            get { return fee; }
            set { fee = value; }
        }

        /// <summary>
        /// 本地币种下的手续费 = 手续费 * 汇率
        /// </summary>
        public double LocalFee
        {
            get { return Fee * RateToLocal; }
        }

        /// <summary>
        /// 委托的时间
        /// </summary>
        public DateTime Date
        {
            get { return date; }
            set { date = value; }
        }

        /// <summary>
        /// 子委托的状态
        /// </summary>
        public string Status
        {
            get { return status; }
            set { status = value; }
        }

        /// <summary>
        /// 委托的子委托状态所对应的字符串描述
        /// </summary>
        public string StatusString
        {
            get
            {
                // The case labels are the same literal strings as the OrderStatus constants.
                // Values with no case, such as deleted or null, are returned unchanged.
                switch (Status)
                {
                    case "cancelled":
                        return "已取消";
                    case "closed":
                        return "成交";
                    case "failed":
                        return "失败";
                    case "inhand":
                        return "处理中";
                    case "new":
                        return "新建";
                    case "open":
                        return "未成交";
                    case "partly":
                        return "部分成交";
                    default:
                        return this.Status;
                }
            }
        }

        /// <summary>
        /// 交易对
        /// </summary>
        public TradePair TradePair
        {
            get;
            set;
        }

        #region 通用属性

        /// <summary>
        /// 创建日期
        /// </summary>
        public DateTime CreationDate
        {
            get { return m_CreationDate; }
            set { if (!m_CreationDate.Equals(value)) { m_CreationDate = value; } }
        }

        /// <summary>
        /// 创建人ID
        /// </summary>
        public string CreatedBy
        {
            get { return m_CreatedBy; }
            set { if (m_CreatedBy == null || !m_CreatedBy.Equals(value)) { m_CreatedBy = value; } }
        }

        /// <summary>
        /// 最后更新日期
        /// </summary>
        public DateTime LastUpdatedDate
        {
            get { return m_LastUpdatedDate; }
            set { if (!m_LastUpdatedDate.Equals(value)) { m_LastUpdatedDate = value; } }
        }

        /// <summary>
        /// 最后更新人ID
        /// </summary>
        public string LastUpdatedBy
        {
            get { return m_LastUpdatedBy; }
            set { if (m_LastUpdatedBy == null || !m_LastUpdatedBy.Equals(value)) { m_LastUpdatedBy = value; } }
        }

        /// <summary>
        /// Audit dates start at a fixed constructed date rather than the current time, unlike the
        /// order date field above.
        /// </summary>
        protected DateTime m_CreationDate = new DateTime(1900, 1, 1);
        protected DateTime m_LastUpdatedDate = new DateTime(1900, 1, 1);
        protected string m_CreatedBy;
        protected string m_LastUpdatedBy;

        #endregion

        #endregion

        /// <summary>
        /// Closed, Cancelled, Failed and Deleted end an order. New, Open, InHande, Partly and any
        /// other value, including null, count as still active.
        /// </summary>
        public bool IsEndStatus()
        {
            if (Status == MarketOrder.OrderStatus.Closed) return true;
            if (Status == MarketOrder.OrderStatus.Cancelled) return true;
            if (Status == MarketOrder.OrderStatus.Failed) return true;
            if (Status == MarketOrder.OrderStatus.Deleted ) return true;
            return false;
        }
    }
}
