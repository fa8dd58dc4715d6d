/*
 * Holds one currency's balance inside AccountInfo, split into a free amount and a frozen amount.
 * Every member is a plain read/write property.
 */
namespace BrivaNex.MarketEngines.Model
{
    public class FinanceDataUnit
    {
        #region 属性
        /// <summary>
        /// AccountInfo fills Currency when it creates a unit. Symbol is not set anywhere in
        /// AccountInfo and stays null unless a caller assigns it.
        /// </summary>
        private CurrencyType currency = null;
        public CurrencyType Currency
        {
            get { return this.currency; }
            set { this.currency = value; }
        }

        private string symbol = null;
        /// <summary>
        /// 币种符号
        /// </summary>
        public string Symbol
        {
            get { return this.symbol; }
            set { this.symbol = value; }
        }

        /// <summary>
        /// 可用金额
        /// </summary>
        private double freeAmount;
        /// <summary>
        /// 可用金额
        /// </summary>
        public double FreeAmount
        {
            // Amounts default to 0; AccountInfo's Add* methods add to them and its Set* methods
            // replace them.
            get { return this.freeAmount; }
            set { this.freeAmount = value; }
        }

        /// <summary>
        /// 冻结金额
        /// </summary>
        private double frozenAmount;
        /// <summary>
        /// 冻结金额
        /// </summary>
        public double FrozenAmount
        {
            get { return this.frozenAmount; }
            set { this.frozenAmount = value; }
        }
        #endregion
    }
}
