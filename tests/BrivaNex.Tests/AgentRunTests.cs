/*
 * These tests drive a market agent through Start, Pause, Continue, Stop, ForceStop and Join, drive
 * a MarketArea that runs two agents together, and call the agent's CheckOf probes with a correct
 * and a wrong secret. Each test runs inside a using block over a StandIn made from market states.
 * Refreshing happens on the agent's own threads, so the tests poll with WaitFor or wait on events
 * with a timeout instead of asserting right after a call.
 */
using System;
using System.Threading;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.Tests.Support;
using BrivaNex.Utility;
using Xunit;

namespace BrivaNex.Tests
{
    public class AgentRunTests
    {
        /// <summary>
        /// Polls every 50 ms until the condition holds or 20 s have passed, then asserts the
        /// condition once more. A condition that turns true at the deadline still passes, and a
        /// failure reports `what` as its message. For example, a ticker that appears after 3 s
        /// passes on about the 60th poll.
        /// </summary>
        private static void WaitFor(Func<bool> condition, string what)
        {
            DateTime deadline = DateTime.Now.AddSeconds(20);
            while (!condition() && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }
            Assert.True(condition(), what);
        }

        [Fact]
        public void StartRefreshesWhatTheCountersAskAndPauseContinueStopFollow()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitstamp", "BTC/USD", 600))))
            {
                IMarketAgent agent = StandIn.NewAgent("bitstamp");
                TradePair pair = agent.HedgeTradePair;
                agent.Start(null);
                Assert.Equal(AutoJobStatus.Running, agent.Status);
                Assert.True(agent.MarketSession.LoginFlag);
                WaitFor(() => agent.AccountInfo != null && agent.MarketTickerDic.GetData(pair) != null, "balances and ticker");
                // Only balances and the ticker are fetched after Start; depth and trades stay null
                // until their counters are raised below.
                Assert.Null(agent.MarketDepthDic.GetData(pair));
                Assert.Null(agent.MarketTradeDic.GetData(pair));

                // Raising the Depth and Trade counters by 1 for this pair is what the test expects
                // to start their refresh.
                agent.DataRefreshFlagCounterDic.AddCounterValue(pair, DataRefreshFlagCounterDic.FlagCounterType.Depth, 1);
                agent.DataRefreshFlagCounterDic.AddCounterValue(pair, DataRefreshFlagCounterDic.FlagCounterType.Trade, 1);
                WaitFor(() => agent.MarketDepthDic.GetData(pair) != null && agent.MarketTradeDic.GetData(pair) != null, "depth and trades");

                agent.Pause();
                Assert.Equal(AutoJobStatus.Pause, agent.Status);
                // The 1 s wait lets a refresh already in flight land before the ticker is taken.
                // Assert.Same then checks, 1.2 s later, that the very same object is still stored,
                // so even an equal new ticker would fail the test.
                Thread.Sleep(1000);
                MarketTicker paused = agent.MarketTickerDic.GetData(pair);
                Thread.Sleep(1200);
                Assert.Same(paused, agent.MarketTickerDic.GetData(pair));

                agent.Continue();
                Assert.Equal(AutoJobStatus.Running, agent.Status);
                // Waits until the stored ticker no longer equals the one taken while paused.
                WaitFor(() => agent.MarketTickerDic.GetData(pair) != paused, "refreshing again");

                ManualResetEvent stopped = new ManualResetEvent(false);
                // The handler is attached before Stop so that an AfterStop raised at once is not
                // missed; the event is awaited with a 20 s limit.
                agent.AfterStop += (sender, e) => stopped.Set();
                agent.Stop(true);
                Assert.True(stopped.WaitOne(20000), "AfterStop");
                Assert.Equal(AutoJobStatus.Stopped, agent.Status);
            }
        }

        [Fact]
        public void ForceStopAbortsTheRefreshThreadsAndStopWithoutCallBackWaitsForThem()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitstamp", "BTC/USD", 600))))
            {
                IMarketAgent agent = StandIn.NewAgent("bitstamp");
                agent.Start(null);
                agent.ForceStop();
                // Join runs on its own thread so the test can bound the wait to 15 s instead of
                // hanging if ForceStop leaves a thread running.
                Thread joiner = new Thread(agent.Join);
                joiner.Start();
                Assert.True(joiner.Join(15000), "threads ended");

                // The ticker thread sleeps 3 s after each refresh; Stopped must not show before it ends.
                IMarketAgent stopped = StandIn.NewAgent("bitstamp");
                stopped.MarketSetting.IntervalOfRefreshTicker = 3;
                stopped.Start(null);
                // Waiting for the first ticker puts the ticker thread in its 3 s sleep when
                // Stop(false) is called.
                WaitFor(() => stopped.MarketTickerDic.GetData(stopped.HedgeTradePair) != null, "ticker");
                stopped.Stop(false);
                Assert.Equal(AutoJobStatus.Stopped, stopped.Status);
                joiner = new Thread(stopped.Join);
                joiner.Start();
                // The 500 ms limit is far below the 3 s interval, so it passes only if the threads
                // had already ended when Stop(false) returned.
                Assert.True(joiner.Join(500), "threads ended before Stopped");
            }
        }

        [Fact]
        public void TheAreaRunsItsAgentsTogether()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitstamp", "BTC/USD", 600), StandIn.MarketState("bitfinex", "BTC/USD", 600))))
            {
                MarketArea area = new MarketArea();
                IMarketAgent bitstamp = StandIn.NewAgent("bitstamp", area: area), bitfinex = StandIn.NewAgent("bitfinex", area: area);
                area.AddMarketAgent(bitstamp);
                area.AddMarketAgent(bitfinex);
                // A lookup by market name returns the agent that was added, and a name that was
                // never added gives null.
                Assert.Same(bitfinex, area.GetMarketAgent("bitfinex"));
                Assert.Null(area.GetMarketAgent("mtgox"));

                area.Start();
                Assert.Equal(AutoJobStatus.Running, area.Status);
                Assert.Equal(AutoJobStatus.Running, bitstamp.Status);
                Assert.Equal(AutoJobStatus.Running, bitfinex.Status);
                area.Pause();
                // The area reports AutoJobStatus.Paused while its agents report
                // AutoJobStatus.Pause; these are two different members.
                Assert.Equal(AutoJobStatus.Paused, area.Status);
                Assert.Equal(AutoJobStatus.Pause, bitfinex.Status);
                area.Continue();
                Assert.Equal(AutoJobStatus.Running, area.Status);
                Assert.Equal(AutoJobStatus.Running, bitfinex.Status);

                // The count of 3 covers the area and both agents; Wait succeeds only if each of
                // the three AfterStop events fires within 20 s.
                CountdownEvent stopped = new CountdownEvent(3);
                area.AfterStop += (sender, e) => stopped.Signal();
                bitstamp.AfterStop += (sender, e) => stopped.Signal();
                bitfinex.AfterStop += (sender, e) => stopped.Signal();
                area.Stop(true);
                Assert.True(stopped.Wait(20000), "AfterStop");
                Assert.Equal(AutoJobStatus.Stopped, area.Status);
                Assert.Equal(AutoJobStatus.Stopped, bitstamp.Status);
                Assert.Equal(AutoJobStatus.Stopped, bitfinex.Status);
            }
        }

        [Fact]
        public void ChecksFindAWorkingConnectorAvailableAndAWrongSecretNot()
        {
            using (new StandIn(StandIn.State(StandIn.MarketState("bitfinex", "BTC/USD", 600))))
            {
                IMarketAgent agent = StandIn.NewAgent("bitfinex");
                Assert.True(agent.CheckOfLogin());
                Assert.True(agent.CheckOfGetAccountInfo());
                Assert.True(agent.CheckOfGetBTCTransactions());
                Assert.True(agent.CheckOfGetTicker());
                Assert.True(agent.CheckOfGetMarketDepth());
                Assert.True(agent.CheckOfGetMarketTrade());
                Assert.True(agent.CheckOfBuyOrder());
                Assert.True(agent.CheckOfSellOrder());
                Assert.True(agent.CheckOfCancelOrder());
                Assert.True(agent.CheckOfGetOrders());
                // CheckOfGetOrder is asserted only after a Buy of 1 at a price of 500 has
                // succeeded.
                Assert.True(agent.Buy(new MarketOrder() { TradePair = agent.HedgeTradePair, Price = 500, AmountOriginal = 1 }));
                Assert.True(agent.CheckOfGetOrder());

                // With a wrong secret the ticker probe still succeeds, while every probe for the
                // account or for orders fails.
                IMarketAgent wrong = StandIn.NewAgent("bitfinex", secret: "not-the-secret");
                Assert.True(wrong.CheckOfGetTicker());
                Assert.False(wrong.CheckOfGetAccountInfo());
                Assert.False(wrong.CheckOfGetOrders());
                Assert.False(wrong.CheckOfGetOrder());
                Assert.False(wrong.CheckOfBuyOrder());
                Assert.False(wrong.CheckOfSellOrder());
                Assert.False(wrong.CheckOfCancelOrder());
            }
        }
    }
}
