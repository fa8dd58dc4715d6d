/*
 * One price level on one side of a market's order book: a price and the amount.
 */
namespace BrivaNex.MarketEngines.Model
{
    /// <summary>
    /// 市场深度的一档
    /// </summary>
    public class MarketDepthUnit
    {
        public double Price { get; set; }

        public double Amount { get; set; }
    }
}
