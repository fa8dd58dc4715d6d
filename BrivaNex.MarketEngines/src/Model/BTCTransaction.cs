/*
 * Plain data holder for one coin transfer: an id, a direction type, a coin amount, a cash amount
 * and a date, each exposed through a read/write property over a private field with no validation.
 */
namespace BrivaNex.MarketEngines.Model
{
    using System;

    /// <summary>
    /// It is the element type of the list GetBTCTransactions returns.
    /// </summary>
    public class BTCTransaction
    {
        /// <summary>
        /// id自身标
        /// </summary>
        private string id;

        /// <summary>
        /// type交易类型（区分进 出, 分别对应IN OUT）
        /// </summary>
        private string type;

        /// <summary>
        /// BTC数量
        /// </summary>
        private double btcAmount;

        /// <summary>
        /// 人民币数量
        /// </summary>
        private double cashAmount;

        /// <summary>
        /// 交易日期
        /// </summary>
        private DateTime date;

        public string Id
        {
            get
            {
                return this.id;
            }
            set
            {
                this.id = value;
            }
        }

        public string Type
        {
            get
            {
                return this.type;
            }
            set
            {
                this.type = value;
            }
        }

        /// <summary>
        /// Both amounts default to 0 until set.
        /// </summary>
        public double BtcAmount
        {
            get
            {
                return this.btcAmount;
            }
            set
            {
                this.btcAmount = value;
            }
        }

        public double CashAmount
        {
            get
            {
                return this.cashAmount;
            }
            set
            {
                this.cashAmount = value;
            }
        }

        /// <summary>
        /// An unset date stays default(DateTime), which equals DateTime.MinValue.
        /// </summary>
        public DateTime Date
        {
            get
            {
                return this.date;
            }
            set
            {
                this.date = value;
            }
        }
    }
}
