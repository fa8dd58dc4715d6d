using System;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    /// <summary>
    /// 汇率：1 个源币种兑换 Rate 个目标币种
    /// </summary>
    public class ExchangeRate
    {
        public double Rate { get; set; }

        public DateTime LastUpdatedDate { get; set; }
    }
}
