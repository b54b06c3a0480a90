/*
 * Tracks one stock-versus-future arbitrage as a bindable object. Two observable collections hold
 * the stock and future holdings, and their sums feed the profit, quantity, fill-count and
 * income-rate properties. Changes arrive through the collections' CollectionChanged events and
 * each holding's PropertyChanged, and flow into the Set* methods, which rewrite the derived
 * properties in a fixed order: RealTimePL needs the gain sums, and FactAnnualIncomeRate needs
 * RealTimePL. Each holding's symbol is subscribed through one quote proxy when it enters a
 * collection and unsubscribed when it leaves, unless IsPause is set. Holdings dropped from a
 * collection, and those still held at Dispose, are disposed here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using CRootGUI.Common;
using Cubic.Quotation;
using System.Collections.ObjectModel;

namespace FSArbitragingWindow
{
    /// <summary>
    /// Disposes the holdings it drops and, on Dispose, those it still holds, so a holding should
    /// belong to a single FSArbitraging and not be used after it leaves one.
    /// </summary>
    public class FSArbitraging : NotifyObjectBase, IDisposable
    {
        /// <summary>
        /// Symbols gathered by the StockHolding and FutureHolding setters for their single
        /// subscribe call; the CollectionChanged handlers build their own lists and do not touch
        /// these.
        /// </summary>
        private List<SymbolBase> sLi, fLi;

        /// <summary>
        /// The field initializers create both empty collections before this body runs, so the
        /// handlers can be hooked here and holdings added later get subscribed and watched.
        /// </summary>
        public FSArbitraging()
        {
            sLi = new List<SymbolBase>();
            fLi = new List<SymbolBase>();

            StockHolding.CollectionChanged += StockHolding_CollectionChanged;
            FutureHolding.CollectionChanged += FutureHolding_CollectionChanged;
        }

        /// <summary>
        /// Snapshot of FutureHolding taken after each handled change; a Reset event carries no
        /// OldItems, so this copy is the only record of which holdings to dispose and unsubscribe
        /// when the collection is cleared.
        /// </summary>
        private List<FSArbFutureHolding> fOldList = new List<FSArbFutureHolding>();
        /// <summary>
        /// Keeps quote subscriptions and per-holding handlers in step with FutureHolding. Added
        /// holdings get this object's PropertyChanged handler and a subscription, removed ones are
        /// disposed and unsubscribed, and Replace does both in that order. Move matches no branch
        /// and only refreshes the snapshot.
        /// </summary>
        private void FutureHolding_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // An Add without NewItems returns before the snapshot refresh at the end, leaving
                // everything untouched.
                if (e.NewItems == null)
                    return;

                List<SymbolBase> additems = new List<SymbolBase>();
                foreach (object item in e.NewItems)
                {
                    // Entries of any other type are skipped, so they are neither watched nor
                    // subscribed.
                    if (item == null || !(item is FSArbFutureHolding))
                        continue;

                    additems.Add((item as FSArbFutureHolding).Symbol);
                    (item as FSArbFutureHolding).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FSArbFutureHolding_PropertyChanged);
                }

                // Does nothing while IsPause is true; the holding is still watched and its symbol
                // is picked up when the pause ends, since resuming subscribes everything in
                // FutureHolding.
                AddSubscribe(additems);

            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems == null)
                    return;

                List<SymbolBase> removeitems = new List<SymbolBase>();
                foreach (object item in e.OldItems)
                {
                    if (item == null || !(item is FSArbFutureHolding))
                        continue;

                    // The holding is disposed right after its symbol is read, so a holding taken
                    // out of FutureHolding should not be reused elsewhere.
                    removeitems.Add((item as FSArbFutureHolding).Symbol);
                    (item as FSArbFutureHolding).Dispose();
                }

                RemoveSubscribe(removeitems);
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                // Replace needs both lists; if either is missing, neither side is processed and
                // the snapshot is not refreshed.
                if (e.OldItems == null || e.NewItems == null)
                    return;

                List<SymbolBase> defitems = new List<SymbolBase>();
                foreach (object item in e.OldItems)
                {
                    if (item == null || !(item is FSArbFutureHolding))
                        continue;

                    defitems.Add((item as FSArbFutureHolding).Symbol);
                    (item as FSArbFutureHolding).Dispose();
                }

                // Old symbols are unsubscribed before the new ones are subscribed, so the new
                // symbols are the last request the proxy receives.
                RemoveSubscribe(defitems);

                List<SymbolBase> additems = new List<SymbolBase>();

                foreach (object item in e.NewItems)
                {
                    if (item == null || !(item is FSArbFutureHolding))
                        continue;

                    additems.Add((item as FSArbFutureHolding).Symbol);
                    (item as FSArbFutureHolding).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FSArbFutureHolding_PropertyChanged);
                }

                AddSubscribe(additems);

            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // Reset events, such as the one Clear raises, give no OldItems, so the holdings to
                // drop come from the fOldList snapshot of the previous state.
                List<SymbolBase> defitems = new List<SymbolBase>();

                foreach (FSArbFutureHolding p in fOldList)
                {
                    if (p == null)
                        continue;

                    defitems.Add(p.Symbol);
                    p.Dispose();
                }

                RemoveSubscribe(defitems);

            }
            // Runs after every branch that did not return early, so the next Reset sees the
            // collection as it is now.
            fOldList = FutureHolding.ToList();

        }

        /// <summary>
        /// Stock counterpart of fOldList, read only by the Reset branch below.
        /// </summary>
        private List<FSArbStockHolding> sOldlist = new List<FSArbStockHolding>();
        /// <summary>
        /// Mirrors FutureHolding_CollectionChanged for FSArbStockHolding items, hooking
        /// FSArbStockHolding_PropertyChanged instead.
        /// </summary>
        private void StockHolding_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {

                if (e.NewItems == null)
                    return;

                List<SymbolBase> additems = new List<SymbolBase>();
                foreach (object item in e.NewItems)
                {
                    if (item == null || !(item is FSArbStockHolding))
                        continue;

                    additems.Add((item as FSArbStockHolding).Symbol);
                    (item as FSArbStockHolding).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FSArbStockHolding_PropertyChanged);

                }

                AddSubscribe(additems);

            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                if (e.OldItems == null)
                    return;

                List<SymbolBase> removeitems = new List<SymbolBase>();
                foreach (object item in e.OldItems)
                {
                    if (item == null || !(item is FSArbStockHolding))
                        continue;

                    removeitems.Add((item as FSArbStockHolding).Symbol);
                    (item as FSArbStockHolding).Dispose();
                }

                RemoveSubscribe(removeitems);
            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Replace)
            {
                if (e.OldItems == null || e.NewItems == null)
                    return;

                List<SymbolBase> defitems = new List<SymbolBase>();
                foreach (object item in e.OldItems)
                {
                    if (item == null || !(item is FSArbStockHolding))
                        continue;

                    defitems.Add((item as FSArbStockHolding).Symbol);
                    (item as FSArbStockHolding).Dispose();
                }

                RemoveSubscribe(defitems);

                List<SymbolBase> additems = new List<SymbolBase>();

                foreach (object item in e.NewItems)
                {
                    if (item == null || !(item is FSArbStockHolding))
                        continue;

                    additems.Add((item as FSArbStockHolding).Symbol);
                    (item as FSArbStockHolding).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FSArbStockHolding_PropertyChanged);
                }

                AddSubscribe(additems);

            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Reset)
            {
                // As with futures, the sOldlist snapshot supplies the holdings a Reset removed.
                List<SymbolBase> defitems = new List<SymbolBase>();

                foreach (FSArbStockHolding p in sOldlist)
                {
                    if (p == null)
                        continue;

                    defitems.Add(p.Symbol);
                    p.Dispose();
                }

                RemoveSubscribe(defitems);
            }

            // Refreshed after every handled action, Move included, but not after the early returns
            // above.
            sOldlist = StockHolding.ToList();
        }

        /// <summary>
        /// Reacts to a change on one stock holding. A CurrentQty change reruns the fill counts,
        /// CurrentQty or ArbitragingStatus reruns SetDiffQty, and any change at all reruns the four
        /// profit steps. Their order matters: SetRealFloatFl reads the StockGains and
        /// StockRealGains written just before it, and SetIncomeRate reads the RealTimePL it
        /// produces.
        /// </summary>
        private void FSArbStockHolding_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentQty")
            {
                SetStockFillCount();
            }

            // SetDiffQty only acts at ArbitrageStatus 4 or above, where it zeroes every stock's
            // DiffQty; below that this call changes nothing.
            if (e.PropertyName == "CurrentQty" || e.PropertyName == "ArbitragingStatus")
                SetDiffQty();

            SetStockFloatFl();
            SetStockRealizeIncome();
            SetRealFloatFl();
            SetIncomeRate();
        }

        /// <summary>
        /// Future counterpart. A CurrentQty change refreshes FutureQty and the stock fill counts,
        /// and every change reruns the future sums, RealTimePL and then the income rate, in that
        /// order for the same reason as for stocks.
        /// </summary>
        private void FSArbFutureHolding_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentQty")
            {
                SetFutureQty();
                SetStockFillCount();
            }
            SetFutureFloatFl();
            SetFutureRealizeIncome();
            SetRealFloatFl();
            SetIncomeRate();
        }

        /// <summary>
        /// Like every property below, the setter stores the value and calls OnPropertyChanged
        /// without comparing it to the old one.
        /// </summary>
        private bool isChecked;
        public bool IsChecked
        {
            get
            {
                return isChecked;
            }
            set
            {
                isChecked = value;
                OnPropertyChanged(() => IsChecked);
            }
        }

        private ObservableCollection<FSArbStockHolding> stockHolding = new ObservableCollection<FSArbStockHolding>();

        private long futureInternalAcctId;
        public long FutureInternalAcctId
        {
            get
            {
                return futureInternalAcctId;
            }
            set
            {
                futureInternalAcctId = value;
                OnPropertyChanged(() => FutureInternalAcctId);
            }
        }

        private string futureAcctId;
        public string FutureAcctId
        {
            get
            {
                return futureAcctId;
            }
            set
            {
                futureAcctId = value;
                OnPropertyChanged(() => FutureAcctId);
            }
        }

        private long stockInternalAcctId;
        public long StockInternalAcctId
        {
            get
            {
                return stockInternalAcctId;
            }
            set
            {
                stockInternalAcctId = value;
                OnPropertyChanged(() => StockInternalAcctId);
            }
        }

        private string stockAcctId;
        public string StockAcctId
        {
            get
            {
                return stockAcctId;
            }
            set
            {
                stockAcctId = value;
                OnPropertyChanged(() => StockAcctId);
            }
        }

        private int arbitrageNo;
        public int ArbitrageNo
        {
            get
            {
                return arbitrageNo;
            }
            set
            {
                arbitrageNo = value;
                OnPropertyChanged(() => ArbitrageNo);
            }
        }

        /// <summary>
        /// Several methods branch on this value at 4, but setting it does not rerun them;
        /// SetDiffQty, SetIncomeRate and SetStockFillCount pick it up on their next call.
        /// </summary>
        private int arbitrageStatus;
        public int ArbitrageStatus
        {
            get
            {
                return arbitrageStatus;
            }
            set
            {
                arbitrageStatus = value;
                OnPropertyChanged(() => ArbitrageStatus);
            }
        }

        private string basketId;
        public string BasketId
        {
            get
            {
                return basketId;
            }
            set
            {
                basketId = value;
                OnPropertyChanged(() => BasketId);
            }
        }

        public string basketName;
        public string BasketName
        {
            get
            {
                return basketName;
            }
            set
            {
                basketName = value;
                OnPropertyChanged(() => BasketName);
            }
        }

        private DateTime? createTime;
        public DateTime? CreateTime
        {
            get
            {
                return createTime;
            }
            set
            {
                createTime = value;
                OnPropertyChanged(() => CreateTime);
            }
        }

        private DateTime? openFinishedTime;
        public DateTime? OpenFinishedTime
        {
            get
            {
                return openFinishedTime;
            }
            set
            {
                openFinishedTime = value;
                OnPropertyChanged(() => OpenFinishedTime);
            }
        }

        private DateTime? closeBeginTime;
        public DateTime? CloseBeginTime
        {
            get
            {
                return closeBeginTime;
            }
            set
            {
                closeBeginTime = value;
                OnPropertyChanged(() => CloseBeginTime);
            }
        }

        private DateTime? closeEndTime;
        public DateTime? CloseEndTime
        {
            get
            {
                return closeEndTime;
            }
            set
            {
                closeEndTime = value;
                OnPropertyChanged(() => CloseEndTime);
            }
        }

        private int arbitrageType;
        public int ArbitrageType
        {
            get
            {
                return arbitrageType;
            }
            set
            {
                arbitrageType = value;
                OnPropertyChanged(() => ArbitrageType);
            }
        }

        private long orderQty;
        public long OrderQty
        {
            get
            {
                return orderQty;
            }
            set
            {
                orderQty = value;
                OnPropertyChanged(() => OrderQty);
            }
        }

        private int convertQty;
        public int ConvertQty
        {
            get
            {
                return convertQty;
            }
            set
            {
                convertQty = value;
                OnPropertyChanged(() => ConvertQty);
            }
        }

        /// <summary>
        /// FutureExchId followed by FutureStkId forms the key SetIncomeRate passes to
        /// QuotationCenter to find the future.
        /// </summary>
        private char futureExchId;
        public char FutureExchId
        {
            get
            {
                return futureExchId;
            }
            set
            {
                futureExchId = value;
                OnPropertyChanged(() => FutureExchId);
            }
        }

        private string futureStkId;
        public string FutureStkId
        {
            get
            {
                return futureStkId;
            }
            set
            {
                futureStkId = value;
                OnPropertyChanged(() => FutureStkId);
            }
        }

        private char exchId;
        public char ExchId
        {
            get
            {
                return exchId;
            }
            set
            {
                exchId = value;
                OnPropertyChanged(() => ExchId);
            }
        }

        /// <summary>
        /// SetIncomeRate uses this as the cost base once ArbitrageStatus is 4 or above.
        /// </summary>
        private double factCost;
        public double FactCost
        {
            get
            {
                return factCost;
            }
            set
            {
                factCost = value;
                OnPropertyChanged(() => FactCost);
            }
        }

        private double expectedTotalFee;
        public double ExpectedTotalFee
        {
            get
            {
                return expectedTotalFee;
            }
            set
            {
                expectedTotalFee = value;
                OnPropertyChanged(() => ExpectedTotalFee);
            }
        }

        /// <summary>
        /// Counts on both sides of the income rate: it is subtracted from RealTimePL, and below
        /// status 4 it is added to the cost SetIncomeRate divides by.
        /// </summary>
        private double factTotalFee;
        public double FactTotalFee
        {
            get
            {
                return factTotalFee;
            }
            set
            {
                factTotalFee = value;
                OnPropertyChanged(() => FactTotalFee);
            }
        }

        private double expectedIncome;
        public double ExpectedIncome
        {
            get
            {
                return expectedIncome;
            }
            set
            {
                expectedIncome = value;
                OnPropertyChanged(() => ExpectedIncome);
            }
        }

        private double expectedAnnualIncomeRate;
        public double ExpectedAnnualIncomeRate
        {
            get
            {
                return expectedAnnualIncomeRate;
            }
            set
            {
                expectedAnnualIncomeRate = value;
                OnPropertyChanged(() => ExpectedAnnualIncomeRate);
            }
        }

        private double factIncome;
        public double FactIncome
        {
            get
            {
                return factIncome;
            }
            set
            {
                factIncome = value;
                OnPropertyChanged(() => FactIncome);
            }
        }

        /// <summary>
        /// Written by SetIncomeRate as RealTimePL divided by the cost; left at its last value
        /// whenever that cost is 0.
        /// </summary>
        private double factAnnualIncomeRate;
        public double FactAnnualIncomeRate
        {
            get
            {
                return factAnnualIncomeRate;
            }
            set
            {
                factAnnualIncomeRate = value;
                OnPropertyChanged(() => FactAnnualIncomeRate);
            }
        }

        private double expectedBuyAmt;
        public double ExpectedBuyAmt
        {
            get
            {
                return expectedBuyAmt;
            }
            set
            {
                expectedBuyAmt = value;
                OnPropertyChanged(() => ExpectedBuyAmt);
            }
        }

        private double expectedSellAmt;
        public double ExpectedSellAmt
        {
            get
            {
                return expectedSellAmt;
            }
            set
            {
                expectedSellAmt = value;
                OnPropertyChanged(() => ExpectedSellAmt);
            }
        }

        /// <summary>
        /// FactBuyAmt, FactSellAmt, FactOpenAmt and FactCloseAmt feed the cost SetIncomeRate builds
        /// below status 4.
        /// </summary>
        private double factBuyAmt;
        public double FactBuyAmt
        {
            get
            {
                return factBuyAmt;
            }
            set
            {
                factBuyAmt = value;
                OnPropertyChanged(() => FactBuyAmt);
            }
        }

        private double factSellAmt;
        public double FactSellAmt
        {
            get
            {
                return factSellAmt;
            }
            set
            {
                factSellAmt = value;
                OnPropertyChanged(() => FactSellAmt);
            }
        }

        private double expectedOpenAmt;
        public double ExpectedOpenAmt
        {
            get
            {
                return expectedOpenAmt;
            }
            set
            {
                expectedOpenAmt = value;
                OnPropertyChanged(() => ExpectedOpenAmt);
            }
        }

        private double expectedCloseAmt;
        public double ExpectedCloseAmt
        {
            get
            {
                return expectedCloseAmt;
            }
            set
            {
                expectedCloseAmt = value;
                OnPropertyChanged(() => ExpectedCloseAmt);
            }
        }

        private double factOpenAmt;
        public double FactOpenAmt
        {
            get
            {
                return factOpenAmt;
            }
            set
            {
                factOpenAmt = value;
                OnPropertyChanged(() => FactOpenAmt);
            }
        }

        private double factCloseAmt;
        public double FactCloseAmt
        {
            get
            {
                return factCloseAmt;
            }
            set
            {
                factCloseAmt = value;
                OnPropertyChanged(() => FactCloseAmt);
            }
        }

        private double expectedReplaceCash;
        public double ExpectedReplaceCash
        {
            get
            {
                return expectedReplaceCash;
            }
            set
            {
                expectedReplaceCash = value;
                OnPropertyChanged(() => ExpectedReplaceCash);
            }
        }

        private double factReplaceCash;
        public double FactReplaceCash
        {
            get
            {
                return factReplaceCash;
            }
            set
            {
                factReplaceCash = value;
                OnPropertyChanged(() => FactReplaceCash);
            }
        }

        private double expectedStkBuyFee;
        public double ExpectedStkBuyFee
        {
            get
            {
                return expectedStkBuyFee;
            }
            set
            {
                expectedStkBuyFee = value;
                OnPropertyChanged(() => ExpectedStkBuyFee);
            }
        }

        private double expectedStkSellFee;
        public double ExpectedStkSellFee
        {
            get
            {
                return expectedStkSellFee;
            }
            set
            {
                expectedStkSellFee = value;
                OnPropertyChanged(() => ExpectedStkSellFee);
            }
        }

        private double expectedFutureOpenFee;
        public double ExpectedFutureOpenFee
        {
            get
            {
                return expectedFutureOpenFee;
            }
            set
            {
                expectedFutureOpenFee = value;
                OnPropertyChanged(() => ExpectedFutureOpenFee);
            }
        }

        private double expectedFutureCloseFee;
        public double ExpectedFutureCloseFee
        {
            get
            {
                return expectedFutureCloseFee;
            }
            set
            {
                expectedFutureCloseFee = value;
                OnPropertyChanged(() => ExpectedFutureCloseFee);
            }
        }

        private double factStkBuyFee;
        public double FactStkBuyFee
        {
            get
            {
                return factStkBuyFee;
            }
            set
            {
                factStkBuyFee = value;
                OnPropertyChanged(() => FactStkBuyFee);
            }
        }

        private double factStkSellFee;
        public double FactStkSellFee
        {
            get
            {
                return factStkSellFee;
            }
            set
            {
                factStkSellFee = value;
                OnPropertyChanged(() => FactStkSellFee);
            }
        }

        private double factFutureOpenFee;
        public double FactFutureOpenFee
        {
            get
            {
                return factFutureOpenFee;
            }
            set
            {
                factFutureOpenFee = value;
                OnPropertyChanged(() => FactFutureOpenFee);
            }
        }

        private double factFutureCloseFee;
        public double FactFutureCloseFee
        {
            get
            {
                return factFutureCloseFee;
            }
            set
            {
                factFutureCloseFee = value;
                OnPropertyChanged(() => FactFutureCloseFee);
            }
        }

        /// <summary>
        /// Sum of CurrentQty over FutureHolding, written by SetFutureQty; a value set from outside
        /// is replaced at its next run.
        /// </summary>
        private long futureQty;
        public long FutureQty
        {
            get
            {
                return futureQty;
            }
            set
            {
                futureQty = value;
                OnPropertyChanged(() => FutureQty);
            }
        }

        private int stkBuyStatus;
        public int StkBuyStatus
        {
            get
            {
                return stkBuyStatus;
            }
            set
            {
                stkBuyStatus = value;
                OnPropertyChanged(() => StkBuyStatus);
            }
        }

        private int futOpenStatus;
        public int FutOpenStatus
        {
            get
            {
                return futOpenStatus;
            }
            set
            {
                futOpenStatus = value;
                OnPropertyChanged(() => FutOpenStatus);
            }
        }

        private int stkSellStatus;
        public int StkSellStatus
        {
            get
            {
                return stkSellStatus;
            }
            set
            {
                stkSellStatus = value;
                OnPropertyChanged(() => StkSellStatus);
            }
        }

        private int futCloseStatus;
        public int FutCloseStatus
        {
            get
            {
                return futCloseStatus;
            }
            set
            {
                futCloseStatus = value;
                OnPropertyChanged(() => FutCloseStatus);
            }
        }

        /// <summary>
        /// Text written by SetStockFillCount as tradable over total for stocks held above
        /// ShouldQty, or a dash from status 4 on.
        /// </summary>
        private string stockZeroCount;
        public string StockZeroCount
        {
            get
            {
                return stockZeroCount;
            }
            set
            {
                stockZeroCount = value;
                OnPropertyChanged(() => StockZeroCount);
            }
        }

        /// <summary>
        /// Text written by SetStockFillCount as total over tradable for stocks short of ShouldQty,
        /// the reverse order of StockZeroCount.
        /// </summary>
        private string stockFillCount;
        public string StockFillCount
        {
            get
            {
                return stockFillCount;
            }
            set
            {
                stockFillCount = value;
                OnPropertyChanged(() => StockFillCount);
            }
        }

        /// <summary>
        /// Written by SetRealFloatFl; SetIncomeRate divides it by the cost.
        /// </summary>
        private double realTimePL;
        public double RealTimePL
        {
            get
            {
                return realTimePL;
            }
            set
            {
                realTimePL = value;
                OnPropertyChanged(() => RealTimePL);
            }
        }

        /// <summary>
        /// StockGains, FutureGains, StockRealGains and FutureRealGains are the sums of FloatFL and
        /// RealizedIncome over each collection, written by the four sum methods near the end of the
        /// class.
        /// </summary>
        private double stockGains;
        public double StockGains
        {
            get
            {
                return stockGains;
            }
            set
            {
                stockGains = value;
                OnPropertyChanged(() => StockGains);
            }
        }

        private double futureGains;
        public double FutureGains
        {
            get
            {
                return futureGains;
            }
            set
            {
                futureGains = value;
                OnPropertyChanged(() => FutureGains);
            }
        }

        private double stockRealGains;
        public double StockRealGains
        {
            get
            {
                return stockRealGains;
            }
            set
            {
                stockRealGains = value;
                OnPropertyChanged(() => StockRealGains);
            }
        }

        private double futureRealGains;
        public double FutureRealGains
        {
            get
            {
                return futureRealGains;
            }
            set
            {
                futureRealGains = value;
                OnPropertyChanged(() => FutureRealGains);
            }
        }

        /// <summary>
        /// Replacing the collection lets go of the old one: its handlers come off, its symbols are
        /// unsubscribed and the holdings the new one lacks are disposed. Then all stock figures
        /// are recomputed, and the new collection and its holdings are followed and subscribed.
        /// </summary>
        public ObservableCollection<FSArbStockHolding> StockHolding
        {
            get
            {
                return stockHolding;
            }
            set
            {
                // Unhooking first keeps later changes to the old collection from reaching this
                // object.
                stockHolding.CollectionChanged -= StockHolding_CollectionChanged;
                foreach (FSArbStockHolding item in stockHolding)
                {
                    item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(FSArbStockHolding_PropertyChanged);
                    // Holdings that also appear in the new collection stay alive; only the dropped
                    // ones are disposed. value must not be null, because it is searched here and
                    // its CollectionChanged is hooked below.
                    if (!value.Contains(item))
                        item.Dispose();
                }
                // Every old symbol is unsubscribed, including those the new collection also holds;
                // unless paused, they are subscribed again at the end of this setter.
                RemoveSubscribe(stockHolding.Select(p => p.Symbol).ToList());
                sLi.Clear();

                stockHolding = value;
                stockHolding.CollectionChanged += StockHolding_CollectionChanged;
                // A fresh snapshot, so a Reset on the new collection disposes its own holdings and
                // not the old ones.
                sOldlist = stockHolding.ToList();

                // The recompute runs on the new holdings before they are hooked; SetRealFloatFl
                // must follow the two stock sums, and SetIncomeRate must follow SetRealFloatFl.
                SetStockFloatFl();

                SetStockRealizeIncome();

                SetRealFloatFl();

                SetStockFillCount();

                SetIncomeRate();

                SetDiffQty();

                // Each holding is hooked and its symbol gathered in sLi, which AddSubscribe then
                // receives in one call.
                foreach (FSArbStockHolding item in stockHolding)
                {
                    item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FSArbStockHolding_PropertyChanged);
                    sLi.Add(item.Symbol);
                }

                AddSubscribe(sLi);

                OnPropertyChanged(() => StockHolding);
            }
        }
        private ObservableCollection<FSArbFutureHolding> futureHolding = new ObservableCollection<FSArbFutureHolding>();
        public ObservableCollection<FSArbFutureHolding> FutureHolding
        {
            get
            {
                return futureHolding;
            }
            // Same as for stocks: the old collection is let go, the totals are recomputed, then
            // the new symbols are gathered in fLi and subscribed.
            set
            {
                futureHolding.CollectionChanged -= FutureHolding_CollectionChanged;
                foreach (FSArbFutureHolding item in futureHolding)
                {
                    item.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(FSArbFutureHolding_PropertyChanged);
                    // As with stocks, holdings kept by the new collection are not disposed.
                    if (!value.Contains(item))
                        item.Dispose();
                }
                RemoveSubscribe(futureHolding.Select(p => p.Symbol).ToList());
                fLi.Clear();

                futureHolding = value;
                futureHolding.CollectionChanged += FutureHolding_CollectionChanged;
                // The new snapshot makes a later Reset act on these holdings.
                fOldList = futureHolding.ToList();

                // 设置数量
                SetFutureQty();

                // Stock fill counts are refreshed here too, as the future CurrentQty handler also
                // does.
                SetStockFillCount();

                // 设置浮盈浮亏
                SetFutureFloatFl();

                // 设置已实现盈亏
                SetFutureRealizeIncome();

                // Needs the FutureGains and FutureRealGains written by the two calls just before.
                SetRealFloatFl();

                SetIncomeRate();

                foreach (FSArbFutureHolding item in futureHolding)
                {
                    item.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(FSArbFutureHolding_PropertyChanged);
                    fLi.Add(item.Symbol);
                }

                AddSubscribe(fLi);

                OnPropertyChanged(() => FutureHolding);
            }
        }

        /// <summary>
        /// Adds up the CurrentQty of every future holding: holdings at 3 and 2 give a FutureQty of
        /// 5, and an empty collection gives 0.
        /// </summary>
        private void SetFutureQty()
        {
            if (FutureHolding != null)
            {
                long i = 0;
                foreach (FSArbFutureHolding fah in FutureHolding)
                {
                    i = i + fah.CurrentQty;
                }

                FutureQty = i;
            }
        }

        /// <summary>
        /// Combines the floating and realized results of both legs, less fees. With StockGains 100,
        /// StockRealGains 50, FutureGains -30, FutureRealGains 20 and FactTotalFee 10, RealTimePL
        /// is 130. All four sums must be current before this runs.
        /// </summary>
        private void SetRealFloatFl()
        {
            RealTimePL = StockGains + StockRealGains + FutureGains + FutureRealGains - FactTotalFee;
        }

        /// <summary>
        /// One proxy serves the symbols of both collections, asking for Last, Status and
        /// LevelProperty, so pausing or disposing it affects both legs at once.
        /// </summary>
        private Cubic.Quotation.SubscribeProxy Proxy = new Cubic.Quotation.SubscribeProxy
            (new Cubic.Quotation.SymbolField[] { Cubic.Quotation.SymbolField.Last, Cubic.Quotation.SymbolField.Status, Cubic.Quotation.SymbolField.LevelProperty });
        /// <summary>
        /// From ArbitrageStatus 4 on, clears DiffQty on every stock holding; below 4, or with no
        /// holdings, it changes nothing.
        /// </summary>
        private void SetDiffQty()
        {
            if (StockHolding != null && StockHolding.Count > 0)
            {
                if (ArbitrageStatus >= 4)
                    foreach (FSArbStockHolding fsh in StockHolding)
                    {
                        fsh.DiffQty = 0;
                    }
            }
        }

        /// <summary>
        /// Divides RealTimePL by a cost base. From status 4 the base is FactCost; below that it is
        /// built from the fact amounts, with the net futures amount scaled by the margin rate found
        /// for the future symbol. If the symbol is not found or the base is 0, FactAnnualIncomeRate
        /// keeps its previous value.
        /// </summary>
        private void SetIncomeRate()
        {
            double cost = 0;
            if (ArbitrageStatus >= 4)
            {
                cost = FactCost;
            }
            else
            {
                // The char FutureExchId joined to FutureStkId gives the lookup key; a null result
                // leaves cost at 0.
                Cubic.Quotation.SymbolBase symbol = Cubic.Quotation.QuotationCenter.QuotCenter.GetSymbol(FutureExchId + FutureStkId);

                if (symbol != null)
                {
                    // Example: buy 1,000,000, sell 200,000, open 900,000, close 100,000, margin
                    // rate 0.12 and fee 500 give 800,000 + 96,000 + 500 = 896,500.
                    cost = (FactBuyAmt - FactSellAmt + (FactOpenAmt - FactCloseAmt) * FutureTradingFee.GetCustMargin(symbol.Code, symbol.ExchID, symbol.ProductID, symbol.ContractSerialNo, "SPEC").MarginRate + FactTotalFee);
                }
            }

            // Guards the division; a RealTimePL of 0 over a non-zero cost still writes a rate of
            // 0.
            if (cost != 0)
            {
                FactAnnualIncomeRate = RealTimePL / cost;
            }
        }

        /// <summary>
        /// Counts how many stock holdings are still short of ShouldQty and how many are held above
        /// it, and for each count how many of those stocks are tradable. Each stock's quantity is
        /// first adjusted by a buy-side and a sell-side amount. These come from an order proxy for
        /// the same arbitrage if one exists, otherwise from DataService. StockHolding is enumerated
        /// without a null check.
        /// </summary>
        private void SetStockFillCount()
        {
            int i = 0;
            int j = 0;

            int sellCount = 0;
            int sellTradableCount = 0;

            // Read once before the loop; when it is null or empty, both adjustments stay 0 for
            // every stock.
            var OrderProxyList = OrderManager.GetInstance(null).ProxyInfoItems;

            foreach (var item in StockHolding)
            {
                var diffPositive = 0L;
                var diffNegative = 0L;

                // Batch serial numbers recorded for this stock's ArbitrageNo; used only when no
                // order proxy matches.
                var batchArbitragingNo = DataManager.BatchSerialNo.Where(p => p.ArbitragingNo == item.ArbitrageNo).Select(p => p.BatchSerialNo).ToList();

                var symbol = QuotationCenter.QuotCenter.GetSymbol(item.ExchId + item.StkId);

                if (OrderProxyList != null && OrderProxyList.Count > 0)
                {
                    // The first proxy info with the same ArbitragingNo supplies the adjustments.
                    var OrderProxy = OrderProxyList.FirstOrDefault(p => p.ArbitragingNo == item.ArbitrageNo);

                    if (OrderProxy != null)
                    {
                        // Uses the first buy item and the first sell item for this StkId. Every
                        // item in AllOrderProxyItems must be an ArbitragingOrderProxyItem, since
                        // the casts would throw otherwise. A side without an item keeps 0.
                        var busyProxyBuy = OrderProxy.AllOrderProxyItems.FirstOrDefault(p => ((ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem)p).Item.StkId == item.StkId && ((ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem)p).Item.BSType == 'B');

                        var busyProxySell = OrderProxy.AllOrderProxyItems.FirstOrDefault(p => ((ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem)p).Item.StkId == item.StkId && ((ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem)p).Item.BSType == 'S');

                        if (busyProxyBuy != null)
                        {
                            diffPositive = ((ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem)busyProxyBuy).Item.DiffQty;
                        }

                        if (busyProxySell != null)
                        {
                            diffNegative = ((ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem)busyProxySell).Item.DiffQty;
                        }
                    }
                    else
                    {
                        // Without a matching proxy, the adjustments come from DataService for the
                        // 'B' and 'S' sides and the batch numbers found above.
                        diffPositive = DataService.GetNeedQty(batchArbitragingNo, item.StkId, 'B', ' ');
                        diffNegative = DataService.GetNeedQty(batchArbitragingNo, item.StkId, 'S', ' ');
                    }

                }

                // Short test: with ShouldQty 1000, CurrentQty 600 and diffPositive 300, 1000 - 900
                // = 100 > 0 counts the stock; a diffPositive of 400 gives 0, so the stock is not
                // counted.
                if (item.ShouldQty - (item.CurrentQty + diffPositive) > 0)
                {
                    i++;
                    // A stock that does not resolve in QuotationCenter is not counted as
                    // tradable.
                    if (symbol != null && symbol.Status != SymbolStatus.Close)
                    {
                        j++;
                    }
                }
                // Surplus test: with CurrentQty 1500, diffNegative 200 and ShouldQty 1000, 1500 -
                // 200 - 1000 = 300 > 0 counts the stock; the tradable rule is the same as on the
                // short side.
                if (item.CurrentQty - diffNegative - item.ShouldQty > 0)
                {
                    sellCount++;
                    if (symbol != null && symbol.Status != SymbolStatus.Close)
                    {
                        sellTradableCount++;
                    }
                }
            }
            // Below status 4 both texts are shown, in different orders: the short count comes
            // before its tradable count, but the tradable count comes before the surplus count.
            // For example, 3 short stocks with 2 tradable and 1 tradable surplus stock give "3/2"
            // and "1/1".
            if (ArbitrageStatus < 4)
            {
                StockFillCount = string.Format("{0}/{1}", i, j);

                StockZeroCount = string.Format("{0}/{1}", sellTradableCount, sellCount);
            }
            else
            {
                // From status 4 on, both texts become a dash, although the loop above has already
                // run.
                StockFillCount = "—";

                StockZeroCount = "—";
            }
        }

        /// <summary>
        /// Sums FloatFL over the stock holdings into StockGains; an empty collection gives 0.
        /// </summary>
        private void SetStockFloatFl()
        {
            if (StockHolding != null)
            {
                double d = 0;
                foreach (FSArbStockHolding fsh in StockHolding)
                {
                    d = d + fsh.FloatFL;
                }

                StockGains = d;
            }
        }

        /// <summary>
        /// The same sum over the future holdings, written to FutureGains.
        /// </summary>
        private void SetFutureFloatFl()
        {
            if (FutureHolding != null)
            {
                double d = 0;
                foreach (FSArbFutureHolding fah in FutureHolding)
                {
                    d = d + fah.FloatFL;
                }

                FutureGains = d;
            }
        }

        /// <summary>
        /// Sums RealizedIncome over the stock holdings into StockRealGains.
        /// </summary>
        private void SetStockRealizeIncome()
        {
            if (StockHolding != null)
            {
                double d = 0;
                foreach (FSArbStockHolding fsh in StockHolding)
                {
                    d = d + fsh.RealizedIncome;
                }

                StockRealGains = d;
            }
        }

        /// <summary>
        /// Sums RealizedIncome over the future holdings into FutureRealGains.
        /// </summary>
        private void SetFutureRealizeIncome()
        {
            if (FutureHolding != null)
            {
                double d = 0;
                foreach (FSArbFutureHolding fah in FutureHolding)
                {
                    d = d + fah.RealizedIncome;
                }

                FutureRealGains = d;
            }
        }

        private bool isPause = false;
        /// <summary>
        /// Pausing drops every quote subscription at once. Resuming subscribes again each distinct
        /// symbol now in either collection, so holdings added during the pause are covered. While
        /// paused, AddSubscribe and RemoveSubscribe do nothing.
        /// </summary>
        public bool IsPause
        {
            get { return isPause; }
            set
            {
                // Setting the current value again returns at once, with no proxy call.
                if (isPause == value) return;
                if (value == false)
                {
                    List<Cubic.Quotation.SymbolBase> resubLi = new List<Cubic.Quotation.SymbolBase>();
                    // Copies of both collections are enumerated, and a stock and a future with an
                    // equal symbol, as judged by List.Contains, are subscribed once.
                    foreach (FSArbStockHolding fsh in StockHolding.ToList())
                    {
                        if (!resubLi.Contains(fsh.Symbol))
                        {
                            resubLi.Add(fsh.Symbol);
                        }
                    }

                    foreach (FSArbFutureHolding fah in FutureHolding.ToList())
                    {
                        if (!resubLi.Contains(fah.Symbol))
                        {
                            resubLi.Add(fah.Symbol);
                        }
                    }

                    // With both collections empty, no subscribe call is made.
                    if (resubLi.Count > 0)
                    {
                        Proxy.SubscribeAsync(resubLi, null);
                    }
                }
                else
                {
                    Proxy.UnSubscribeAll();
                }
                // The flag changes only after the proxy call has been made.
                isPause = value;
            }
        }

        /// <summary>
        /// Sends symbols to the proxy unless the list is null or the object is paused; the paused
        /// case is caught up by IsPause on resume.
        /// </summary>
        private void AddSubscribe(ICollection<SymbolBase> symbols)
        {
            if (symbols != null)
            {
                if (!IsPause)
                {
                    Proxy.SubscribeAsync(symbols, null);
                }
            }
        }

        /// <summary>
        /// Unsubscribes unless the list is null or the object is paused; while paused,
        /// UnSubscribeAll has already emptied the proxy.
        /// </summary>
        private void RemoveSubscribe(ICollection<SymbolBase> symbols)
        {
            if (symbols != null)
            {
                if (!IsPause)
                {
                    Proxy.UnSubscribe(symbols);
                }
            }
        }

        /// <summary>
        /// Disposes the proxy and every holding still in either collection. Proxy is set to null,
        /// so the check makes a second call do nothing.
        /// </summary>
        public void Dispose()
        {
            if (Proxy != null && !Proxy.IsDisposed)
            {
                Proxy.Dispose();
                Proxy = null;

                // The holdings are disposed but stay in the collections with this object's
                // handlers attached.
                foreach (FSArbStockHolding item in this.StockHolding)
                {
                    item.Dispose();
                }

                foreach (FSArbFutureHolding item in this.FutureHolding)
                {
                    item.Dispose();
                }
            }
        }
    }

}
