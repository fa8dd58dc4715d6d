/*
 * Runs a set of exchange agents as one job and keeps exchange rates current for them. Start,
 * Pause, Continue and Stop pass each call to every agent and move Status through Init, Running,
 * Paused, Stopping and Stopped. They also set or reset EventForThread, so anything waiting on that
 * event blocks while the job is paused. Each agent added through AddMarketAgent also gets a rate
 * part in supperExchangeRateMgmt. RefreshRealExchangeRateFun runs on its own thread, takes a
 * snapshot of the currencies when it begins, and refetches stored rates older than five minutes
 * until RefreshRateStopFlag is set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrivaNex.MarketEngines.MarketAgent;
using BrivaNex.MarketEngines.Model;
using BrivaNex.Utility;
using System.Windows.Forms;
using System.Threading;
using BrivaNex.MarketEngines.CurrencyExchangeRate;

namespace BrivaNex.MarketEngines.TradeMgmt
{
    /// <summary>
    /// 市场信息整体功能区
    /// </summary> 
    public class MarketArea
    {
        /// <summary>
        /// 判断主窗口是否已经关闭，是 -> True
        /// </summary>
        public static bool IsMainFrameClosed = false;

        /// <summary>
        /// 汇率刷新的停止标记
        /// </summary>
        public bool RefreshRateStopFlag = false;

        /// <summary>
        /// MarketArea
        /// </summary>
        public MarketArea()
        {
            // The constructor only creates the rate thread; nothing here starts it.
            ThreadRefreshRmbUsdRate = new Thread(RefreshRealExchangeRateFun);
            // As a background thread, it does not keep the process alive once the foreground
            // threads end.
            ThreadRefreshRmbUsdRate.IsBackground = true;
            supperExchangeRateMgmt = new SupperExchangeRateMgmt(this);
        }

        /// <summary>
        /// 控制线程暂停与继续的事件
        /// </summary>
        protected ManualResetEvent EventForThread = new ManualResetEvent(true);

        #region public property

        private IList<IMarketAgent> marketAgentList = new List<IMarketAgent>();

        /// <summary>
        /// 所有的交易所代理对象
        /// </summary>
        public IList<IMarketAgent> MarketAgentList
        {
            get { return marketAgentList; }
            set { marketAgentList = value; }
        }
        #endregion

        #region Implement IBWAreaMgmt members

        #region IBWAreaMgmt return info
        /// <summary>
        /// 汇率的计算，美元对人民币
        /// </summary>
        public CurrencyType ReferCurrency
        {
            get { return CurrencyType.USD; }
        }

        /// <summary>
        /// 业务本地支持币种，人民币
        /// </summary>
        public CurrencyType LocalCurrency
        {
            get { return CurrencyType.CNY; }
        }

        #endregion

        /// <summary>
        /// 停止完成后触发
        /// </summary>
        public event EventHandler AfterStop;
        /// <summary>
        /// 启动完成后触发
        /// </summary>
        public event EventHandler AfterStart;

        /// <summary>
        /// 查询指定市场的IMarketAgent对象
        /// </summary>
        /// <param name="marketCode"></param>
        /// <returns></returns>
        public IMarketAgent GetMarketAgent(string marketCode)
        {
            // Returns the first agent whose market code matches, or null if none does.
            return (from a in MarketAgentList where a.Market.MarketCode == marketCode select a).FirstOrDefault();
        }

        /// <summary>
        /// 启动
        /// </summary>
        public void Start()
        {
            // Only an Init job can start, so a Stopped area cannot be started again through this
            // method.
            if (Status != AutoJobStatus.Init)
                return;
            EventForThread.Set();
            foreach (IMarketAgent marketAgent in marketAgentList)
            {
                try
                {
                    // Each agent starts on its own. A failure is logged with the market code and
                    // the loop moves on, so Status still becomes Running even if some agents
                    // failed.
                    marketAgent.Start(null);
                }
                catch (Exception e)
                {
                    BrivaNexLogger.Error("启动agent" + marketAgent.Market.MarketCode + "出现错误：" + e.Message + " " + e.StackTrace);
                }
            }
            Status = AutoJobStatus.Running;
            if (AfterStart != null) AfterStart(this,null);
        }

        /// <summary>
        /// 暂停
        /// </summary>
        public void Pause()
        {
            if (Status != AutoJobStatus.Running) return;
            // Reset makes anything waiting on EventForThread block until Continue or Stop sets the
            // event again.
            EventForThread.Reset();
            if (marketAgentList != null)
                foreach (IMarketAgent marketAgent in marketAgentList)
                {
                    marketAgent.Pause();
                }
            Status = AutoJobStatus.Paused;
        }

        /// <summary>
        /// 正常取消
        /// </summary>
        /// <param name="needRealStopedCallBack"></param>
        public void Stop(bool needRealStopedCallBack)
        {
            // Stop has no status guard, so it runs from any state.
            Status = AutoJobStatus.Stopping;
            // Set releases anything still blocked on the event after a Pause.
            EventForThread.Set();
            if (marketAgentList != null)
                foreach (IMarketAgent marketAgent in marketAgentList)
                {
                    marketAgent.Stop(needRealStopedCallBack);
                }
            // With the callback, the wait for agents happens on a thread-pool thread, and
            // AfterStop is raised there. Without it, Status becomes Stopped at once and AfterStop
            // is not raised.
            if (needRealStopedCallBack)
                ThreadPool.QueueUserWorkItem(new WaitCallback(StopCallBack), null);
            else
            {
                Status = AutoJobStatus.Stopped;
            }
        }

        /// <summary>
        /// 强制退出
        /// </summary>
        public void ForceStop()
        {
            // Status, EventForThread and AfterStop are left untouched here.
            if (marketAgentList != null)
                foreach (IMarketAgent marketAgent in marketAgentList)
                {
                    marketAgent.ForceStop();
                }
            try
            {
                if (ThreadRefreshRmbUsdRate != null && ThreadRefreshRmbUsdRate.IsAlive)
                    ThreadRefreshRmbUsdRate.Abort();
            }
            catch (ThreadAbortException)
            { }
        }

        /// <summary>
        /// 正常停止时等待交易所任务结束的回调函数
        /// </summary>
        /// <param name="obj"></param>
        private void StopCallBack(object obj)
        {
            foreach (IMarketAgent a in marketAgentList)
            {
                // Join is called on each agent in turn, so Stopped is set only after every agent
                // has returned from Join.
                a.Join();
            } 
            Status = AutoJobStatus.Stopped;
            if (AfterStop != null) AfterStop(this, null);
        }

        /// <summary>
        /// 继续
        /// </summary>
        public void Continue()
        {
            if (Status != AutoJobStatus.Paused) return;
            EventForThread.Set();
            if (marketAgentList != null)
                foreach (IMarketAgent marketAgent in marketAgentList)
                {
                    marketAgent.Continue();
                }
            this.Status = AutoJobStatus.Running;
        }

        /// <summary>
        /// 增加一个交易所API处理类
        /// </summary>
        /// <param name="marketAgent"></param>
        public void AddMarketAgent(IMarketAgent marketAgent)
        {
            // The refresh thread reads this list only once, when it begins, so agents added later
            // contribute no currencies to the refresh.
            marketAgentList.Add(marketAgent);
            // The rate manager receives a part for each agent added here; agents put straight into
            // MarketAgentList through its setter get none.
            supperExchangeRateMgmt.Add(new MarketExchangeRatePart(marketAgent));
        }


        /// <summary>
        /// 集中的汇率管理对象
        /// </summary>
        public SupperExchangeRateMgmt supperExchangeRateMgmt;

        /// <summary>
        /// 主任务的状态
        /// </summary>
        public AutoJobStatus Status;

        /// <summary>
        /// 刷新RMB对USD的过程类对象
        /// </summary>
        public Thread ThreadRefreshRmbUsdRate;

        /// <summary>
        /// 指定周期，刷新RMB/USD,USD/JPY等汇率
        /// </summary>
        public void RefreshRealExchangeRateFun()
        {
            // 从所有交易所支持的交易对中获取所有“实物币”类型的货币
            allRealCurrencyOfMarket = new Dictionary<string, CurrencyType>();
            foreach(IMarketAgent agent in marketAgentList)
            {
                foreach (TradePair tradePair in agent.SupportedTradePairs)
                { 
                    // Currencies are keyed by their ToString text, so each appears once however
                    // many pairs use it; virtual currencies are skipped.
                    if (!tradePair.FirstCurrency.IsVirtual && allRealCurrencyOfMarket.Keys.Contains(tradePair.FirstCurrency.ToString()) == false )
                    {
                        allRealCurrencyOfMarket.Add( tradePair.FirstCurrency.ToString(), tradePair.FirstCurrency);
                    }
                    if (!tradePair.SecondCurrency.IsVirtual && allRealCurrencyOfMarket.Keys.Contains(tradePair.SecondCurrency.ToString()) == false)
                    {
                        allRealCurrencyOfMarket.Add( tradePair.SecondCurrency.ToString(), tradePair.SecondCurrency);
                    }
                }
            }

            // 汇率组合：本地币种 VS 实物币种(汇率至少计算这个)
            allLocalAndReferCurrency = new Dictionary<string, CurrencyType>(); 
            // The base set holds every real currency that can serve as a local or reference
            // currency, taken in RealCurrencyListOrdered order.
            foreach (CurrencyType ct in CurrencyType.RealCurrencyListOrdered)
            {
                if (ct.CanBeLocalCurrence || ct.CanBeReferCurrence)
                {
                    if (!allLocalAndReferCurrency.Keys.Contains(ct.ToString()))
                    {
                        allLocalAndReferCurrency.Add(ct.ToString(),ct);
                    }
                } 
            }

            // 反复刷新
            while (!RefreshRateStopFlag)
            {
                foreach (CurrencyType baseCurrency in allLocalAndReferCurrency.Values)
                {
                    foreach (CurrencyType outCurrency in allRealCurrencyOfMarket.Values)
                    {
                        // 刷新汇率停止标记
                        if (RefreshRateStopFlag)
                            return;

                        // Same-code pairs are skipped without the 200 ms pause.
                        if (baseCurrency.Code == outCurrency.Code)
                            continue;
                               
                        ExchangeRate storedRate = ExchangeRateMgmt.GetExchangeRate( baseCurrency, outCurrency);
                        if (storedRate!= null)
                        {
                            // A rate stored less than five minutes ago is kept and skipped, also
                            // without pausing.
                            if( storedRate.LastUpdatedDate.AddMinutes(5) > DateTime.Now)
                            continue;
                        }

                        // 动态获取当前汇率
                        double rate = ExchangeRateHelper.GetCurrencyRate( baseCurrency,  outCurrency);
                        // Only positive rates are stored. A zero or negative result leaves any old
                        // rate in place, and that pair is tried again on the next pass.
                        if (rate > 0)
                        {  
                            lastRateUpdateTime = DateTime.Now;
                            ExchangeRate newRate = new ExchangeRate();
                            newRate.LastUpdatedDate =DateTime.Now;
                            newRate.Rate = rate;
                            ExchangeRateMgmt.SetExchangeRate(baseCurrency, outCurrency, newRate);
                        }
                        if (RefreshRateStopFlag)
                            return;
                        // Example: bases CNY and USD against CNY, USD and JPY give six pairs, two
                        // of them same-code and skipped. That leaves at most four fetches and 0.8
                        // s of pauses per pass before the 3 s wait.
                        Thread.Sleep(200);
                    }
                }
                // A stop set during this wait is seen when the while condition is next checked, up
                // to 3 s later.
                Thread.Sleep(3000);
            }
        }

        Dictionary<string, CurrencyType> allRealCurrencyOfMarket;

        Dictionary<string, CurrencyType> allLocalAndReferCurrency;
        #endregion

        /// <summary>
        /// Holds the time of the most recent stored rate; it starts at DateTime.MinValue.
        /// </summary>
        DateTime lastRateUpdateTime = DateTime.MinValue;
    }
}
