/*
 * Checks model rules that need no server: TradePair parsing, printing and use as a dictionary key;
 * MarketOrder's derived deal and local values and its end statuses; MarketTicker's CNY/USD
 * conversion; AccountInfo's per-currency amounts; ErrorMsg factories; SampledSafeQtyData
 * statistics; and DataRefreshFlagCounterDic counters. Only the last test builds an agent.
 */
using System.Collections.Generic;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using Xunit;

namespace BrivaNex.Tests
{
    public class ModelRuleTests
    {
        [Fact]
        public void TradePairsParsePrintAndActAsKeys()
        {
            TradePair pair = TradePair.FromString("BTC/CNY");
            // Assert.Same shows that FromString returns the shared CurrencyType instances, so
            // currencies compare by reference.
            Assert.Same(CurrencyType.BTC, pair.FirstCurrency);
            Assert.Same(CurrencyType.CNY, pair.SecondCurrency);
            // The second argument is the separator; an unknown code such as XYZ makes FromString
            // return null instead of throwing.
            TradePair doge = TradePair.FromString("DOGE_BTC", "_");
            Assert.Same(CurrencyType.DOGE, doge.FirstCurrency);
            Assert.Same(CurrencyType.BTC, doge.SecondCurrency);
            Assert.Null(TradePair.FromString("XYZ/CNY"));

            Assert.Equal("BTC/CNY", pair.ToString());
            // The flag lowers the codes, and an empty separator joins them directly.
            Assert.Equal("doge_btc", doge.ToString("_", true));
            Assert.Equal("DOGEBTC", doge.ToString("", false));

            // Keys compare by currencies, so a pair built from strings finds the entry looked up
            // with a parsed pair, while the reversed CNY/BTC pair is a different key.
            Dictionary<TradePair, int> byPair = new Dictionary<TradePair, int>() { { new TradePair("BTC", "CNY"), 1 } };
            Assert.Equal(1, byPair[pair]);
            Assert.False(byPair.ContainsKey(new TradePair(CurrencyType.CNY, CurrencyType.BTC)));
        }

        [Fact]
        public void OrdersDeriveDealAndLocalValues()
        {
            MarketOrder order = new MarketOrder() { AmountOriginal = 2, DealPrice = 100, TradeMoney = 200, Fee = 1, RateToLocal = 6 };
            // While Amount is unset the deal values are null, not zero.
            Assert.Null(order.DealAmount);
            Assert.Null(order.DealMoney);
            Assert.Null(order.LocalDealFee);

            // With Amount 0.5 the numbers trace as DealAmount 2 − 0.5 = 1.5, DealMoney 1.5 × 100 =
            // 150, LocalDealMoney 150 × 6 = 900, LocalTradeMoney 200 × 6 = 1200, LocalFee 1 × 6 =
            // 6 and LocalDealFee 2 × 6 = 12.
            order.Amount = 0.5;
            order.DealFee = 2;
            Assert.Equal(1.5, order.DealAmount);
            Assert.Equal(150, order.DealMoney);
            Assert.Equal(900, order.LocalDealMoney);
            Assert.Equal(1200, order.LocalTradeMoney);
            Assert.Equal(6, order.LocalFee);
            Assert.Equal(12, order.LocalDealFee);

            foreach (string end in new[] { "closed", "cancelled", "failed", "deleted" })
            {
                Assert.True(new MarketOrder() { Status = end }.IsEndStatus(), end);
            }
            Assert.False(new MarketOrder() { Status = "open" }.IsEndStatus());
            Assert.False(new MarketOrder() { Status = "partly" }.IsEndStatus());
        }

        [Fact]
        public void TickersConvertBetweenCnyAndUsd()
        {
            // A USD ticker multiplies each price by RmbUsdRate for its Cny values, for example 100
            // × 6.2 = 620 and 99.5 × 6.2 = 616.9, and gives the prices unchanged as Usd values.
            MarketTicker usd = new MarketTicker() { Currency = CurrencyType.USD, RmbUsdRate = 6.2, Last = 100, High = 101, Low = 99, Buy = 99.5, Sell = 100.5 };
            Assert.Equal(620, usd.LastCny);
            Assert.Equal(626.2, usd.HighCny);
            Assert.Equal(613.8, usd.LowCny);
            Assert.Equal(616.9, usd.BuyCny);
            Assert.Equal(623.1, usd.SellCny);
            Assert.Equal(100, usd.LastUsd);

            // A CNY ticker works the other way: its Usd values divide by the rate, 620 / 6.2 =
            // 100, and its Cny values are the prices as they stand.
            MarketTicker cny = new MarketTicker() { Currency = CurrencyType.CNY, RmbUsdRate = 6.2, Last = 620, High = 626.2, Low = 613.8, Buy = 616.9, Sell = 623.1 };
            Assert.Equal(620, cny.LastCny);
            Assert.Equal(100, cny.LastUsd);
            Assert.Equal(101, cny.HighUsd);
            Assert.Equal(99, cny.LowUsd);
            Assert.Equal(99.5, cny.BuyUsd);
            Assert.Equal(100.5, cny.SellUsd);
            // A zero rate gives 0 for the Usd values rather than infinity or an exception.
            cny.RmbUsdRate = 0;
            Assert.Equal(0, cny.LastUsd);
        }

        [Fact]
        public void AccountAmountsStartAtZeroAndAccumulate()
        {
            // A currency never touched reads 0 free and has no finance unit at all.
            AccountInfo account = new AccountInfo();
            Assert.Equal(0, account.GetFreeAmount(CurrencyType.BTC));
            Assert.Null(account.GetFinanceUnit(CurrencyType.BTC));
            // Add accumulates and Set replaces: 1.5 − 0.5 = 1 free BTC, later set to 7, while
            // adding frozen CNY creates the CNY finance unit.
            account.AddFreeAmount(CurrencyType.BTC, 1.5);
            account.AddFreeAmount(CurrencyType.BTC, -0.5);
            account.SetFrozenAmount(CurrencyType.BTC, 2);
            account.AddFrozenAmount(CurrencyType.CNY, 3);
            Assert.Equal(1, account.GetFreeAmount(CurrencyType.BTC));
            Assert.Equal(2, account.GetFrozenAmount(CurrencyType.BTC));
            Assert.Equal(3, account.GetFrozenAmount(CurrencyType.CNY));
            Assert.Same(CurrencyType.CNY, account.GetFinanceUnit(CurrencyType.CNY).Currency);
            account.SetFreeAmount(CurrencyType.BTC, 7);
            Assert.Equal(7, account.GetFreeAmount(CurrencyType.BTC));
        }

        [Fact]
        public void ErrorFactoriesFillDefaultsAndOnlyGenericCodesAreUnknownToTheServer()
        {
            // Passing null as the message gives the default message text, and the market code and
            // raw received data are kept as given.
            ErrorMsg web = ErrorMsg.NewServerWebRequestError("bter", "GetTicker", null, "raw");
            Assert.Equal("服务端未知错误", web.Message);
            Assert.Equal("raw", web.ReceivedData);
            Assert.Equal("bter", web.MarketCode);
            Assert.Equal("客户端数据解析错误", ErrorMsg.NewClientDataParseError("bter", "m", "", "").Message);
            // An explicit message is kept in place of the default.
            Assert.Equal("boom", ErrorMsg.NewClientUnKnowError("bter", "m", "boom", "").Message);

            // The five generic factories, client or server side, all give false, while a specific
            // error such as an invalid id or password, and a bare ErrorMsg, give true.
            Assert.False(ErrorMsg.IsServerKnowServer(web));
            Assert.False(ErrorMsg.IsServerKnowServer(ErrorMsg.NewServerUnKnowError("bter", "m", "", "")));
            Assert.False(ErrorMsg.IsServerKnowServer(ErrorMsg.NewServerDataFormatError("bter", "m", "", "")));
            Assert.False(ErrorMsg.IsServerKnowServer(ErrorMsg.NewClientUnKnowError("bter", "m", "", "")));
            Assert.False(ErrorMsg.IsServerKnowServer(ErrorMsg.NewClientDataParseError("bter", "m", "", "")));
            Assert.True(ErrorMsg.IsServerKnowServer(ErrorMsg.NewInvalidIdOrPwdError("bter", "Login")));
            Assert.True(ErrorMsg.IsServerKnowServer(new ErrorMsg()));
        }

        [Fact]
        public void SampledSafeQuantitiesKeepAverageMaximumAndMinimum()
        {
            SampledSafeQtyData data = new SampledSafeQtyData();
            // With no samples the average is 0.
            Assert.Equal(0, data.BuyAvgSafeQty);
            data.AddBuySafeQty(2);
            data.AddBuySafeQty(4);
            data.AddBuySafeQty(1);
            // (2 + 4 + 1) / 3 = 2.333…, and the exact compare against 2.3333 shows the average is
            // rounded to four decimals.
            Assert.Equal(2.3333, data.BuyAvgSafeQty);
            Assert.Equal(4, data.BuyMaxSafeQty);
            Assert.Equal(1, data.BuyMinSafeQty);
            data.AddSellSafeDepthNum(3);
            data.AddSellSafeDepthNum(5);
            // Depth numbers keep statistics of their own, (3 + 5) / 2 = 4, separate from sell
            // quantities, which stay 0.
            Assert.Equal(4, data.SellAvgSafeDepthNum);
            Assert.Equal(5, data.SellMaxSafeDepthNum);
            Assert.Equal(3, data.SellMinSafeDepthNum);
            Assert.Equal(0, data.SellAvgSafeQty);
        }

        [Fact]
        public void RefreshCountersAreKeptPerPairAndKind()
        {
            TradePair btc = new TradePair(CurrencyType.BTC, CurrencyType.CNY), ltc = new TradePair(CurrencyType.LTC, CurrencyType.CNY);
            DataRefreshFlagCounterDic counters = new DataRefreshFlagCounterDic();
            // Ini registers only btc. Adding to the unregistered ltc pair does not throw, and its
            // counter never reads above zero.
            counters.Ini(new List<TradePair>() { btc });
            Assert.False(counters.IsCounterMoreThanZero(btc, DataRefreshFlagCounterDic.FlagCounterType.Depth));
            counters.AddCounterValue(btc, DataRefreshFlagCounterDic.FlagCounterType.Depth, 1);
            Assert.True(counters.IsCounterMoreThanZero(btc, DataRefreshFlagCounterDic.FlagCounterType.Depth));
            Assert.False(counters.IsCounterMoreThanZero(btc, DataRefreshFlagCounterDic.FlagCounterType.Trade));
            // Counters are kept per pair and kind, so the Trade counter stays untouched, and Depth
            // falls back to not above zero once decremented to 0.
            counters.AddCounterValue(btc, DataRefreshFlagCounterDic.FlagCounterType.Depth, -1);
            Assert.False(counters.IsCounterMoreThanZero(btc, DataRefreshFlagCounterDic.FlagCounterType.Depth));
            counters.AddCounterValue(ltc, DataRefreshFlagCounterDic.FlagCounterType.Ticker, 1);
            Assert.False(counters.IsCounterMoreThanZero(ltc, DataRefreshFlagCounterDic.FlagCounterType.Ticker));

            IMarketAgent agent = Support.StandIn.NewAgent("bitstamp");
            // A freshly built agent already has the Ticker counter of its hedge pair above zero.
            Assert.True(agent.DataRefreshFlagCounterDic.IsCounterMoreThanZero(agent.HedgeTradePair, DataRefreshFlagCounterDic.FlagCounterType.Ticker));
        }
    }
}
