/*
 * Keeps running statistics for one market on two sampled measures, the safe quantity and the safe
 * depth number, separately for the buy side and the sell side. That makes four series, each with a
 * sample count, a running total, a maximum, a minimum and an average derived on every read. Each
 * Add method feeds one sample into its series, updating the count and total first and then the
 * bounds. Every stored value is a public settable property, so callers can also reset or overwrite
 * a series directly.
 */
using System;

namespace BrivaNex.MarketEngines.Model
{
    public class SampledSafeQtyData
    {
        private string marketCode;
        private int sellTotalSafeQtyCount;
        private double sellTotalSafeQtyValue;
        /// <summary>
        /// The maximum and minimum of every series start at 0. The first sample always replaces the
        /// minimum, but the maximum moves only when a sample exceeds it, so a series of only
        /// negative samples keeps a maximum of 0.
        /// </summary>
        private double sellMaxSafeQty = 0;
        private double sellMinSafeQty = 0;
        private int sellTotalSafeDepthNumCount;
        private double sellTotalSafeDepthNumValue;
        private double sellMaxSafeDepthNum = 0;
        private double sellMinSafeDepthNum = 0;
        private int buyTotalSafeQtyCount;
        private double buyTotalSafeQtyValue;
        private double buyMaxSafeQty = 0;
        private double buyMinSafeQty = 0;
        private int buyTotalSafeDepthNumCount;
        private double buyTotalSafeDepthNumValue;
        private double buyMaxSafeDepthNum = 0;
        private double buyMinSafeDepthNum = 0;

        public string MarketCode
        {
            get { return marketCode; }
            set { marketCode = value; }
        }

        public int SellTotalSafeQtyCount
        {
            get { return sellTotalSafeQtyCount; }
            set { sellTotalSafeQtyCount = value; }
        }
        public double SellTotalSafeQtyValue
        {
            get { return sellTotalSafeQtyValue; }
            set { sellTotalSafeQtyValue = value; }
        }
        public double SellAvgSafeQty
        {
            get
            {
                // With no samples the average is 0.0, because dividing the double total by a zero
                // count would give NaN.
                if (SellTotalSafeQtyCount == 0)
                {
                    return 0.0;
                }
                // Rounded to 4 decimals: samples 3, 5 and 2 give a total of 10 over a count of 3,
                // so 3.3333.
                return Math.Round(SellTotalSafeQtyValue / SellTotalSafeQtyCount, 4);
            }
        }
        public double SellMaxSafeQty
        {
            get { return sellMaxSafeQty; }
            set { sellMaxSafeQty = value; }
        }
        public double SellMinSafeQty
        {
            get { return sellMinSafeQty; }
            set { sellMinSafeQty = value; }
        }
        public int SellTotalSafeDepthNumCount
        {
            get { return sellTotalSafeDepthNumCount; }
            set { sellTotalSafeDepthNumCount = value; }
        }
        public double SellTotalSafeDepthNumValue
        {
            get { return sellTotalSafeDepthNumValue; }
            set { sellTotalSafeDepthNumValue = value; }
        }
        public double SellAvgSafeDepthNum
        {
            get
            {
                // Same zero-count rule as SellAvgSafeQty, applied to the sell depth-number series.
                if (SellTotalSafeDepthNumCount == 0)
                {
                    return 0.0;
                }
                return Math.Round(SellTotalSafeDepthNumValue / SellTotalSafeDepthNumCount, 4);
            }
        }
        public double SellMaxSafeDepthNum
        {
            get { return sellMaxSafeDepthNum; }
            set { sellMaxSafeDepthNum = value; }
        }
        public double SellMinSafeDepthNum
        {
            get { return sellMinSafeDepthNum; }
            set { sellMinSafeDepthNum = value; }
        }

        public int BuyTotalSafeQtyCount
        {
            get { return buyTotalSafeQtyCount; }
            set { buyTotalSafeQtyCount = value; }
        }
        public double BuyTotalSafeQtyValue
        {
            get { return buyTotalSafeQtyValue; }
            set { buyTotalSafeQtyValue = value; }
        }
        public double BuyAvgSafeQty
        {
            get
            {
                // Same zero-count rule and rounding as the sell averages, applied to the buy
                // quantity series.
                if (BuyTotalSafeQtyCount == 0)
                {
                    return 0.0;
                }
                return Math.Round(BuyTotalSafeQtyValue / BuyTotalSafeQtyCount, 4);
            }
        }
        public double BuyMaxSafeQty
        {
            get { return buyMaxSafeQty; }
            set { buyMaxSafeQty = value; }
        }
        public double BuyMinSafeQty
        {
            get { return buyMinSafeQty; }
            set { buyMinSafeQty = value; }
        }
        public int BuyTotalSafeDepthNumCount
        {
            get { return buyTotalSafeDepthNumCount; }
            set { buyTotalSafeDepthNumCount = value; }
        }
        public double BuyTotalSafeDepthNumValue
        {
            get { return buyTotalSafeDepthNumValue; }
            set { buyTotalSafeDepthNumValue = value; }
        }
        public double BuyAvgSafeDepthNum
        {
            get
            {
                if (BuyTotalSafeDepthNumCount == 0)
                {
                    return 0.0;
                }
                return Math.Round(BuyTotalSafeDepthNumValue / BuyTotalSafeDepthNumCount, 4);
            }
        }
        public double BuyMaxSafeDepthNum
        {
            get { return buyMaxSafeDepthNum; }
            set { buyMaxSafeDepthNum = value; }
        }
        public double BuyMinSafeDepthNum
        {
            get { return buyMinSafeDepthNum; }
            set { buyMinSafeDepthNum = value; }
        }

        /// <summary>
        /// The count and total rise before the bounds are checked, so the count == 1 test below
        /// holds only for the first sample after the count was 0.
        /// </summary>
        public void AddBuySafeQty(double safeQty)
        {
            BuyTotalSafeQtyCount++;
            BuyTotalSafeQtyValue += safeQty;

            if (BuyMaxSafeQty < safeQty)
            {
                BuyMaxSafeQty = safeQty;
            }
            // Without the count test, a minimum that starts at 0 would stay 0 for positive
            // samples. Feeding 3, 5 and 2 sets the minimum to 3 on the first call, keeps it on 5
            // and lowers it to 2, while the maximum goes to 3 and then 5.
            if (BuyMinSafeQty > safeQty || BuyTotalSafeQtyCount == 1)
            {
                BuyMinSafeQty = safeQty;
            }
        }
        /// <summary>
        /// Same update as AddBuySafeQty on the buy depth-number series. If a caller sets the count
        /// back to 0 without clearing the minimum, the next sample still overwrites it.
        /// </summary>
        public void AddBuySafeDepthNum(double safeDepthNum)
        {
            BuyTotalSafeDepthNumCount++;
            BuyTotalSafeDepthNumValue += safeDepthNum;

            if (BuyMaxSafeDepthNum < safeDepthNum)
            {
                BuyMaxSafeDepthNum = safeDepthNum;
            }
            if (BuyMinSafeDepthNum > safeDepthNum || BuyTotalSafeDepthNumCount == 1)
            {
                BuyMinSafeDepthNum = safeDepthNum;
            }
        }

        /// <summary>
        /// Mirrors AddBuySafeQty for the sell side: count and total first, then the maximum, then
        /// the minimum, which the first sample always sets.
        /// </summary>
        public void AddSellSafeQty(double safeQty)
        {
            SellTotalSafeQtyCount++;
            SellTotalSafeQtyValue += safeQty;

            if (SellMaxSafeQty < safeQty)
            {
                SellMaxSafeQty = safeQty;
            }
            if (SellMinSafeQty > safeQty || SellTotalSafeQtyCount == 1)
            {
                SellMinSafeQty = safeQty;
            }
        }
        /// <summary>
        /// Mirrors AddBuySafeDepthNum for the sell depth-number series, with the same first-sample
        /// rule for the minimum.
        /// </summary>
        public void AddSellSafeDepthNum(double safeDepthNum)
        {
            SellTotalSafeDepthNumCount++;
            SellTotalSafeDepthNumValue += safeDepthNum;

            if (SellMaxSafeDepthNum < safeDepthNum)
            {
                SellMaxSafeDepthNum = safeDepthNum;
            }
            if (SellMinSafeDepthNum > safeDepthNum || SellTotalSafeDepthNumCount == 1)
            {
                SellMinSafeDepthNum = safeDepthNum;
            }
        }
    }
}
