/*
 * Collects exchange-rate parts in a private list, in the order Add receives them; Add checks
 * neither duplicates nor null, so one part can appear twice.
 */
using System.Collections.Generic;
using BrivaNex.MarketEngines.TradeMgmt;

namespace BrivaNex.MarketEngines.CurrencyExchangeRate
{
    /// <summary>
    /// 市场区的集中汇率管理：收集各市场代理提供的汇率部件
    /// </summary>
    public class SupperExchangeRateMgmt
    {
        private readonly IList<IExchangeRatePart> parts = new List<IExchangeRatePart>();

        public SupperExchangeRateMgmt(MarketArea marketArea)
        {
        }

        public void Add(IExchangeRatePart part)
        {
            parts.Add(part);
        }
    }
}
