/*
 * Runs one exchange connection as a background job. It logs in, then keeps the session, balances,
 * order-book depth, recent trades and tickers fresh on five worker threads, and wraps each API
 * call so that a failure becomes an APIFunStatus record instead of an exception. Start, Pause,
 * Continue, Stop and ForceStop drive the workers through the shared StopFlag and the
 * EventForThread gate, which each loop checks on every pass. Refreshed data lands in per-pair
 * dictionaries that the order and pricing methods read. Buy, Sell and Cancel shift the cached
 * balances locally and mark cached depth and balances stale so the workers refetch them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using BrivaNex.Utility;
using BrivaNex.MarketEngines.Model;

using BrivaNex.MarketEngines.TradeMgmt;
using BrivaNex.MarketEngines.CurrencyExchangeRate;

namespace BrivaNex.MarketEngines.MarketAgent
{
    /// <summary>
    /// Everything here reaches the exchange through MarketAPI, including SupportedTradePairs.
    /// MarketAPI must therefore be assigned before Start, and before DataRefreshFlagCounterDic is
    /// first read.
    /// </summary>
    public abstract class AbstractMarketAgent : IMarketAgent
    {
        #region 字段属性
        /// <summary>
        /// Start clears this flag and Stop sets it. Each refresh loop checks it before and after
        /// every pass and before each trade pair, and returns from the thread method once it is
        /// true.
        /// </summary>
        private bool StopFlag = false;
        /// <summary>
        /// Lock object used only while the refresh-counter dictionary is created lazily.
        /// </summary>
        private object synObjForIniRefreshFlagCounterDic = new object();

        /// <summary>
        /// Counter dictionary that decides which pairs the depth, trade and ticker loops fetch; a
        /// loop fetches a pair only when the matching counter is above zero.
        /// </summary>
        private DataRefreshFlagCounterDic dataRefreshFlagCounterDic = null;
        public DataRefreshFlagCounterDic DataRefreshFlagCounterDic
        {
            get
            {
                // Double-checked creation: the outer test avoids locking on every read, and the
                // inner test stops two threads that both saw null from building two dictionaries.
                if (dataRefreshFlagCounterDic == null)
                {
                    lock (synObjForIniRefreshFlagCounterDic)
                    {
                        if (dataRefreshFlagCounterDic == null)
                        {
                            dataRefreshFlagCounterDic = new DataRefreshFlagCounterDic();
                            dataRefreshFlagCounterDic.Ini(this.SupportedTradePairs);

                            // Inside the lock the field is already assigned, so reading the
                            // property here returns it without entering the creation branch again.
                            // Only the Ticker counter is seeded, at 1 for every pair, so tickers
                            // refresh from the start while Depth and Trade stay as Ini left them.
                            foreach (TradePair tp in this.DataRefreshFlagCounterDic.Keys)
                            {
                                dataRefreshFlagCounterDic.AddCounterValue(tp, DataRefreshFlagCounterDic.FlagCounterType.Ticker, 1);
                            }
                        }
                    }
                }
                return dataRefreshFlagCounterDic;
            }
        }

        public MarketArea marketArea { get; set; }
        public IList<TradePair> SupportedTradePairs
        {
            get
            {
                // Read through MarketAPI on every access; this class keeps no copy of the list.
                return this.MarketAPI.SupportedTradePairs;
            }
        }
        public TradePair HedgeTradePair
        {
            get
            {
                // The first supported pair serves as the hedge pair; the order-probe methods place
                // their test orders on it.
                return this.SupportedTradePairs[0];
            }
        }
        /// <summary>
        /// Currency stamped on every order built by NewHedgeOrder; CNY unless changed.
        /// </summary>
        private CurrencyType hedgeCurrency = CurrencyType.CNY;
        public CurrencyType HedgeCurrency
        {
            get
            {
                return hedgeCurrency;
            }
            set
            {
                hedgeCurrency = value;
            }
        }

        private CurrencyType curCurrencyType = CurrencyType.CNY;
        public CurrencyType CurCurrencyType
        {
            get
            {
                return curCurrencyType;
            }
            set
            {
                curCurrencyType = value;
            }
        }
        /// <summary>
        /// When false, Buy and Sell take an order that cannot be found among recent orders right
        /// after placement as already closed, and set its Amount to 0.
        /// </summary>
        private bool canGetUnOpenOrder = true;
        public bool CanGetUnOpenOrder
        {
            get
            {
                return canGetUnOpenOrder;
            }
            set
            {
                canGetUnOpenOrder = value;
            }
        }
        /// <summary>
        /// Lifecycle state that the control methods use as a guard. For example, Start runs only
        /// from NotStarted or Stopped, and Pause only from Running.
        /// </summary>
        private AutoJobStatus status = AutoJobStatus.NotStarted;
        public AutoJobStatus Status
        {
            get
            {
                return status;
            }
            set
            {
                status = value;
            }
        }
        public string StatusString
        {
            get
            {
                // Each of the five known states has its own label; any other value gets the
                // fallback label.
                switch (this.Status)
                {
                    case AutoJobStatus.NotStarted:
                        return "未启动";
                    case AutoJobStatus.Running:
                        return "运行中";
                    case AutoJobStatus.Pause:
                        return "暂停中";
                    case AutoJobStatus.Stopping:
                        return "停止中";
                    case AutoJobStatus.Stopped:
                        return "已停止";
                    default:
                        return "未知";
                }
            }
        }
        /// <summary>
        /// Gate shared by all refresh threads, each of which blocks in WaitOne while it is reset.
        /// It starts signalled. Pause resets it, and Continue and Stop set it again; Stop does so
        /// that paused threads wake up and see StopFlag.
        /// </summary>
        protected ManualResetEvent EventForThread = new ManualResetEvent(true);

        /// <summary>
        /// IniThread builds these on each Start. They are null until the first Start, which is why
        /// Join and ForceStop test them for null.
        /// </summary>
        private Thread threadRefreshSession;
        private Thread threadRefreshMarketDepth;
        private Thread threadRefreshMarketTrade;
        private Thread threadRefreshAccountInfo;
        private Thread threadRefreshTicker;

        public event EventHandler AfterStop;
        public event EventHandler AfterStart;

        public Market Market { get; set; }
        public MarketAccount MarketAccount { get; set; }
        public MarketSetting MarketSetting { get; set; }
        /// <summary>
        /// Latest validated order book per trade pair. RefreshMarketDepth writes it; the safe-price
        /// methods read it and SetDataForTradeOutTime marks its entries stale.
        /// </summary>
        private MarketDataDic<MarketDepth> marketDepthDic = new MarketDataDic<MarketDepth>();
        public MarketDataDic<MarketDepth> MarketDepthDic
        {
            get
            {
                return marketDepthDic;
            }
            set
            {
                marketDepthDic = value;
            }
        }
        /// <summary>
        /// Not assigned within this class; the ForHedge safe-price variants walk whatever depth it
        /// holds.
        /// </summary>
        public MarketDepth MarketDepthForHedge { get; set; }
        /// <summary>
        /// Backing field passed by ref to MarketAPI.Login, which can replace the session object.
        /// The session loop and the hedge checks read LoginFlag and LastUpdatedDate from it.
        /// </summary>
        private MarketSession marketSession;
        public MarketSession MarketSession
        {
            get 
            { 
                
                return marketSession;
            }
            set 
            { 
                marketSession = value;
            }
        }
        /// <summary>
        /// Latest recent-trade list per pair. RefreshMarketTrade replaces it and
        /// GetTradeQtyWithInTime reads it to estimate traded volume.
        /// </summary>
        private MarketDataDic<MarketTrade> marketTradeDic=new MarketDataDic<MarketTrade>();
        public MarketDataDic<MarketTrade> MarketTradeDic
        {
            get
            {
                return marketTradeDic;
            }
            set
            {
                marketTradeDic = value;
            }
        }
        /// <summary>
        /// RefreshAccountInfo replaces this whole object on success. Between refreshes, Buy, Sell
        /// and Cancel adjust its free and frozen amounts in place.
        /// </summary>
        public AccountInfo AccountInfo { get; set; }

        /// <summary>
        /// 市场信息访问API
        /// </summary>
        public IMarketAPI MarketAPI { get; set; }

        /// <summary>
        /// Latest ticker per pair. With an all-tickers API, a single refresh can fill every pair at
        /// once.
        /// </summary>
        private MarketDataDic<MarketTicker> marketTickerDic = new MarketDataDic<MarketTicker>();
        public MarketDataDic<MarketTicker> MarketTickerDic
        {
            get
            {
                return marketTickerDic;
            }
            set
            {
                marketTickerDic = value;
            }
        }

        /// <summary>
        /// The settings are in seconds and become milliseconds here; e.g. 2.5 gives 2500, and the
        /// int cast drops any fraction of a millisecond. Each interval is virtual so a derived
        /// agent can override it.
        /// </summary>
        public virtual int RefreshAccountInfoInterval
        {
            get
            {
                return (int)(MarketSetting.IntervalOfRefreshAccountInfo * 1000);
            }
        }
        public virtual int RefreshMarketDepthInterval
        {
            get
            {
                return (int)(MarketSetting.IntervalOfRefreshDepthData * 1000);
            }
        }
        public virtual int RefreshSessionInterval
        {
            get
            {
                return (int)(MarketSetting.IntervalOfRefreshSession * 1000);
            }
        }
        public virtual int RefreshTradeDataInterval
        {
            get
            {
                return (int)(MarketSetting.IntervalOfRefreshTradeData * 1000);
            }
        }
        public virtual int RefreshTickerInterval
        {
            get
            {
                return (int)(MarketSetting.IntervalOfRefreshTicker * 1000);
            }
        }
        #endregion

        /// <summary>
        /// MarketAPI is still unassigned during this call, so the forwarding branch in
        /// SetMarketContext does not run here.
        /// </summary>
        public AbstractMarketAgent(Market market, MarketAccount marketAccount, MarketSetting marketSetting, MarketArea marketArea)
        {
            SetMarketContext(marketArea, market, marketAccount, marketSetting);
        }
        /// <summary>
        /// 设置市场上下文数据
        /// </summary>
        /// <param name="marketArea"></param>
        /// <param name="market"></param>
        /// <param name="marketAccount"></param>
        /// <param name="marketSetting"></param>
        public void SetMarketContext(MarketArea marketArea, Market market, MarketAccount marketAccount, MarketSetting marketSetting)
        {
            Market = market;
            MarketAccount = marketAccount;
            MarketSetting = marketSetting;
            this.marketArea = marketArea;
            // The context is forwarded only when an API object exists. Calling this again after
            // MarketAPI is set pushes the new credentials and settings to it.
            if (MarketAPI != null)
            {
                MarketAPI.SetMarketContext(market, marketAccount, marketSetting);
            }
        }
        /// <summary>
        /// Builds fresh Thread objects on each Start because a finished thread cannot be started
        /// again. Background threads do not keep the process alive. Each name carries the market
        /// code so agents can be told apart, and the session thread runs at a higher priority.
        /// </summary>
        private void IniThread()
        {
            threadRefreshSession = new Thread(new ThreadStart(FunRefreshSession));
            threadRefreshSession.IsBackground = true;
            threadRefreshSession.Name = Market.MarketCode + "_RefreshSession";
            threadRefreshSession.Priority = ThreadPriority.AboveNormal;

            threadRefreshMarketDepth = new Thread(new ThreadStart(FunRefreshMarketDepth));
            threadRefreshMarketDepth.IsBackground = true;
            threadRefreshMarketDepth.Name = Market.MarketCode + "_RefreshMarketDepth";

            threadRefreshMarketTrade = new Thread(new ThreadStart(FunRefreshMarketTrade));
            threadRefreshMarketTrade.IsBackground = true;
            threadRefreshMarketTrade.Name = Market.MarketCode + "_RefreshMarketTrade";

            threadRefreshAccountInfo = new Thread(new ThreadStart(FunRefreshAccountInfo));
            threadRefreshAccountInfo.IsBackground = true;
            threadRefreshAccountInfo.Name = Market.MarketCode + "_RefreshAccountInfo";

            threadRefreshTicker = new Thread(new ThreadStart(FunRefreshTicker));
            threadRefreshTicker.IsBackground = true;
            threadRefreshTicker.Name = Market.MarketCode + "_RefreshTicker";
        }
        public void Start(object arg)
        {
            // Calls made while Running, Pause or Stopping are ignored.
            if (Status != AutoJobStatus.NotStarted && Status != AutoJobStatus.Stopped)
            {
                return;
            }
            // StopFlag is cleared and the gate opened before any worker exists, so the new loops
            // neither exit nor block on their first check.
            StopFlag = false;
            EventForThread.Set();
            if (StopFlag)
            {
                return;
            }

            // Logs in synchronously before any worker runs. Its result is not checked, so the
            // workers start even when login fails, and the session loop then keeps retrying.
            Login();
            if (StopFlag)
            {
                return;
            }
            IniThread();

            if (StopFlag)
            {
                return;
            }
            // The session thread starts first and gets a one-second head start, so a session can
            // exist before the balance, depth, trade and ticker threads begin calling the API. The
            // 10 ms pauses only stagger the remaining starts.
            threadRefreshSession.Start();
            Thread.Sleep(1000);

            threadRefreshAccountInfo.Start();
            Thread.Sleep(10);

            threadRefreshMarketDepth.Start();
            Thread.Sleep(10);

            threadRefreshMarketTrade.Start();
            Thread.Sleep(10);
            Thread.Sleep(10);

            threadRefreshTicker.Start();

            // Status becomes Running only after all five threads have started, so Stop and Pause
            // are ignored until then. AfterStart is raised on the caller's thread with null event
            // args.
            Status = AutoJobStatus.Running;

            if (AfterStart != null)
            {
                AfterStart(this, null);
            }
        }
        private void ForceStopThread(Thread thread)
        {
            try
            {
                // Only threads that exist and are still alive are aborted; a ThreadAbortException
                // that reaches this frame is swallowed.
                if (thread != null && thread.IsAlive)
                {
                    thread.Abort();
                }
            }
            catch (ThreadAbortException)
            {

            }
        }
        /// <summary>
        /// Aborts all five workers at once instead of waiting for them to reach a StopFlag check.
        /// It is allowed only while Running or Pause.
        /// </summary>
        public void ForceStop()
        {
            if (Status != AutoJobStatus.Running && Status != AutoJobStatus.Pause)
            {
                return;
            }
            ForceStopThread(threadRefreshMarketTrade);
            ForceStopThread(threadRefreshMarketDepth);
            ForceStopThread(threadRefreshAccountInfo);
            ForceStopThread(threadRefreshSession);
            ForceStopThread(threadRefreshTicker);
        }

        public void Stop(bool needRealStopedCallBack)
        {
            if (Status != AutoJobStatus.Running && Status != AutoJobStatus.Pause)
            {
                return;
            }
            // Cooperative stop: StopFlag is set first, so that once the gate opens, paused threads
            // see the flag and exit rather than start a new pass.
            StopFlag = true;
            Status = AutoJobStatus.Stopping;
            EventForThread.Set();

            // When a callback is wanted, the wait for the workers runs on the thread pool and
            // AfterStop fires once they have all ended. Otherwise the caller blocks in Join and no
            // AfterStop is raised. A worker inside Thread.Sleep ends only after the sleep, so
            // either wait can last several seconds.
            if (needRealStopedCallBack)
            {
                ThreadPool.QueueUserWorkItem(new WaitCallback(StopCallBack), null);
            }
            else
            {
                this.Join();
                Status = AutoJobStatus.Stopped;
            }
        }
        private void StopCallBack(object obj)
        {
            // Status becomes Stopped before AfterStop is raised, so a handler may call Start
            // again.
            this.Join();

            Status = AutoJobStatus.Stopped;

            if (AfterStop != null)
            {
                AfterStop(this, null);
            }
        }
        public void Pause()
        {
            if (Status != AutoJobStatus.Running)
            {
                return;
            }
            // Resetting the gate does not interrupt a pass already under way. Each thread finishes
            // its current loop, including its sleeps, and then blocks at its next WaitOne.
            EventForThread.Reset();
            Status = AutoJobStatus.Pause;
        }
        public void Continue()
        {
            if (Status != AutoJobStatus.Pause)
            {
                return;
            }
            // Reopens the gate so the blocked loops resume with their next pass.
            EventForThread.Set();
            Status = AutoJobStatus.Running;
        }
        public double GetCurrencyFreeAmount(CurrencyType currency)
        {
            // Returns 0 until the first successful balance refresh has stored AccountInfo.
            if (this.AccountInfo == null)
            {
                return 0;
            }
            return this.AccountInfo.GetFreeAmount(currency);
        }
        public double GetCurrencyFrozenAmount(CurrencyType currency)
        {
            if (this.AccountInfo == null)
            {
                return 0;
            }
            return this.AccountInfo.GetFrozenAmount(currency);
        }
        #region 刷新线程
        private int countRefreshSession = 0;
        public bool RefreshSession()
        {
            try
            {
                // Attempt counter, incremented before each call whatever the outcome.
                countRefreshSession++;
                // One session refresh is a full Login. If an exception escapes, it is logged, the
                // calling thread sleeps 5 s, and the session loop then adds another 1 s.
                return Login();
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(Market.MarketCode + ":RefreshSession error:" + ex.Message + "\r\n" + ex.StackTrace);
                System.Threading.Thread.Sleep(5000);
                return false;
            }
        }
        private int countRefreshAccountInfo = 0;
        public bool RefreshAccountInfo()
        {
            try
            {
                countRefreshAccountInfo++;
                AccountInfo tempAccountInfo = GetAccountInfo();
                // A null fetch (missing credentials or an API failure) keeps the previous
                // AccountInfo, so balances stay at their last known values.
                if (tempAccountInfo == null)
                {
                    return false;
                }
                AccountInfo = tempAccountInfo;

                return true;
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(Market.MarketCode + ":RefreshAccountInfo error:" + ex.Message + "\r\n" + ex.StackTrace);
                System.Threading.Thread.Sleep(5000);
                return false;
            }
        }

        public bool RefreshMarketTicker(TradePair tradePair)
        {
            try
            {
                // When the API can fetch every ticker in one call, one request refreshes all
                // returned pairs whatever tradePair is. It reports success even if the list is
                // null or empty.
                if (this.MarketAPI.CanGetAllTickers)
                {
                    IList<MarketTicker> listTickers = GetAllTickers();
                    if (listTickers != null && listTickers.Count > 0)
                    {
                        foreach (MarketTicker tick in listTickers)
                        {
                            this.MarketTickerDic[tick.TradePair] = tick;
                        }
                    }
                }
                else
                {
                    // Otherwise only tradePair is fetched, and a null result reports failure while
                    // keeping the previous ticker.
                    MarketTicker tempMarketTicker = GetTicker(tradePair);
                    if (tempMarketTicker == null)
                    {
                        return false;
                    }
                    this.MarketTickerDic[tradePair] = tempMarketTicker;

                }
                return true;
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(Market.MarketCode + ":RefreshTicker error:" + ex.Message + "\r\n" + ex.StackTrace);
                // The 5 s sleep runs on the refreshing thread, so it also delays the ticker loop's
                // remaining pairs.
                System.Threading.Thread.Sleep(5000);
                return false;
            }
        }

        private int countRefreshMarketDepth = 0;
        public bool RefreshMarketDepth(TradePair tradePair)
        {
            try
            {
                countRefreshMarketDepth++;
                MarketDepth tempMarketDepth = GetMarketDepth(tradePair);

                // A null book or an empty side returns false without sleeping, and the previous
                // depth stays stored.
                if (tempMarketDepth == null || tempMarketDepth.Asks.Count == 0 || tempMarketDepth.Bids.Count == 0)
                {
                    return false;
                }
                // A crossed book is rejected, e.g. a best ask of 99 against a best bid of 100.
                // Each rejection below costs 0.5 s and keeps the previous depth.
                if (tempMarketDepth.Asks[0].Price < tempMarketDepth.Bids[0].Price)
                {
                    BrivaNexLogger.Error("获得到的{0}的市场深度数据有误，卖一价格{1} < 买一价格{2}", Market.MarketCode, tempMarketDepth.Asks[0].Price, tempMarketDepth.Bids[0].Price);
                    System.Threading.Thread.Sleep(500);
                    return false;
                }
                // Asks must rise from the best (lowest) ask outward. E.g. 101, 102, 103 passes; a
                // best ask above the last ask fails here before the pairwise scan.
                if (tempMarketDepth.Asks[0].Price > tempMarketDepth.Asks[tempMarketDepth.Asks.Count - 1].Price)
                {
                    BrivaNexLogger.Error("获得到的{0}的市场深度数据有误，卖一价格{1} 大于最末卖价{2}", Market.MarketCode, tempMarketDepth.Asks[0].Price, tempMarketDepth.Asks[tempMarketDepth.Asks.Count - 1].Price);
                    System.Threading.Thread.Sleep(500);
                    return false;
                }
                // Pairwise scan: equal neighbouring prices pass and only a strict decrease fails.
                // The log numbers levels from 1.
                for (int i = 0; i < tempMarketDepth.Asks.Count - 1; i++)
                {
                    if (tempMarketDepth.Asks[i].Price > tempMarketDepth.Asks[i + 1].Price)
                    {
                        BrivaNexLogger.Error("获得到的{0}的市场深度数据有误，卖{1}价格{2} 大于卖{3}价{4}", Market.MarketCode, i + 1, tempMarketDepth.Asks[i].Price, i + 1 + 1, tempMarketDepth.Asks[i + 1].Price);
                        System.Threading.Thread.Sleep(500);
                        return false;
                    }

                }
                // Bids must fall from the best (highest) bid outward. E.g. 100, 99, 98 passes.
                if (tempMarketDepth.Bids[0].Price < tempMarketDepth.Bids[tempMarketDepth.Bids.Count - 1].Price)
                {
                    BrivaNexLogger.Error("获得到的{0}的市场深度数据有误，买一价格{1} 小于最木买价{2}", Market.MarketCode, tempMarketDepth.Bids[0].Price, tempMarketDepth.Bids[tempMarketDepth.Bids.Count - 1].Price);
                    System.Threading.Thread.Sleep(500);
                    return false;
                }
                // Pairwise scan mirrored for bids: equal neighbours pass and only a strict
                // increase fails.
                for (int i = 0; i < tempMarketDepth.Bids.Count - 1; i++)
                {
                    if (tempMarketDepth.Bids[i].Price < tempMarketDepth.Bids[i + 1].Price)
                    {
                        BrivaNexLogger.Error("获得到的{0}的市场深度数据有误，买{1}价格{2} 小于买{3}价{4}", Market.MarketCode, i + 1, tempMarketDepth.Bids[i].Price, i + 1 + 1, tempMarketDepth.Bids[i + 1].Price);
                        System.Threading.Thread.Sleep(500);
                        return false;
                    }
                }

                // Only a book that passed every check replaces the stored one.
                MarketDepthDic[tradePair] = tempMarketDepth;

                return true;
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(Market.MarketCode + ":RefreshMarketDepth error:" + ex.Message + "\r\n" + ex.StackTrace);
                System.Threading.Thread.Sleep(5000);
                return false;
            }
        }

        private int countRefreshMarketTrade = 0;
        public bool RefreshMarketTrade(TradePair tradePair)
        {
            try
            {
                countRefreshMarketTrade++;
                MarketTrade tempMarketTrade = GetMarketTrade(tradePair);
                // A null result keeps the previous trade list for the pair.
                if (tempMarketTrade == null)
                {
                    return false;
                }

                MarketTradeDic[tradePair] = tempMarketTrade;

                return true;
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error(Market.MarketCode + ":RefreshMarketTrade error:" + ex.Message + "\r\n" + ex.StackTrace);
                System.Threading.Thread.Sleep(5000);
                return false;
            }
        }
        #endregion
        #region 访问API
        /// <summary>
        /// Each Need* flag equal to 1 requires the matching credential to be non-empty; any other
        /// value means the market does not need it. The method returns true when every required
        /// field is present, or when none is required.
        /// </summary>
        public bool IsMarketHasAccountInfo()
        {
            if (Market.NeedAccess == 1 && String.IsNullOrEmpty(MarketAccount.AccessKey))
            {
                return false;
            }
            if (Market.NeedSecret == 1 && String.IsNullOrEmpty(MarketAccount.SecretKey))
            {
                return false;
            }
            if (Market.NeedUserName == 1 && String.IsNullOrEmpty(MarketAccount.UserName))
            {
                return false;
            }
            if (Market.NeedPwd == 1 && String.IsNullOrEmpty(MarketAccount.Pwd))
            {
                return false;
            }
            if (Market.NeedTradePwd == 1 && String.IsNullOrEmpty(MarketAccount.TradePwd))
            {
                return false;
            }
            return true;
        }
        public bool Login()
        {
            ErrorMsg errMsg = null;
            bool result = false;
            try
            {
                // Without credentials, no private call is made and StatusOfLogin is cleared to
                // null rather than marked unavailable; CheckOfLogin reads null as failure too.
                if (IsMarketHasAccountInfo())
                {
                    // The API may replace marketSession through the ref parameter. An exception
                    // becomes an ErrorMsg, so the status below records it instead of throwing.
                    result = MarketAPI.Login(ref marketSession, out errMsg);
                }
                else
                {
                    StatusOfLogin = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "Login");
            }
            StatusOfLogin = new APIFunStatus()
            {
                Available = result,
                LastErrorMsg = errMsg
            };
            return result;
        }
        public AccountInfo GetAccountInfo()
        {
            ErrorMsg errMsg;
            AccountInfo tempAccountInfo = null;
            try
            {
                // Same credential gate as Login. Availability below depends only on a non-null
                // account being returned, whatever errMsg holds.
                if (IsMarketHasAccountInfo())
                {
                    tempAccountInfo = MarketAPI.GetAccountInfo(out errMsg);
                }
                else
                {
                    StatusOfGetAccountInfo = null;
                    return null;
                }
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetAccountInfo");
            }
            StatusOfGetAccountInfo = new APIFunStatus()
            {
                Available = tempAccountInfo != null,
                LastErrorMsg = errMsg
            };
            return tempAccountInfo;
        }
        public IList<MarketTicker> GetAllTickers()
        {
            ErrorMsg errMsg;
            IList<MarketTicker> tempAllTickers = null;
            try
            {
                // Shares StatusOfGetTicker with GetTicker, so that status reflects whichever
                // ticker call ran last. Availability requires a non-null list.
                tempAllTickers = MarketAPI.GetAllTickers(out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetTicker");
            }
            StatusOfGetTicker = new APIFunStatus()
            {
                Available = tempAllTickers != null,
                LastErrorMsg = errMsg
            };
            return tempAllTickers;
        }

        public MarketTicker GetTicker(TradePair tradePair)
        {
            ErrorMsg errMsg;
            MarketTicker tempTicker = null;
            try
            {
                tempTicker = MarketAPI.GetTicker(tradePair, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetTicker");
            }
            // Availability requires a ticker. A null result is unavailable even when no error was
            // reported.
            StatusOfGetTicker = new APIFunStatus()
            {
                Available = tempTicker != null,
                LastErrorMsg = errMsg
            };
            return tempTicker;
        }
        public IList<BTCTransaction> GetBTCTransactions(string type, int limitCount)
        {

            ErrorMsg errMsg;
            IList<BTCTransaction> tempList = null;
            try
            {
                tempList = MarketAPI.GetBTCTransactions(type, limitCount, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetBTCTransactions");
            }
            // Availability depends only on the absence of an error, so a null or empty list
            // without an error still counts as available.
            StatusOfGetBTCTransactions = new APIFunStatus()
            {
                Available = errMsg == null,
                LastErrorMsg = errMsg
            };
            return tempList;
        }
        public MarketOrder GetOrder(TradePair tradePair, String orderId)
        {
            ErrorMsg errMsg;
            MarketOrder tempOrder = null;
            try
            {
                tempOrder = MarketAPI.GetOrder(tradePair, orderId, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetOrder");
            }
            // As in GetBTCTransactions, the status depends only on errMsg, not on whether an order
            // came back.
            StatusOfGetOrder = new APIFunStatus()
            {
                Available = errMsg == null,
                LastErrorMsg = errMsg
            };
            return tempOrder;
        }
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair, int maxCount)
        {
            ErrorMsg errMsg;
            IList<MarketOrder> listTempOrders = null;
            try
            {
                // Both overloads write the same StatusOfGetOrders; maxCount goes to the API
                // unchanged.
                listTempOrders = MarketAPI.GetOrders(openOnly, tradePair, maxCount, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetOrders");
            }
            StatusOfGetOrders = new APIFunStatus()
            {
                Available = errMsg == null,
                LastErrorMsg = errMsg
            };
            return listTempOrders;
        }
        public IList<MarketOrder> GetOrders(bool openOnly, TradePair tradePair)
        {
            ErrorMsg errMsg;
            IList<MarketOrder> listTempOrders = null;
            try
            {
                listTempOrders = MarketAPI.GetOrders(openOnly, tradePair, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetOrders");
            }
            StatusOfGetOrders = new APIFunStatus()
            {
                Available = errMsg == null,
                LastErrorMsg = errMsg
            };
            return listTempOrders;
        }
        /// <summary>
        /// 用于在得到的委托列表中找当前传入订单的ID。
        /// 处理思路：（1）只处理买卖订单(2) 得到的委托价格、数量与下单的委托价格、交易数量相同（3）委托类型相同(4)得到的委托按委托时间排序(5)maxSearchCount表示从最上面开始搜索的条数
        /// </summary>
        /// <param name="order"></param>
        public virtual bool FetchOrderIdAndStatus(MarketOrder order, bool openOnly, int maxSearchCount)
        {
            // The API is called directly rather than through GetOrders, so StatusOfGetOrders is
            // untouched and an API error becomes an exception, which Buy and Sell catch and log.
            // The initial ErrorMsg is replaced by the out parameter before it is tested.
            ErrorMsg errMsg = new ErrorMsg();
            IList<MarketOrder> listOrders = MarketAPI.GetOrders(openOnly, order.TradePair, maxSearchCount, out errMsg);
            if (errMsg != null)
            {
                throw new Exception("FetchOrderIdAndStatus 错误" + errMsg.Message);
            }
            // No listed orders means the order cannot be matched, and false is returned.
            if (listOrders == null || listOrders.Count == 0)
            {
                return false;
            }
            // First pass: when the order already has an id, a listed order with that id supplies
            // the status, the remaining Amount and, if positive, the DealPrice. This pass scans
            // the whole list and ignores maxSearchCount.
            if (!String.IsNullOrEmpty(order.OrderId))
            {
                foreach (MarketOrder tempOrder in listOrders)
                {
                    if (order.OrderId == tempOrder.OrderId)
                    {
                        order.OrderId = tempOrder.OrderId;
                        order.Status = tempOrder.Status;
                        order.Amount = tempOrder.Amount;
                        if (tempOrder.DealPrice > 0)
                        {
                            order.DealPrice = tempOrder.DealPrice;
                        }
                        return true;
                    }
                }
            }

            // Second pass, in list order, takes the first row matching original amount, price and
            // type. rowCount counts rows that did not match, so with maxSearchCount 10 the scan
            // stops after the tenth non-matching row. Rows skipped for a conflicting id are not
            // counted.
            int rowCount = 1;
            foreach (MarketOrder tempOrder in listOrders)
            {
                if (order.AmountOriginal == tempOrder.AmountOriginal
                && order.Price == tempOrder.Price
                && tempOrder.Type == order.Type)
                {
                    //判断订单编号
                    if (!String.IsNullOrEmpty(order.OrderId)
                        && !String.IsNullOrEmpty(tempOrder.OrderId)
                        && order.OrderId != tempOrder.OrderId)
                    {
                        continue;
                    }
                    // An id is copied only when the order had none, so a known id is never
                    // overwritten.
                    if (String.IsNullOrEmpty(order.OrderId))
                    {
                        order.OrderId = tempOrder.OrderId;
                    }

                    order.Status = tempOrder.Status;
                    order.Amount = tempOrder.Amount;
                    // A zero or negative DealPrice from the list keeps the price set before
                    // submission.
                    if (tempOrder.DealPrice > 0)
                    {
                        order.DealPrice = tempOrder.DealPrice;
                    }
                    return true;
                }
                rowCount++;
                if (rowCount > maxSearchCount)
                {
                    break;
                }
            }
            return false;
        }
        public MarketDepth GetMarketDepth(TradePair tradePair)
        {
            ErrorMsg errMsg;
            MarketDepth tempMarketDepth = null;
            try
            {
                tempMarketDepth = MarketAPI.GetMarketDepth(tradePair, out errMsg);
                if (tempMarketDepth != null)
                {
                    // Stamps the requested pair on the result, whatever pair the API filled in.
                    tempMarketDepth.TradePair = tradePair;
                }
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetMarketDepth");
            }
            // Unavailable only when no depth came back and an error was reported. A null depth
            // without an error still counts as available.
            StatusOfGetMarketDepth = new APIFunStatus()
            {
                Available = tempMarketDepth != null || errMsg == null,
                LastErrorMsg = errMsg
            };

            return tempMarketDepth;
        }
        public MarketTrade GetMarketTrade(TradePair tradePair)
        {
            ErrorMsg errMsg;
            MarketTrade tempMarketTrade = null;
            try
            {
                tempMarketTrade = MarketAPI.GetMarketTrade(tradePair, out errMsg);
                if (tempMarketTrade != null)
                {
                    tempMarketTrade.TradePair = tradePair;
                }
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "GetMarketTrade");
            }
            // Same availability rule as GetMarketDepth: a null trade list without an error counts
            // as available.
            StatusOfGetMarketTrade = new APIFunStatus()
            {
                Available = tempMarketTrade != null || errMsg == null,
                LastErrorMsg = errMsg
            };

            return tempMarketTrade;
        }
        /// <summary>
        /// Called after a successful order or cancel. Setting LastUpdatedDate to DateTime.MinValue
        /// makes the depth and balance loops treat the data as older than any interval and refetch
        /// it on their next pass. For balances it also triggers the longer pre-refresh wait in
        /// FunRefreshAccountInfo.
        /// </summary>
        private void SetDataForTradeOutTime(MarketOrder order)
        {
            //交易过后让市场深度数据失效，并让账户信息失效
            if (order.TradePair != null && MarketDepthDic != null && MarketDepthDic.ContainsKey(order.TradePair))
            {
                MarketDepth tempMarketDepth = MarketDepthDic[order.TradePair];
                tempMarketDepth.LastUpdatedDate = DateTime.MinValue;
            }
            if (this.AccountInfo != null)
            {
                this.AccountInfo.LastUpdatedDate = DateTime.MinValue;
            }
            if (order != null && this.AccountInfo != null)
            {
                //下单时从可用转入冻结，撤单时转回
                double direction = order.Status == "cancelled" ? -1 : 1;
                // An ask moves AmountOriginal of the first currency from free to frozen; a bid
                // moves TradeMoney of the second currency. A cancelled order flips the sign to
                // move it back, e.g. cancelling an ask of 2 adds 2 to free and takes 2 from
                // frozen.
                if (order.Type == "ask")
                {
                    this.AccountInfo.AddFreeAmount(order.TradePair.FirstCurrency, -direction * order.AmountOriginal);
                    this.AccountInfo.AddFrozenAmount(order.TradePair.FirstCurrency, direction * order.AmountOriginal);
                }
                else if (order.Type == "bid")
                {
                    this.AccountInfo.AddFreeAmount(order.TradePair.SecondCurrency, -direction * order.TradeMoney);
                    this.AccountInfo.AddFrozenAmount(order.TradePair.SecondCurrency, direction * order.TradeMoney);
                }
            }
        }
        #region order相关api访问

        /// <summary>
        /// Forces Type to bid, then fills DealPrice and Amount from Price and AmountOriginal before
        /// submitting.
        /// </summary>
        public bool Buy(MarketOrder order)
        {
            order.Type = "bid";
            ErrorMsg errMsg = null;
            bool result = false;
            try
            {
                order.DealPrice = order.Price;
                order.Amount = order.AmountOriginal;
                result = MarketAPI.BuyOrder(order, out errMsg);
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "Buy");
            }
            try
            {
                // After a successful submission, this block shifts the cached balances and looks
                // the order up among the first 10 orders of any state to learn its id and status.
                // Failures here are only logged; they change neither the return value nor
                // StatusOfBuyOrder, which reflects the submission alone.
                if (result)
                {
                    SetDataForTradeOutTime(order);
                    bool fetchResult = FetchOrderIdAndStatus(order, false, 10);
                    // If the agent cannot list non-open orders, an order it cannot find is taken
                    // as filled at once.
                    if (!fetchResult && !CanGetUnOpenOrder)
                    {
                        order.Status = "closed";
                    }
                    // A closed order has nothing left to fill, so its remaining Amount is zeroed.
                    if (order.Status == "closed")
                    {
                        order.Amount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error("市场{0}交易成功后FetchOrderIdAndStatus错误：{1}\r\n{2}", order.MarketCode, ex.Message, ex.StackTrace);
            }

            StatusOfBuyOrder = new APIFunStatus()
            {
                Available = errMsg == null,
                LastErrorMsg = errMsg
            };
            return result;
        }
        public bool Sell(MarketOrder order)
        {
            // Mirror of Buy with Type ask and SellOrder; the same follow-up lookup and status
            // rules apply.
            order.Type = "ask";
            ErrorMsg errMsg;
            bool result = false;

            try
            {

                order.DealPrice = order.Price;
                order.Amount = order.AmountOriginal;
                result = MarketAPI.SellOrder(order, out errMsg);

            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "Sell");
            }
            try
            {
                if (result)
                {
                    SetDataForTradeOutTime(order);
                    bool fetchResult = FetchOrderIdAndStatus(order, false, 10);
                    if (!fetchResult && !CanGetUnOpenOrder)
                    {
                        order.Status = "closed";
                    }
                    if (order.Status == "closed")
                    {
                        order.Amount = 0;
                    }
                }
            }
            catch (Exception ex)
            {
                BrivaNexLogger.Error("市场{0}交易成功后FetchOrderIdAndStatus错误：{1}\r\n{2}", order.MarketCode, ex.Message, ex.StackTrace);
            }
            StatusOfSellOrder = new APIFunStatus()
            {
                Available = errMsg == null,
                LastErrorMsg = errMsg
            };
            return result;
        }
        public bool Cancel(MarketOrder order)
        {
            ErrorMsg errMsg;
            bool result = false;
            try
            {
                // The order is marked cancelled before balances are adjusted, so
                // SetDataForTradeOutTime reverses the freeze rather than applying it again.
                result = MarketAPI.CancelOrder(order, out errMsg);
                if (result)
                {
                    order.Status = "cancelled";
                    SetDataForTradeOutTime(order);
                }
            }
            catch (Exception ex)
            {
                errMsg = HandleAPIInvokeException(ex, "Cancel");
            }
            StatusOfCancelOrder = new APIFunStatus()
            {
                Available = errMsg == null,
                LastErrorMsg = errMsg
            };
            return result;
        }
        #endregion

        /// <summary>
        /// Logs every exception with the market code and method name, then classifies it. A
        /// System.Net.WebException becomes a server web-request error; anything else becomes a
        /// client unknown error. Callers store the result as LastErrorMsg.
        /// </summary>
        protected ErrorMsg HandleAPIInvokeException(Exception ex, String method)
        {
            ErrorMsg errMsg = null;
            BrivaNexLogger.Error(Market.MarketCode + ":" + method + " error:" + ex.Message + "\r\n" + ex.StackTrace);
            if (ex is System.Net.WebException)
            {
                errMsg = ErrorMsg.NewServerWebRequestError(Market.MarketCode, method, ex.Message, ex.StackTrace);
            }
            else
            {
                errMsg = ErrorMsg.NewClientUnKnowError(Market.MarketCode, method, ex.Message, ex.StackTrace);
            }
            return errMsg;
        }
        #endregion
        #region 线程函数
        /// <summary>
        /// Each pass blocks on the gate, then logs in again when there is no session, the last
        /// login failed, or the session is older than RefreshSessionInterval; e.g. with a 600 s
        /// interval, a session updated 601 s ago is refreshed. Passes are 10 ms apart, and a failed
        /// refresh adds 1 s.
        /// </summary>
        public void FunRefreshSession()
        {
            while (EventForThread.WaitOne())
            {
                if (StopFlag)
                {
                    return;
                }
                //登陆出错的情况下即MarketSession.LoginFlag==false，如果是链接第三方出错，那么即RefreshSession会抛出异常，第一种第三方不会抛出异常
                if (MarketSession == null || !MarketSession.LoginFlag
                    || MarketSession.LastUpdatedDate.AddMilliseconds(RefreshSessionInterval) < DateTime.Now)
                {
                    bool refreshResult = RefreshSession();
                    if (!refreshResult)
                    {
                        Thread.Sleep(1000);
                    }
                }
                if (StopFlag)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Visits every pair in the counter dictionary but fetches only those whose Depth counter
        /// is above zero and whose stored depth is missing or older than
        /// RefreshMarketDepthInterval.
        /// </summary>
        public void FunRefreshMarketDepth()
        {
            while (EventForThread.WaitOne())
            {
                if (StopFlag)
                {
                    return;
                }
                foreach (TradePair tradePair in this.DataRefreshFlagCounterDic.Keys)
                {
                    if (StopFlag)
                    {
                        return;
                    }
                    if (this.DataRefreshFlagCounterDic.IsCounterMoreThanZero(tradePair, DataRefreshFlagCounterDic.FlagCounterType.Depth))
                    {
                        MarketDepth tempMarketDepth = this.MarketDepthDic.GetData(tradePair);
                        if (tempMarketDepth != null
                        && tempMarketDepth.LastUpdatedDate.AddMilliseconds(RefreshMarketDepthInterval) >= DateTime.Now)
                        {
                            continue;
                        }
                        // A successful fetch is followed by a full interval's sleep before the
                        // next pair, so three stale pairs with a 2 s interval take about 6 s plus
                        // request time. A failure adds 1 s on top of the sleep inside
                        // RefreshMarketDepth.
                        bool refreshResult = RefreshMarketDepth(tradePair);
                        if (!refreshResult)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        else
                        {
                            Thread.Sleep(RefreshMarketDepthInterval);
                        }
                    }
                }
                if (StopFlag)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Same schedule as the depth loop, keyed on the Ticker counter, which the counter
        /// dictionary raises for every pair when it is created. When the API returns all tickers at
        /// once, the first fetch also renews the other pairs, which are then skipped as fresh.
        /// </summary>
        public void FunRefreshTicker()
        {
            while (EventForThread.WaitOne())
            {
                if (StopFlag)
                {
                    return;
                }
                foreach (TradePair tradePair in this.DataRefreshFlagCounterDic.Keys)
                {
                    if (StopFlag)
                    {
                        return;
                    }
                    if (this.DataRefreshFlagCounterDic.IsCounterMoreThanZero(tradePair, DataRefreshFlagCounterDic.FlagCounterType.Ticker))
                    {
                        MarketTicker tempMarketTicker = this.MarketTickerDic.GetData(tradePair);
                        if (tempMarketTicker != null
                        && tempMarketTicker.LastUpdatedDate.AddMilliseconds(RefreshTickerInterval) >= DateTime.Now)
                        {
                            continue;
                        }
                        bool refreshResult = RefreshMarketTicker(tradePair);
                        if (!refreshResult)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        else
                        {
                            Thread.Sleep(RefreshTickerInterval);
                        }
                    }
                }
                if (StopFlag)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// Same schedule as the depth loop, keyed on the Trade counter and
        /// RefreshTradeDataInterval.
        /// </summary>
        public void FunRefreshMarketTrade()
        {
            while (EventForThread.WaitOne())
            {
                if (StopFlag)
                {
                    return;
                }
                foreach (TradePair tradePair in this.DataRefreshFlagCounterDic.Keys)
                {
                    if (StopFlag)
                    {
                        return;
                    }
                    if (this.DataRefreshFlagCounterDic.IsCounterMoreThanZero(tradePair, DataRefreshFlagCounterDic.FlagCounterType.Trade))
                    {
                        MarketTrade tempMarketTrade = this.MarketTradeDic.GetData(tradePair);
                        if (tempMarketTrade != null
                            && tempMarketTrade.LastUpdatedDate.AddMilliseconds(RefreshTradeDataInterval) >= DateTime.Now)
                        {
                            continue;
                        }
                        bool refreshResult = RefreshMarketTrade(tradePair);
                        if (!refreshResult)
                        {
                            Thread.Sleep(1000);
                            continue;
                        }
                        else
                        {
                            Thread.Sleep(RefreshTradeDataInterval);
                        }
                    }
                }


                if (StopFlag)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Balances are refreshed when none are cached or they are older than
        /// RefreshAccountInfoInterval.
        /// </summary>
        public void FunRefreshAccountInfo()
        {
            while (EventForThread.WaitOne())
            {
                if (StopFlag)
                {
                    return;
                }
                if (AccountInfo == null || AccountInfo.LastUpdatedDate.AddMilliseconds(RefreshAccountInfoInterval) < DateTime.Now)
                {
                    // A DateTime.MinValue stamp, which SetDataForTradeOutTime sets after each
                    // order or cancel, first costs 5 s for one hard-coded market code and 3 s for
                    // all others. A null AccountInfo is fetched without that wait.
                    if (AccountInfo != null && AccountInfo.LastUpdatedDate == DateTime.MinValue)
                    {
                        //第一次登陆，要识别验证码，故要间隔稍长一点
                        if (this.Market.MarketCode == "chbtc")
                        {
                            System.Threading.Thread.Sleep(5000);
                        }
                        else
                        {
                            Thread.Sleep(3000);
                        }
                    }
                    bool refreshResult = RefreshAccountInfo();
                    if (!refreshResult)
                    {
                        Thread.Sleep(1000);
                    }
                }
                if (StopFlag)
                {
                    return;
                }
                Thread.Sleep(10);
            }
        }
        #endregion

        #region 安全价格计算

        public void FunSampledDepthData()
        {
            while (EventForThread.WaitOne())
            {
                if (StopFlag)
                {
                    return;
                }
                Thread.Sleep(2000);
            }
        }
        public SampledDepthData GetSampledDepthData()
        {
            return null;
        }
        #endregion
        #region 扩展函数

        /// <summary>
        /// 获取到所存市场中，在指定时间之内的买入或卖出的成交量之和
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="withinSecondes"></param>
        /// <param name="type">值为MarketTradeUnit.SellType或MarketTradeUnit.BuyType</param>
        /// <returns></returns>
        public double GetTradeQtyWithInTime(TradePair tradePair, double withinSecondes, String type)
        {
            // Estimates how much trades on one side over withinSecondes, using the latest 100
            // stored trades or fewer. The amounts of trades whose Type equals type or is null are
            // summed, divided by the time those trades span, and scaled to withinSecondes.
            MarketTrade tempTrade = MarketTradeDic[tradePair];
            //时间跨度与成交量取同样的最近100条；没有买卖方向的成交两边都计入
            double totalSeconds = (tempTrade.TradeList.Last().Date - tempTrade.TradeList.Skip(Math.Max(0, tempTrade.TradeList.Count - 100)).First().Date).TotalSeconds;
            double qty = 0;
            if (tempTrade.TradeList.Count <= 100)
            {
                qty = tempTrade.TradeList.Where((o) => o.Type == null || o.Type == type).Select((o) => { return o.Amount; }).Sum();
            }
            else
            {
                qty = tempTrade.TradeList.Skip(tempTrade.TradeList.Count - 100).Where((o) => o.Type == null || o.Type == type).Select((o) => { return o.Amount; }).Sum();
            }

            // A span of 1 s or less, including a negative one, is clamped to 1 s so the rate stays
            // finite.
            if (totalSeconds <= 1)
            {
                totalSeconds = 1;
            }
            return withinSecondes * qty / (totalSeconds);
        }


        /// <summary>
        /// 根据市场流动性计算出安全卖出价格
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="qty"></param>
        /// <param name="safeQty"></param>
        /// <returns></returns>
        public double GetSafeSellPrice(TradePair tradePair, double qty, out double safeQty, out int depthNum)
        {

            // Expected sell volume over MarketSetting.SafeTime is reserved ahead of the order, so
            // the bid walk in the overload below must cover both.
            double qtyExcluedInSellMarket = GetTradeQtyWithInTime(tradePair, MarketSetting.SafeTime, MarketTradeUnit.MarketTradeUnitType.Sell);
            MarketDepth marketDepth = MarketDepthDic[tradePair];
            double safeRate = MarketSetting.SafeQtyRate;
            double minSafeQty = MarketSetting.MinSafeQty;
            return GetSafeSellPrice(qtyExcluedInSellMarket, qty, safeRate, minSafeQty, marketDepth, out safeQty, out depthNum);

        }
        /// <summary>
        /// 根据流动性计算卖出价格
        /// </summary>
        /// <param name="qtyExcluedInSellMarket">在卖入市场排除的安全数量</param>
        /// <param name="qty">想卖出的数量</param>
        /// <param name="safeRate">在qty之上的额外数量安全比例如0.1</param>
        /// <param name="minSafeQty">最小安全数量如0.001</param>
        /// <returns></returns>
        public double GetSafeSellPrice(double qtyExcluedInSellMarket, double qty, double safeRate, double minSafeQty, MarketDepth marketDepth, out double safeQty, out int depthNum)
        {
            double sumQty = 0;
            double tempPrice = 0;
            depthNum = 0;
            // safeQty = reserved volume + max(qty * (1 + safeRate / 100), minSafeQty), with
            // safeRate taken as a percentage. E.g. reserved 0.5, qty 2 and safeRate 10 give 0.5 +
            // 2.2 = 2.7.
            safeQty = qtyExcluedInSellMarket + Math.Max((qty * (1 + safeRate / 100)), minSafeQty);

            // Walks the bids from the best downward and adds up their amounts. With 1 unit each at
            // 300, 299 and 298, the total reaches 3 at the third level, so depthNum is 3 and the
            // price is 297.99. If the whole book is too thin, it returns 0 with depthNum 0.
            for (int i = 0; i < marketDepth.Bids.Count; i++)
            {
                sumQty += marketDepth.Bids[i].Amount;
                if (sumQty >= safeQty)
                {
                    depthNum = i + 1;
                    // Prices above 100 are shaded down by 0.01; smaller ones are used as they are.
                    // Both are rounded to 8 decimals.
                    if (marketDepth.Bids[i].Price > 100)
                    {
                        tempPrice = Math.Round(marketDepth.Bids[i].Price - 0.01, 8);
                    }
                    else
                    {
                        tempPrice = Math.Round(marketDepth.Bids[i].Price, 8);
                    }
                    break;
                }
            }
            return tempPrice;
        }
        public double GetSafeSellPriceForHedge(double qtyExcluedInSellMarket, double qty, double safeRate, double minSafeQty, out double safeQty, out int depthNum)
        {

            // Same walk against MarketDepthForHedge, with the reserved volume supplied by the
            // caller.
            return GetSafeSellPrice(qtyExcluedInSellMarket, qty, safeRate, minSafeQty, MarketDepthForHedge, out safeQty, out depthNum);

        }
        /// <summary>
        /// 根据流动性计算安全购入价格
        /// </summary>
        /// <param name="tradePair"></param>
        /// <param name="qty"></param>
        /// <param name="safeQty"></param>
        /// <returns></returns>
        public double GetSafeBuyPrice(TradePair tradePair, double qty, out double safeQty, out int depthNum)
        {
            // Expected buy volume over MarketSetting.SafeTime is reserved ahead of the order
            // before the ask walk.
            double qtyExcluedOfBuyMarket = GetTradeQtyWithInTime(tradePair, MarketSetting.SafeTime, MarketTradeUnit.MarketTradeUnitType.Buy);
            MarketDepth marketDepth = MarketDepthDic[tradePair];
            double safeRate = MarketSetting.SafeQtyRate;
            double minSafeQty = MarketSetting.MinSafeQty;
            return GetSafeBuyPrice(qtyExcluedOfBuyMarket, qty, safeRate, minSafeQty, marketDepth, out safeQty, out depthNum);

        }
        /// <summary>
        /// 根据流动性计算安全购入价格
        /// </summary>
        /// <param name="qtyExcluedOfBuyMarket">在搜购市场排除的安全数量</param>
        /// <param name="qty">想购入的数量</param>
        /// <param name="safeRate">在qty之上的额外数量安全比例如0.1</param>
        /// <param name="minSafeQty">最小安全数量如0.001</param>
        /// <returns></returns>
        public double GetSafeBuyPrice(double qtyExcluedOfBuyMarket, double qty, double safeRate, double minSafeQty, MarketDepth marketDepth, out double safeQty, out int depthNum)
        {
            double sumQty = 0;
            double tempPrice = 0;
            depthNum = 0;

            safeQty = qtyExcluedOfBuyMarket + Math.Max((qty * (1 + safeRate / 100)), minSafeQty);


            // Mirror of the sell walk, over asks from the lowest upward, with prices above 100
            // raised by 0.01. E.g. asks of 1 unit at 300, 301 and 302 with safeQty 2.7 give
            // depthNum 3 and 302.01. A book too thin returns 0.
            for (int i = 0; i < marketDepth.Asks.Count; i++)
            {
                sumQty += marketDepth.Asks[i].Amount;
                if (sumQty >= safeQty)
                {
                    depthNum = i + 1;
                    if (marketDepth.Asks[i].Price > 100)
                    {
                        tempPrice = Math.Round(marketDepth.Asks[i].Price + 0.01, 8);
                    }
                    else
                    {
                        tempPrice = Math.Round(marketDepth.Asks[i].Price, 8);
                    }
                    break;
                }
            }
            return tempPrice;
        }

        public double GetSafeBuyPriceForHedge(double qtyExcluedOfBuyMarket, double qty, double safeRate, double minSafeQty, out double safeQty, out int depthNum)
        {

            // Same ask walk against MarketDepthForHedge.
            return GetSafeBuyPrice(qtyExcluedOfBuyMarket, qty, safeRate, minSafeQty, MarketDepthForHedge, out safeQty, out depthNum);

        }
        #endregion
        #region 其它函数

        public bool CanCalHedgePair()
        {
            // Requires a running agent with a logged-in session, and logs the first condition that
            // fails.
            if (this.Status != AutoJobStatus.Running)
            {
                BrivaNexLogger.Info("{0}不符合计算交易对条件：没有运行", this.Market.MarketCode);
                return false;
            }
            if (this.MarketSession == null || !this.MarketSession.LoginFlag)
            {
                BrivaNexLogger.Info("{0}不符合计算交易对条件：没有登录", this.Market.MarketCode);
                return false;
            }
            return true;
        }
        public bool CanMakeHedgeTrade()
        {
            if (Status != AutoJobStatus.Running)
            {
                BrivaNexLogger.Info("{0}不符合计算交易对条件：没有运行", this.Market.MarketCode);
                return false;
            }
            if (MarketSession == null || !MarketSession.LoginFlag)
            {
                BrivaNexLogger.Info("{0}不符合计算交易对条件：没有登录", this.Market.MarketCode);
                return false;
            }
            // Beyond the CanCalHedgePair checks, the last buy and sell calls must have been
            // available. Both statuses stay null until a Buy and a Sell have run, for example
            // through CheckOfBuyOrder and CheckOfSellOrder, so a fresh agent fails here.
            if (this.StatusOfBuyOrder == null || !this.StatusOfBuyOrder.Available)
            {
                BrivaNexLogger.Info("{0}不符合计算交易对条件：购买API状态为不可用", this.Market.MarketCode);
                return false;
            }
            if (this.StatusOfSellOrder == null || !this.StatusOfSellOrder.Available)
            {
                BrivaNexLogger.Info("{0}不符合计算交易对条件：卖出API状态为不可用", this.Market.MarketCode);
                return false;
            }
            return true;
        }

        public double GetBuyFee(double amount)
        {
            double fee = 0;
            // Percent type: amount * rate / 100, e.g. 1000 at 0.2 gives 2. Any other type returns
            // the rate itself as a flat fee, whatever the amount.
            if (MarketSetting.BuyFeeRateType == MarketSetting.FeeRateType.Percent)
            {
                fee = (amount * MarketSetting.BuyFeeRate / 100);
            }
            else
            {
                fee = MarketSetting.BuyFeeRate;
            }
            return fee;
        }
        public double GetSellFee(double amount)
        {
            double fee = 0;
            // Same rule as GetBuyFee, using the sell rate and sell rate type.
            if (MarketSetting.SellFeeRateType == MarketSetting.FeeRateType.Percent)
            {
                fee = (amount * MarketSetting.SellFeeRate / 100);
            }
            else
            {
                fee = MarketSetting.SellFeeRate;
            }
            return fee;
        }
        /// <summary>
        /// Waits for each worker in turn, skipping threads never created or already finished. The
        /// loops end only on StopFlag or an abort, so without one of these this call never returns.
        /// </summary>
        public void Join()
        {
            if (threadRefreshMarketTrade != null && threadRefreshMarketTrade.IsAlive)
            {
                threadRefreshMarketTrade.Join();
            }
            if (threadRefreshMarketDepth != null && threadRefreshMarketDepth.IsAlive)
            {
                threadRefreshMarketDepth.Join();
            }
            if (threadRefreshAccountInfo != null && threadRefreshAccountInfo.IsAlive)
            {
                threadRefreshAccountInfo.Join();
            }
            if (threadRefreshSession != null && threadRefreshSession.IsAlive)
            {
                threadRefreshSession.Join();
            }
            if (threadRefreshTicker != null && threadRefreshTicker.IsAlive)
            {
                threadRefreshTicker.Join();
            }
        }
        /// <summary>
        /// 用最后一次获得的深度数据、交易数据进行数据计算
        /// </summary>
        public void SetNewMarketDataForCal()
        {
            throw new Exception("待实现");
        }
        #endregion

        /// <summary>
        /// 获取对冲市场的订单
        /// </summary>
        /// <param name="localCurrency">本地兑换货币，原来对冲币币的币种就是跟的本订单兑换币种，现在有必要拆开，对冲可以原来的人民币，本订单可以是美元、港币、日元等</param>
        /// <returns></returns>
        public MarketOrder NewHedgeOrder(CurrencyType localCurrency)
        {
            // Builds an unsubmitted order priced in HedgeCurrency, with RateToLocal converting
            // into localCurrency. Type, pair, price and amounts are left unset; Buy or Sell sets
            // Type.
            MarketOrder order = new MarketOrder();
            order.MarketCode = Market.MarketCode;
            order.LocalCurrency = localCurrency;
            order.Currency = HedgeCurrency;
            // Looked up once at creation, so later rate changes do not affect this order.
            order.RateToLocal = ExchangeRateMgmt.GetExchangeRate(order.Currency, order.LocalCurrency).Rate;
            order.Status = "new";
            order.CreationDate = DateTime.Now;
            order.LastUpdatedDate = DateTime.Now;
            order.Operation = MarketOrder.OperationType.Trade;
            return order;
        }

        #region 登录等方法的状态
        /// <summary>
        /// 登陆的可用状态
        /// </summary>
        public APIFunStatus StatusOfLogin
        {
            // Null until Login runs, and reset to null when credentials are missing.
            get;
            set;
        }

        /// <summary>
        /// 获得账户信息的可用状态
        /// </summary>
        public APIFunStatus StatusOfGetAccountInfo
        {
            get;
            set;
        }

        /// <summary>
        /// 获得交易（买入BTC或卖出BTC的）记录的可用状态
        /// </summary>
        public APIFunStatus StatusOfGetBTCTransactions
        {
            get;
            set;
        }

        /// <summary>
        /// 获得委托的可用状态（通过OrderId获得）
        /// </summary>
        public APIFunStatus StatusOfGetOrder
        {
            get;
            set;
        }

        /// <summary>
        /// 获得委托的可用状态（获得所有或者其中某一流通对指定个数委托记录）
        /// </summary>
        public APIFunStatus StatusOfGetOrders
        {
            get;
            set;
        }
        /// <summary>
        /// 获取报价
        /// </summary>
        public APIFunStatus StatusOfGetTicker
        {
            get;
            set;
        }
        /// <summary>
        /// 获得市场深度的可用状态
        /// </summary>
        public APIFunStatus StatusOfGetMarketDepth
        {
            get;
            set;
        }

        /// <summary>
        /// 获得市场交易的可用状态
        /// </summary>
        public APIFunStatus StatusOfGetMarketTrade
        {
            get;
            set;
        }

        /// <summary>
        /// 买入订单的可用状态
        /// </summary>
        public APIFunStatus StatusOfBuyOrder
        {
            get;
            set;
        }

        /// <summary>
        /// 卖出订单的可用状态
        /// </summary>
        public APIFunStatus StatusOfSellOrder
        {
            get;
            set;
        }

        /// <summary>
        /// 取消订单的可用状态
        /// </summary>
        public APIFunStatus StatusOfCancelOrder
        {
            get;
            set;
        }

        #endregion

        public bool CheckOfLogin()
        {
            // Performs a real login, which may replace the current session.
            Login();
            return StatusOfLogin != null && StatusOfLogin.Available;
        }
        public bool CheckOfGetAccountInfo()
        {
            
            // The result is discarded and only the status is read, so the cached AccountInfo is
            // not updated.
            GetAccountInfo();
            return StatusOfGetAccountInfo != null && StatusOfGetAccountInfo.Available;
        }
        public bool CheckOfGetBTCTransactions()
        {
            // Probes with a fixed type argument and a limit of 10; any call that reports no error
            // passes.
            GetBTCTransactions("buybtc", 10);
            return StatusOfGetBTCTransactions != null && StatusOfGetBTCTransactions.Available;
        }
        /// <summary>
        /// 先查找工作订单，如没有再查找历史订单
        /// </summary>
        /// <returns></returns>
        public bool CheckOfGetOrder()
        {
            // GetOrder is probed only when a first order exists to look up. Otherwise the previous
            // StatusOfGetOrder, possibly null, decides the result.
            IList<MarketOrder> tempOrderList = GetOrders(false, null);
            if (tempOrderList != null && tempOrderList.Count > 0)
            {
                GetOrder(tempOrderList[0].TradePair, tempOrderList[0].OrderId);
            }
            return StatusOfGetOrder != null && StatusOfGetOrder.Available;
        }
        public bool CheckOfGetOrders()
        {
            GetOrders(false, null);
            return StatusOfGetOrders != null && StatusOfGetOrders.Available;
        }
        public bool CheckOfGetMarketDepth()
        {
            // No null check is needed because GetMarketDepth assigns its status on every path, and
            // GetTicker does the same.
            GetMarketDepth(SupportedTradePairs[0]);
            return StatusOfGetMarketDepth.Available;
        }
        public bool CheckOfGetTicker()
        {
            GetTicker(SupportedTradePairs[0]);
            return StatusOfGetTicker.Available;
        }
        public bool CheckOfGetMarketTrade()
        {
            GetMarketTrade(SupportedTradePairs[0]);
            return StatusOfGetMarketTrade != null && StatusOfGetMarketTrade.Available;
        }
        public bool CheckOfBuyOrder()
        {
            // Submits a real 0.01 buy at a fixed price of 100 on the hedge pair through Buy, so
            // balances shift and the order is looked up as for any order. It is cancelled only
            // when an id was obtained, and the result reflects whether the submission reported an
            // error.
            MarketOrder tempOrder = new MarketOrder();
            tempOrder.TradePair = HedgeTradePair;
            tempOrder.AmountOriginal = 0.01;
            tempOrder.Price = 100;
            tempOrder.DealPrice = tempOrder.Price;
            tempOrder.Amount = tempOrder.AmountOriginal;
            bool result = Buy(tempOrder);
            if (result && !String.IsNullOrEmpty(tempOrder.OrderId))
            {
                Cancel(tempOrder);
            }
            return StatusOfBuyOrder != null && StatusOfBuyOrder.Available;
        }
        public bool CheckOfSellOrder()
        {
            // Same probe as CheckOfBuyOrder, but as a 0.01 sell at a fixed price of 100000.
            MarketOrder tempOrder = new MarketOrder();
            tempOrder.TradePair = HedgeTradePair;
            tempOrder.AmountOriginal = 0.01;
            tempOrder.Price = 100000;
            tempOrder.DealPrice = tempOrder.Price;
            tempOrder.Amount = tempOrder.AmountOriginal;
            bool result = Sell(tempOrder);
            if (result && !String.IsNullOrEmpty(tempOrder.OrderId))
            {
                Cancel(tempOrder);
            }
            return StatusOfSellOrder != null && StatusOfSellOrder.Available;
        }
        public bool CheckOfCancelOrder()
        {
            // Places the same test sell as CheckOfSellOrder and cancels it. If no id came back,
            // Cancel is not called and the previous StatusOfCancelOrder decides the result.
            MarketOrder tempOrder = new MarketOrder();
            tempOrder.TradePair = HedgeTradePair;
            tempOrder.AmountOriginal = 0.01;
            tempOrder.Price = 100000;
            tempOrder.DealPrice = tempOrder.Price;
            tempOrder.Amount = tempOrder.AmountOriginal;
            bool result = Sell(tempOrder);
            if (result && !String.IsNullOrEmpty(tempOrder.OrderId))
            {
                Cancel(tempOrder);
            }
            return StatusOfCancelOrder != null && StatusOfCancelOrder.Available;
        }
    }
}
