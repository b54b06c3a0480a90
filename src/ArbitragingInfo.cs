/*
 * Tracks one pairing of a stock basket and a future for an arbitrage window. It listens to
 * quotation updates from the future, the basket symbol and its target index, and recomputes
 * spread, fees, expected yield and annualized return as change-notifying properties for binding.
 * It shares the order manager's collection of arbitrage records and keeps per-pair counts of open
 * and close records current as records are added or change status. It also compares live values
 * with configured thresholds to set RemindFlag and play alert sounds. Dispose detaches every
 * handler the constructor attaches.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Cubic.Quotation;
using Cubic.Trade;
using Cubic.GlobalInfo;
using CRootGUI.Common;
using System.Media;

namespace FSArbitragingWindow
{
    /// <summary>
    /// Every property setter below raises a change notification through NotifyObjectBase, even when
    /// the new value equals the old one.
    /// </summary>
    public class ArbitragingInfo : NotifyObjectBase
    {
        /// <summary>
        /// Threshold and audio settings read from application config in the constructor; while it
        /// is null, PlaySound does nothing and no remind flag is set.
        /// </summary>
        ArbitragingTrade ArbitragingTrade;       
        private Combo comboSymbol;
        private SymbolBase futureSymbol;
        private double comOpenYield;
        private double spread;
        private double yearRate;
        private int openArbitragingCount;
        private int openUnCompleteCount;
        private int closeArbitragingCount;
        private int closeUnCompleteCount;
        private double expectedCost;
        private double expectedTotalFee;
        private double expectedIncome;
        private double expectedAnnualIncomeRate;
        private double expectedOpenAmt;
        private double expectedBuyAmt;
        private double expectedReplaceCash;
        private double expectedStkBuyFee;
        private double expectedFutureOpenFee;
        private ObservableCollection<FSArbitraging> arbitragingList;
        /// <summary>
        /// Holds 'U' when the last matching threshold check in PlaySound was exceeded and 'D' when
        /// it was not; it stays at its default if no flag matches.
        /// </summary>
        private char remindFlag;
        private bool arbitragingFlag;

		public ArbitragingInfo(Combo cb, SymbolBase symbol)
        {
			FutureSymbol = symbol;
            ComboSymbol = cb;
            if (FutureSymbol != null)
            {
                FutureSymbol.GetQuotation(15000);
                // Init and Update both route to symbol_Update, which only recalculates when
                // LastPrice is among the updated fields.
                FutureSymbol.Init += new EventHandler<UpdateEventArgs>(symbol_Update);
                FutureSymbol.Update += new EventHandler<UpdateEventArgs>(symbol_Update);
            }
            if (ComboSymbol != null)
            {
                // Symbol and TargetIndexSymbol are dereferenced without null checks, so any Combo
                // passed in must carry both.
                ComboSymbol.Symbol.GetQuotation(15000);
                ComboSymbol.Symbol.Init += new EventHandler<UpdateEventArgs>(symbol_Update);
                ComboSymbol.Symbol.Update += new EventHandler<UpdateEventArgs>(symbol_Update);
                ComboSymbol.TargetIndexSymbol.GetQuotation(15000);
                ComboSymbol.TargetIndexSymbol.Init += new EventHandler<UpdateEventArgs>(symbol_Update);
                ComboSymbol.TargetIndexSymbol.Update += new EventHandler<UpdateEventArgs>(symbol_Update);
            }
            // Order matters: CalculateAnnualIncomeRate reads ExpectedFutureOpenFee and
            // ComOpenYield, which CalculateComOpenYield sets first.
            CalculateComOpenYield();
            CalculateSpread();
            CalculateAnnualIncomeRate();
            CalculateBuyAmt();
            CalculateReplaceCash();
            // When the manager has no records yet, DataManager's list is installed on the manager
            // as well, so this object and the manager share one collection instance.
            OrderManager manager = OrderManager.GetInstance(null);
            if (manager.ArbitragingList == null || manager.ArbitragingList.Count == 0)
            {
                ArbitragingList = manager.ArbitragingList = (FSArbitragingWindow.DataManager.ArbitragingList);
            }
            else
            {
                ArbitragingList = manager.ArbitragingList;
            }
            
            // Existing records are hooked individually because CollectionChanged only reports
            // additions, not status changes inside a record.
            if (ArbitragingList != null)
            {
                foreach(FSArbitraging item in ArbitragingList)
                {
                    item.PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                }
                ArbitragingList.CollectionChanged += new NotifyCollectionChangedEventHandler(ArbitragingList_CollectionChanged);
            }
            CalculateArbitragingCount();
            
            // Loaded after the counts so that the first PlaySound call below already sees the
            // thresholds.
            GlobalInfo.Config.GetNodeInAppConfig<ArbitragingTrade>(out this.ArbitragingTrade);
            if (this.ArbitragingTrade != null)
            {
                this.ArbitragingTrade.PropertyChanged += new PropertyChangedEventHandler(ArbitragingTrade_PropertyChanged);
            }
            // Evaluates thresholds once with the initial prices, so an alert can sound as soon as
            // the window opens.
            PlaySound();
        }
        void ArbitragingTrade_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            PlaySound();
        }
        /// <summary>
        /// Checks each open and close flag independently with no else between them, so when several
        /// match, the last matching check decides RemindFlag; close checks run after open checks
        /// and win. Example: OpenFlag 'S', OpenValue 10, Spread 12.5 sets 'U' and plays the open
        /// sound if enabled; a CloseFlag of 'S' with CloseValue 15 then resets it to 'D'.
        /// </summary>
        private void PlaySound()
        {
            if (this.ArbitragingTrade != null)
            {
                // For 'M' the value tested is the future's KnockPrice minus the target index's
                // KnockPrice, not the basket-based Spread.
                if (this.ArbitragingTrade.OpenFlag == 'M' && this.FutureSymbol != null && this.ComboSymbol != null && this.ComboSymbol.TargetIndexSymbol != null)
                {
                    if ((this.FutureSymbol.KnockPrice - this.ComboSymbol.TargetIndexSymbol.KnockPrice) > this.ArbitragingTrade.OpenValue)
                    {
                        if (this.ArbitragingTrade.OrderAudio.OpenOrderAudio.IsEnabled)
                        {
                            SoundPlayer st = new SoundPlayer(this.ArbitragingTrade.OrderAudio.OpenOrderAudio.AudioPath);
                            st.Play();
                        }
                        RemindFlag = 'U';
                    }
                    else
                        RemindFlag = 'D';
                }
                if (this.ArbitragingTrade.OpenFlag == 'S')
                {
                    if (Spread > this.ArbitragingTrade.OpenValue)
                    {
                        if (this.ArbitragingTrade.OrderAudio.OpenOrderAudio.IsEnabled)
                        {
                            SoundPlayer st = new SoundPlayer(this.ArbitragingTrade.OrderAudio.OpenOrderAudio.AudioPath);
                            st.Play();
                        }
                        RemindFlag = 'U';
                    }
                    else
                        RemindFlag = 'D';
                }

                if (this.ArbitragingTrade.OpenFlag == 'Y')
                {
                    if (ExpectedAnnualIncomeRate > this.ArbitragingTrade.OpenValue)
                    {
                        if (this.ArbitragingTrade.OrderAudio.OpenOrderAudio.IsEnabled)
                        {
                            SoundPlayer st = new SoundPlayer(this.ArbitragingTrade.OrderAudio.OpenOrderAudio.AudioPath);
                            st.Play();
                        }
                        RemindFlag = 'U';
                    }
                    else
                        RemindFlag = 'D';
                }

                // The close side has only 'M' and 'S' checks; it uses CloseValue and the close
                // audio settings.
                if (this.ArbitragingTrade.CloseFlag == 'M' && this.FutureSymbol != null && this.ComboSymbol != null && this.ComboSymbol.TargetIndexSymbol != null)
                {
                    if ((this.FutureSymbol.KnockPrice - this.ComboSymbol.TargetIndexSymbol.KnockPrice) > this.ArbitragingTrade.CloseValue)
                    {
                        if (this.ArbitragingTrade.OrderAudio.CloseOrderAudio.IsEnabled)
                        {
                            SoundPlayer st = new SoundPlayer(this.ArbitragingTrade.OrderAudio.CloseOrderAudio.AudioPath);
                            st.Play();
                        }
                        RemindFlag = 'U';
                    }
                    else
                        RemindFlag = 'D';

                }
                if (this.ArbitragingTrade.CloseFlag == 'S')
                {
                    if (Spread > this.ArbitragingTrade.CloseValue)
                    {
                        if (this.ArbitragingTrade.OrderAudio.CloseOrderAudio.IsEnabled)
                        {
                            SoundPlayer st = new SoundPlayer(this.ArbitragingTrade.OrderAudio.CloseOrderAudio.AudioPath);
                            st.Play();
                        }
                        RemindFlag = 'U';
                    }
                    else
                        RemindFlag = 'D';
                }
            }
        }
        /// <summary>
        /// Only status changes affect the counts, so other property changes on a record are
        /// ignored.
        /// </summary>
        void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ArbitrageStatus")
            {
                CalculateArbitragingCount();
            }           
        }

        void ArbitragingList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                // An Add with no NewItems returns before recounting; every other action falls
                // through to the recount.
                if (e.NewItems == null) return;

                foreach (object obj in e.NewItems)
                {
                    // New records are hooked so that later status changes on them also trigger a
                    // recount.
                    if (obj != null && obj is FSArbitraging)
                    {
                        (obj as FSArbitraging).PropertyChanged += new PropertyChangedEventHandler(item_PropertyChanged);
                    }
                }
            }
            CalculateArbitragingCount();
        }

        /// <summary>
        /// Recomputes in the same dependency order as the constructor; ExpectedBuyAmt is not
        /// refreshed here and keeps its constructor value.
        /// </summary>
        void symbol_Update(object sender, UpdateEventArgs e)
        {
            if (e.UpdateFields.Contains(SymbolField.LastPrice))
            {
                CalculateComOpenYield();
                CalculateSpread();
                CalculateAnnualIncomeRate();
                CalculateReplaceCash();
                PlaySound();
            }
        }

        /// <summary>
        /// Runs only when the combo, its symbol and the future exist; otherwise all fee and yield
        /// properties keep their previous values.
        /// </summary>
        private void CalculateComOpenYield()
        {
            if (ComboSymbol != null && FutureSymbol != null && ComboSymbol.Symbol != null)
            {
                double buyFee = 0d;
                double sumFee = 0d;
                foreach (ComboItem item in ComboSymbol.Items)
                {
                    if(item.Symbol != null)
                    {
                        // sumFee totals Item2 of the 'B' strategy price times the buy commission
                        // rate per basket item; buyFee totals the same for the 'S' side. Items
                        // without a symbol are skipped.
                        sumFee = (double)(sumFee + OrderPrice.GetStrategyPrice(item.Symbol, "AT", 'B', (long)item.ExecuteQty, 0).Item2 * (double)StockTradingFee.GetCustTradingFee(item.Symbol.ExchID, item.Symbol.Type, item.Symbol.TradeType, 'B').CommisionRate);
                        buyFee = (double)(buyFee + OrderPrice.GetStrategyPrice(item.Symbol, "AT", 'S', (long)item.ExecuteQty, 0).Item2 * (double)StockTradingFee.GetCustTradingFee(item.Symbol.ExchID, item.Symbol.Type, item.Symbol.TradeType, 'S').CommisionRate);
                    }
                }
                ExpectedStkBuyFee = sumFee;
                ExpectedFutureOpenFee = (double)(OrderPrice.GetStrategyPrice(FutureSymbol, "AT", 'S', (long)FutureSymbol.ContractTimes, 0).Item1 * FutureSymbol.ContractTimes * (double)FutureTradingFee.GetCustCommision(FutureSymbol.Code, FutureSymbol.ExchID, FutureSymbol.ProductID, FutureSymbol.ContractSerialNo, "SPEC").OpenCloseRate);
                ExDouble expectedBuyFutureOpenFee = OrderPrice.GetStrategyPrice(FutureSymbol, "AT", 'B', (long)FutureSymbol.ContractTimes, 0).Item1 * FutureSymbol.ContractTimes * (double)FutureTradingFee.GetCustCommision(FutureSymbol.Code, FutureSymbol.ExchID, FutureSymbol.ProductID, FutureSymbol.ContractSerialNo, "SPEC").OpenCloseRate;
                this.ExpectedTotalFee = (double)(ExpectedStkBuyFee + buyFee + ExpectedFutureOpenFee + expectedBuyFutureOpenFee);
                // Price gap scaled by the contract-size ratio, minus BImpact, minus the
                // per-contract fee share, rounded to two places. Example: future 4000, basket
                // 3990, all ContractTimes 300, BImpact 2, total fee 600 gives 10 - 2 - 2 = 6.
                ComOpenYield = Math.Round((FutureSymbol.GetLastPrice() - ComboSymbol.Symbol.GetLastPrice()) * ComboSymbol.ContractTimes / FutureSymbol.ContractTimes - ComboSymbol.BImpact - (this.ExpectedTotalFee / (double)ComboSymbol.ContractTimes) * ((double)ComboSymbol.Symbol.ContractTimes / (double)FutureSymbol.ContractTimes), 2);
            }
        }

        /// <summary>
        /// Sums ExecuteQty times ClosePrice over suspended items that have a symbol. Example: 100
        /// at 10.5 plus 200 at 3 gives 1650. With no items, the previous value is kept.
        /// </summary>
        private void CalculateReplaceCash()
        {
            if(ComboSymbol != null && ComboSymbol.Items.Count > 0)
            {
                double replaceCash = 0d;
                foreach(ComboItem item in ComboSymbol.Items)
                {
                    if(item.Status == SymbolStatus.SUSPEND && item.Symbol != null)
                        replaceCash += item.ExecuteQty * item.Symbol.ClosePrice;
                }
                this.ExpectedReplaceCash = replaceCash;
            }
        }



        private void CalculateSpread()
        {
            // Both last prices must be positive, so a missing quote leaves Spread at its previous
            // value, which starts at 0.
            if (FutureSymbol != null && ComboSymbol != null && ComboSymbol.Symbol != null && FutureSymbol.GetLastPrice() > 0d && ComboSymbol.Symbol.GetLastPrice() > 0d)
            {
                //成分股价格最新价
                Spread = FutureSymbol.GetLastPrice() - ComboSymbol.Symbol.GetLastPrice();
            }
        }

        /// <summary>
        /// Must run after CalculateComOpenYield in the same pass, because it reads
        /// ExpectedFutureOpenFee and ComOpenYield from it.
        /// </summary>
        private void CalculateAnnualIncomeRate()
        {
            if(ComboSymbol != null && FutureSymbol != null && ComboSymbol.Symbol != null)
            {
                double buyFee =0d;
                foreach(ComboItem item in ComboSymbol.Items)
                {
                    if(item.Symbol != null)
                    {
                        buyFee = (double)(buyFee + OrderPrice.GetStrategyPrice(item.Symbol, "AT", 'B', (long)item.ExecuteQty, 0).Item2 * (double)StockTradingFee.GetCustTradingFee(item.Symbol.ExchID, item.Symbol.Type, item.Symbol.TradeType, 'B').CommisionRate);
                    }
                }
                // Margin for the short future: Item1 of the 'S' strategy price times ContractTimes
                // times MarginRate.
                ExpectedOpenAmt = (double)(OrderPrice.GetStrategyPrice(FutureSymbol, "AT", 'S', (long)FutureSymbol.ContractTimes, 0).Item1 * FutureSymbol.ContractTimes * (double)FutureTradingFee.GetCustMargin(FutureSymbol.Code, FutureSymbol.ExchID, FutureSymbol.ProductID, FutureSymbol.ContractSerialNo, "SPEC").MarginRate);
                // Rounding today through its short date string drops the time of day, so Days
                // counts whole calendar days to EndDate.
                TimeSpan timeSpan = Convert.ToDateTime(futureSymbol.EndDate) - DateTime.Parse(DateTime.Now.ToShortDateString());
                // Uses SellAutoCostPrice when it is positive and falls back to the basket's last
                // price otherwise, then adds the future fee, the margin and the buy-side stock
                // fees.
                if (ComboSymbol.Symbol.SellAutoCostPrice > 0)
                    this.ExpectedCost = ComboSymbol.Symbol.SellAutoCostPrice * ComboSymbol.ContractTimes + ExpectedFutureOpenFee + ExpectedOpenAmt + buyFee;
                else
                    this.ExpectedCost = ComboSymbol.Symbol.GetLastPrice() * ComboSymbol.ContractTimes + ExpectedFutureOpenFee + ExpectedOpenAmt + buyFee;
                ExpectedIncome = ComOpenYield * FutureSymbol.ContractTimes;
                // Annualizes over 365 days, rounded to four places; on or after EndDate, Days is 0
                // or less and the rate is set to 0. Example: income 1800, cost 1,200,000 and 73
                // days give 0.0015 * 365 / 73 = 0.0075.
                if (timeSpan.Days > 0)
                    ExpectedAnnualIncomeRate = Math.Round(ExpectedIncome / ExpectedCost * 365 / timeSpan.Days,4);
                else
                    ExpectedAnnualIncomeRate = 0d;
            }
        }

        /// <summary>
        /// Called only from the constructor.
        /// </summary>
        private void CalculateBuyAmt()
        {
            if(ComboSymbol != null && ComboSymbol.Symbol != null)
            {
                ExpectedBuyAmt = ComboSymbol.Symbol.SellAutoCostPrice * ComboSymbol.ContractTimes;
            }
        }

        /// <summary>
        /// Counts are scoped to records whose BasketId equals the basket's ServerCode without its
        /// first character and whose FutureStkId equals the future's Code. When the combo or future
        /// is missing, the counts are left unchanged.
        /// </summary>
        private void CalculateArbitragingCount()
        {
            if (ComboSymbol != null && FutureSymbol != null && ComboSymbol.Symbol != null)
            {
                if (ArbitragingList != null && ArbitragingList.Count > 0)
                {
                    // Open counts only take records created today, compared by short date string;
                    // CreateTime.Value is read first for each record, so every record needs a
                    // CreateTime.
                    OpenArbitragingCount = ArbitragingList.Count(p => p.CreateTime.Value.ToShortDateString() == DateTime.Now.ToShortDateString() && p.BasketId == ComboSymbol.Symbol.ServerCode.Substring(1) && p.FutureStkId == FutureSymbol.Code);
                    OpenUnCompleteCount = ArbitragingList.Count(p => p.CreateTime.Value.ToShortDateString() == DateTime.Now.ToShortDateString() && p.BasketId == ComboSymbol.Symbol.ServerCode.Substring(1) && p.FutureStkId == FutureSymbol.Code && p.ArbitrageStatus != ArbitrageStatus.已完成);
                    // Close counts ignore the creation date. A record counts when its status is at
                    // or past 平仓开始 in enum order and at least one of its four leg statuses has
                    // reached ARBITRAGEING.
                    CloseArbitragingCount = ArbitragingList.Count(p => p.BasketId == ComboSymbol.Symbol.ServerCode.Substring(1) && p.FutureStkId == FutureSymbol.Code && p.ArbitrageStatus >= ArbitrageStatus.平仓开始 && (p.StkBuyStatus >= FSArbitragingStatus.ARBITRAGEING || p.FutOpenStatus >= FSArbitragingStatus.ARBITRAGEING || p.StkSellStatus >= FSArbitragingStatus.ARBITRAGEING || p.FutCloseStatus >= FSArbitragingStatus.ARBITRAGEING));
                    // Records whose status is exactly 平仓开始, that is, closing started but not
                    // advanced further.
                    CloseUnCompleteCount = ArbitragingList.Count(p => p.BasketId == ComboSymbol.Symbol.ServerCode.Substring(1) && p.FutureStkId == FutureSymbol.Code && p.ArbitrageStatus == ArbitrageStatus.平仓开始);
                }
                else
                {
                    OpenArbitragingCount = 0;
                    OpenUnCompleteCount = 0;
                    CloseArbitragingCount = 0;
                    CloseUnCompleteCount = 0;
                }
            }
        }

        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal by target and
        /// method. Each handler attached in the constructor is detached here.
        /// </summary>
        public void Dispose()
        {
            if (ArbitragingList != null)
            {
                foreach (FSArbitraging item in ArbitragingList)
                {
                    item.PropertyChanged -= new PropertyChangedEventHandler(item_PropertyChanged);
                }
                ArbitragingList.CollectionChanged -= new NotifyCollectionChangedEventHandler(ArbitragingList_CollectionChanged);
            }
            if (this.ArbitragingTrade != null)
            {
                this.ArbitragingTrade.PropertyChanged -= new PropertyChangedEventHandler(ArbitragingTrade_PropertyChanged);
            }
            if (FutureSymbol != null)
            {
                FutureSymbol.Init -= new EventHandler<UpdateEventArgs>(symbol_Update);
                FutureSymbol.Update -= new EventHandler<UpdateEventArgs>(symbol_Update);
            }
            if (ComboSymbol != null)
            {
                if (ComboSymbol.Symbol != null)
                {
                    ComboSymbol.Symbol.Init -= new EventHandler<UpdateEventArgs>(symbol_Update);
                    ComboSymbol.Symbol.Update -= new EventHandler<UpdateEventArgs>(symbol_Update);
                }
                if (ComboSymbol.TargetIndexSymbol != null)
                {
                    ComboSymbol.TargetIndexSymbol.Init -= new EventHandler<UpdateEventArgs>(symbol_Update);
                    ComboSymbol.TargetIndexSymbol.Update -= new EventHandler<UpdateEventArgs>(symbol_Update);
                }
            }
            // Disposes the combo's items, so the Combo should not be reused after this call.
            if (ComboSymbol != null && ComboSymbol.Items != null)
            {
                foreach (ComboItem item in ComboSymbol.Items)
                {
                    item.Dispose();
                }
            }
            // With both symbols null, every Calculate method's guard fails, so late events change
            // nothing.
            FutureSymbol = null;
            ComboSymbol = null;
        }

        public Combo ComboSymbol
        {
            get { return comboSymbol; }
            set 
            { 
                comboSymbol = value; 
                OnPropertyChanged(() => ComboSymbol);
            }
        }
        public SymbolBase FutureSymbol
        {
            get { return futureSymbol; }
            set
            {
                futureSymbol = value;
                OnPropertyChanged(() => FutureSymbol);
            }
        }
        public double ComOpenYield
        {
            get { return comOpenYield; }
            set 
            { 
                comOpenYield = value; 
                OnPropertyChanged(() => ComOpenYield);
            }
        }
        public double Spread
        {
            get { return spread; }
            set
            {
                spread = value;
                OnPropertyChanged(() => Spread);
            }
        }
        public double YearRate
        {
            get { return yearRate; }
            set
            {
                yearRate = value;
                OnPropertyChanged(() => YearRate);
            }
        }

        public int OpenArbitragingCount
        {
            get { return openArbitragingCount; }
            set
            {
                openArbitragingCount = value;
                OnPropertyChanged(() => OpenArbitragingCount);
            }
        }

        public int OpenUnCompleteCount
        {
            get { return openUnCompleteCount; }
            set
            {
                openUnCompleteCount = value;
                OnPropertyChanged(() => OpenUnCompleteCount);
            }
        }

        public int CloseArbitragingCount
        {
            get { return closeArbitragingCount; }
            set
            {
                closeArbitragingCount = value;
                OnPropertyChanged(() => CloseArbitragingCount);
            }
        }

        public int CloseUnCompleteCount
        {
            get { return closeUnCompleteCount; }
            set
            {
                closeUnCompleteCount = value;
                OnPropertyChanged(() => CloseUnCompleteCount);
            }
        }

        public double ExpectedCost
        {
            get { return expectedCost; }
            set
            {
                expectedCost = value;
                OnPropertyChanged(() => ExpectedCost);
            }
        }

        public double ExpectedTotalFee
        {
            get { return expectedTotalFee; }
            set
            {
                expectedTotalFee = value;
                OnPropertyChanged(() => ExpectedTotalFee);
            }
        }

        public double ExpectedIncome
        {
            get { return expectedIncome; }
            set
            {
                expectedIncome = value;
                OnPropertyChanged(() => ExpectedIncome);
            }
        }

        public double ExpectedAnnualIncomeRate
        {
            get { return expectedAnnualIncomeRate; }
            set
            {
                expectedAnnualIncomeRate = value;
                OnPropertyChanged(() => ExpectedAnnualIncomeRate);
            }
        }

        public double ExpectedOpenAmt
        {
            get { return expectedOpenAmt; }
            set
            {
                expectedOpenAmt = value;
                OnPropertyChanged(() => ExpectedOpenAmt);
            }
        }

        public double ExpectedBuyAmt
        {
            get { return expectedBuyAmt; }
            set
            {
                expectedBuyAmt = value;
                OnPropertyChanged(() => ExpectedBuyAmt);
            }
        }

        public double ExpectedReplaceCash
        {
            get { return expectedReplaceCash; }
            set
            {
                expectedReplaceCash = value;
                OnPropertyChanged(() => ExpectedReplaceCash);
            }
        }

        public double ExpectedStkBuyFee
        {
            get { return expectedStkBuyFee; }
            set
            {
                expectedStkBuyFee = value;
                OnPropertyChanged(() => ExpectedStkBuyFee);
            }
        }

        public double ExpectedFutureOpenFee
        {
            get { return expectedFutureOpenFee; }
            set
            {
                expectedFutureOpenFee = value;
                OnPropertyChanged(() => ExpectedFutureOpenFee);
            }
        }

        public ObservableCollection<FSArbitraging> ArbitragingList
        {
            get { return arbitragingList; }
            set
            {
                arbitragingList = value;
                OnPropertyChanged(() => ArbitragingList);
            }
        }

        public char RemindFlag
        {
            get { return remindFlag; }
            set
            {
                remindFlag = value;
                OnPropertyChanged(() => RemindFlag);
            }
        }

        /// <summary>
        /// Notifies by string literal rather than by expression, so a rename must update the string
        /// too.
        /// </summary>
        public bool ArbitragingFlag
        {
            get { return arbitragingFlag; }
            set
            {
                arbitragingFlag = value;
                OnPropertyChanged("ArbitragingFlag");
            }
        }
    }
}
