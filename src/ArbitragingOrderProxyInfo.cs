/*
 * Builds a bindable view of one batch of arbitrage orders held by a BatchOrderProxyMgr. Each order
 * item with a symbol becomes a row, and the rows' quotes are subscribed so knocked, remaining and
 * total amounts, and the widths of the progress bars, can be recomputed from strategy prices.
 * Proxy events drive RefreshInfo and RefreshState and update the shared arbitrage record and
 * holdings in DataManager, while execution messages from AccountCenter update stock holdings.
 * Fills come from three places: a manual FillOrder, a one-second timer started by AutoFill that
 * refills and withdraws stale orders, and the item-update handler during auto-fill. The IsFilling
 * flag, tested and set under canfillorderlock, lets only one of these fills run at a time. Dispose
 * must be called to detach the handlers and stop the timer.
 */
namespace FSArbitragingWindow {
    using Cubic.Account;
    using Cubic.Business;
    using Cubic.Connection;
    using Cubic.GlobalInfo;
    using Cubic.Quotation;
    using Cubic.Trade;
    using Cubic.Wizard;
    using CRootGUI.Common;
    using CRootGUI.Common.Helpers;
    using FSArbMessages;
    using Timeout = Cubic.Connection.Timeout;
    using Protocol;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Threading;
    using System.Windows;

    /// <summary>
    /// One instance serves one arbitrage number and one batch proxy. Setters raise notifications
    /// through the shared dispatcher, so they may be called from the timer or proxy threads.
    /// </summary>
    public class ArbitragingOrderProxyInfo : INotifyPropertyChanged {
        /// <summary>
        /// Starts true, but the constructor sets it again from the proxy state at the end.
        /// </summary>
        private bool allSelect = true;
        private BatchOrderProxyMgr proxy;
        private bool isAllComplete;
        private ExDouble sellTotalAmt;
        private string basketName;
        private ExDouble sellKnockAmt;
        private GridLength sellLength;
        private ExDouble buyTotalAmt;
        private ExDouble buyKnockAmt;
        private GridLength buyLength;
        private int arbitragingNo;
        private long batchSerialNo;
        private int arbitragingStatus;
        private bool isFillEnable;
        private bool isWithdrawEnable;
        private bool isStopAutoFillEnble;
        private bool isAutoFill;
        private bool isAutoFillEnable = true;
        private bool isPause;
        /// <summary>
        /// Starts true, so the bound list shows only RunningItems until the user switches views.
        /// </summary>
        private bool isOnlyShowRunning = true;
        /// <summary>
        /// Holds the rows whose order item is not complete. Items are added and removed only inside
        /// dispatcher invocations.
        /// </summary>
        public ObservableCollection<ArbitragingOrderProxyItemBase> RunningItems;
        /// <summary>
        /// These three fields point to the shared DataManager collections, so changes made here
        /// also show in every other view of the same records.
        /// </summary>
        private ObservableCollection<FSArbitraging> ArbitragingList;
        private ObservableCollection<FSArbStockHolding> StockHolding;
        private ObservableCollection<FSArbFutureHolding> FutureHolding;
        /// <summary>
        /// Static, so order-item updates from every batch in the process are handled one at a time.
        /// </summary>
        private static object proxyUpdateLock = new object();

        /// <summary>
        /// Subscribes best bid, best ask and previous close. Any update runs RefreshInfo, because
        /// unknocked amounts are priced from these quotes. Dispose sets it to null.
        /// </summary>
        public SubscribeProxy SubProxy = new SubscribeProxy(new SymbolField[]
        { SymbolField.BuyPrice1, SymbolField.SellPrice1,
        SymbolField.PreClosePrice });

        /// <summary>
        /// Every row with a symbol, in the order the proxy lists them. Rows are never removed. Code
        /// throughout casts each element to ArbitragingOrderProxyItem, so only that type may be
        /// added.
        /// </summary>
        public ObservableCollection<ArbitragingOrderProxyItemBase> AllOrderProxyItems = new ObservableCollection<ArbitragingOrderProxyItemBase>();
        /// <summary>
        /// Created with no due time, so it does not fire until AutoFill calls Change.
        /// </summary>
        private System.Threading.Timer OrderTimer;
        /// <summary>
        /// True while a fill batch is being built or committed. It is tested and set under
        /// canfillorderlock and cleared in finally blocks.
        /// </summary>
        private bool IsFilling;
        /// <summary>
        /// Set by any failed fill or withdraw and never cleared in this class. After that, commits
        /// and timer withdrawals are skipped.
        /// </summary>
        private bool IsException;
        /// <summary>
        /// Leg counts are taken once in the constructor. Proxy_OrderItemUpdate compares them with
        /// counts of completed rows to mark each leg done.
        /// </summary>
        private int SBuyCount;
        private int SSellCount;
        private int FBuyCount;
        private int FSellCount;
        private List<long> BatchList = new List<long>();

        /// <summary>
        /// Shows the auto-fill settings dialog modally, with wb as owner.
        /// </summary>
        internal static void AutoFillSetting (WindowBase wb) {
            new AutoFillSetting().ShowDialog(wb, null);
        }

        /// <summary>
        /// The IsOnlyShowRunning setter raises a change for this property, so bound lists switch
        /// collections when the filter changes.
        /// </summary>
        public ObservableCollection<ArbitragingOrderProxyItemBase> OrderProxyItems => IsOnlyShowRunning ? RunningItems : AllOrderProxyItems;

        /// <summary>
        /// 证券批次批量补单管理实例
        /// </summary>
        public BatchOrderProxyMgr Proxy {
            get {
                return this.proxy;
            }
            private set {
                this.proxy = value;
                OnPropertyChanged("Proxy");
            }
        }

        /// <summary>
        /// 指示完成批次
        /// </summary>
        public bool IsAllComplete {
            get {
                return this.isAllComplete;
            }
            // Setting true turns off every action and unchecks changeable rows through AllSelect.
            // Setting false re-enables nothing itself; RefreshState only recomputes fill and
            // withdraw while this is false.
            set {
                this.isAllComplete = value;

                if (value) {
                    this.AllSelect = false;
                    this.IsFillEnable = false;
                    this.IsWithdrawEnable = false;
                    this.IsAutoFillEnable = false;
                    this.IsStopAutoFillEnble = false;
                }
                OnPropertyChanged("IsAllComplete");
            }
        }

        /// <summary>
        /// 卖出成交总金额
        /// </summary>
        public ExDouble SellTotalAmt {
            get {
                return this.sellTotalAmt;
            }
            set {
                // Only a changed value raises a notification, so RefreshInfo can reassign the
                // totals on every quote tick without needless UI updates.
                if (this.sellTotalAmt != value) {
                    this.sellTotalAmt = value;
                    OnPropertyChanged("SellTotalAmt");
                }
            }
        }

        /// <summary>
        /// 篮子名称
        /// </summary>
        public string BasketName {
            get {
                return this.basketName;
            }
            set {
                if (this.basketName != value) {
                    this.basketName = value;
                    OnPropertyChanged("BasketName");
                }
            }
        }

        /// <summary>
        /// 卖出已成交金额
        /// </summary>
        public ExDouble SellKnockAmt {
            get {
                return this.sellKnockAmt;
            }
            set {
                if (this.sellKnockAmt != value) {
                    this.sellKnockAmt = value;
                    OnPropertyChanged("SellKnockAmt");
                }
            }
        }

        /// <summary>
        /// 卖出宽度
        /// </summary>
        public GridLength SellLength {
            // Star width of the knocked part of the sell bar, as computed by RefreshInfo.
            get {
                return this.sellLength;
            }
            set {
                if (this.sellLength != value) {
                    this.sellLength = value;
                    OnPropertyChanged("SellLength");
                }
            }
        }

        /// <summary>
        /// 买入总金额
        /// </summary>
        public ExDouble BuyTotalAmt {
            get {
                return this.buyTotalAmt;
            }
            set {
                if (this.buyTotalAmt != value) {
                    this.buyTotalAmt = value;
                    OnPropertyChanged("BuyTotalAmt");
                }
            }
        }

        /// <summary>
        /// 买入已成交金额
        /// </summary>
        public ExDouble BuyKnockAmt {
            get {
                return this.buyKnockAmt;
            }
            set {
                if (this.buyKnockAmt != value) {
                    this.buyKnockAmt = value;
                    OnPropertyChanged("BuyKnockAmt");
                }
            }
        }

        /// <summary>
        /// 买入宽度
        /// </summary>
        public GridLength BuyLength {
            get {
                return this.buyLength;
            }
            set {
                if (this.buyLength != value) {
                    this.buyLength = value;
                    OnPropertyChanged("BuyLength");
                }
            }
        }

        public int ArbitragingNo {
            get {
                return this.arbitragingNo;
            }
            set {
                if (this.arbitragingNo != value) {
                    this.arbitragingNo = value;
                    OnPropertyChanged("ArbitragingNo");
                }
            }
        }

        /// <summary>
        /// 批序号
        /// </summary>
        public long BatchSerialNo {
            get {
                return this.batchSerialNo;
            }
            set {
                // Unlike most setters here, this one notifies even when the value is unchanged.
                this.batchSerialNo = value;
                OnPropertyChanged("BatchSerialNo");
            }
        }

        public int ArbitragingStatus {
            get {
                return this.arbitragingStatus;
            }
            set {
                if (this.arbitragingStatus != value) {
                    this.arbitragingStatus = value;
                    OnPropertyChanged("ArbitragingStatus");
                }
            }
        }

        public bool AllSelect {
            get {
                return this.allSelect;
            }
            // Rows whose check box is locked keep their state. These are complete rows and, during
            // auto-fill, every row. While auto-filling, therefore, only this flag changes.
            set {
                this.allSelect = value;
                foreach (ArbitragingOrderProxyItem item in this.AllOrderProxyItems) {
                    if (item.IsCheckedChangeEnable) {
                        item.IsChecked = this.allSelect;
                    }
                }
                OnPropertyChanged("AllSelect");
            }
        }

        public bool IsFillEnable {
            get {
                return this.isFillEnable;
            }
            set {
                this.isFillEnable = value;
                OnPropertyChanged("IsFillEnable");
            }
        }

        public bool IsWithdrawEnable {
            get {
                return this.isWithdrawEnable;
            }
            set {
                this.isWithdrawEnable = value;
                OnPropertyChanged("IsWithdrawEnable");
            }
        }

        public bool IsAutoFillEnable {
            get {
                return this.isAutoFillEnable;
            }
            set {
                this.isAutoFillEnable = value;
                OnPropertyChanged("IsAutoFillEnable");
            }
        }

        public bool IsStopAutoFillEnble {
            get {
                return this.isStopAutoFillEnble;
            }
            set {
                this.isStopAutoFillEnble = value;
                OnPropertyChanged("IsStopAutoFillEnble");
            }
        }

        public bool IsAutoFill {
            get {
                return this.isAutoFill;
            }
            // True locks every check box and disables manual fill and withdraw. False unlocks only
            // incomplete rows and calls RefreshState to recompute the buttons. The timer is
            // started and stopped by AutoFill and StopAutoFill, not here.
            set {
                this.isAutoFill = value;
                if (this.isAutoFill) {
                    this.IsAutoFillEnable = false;
                    this.IsStopAutoFillEnble = true;
                    this.IsFillEnable = false;
                    this.IsWithdrawEnable = false;
                    foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                        item.IsCheckedChangeEnable = false;
                    }
                }
                else {
                    this.IsAutoFillEnable = true;
                    this.IsStopAutoFillEnble = false;
                    foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                        item.IsCheckedChangeEnable = item.Item.IsComplete ? false : true;
                    }
                    RefreshState();
                }
                OnPropertyChanged("IsAutoFill");
            }
        }

        public bool IsOnlyShowRunning {
            get {
                return this.isOnlyShowRunning;
            }
            set {
                if (this.isOnlyShowRunning != value) {
                    this.isOnlyShowRunning = value;

                    // OrderProxyItems depends on this flag, so it is announced as well.
                    OnPropertyChanged("IsOnlyShowRunning");

                    OnPropertyChanged("OrderProxyItems");
                }
            }
        }

        public bool IsPause {
            get {
                return this.isPause;
            }
            // Resuming subscribes each distinct symbol once. Pausing drops all quote subscriptions
            // and stops auto-fill. Resuming does not restart auto-fill.
            set {
                if (this.isPause != value) {
                    if (!value) {
                        var symbols = new List<SymbolBase>();
                        foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                            if (!symbols.Contains(item.Item.Symbol)) {
                                symbols.Add(item.Item.Symbol);
                            }
                        }
                        if (symbols.Count > 0) {
                            // Both the first snapshot and later ticks run RefreshInfo, so totals
                            // are priced again once the subscription answers.
                            this.SubProxy.Init = SubProxy_Update;
                            this.SubProxy.Update = SubProxy_Update;
                            this.SubProxy.SubscribeAsync(symbols, null, (Timeout)0);
                        }
                    }
                    else {
                        this.SubProxy.UnSubscribeAll();
                        StopAutoFill();
                    }
                    this.isPause = value;
                }
            }
        }

        /// <summary>
        /// Any quote event recomputes the amounts of every row, not only the row whose symbol
        /// ticked.
        /// </summary>
        private void SubProxy_Update (object sender, UpdateEventArgs e) {
            RefreshInfo();
        }

        /// <summary>
        /// Requires a non-null proxy. The steps run in order: wrap and subscribe the items, count
        /// the legs, compute the initial state, attach the proxy events, fill in the last price and
        /// completion of each row, fill RunningItems, then set the selection from the proxy state.
        /// </summary>
        internal ArbitragingOrderProxyInfo (
            BatchOrderProxyMgr proxy,
            string basketName,
            int arbitragingNo,
            int arbitragingStatus,
            long batchSerialNo) {
            if (proxy == null) {
                throw new ArgumentNullException("proxy");
            }
            OrderTimer = new Timer(TimerProc);

            Proxy = proxy;
            ArbitragingNo = arbitragingNo;
            BasketName = basketName;
            BatchSerialNo = batchSerialNo;
            ArbitragingStatus = arbitragingStatus;
            ArbitragingList = DataManager.ArbitragingList;
            StockHolding = DataManager.ArbStockHolding;
            FutureHolding = DataManager.ArbFutureHolding;

            if (batchSerialNo != 0 && !BatchList.Contains(BatchSerialNo)) {
                BatchList.Add(BatchSerialNo);
            }

            SubProxy.Init = SubProxy_Update;
            SubProxy.Update = SubProxy_Update;

            AccountCenter.Instance.AccountRTSEvent += new EventHandler<AccountRTSEventArgs>(AccountChangedRTSHandler);

            // Items with a null Symbol are skipped entirely. They are not shown, counted,
            // subscribed or filled.
            foreach (BatchOrderProxyItemInfo item in proxy.OrderItemInfos) {
                if (item.Symbol != null) {
                    SubProxy.SubscribeAsync(item.Symbol, null, (Timeout)0);
                    if (item.BSType == 'B') {
                        // These sums add order quantities. RefreshInfo at the end of the setup
                        // replaces both totals with amounts.
                        this.BuyTotalAmt += (ExDouble)item.OrigOrderQty;
                    }
                    else if (item.BSType == 'S') {
                        this.SellTotalAmt += (ExDouble)item.OrigOrderQty;
                    }
                    AllOrderProxyItems.Add(new ArbitragingOrderProxyItem() {
                        Item = item,
                        BatchSerialNo = BatchSerialNo,
                        SFFlag = (item.Symbol.SymbolType == SymbolType.StockIndex) ? 'F' : 'S'
                    });
                }
            }

            // For example, three stock buys and one index-future sell give SBuyCount 3, FSellCount
            // 1 and zero for the other two counts.
            SBuyCount = AllOrderProxyItems.Count(p => ((ArbitragingOrderProxyItem)p).SFFlag == 'S' && ((ArbitragingOrderProxyItem)p).Item.BSType == 'B');
            SSellCount = AllOrderProxyItems.Count(p => ((ArbitragingOrderProxyItem)p).SFFlag == 'S' && ((ArbitragingOrderProxyItem)p).Item.BSType == 'S');
            FBuyCount = AllOrderProxyItems.Count(p => ((ArbitragingOrderProxyItem)p).SFFlag == 'F' && ((ArbitragingOrderProxyItem)p).Item.BSType == 'B');
            FSellCount = AllOrderProxyItems.Count(p => ((ArbitragingOrderProxyItem)p).SFFlag == 'F' && ((ArbitragingOrderProxyItem)p).Item.BSType == 'S');

            // Created before the handlers are attached at the proxy event lines, because
            // Proxy_OrderItemUpdate removes rows from it.
            RunningItems = new RWObservableCollection<ArbitragingOrderProxyItemBase>();
            RefreshState();
            RefreshInfo();

            this.Proxy.OrderItemUpdate += new EventHandler<OrderItemUpdateEventArgs>(Proxy_OrderItemUpdate);
            this.Proxy.StateChanged += new EventHandler<StateChangedEventArgs>(Proxy_StateChanged);

            foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                item.BatchSerialNo = BatchSerialNo;
                // Takes the record with the highest OrigSerialNo whose StatusCode is neither "NF"
                // nor "NI". If no record qualifies, LastOrderPrice stays null.
                var orderrecord = item.Item.Records.OrderByDescending(x => x.OrigSerialNo).FirstOrDefault(x => x.StatusCode != "NF" && x.StatusCode != "NI");
                if (orderrecord != null) {
                    if (orderrecord.MktOrderFlag != ' ') {
                        // For a market order, the shown price is a label looked up in two steps in
                        // GlobalConst: first the exchange's entry under "Exch_Mkt", then the
                        // order's flag within it.
                        item.LastOrderPrice = Cubic.GlobalInfo.GlobalConst.TransGlobalConstById(Cubic.GlobalInfo.GlobalConst.TransGlobalConstById("Exch_Mkt", item.Item.Symbol.ExchID.ToString()), orderrecord.MktOrderFlag.ToString());
                    }
                    else {
                        item.LastOrderPrice = orderrecord.OrderPrice;
                    }
                }

                // Complete rows are unchecked, locked, and given status '2', the same as when
                // completion arrives later in Proxy_OrderItemUpdate.
                if (item.Item.IsComplete) {
                    item.IsChecked = false;
                    item.IsCheckedChangeEnable = false;
                    item.Status = '2';
                }
            }

            // Invoke runs synchronously, so RunningItems holds all incomplete rows before the
            // constructor returns.
            CommonDispatcher.Dispatcher.Invoke(new Action(() => {
                var items = this.AllOrderProxyItems.Where(x => !(x as ArbitragingOrderProxyItem).Item.IsComplete);
                if (items != null) {
                    foreach (var item in items) {
                        RunningItems.Add(item);
                    }
                }
            }));

            // A proxy state of '2' disables every action through IsAllComplete. Otherwise all
            // changeable rows are checked, and the buttons keep the values set by RefreshState.
            if (this.Proxy.State == '2') {
                this.AllSelect = false;
                this.IsAllComplete = true;
            }
            else {
                this.AllSelect = true;
                this.IsAllComplete = false;
            }
        }

        private void AccountChangedRTSHandler (object sender, AccountRTSEventArgs e) {
            // Handles only messages with code 40006 that also cast to TRDKnockExecutionANS. Other
            // account events are ignored.
            if (e != null && e.Message != null && ((DMP.IMessage)e.Message).Code == 40006u) {
                Protocol.TRDKnockExecutionANS ans = e.Message as Protocol.TRDKnockExecutionANS;
                if (ans == null) {
                    return;
                }

                // The update is queued to the dispatcher and runs later, so the holding rows are
                // changed on the UI thread.
                CommonDispatcher.Dispatcher.BeginInvoke(new Action(() => {
                    var order = ArbitragingList.FirstOrDefault(p => p.ArbitrageNo == ArbitragingNo);
                    // orderItem is this arbitrage's holding for the stock. MktOrderItem is the
                    // first holding for the same stock in any arbitrage. It accumulates each
                    // execution's values on top of its own, unless it is orderItem itself.
                    var orderItem = StockHolding.ToList().FirstOrDefault(p => p.ArbitrageNo == ArbitragingNo && p.StkId == (string)ans.StkID);
                    var MktOrderItem = StockHolding.ToList().FirstOrDefault(p => p.StkId == (string)ans.StkID);
                    // If this arbitrage has no holding row for the stock, nothing changes. When
                    // orderItem is found, MktOrderItem is also found, because it matches a looser
                    // condition.
                    if (orderItem == null) {
                        return;
                    }
                    // These fields are overwritten with this message's values, not added to.
                    // Commission is the sum of Commission and TransFee1 through TransFee5.
                    orderItem.FactOpenPrice = GlobalInfo.TransformToDouble(ans.KnockNetAmt);
                    orderItem.FactOpenCommission = GlobalInfo.TransformToDouble(ans.Commission) + GlobalInfo.TransformToDouble(ans.TransFee1) + GlobalInfo.TransformToDouble(ans.TransFee2) + GlobalInfo.TransformToDouble(ans.TransFee3) + GlobalInfo.TransformToDouble(ans.TransFee4) + GlobalInfo.TransformToDouble(ans.TransFee5);
                    orderItem.FactOpenArAmt = GlobalInfo.TransformToDouble(ans.ArbitrageKnockAmt);
                    orderItem.FactOpenQty = ans.StkOptKnockQty;
                    orderItem.FactOpenKnockQty = ans.KnockQty;
                    if (MktOrderItem == orderItem) {
                        return;
                    }
                    MktOrderItem.FactOpenPrice = MktOrderItem.FactOpenPrice + orderItem.FactOpenPrice;
                    MktOrderItem.FactOpenCommission = MktOrderItem.FactOpenCommission + orderItem.FactOpenCommission;
                    MktOrderItem.FactOpenArAmt = MktOrderItem.FactOpenArAmt + orderItem.FactOpenArAmt;
                    MktOrderItem.FactOpenQty = MktOrderItem.FactOpenQty + orderItem.FactOpenQty;
                    MktOrderItem.FactOpenKnockQty = MktOrderItem.FactOpenKnockQty + orderItem.FactOpenKnockQty;
                }));
            }
        }

        /// <summary>
        /// Refreshes totals and button states first, then updates the matching row. After that, it
        /// either records completion and the arbitrage status, or, during auto-fill, refills the
        /// item when its record reports "DS".
        /// </summary>
        private void Proxy_OrderItemUpdate (object o, OrderItemUpdateEventArgs arg) {
            lock (proxyUpdateLock) {
                RefreshInfo();
                RefreshState();

                // Rows are matched by reference to the proxy's order item, not by symbol.
                var item = AllOrderProxyItems.FirstOrDefault(x => x is ArbitragingOrderProxyItem ? (x as ArbitragingOrderProxyItem).Item == arg.OrderItem : false) as ArbitragingOrderProxyItem;
                if (item != null) {
                    if (arg.OrderRecord.StatusCode == "NS") {
                        if (arg.OrderRecord.MktOrderFlag != ' ') {
                            item.LastOrderPrice = Cubic.GlobalInfo.GlobalConst.TransGlobalConstById(Cubic.GlobalInfo.GlobalConst.TransGlobalConstById("Exch_Mkt", item.Item.Symbol.ExchID.ToString()), arg.OrderRecord.MktOrderFlag.ToString());
                        }
                        else {
                            item.LastOrderPrice = arg.OrderRecord.OrderPrice;
                        }
                    }
                    // Any status other than "NF" sets '1', even for a completed item. The
                    // completion branch below then overwrites it with '2'.
                    if (arg.OrderRecord.StatusCode == "NF") {
                        item.Status = '3';
                    }
                    else {
                        item.Status = '1';
                    }
                }

                // This is the shared arbitrage record for this number. If it is null, all status
                // bookkeeping below is skipped.
                var order = ArbitragingList.FirstOrDefault(p => p.ArbitrageNo == ArbitragingNo);
                if (arg.OrderItem.IsComplete) {
                    if (item != null) {
                        item.IsChecked = false;
                        item.IsCheckedChangeEnable = false;
                        item.Status = '2';
                        // Removal runs synchronously on the dispatcher while proxyUpdateLock is
                        // held.
                        CommonDispatcher.Dispatcher.Invoke(new Action(() => {
                            RunningItems.Remove(item);
                        }));


                        // Counts include the row that just completed. With SBuyCount 3, two stock
                        // buys already complete plus this one give 3, so the stock buy leg is
                        // marked 1. A count of zero never marks its leg.
                        var sbLastCount = AllOrderProxyItems.Count(p => (((ArbitragingOrderProxyItem)p).SFFlag == 'S' && ((ArbitragingOrderProxyItem)p).Item.BSType == 'B' && ((ArbitragingOrderProxyItem)p).Item.IsComplete));
                        var ssLastCount = AllOrderProxyItems.Count(p => (((ArbitragingOrderProxyItem)p).SFFlag == 'S' && ((ArbitragingOrderProxyItem)p).Item.BSType == 'S' && ((ArbitragingOrderProxyItem)p).Item.IsComplete));
                        var fbLastCount = AllOrderProxyItems.Count(p => (((ArbitragingOrderProxyItem)p).SFFlag == 'F' && ((ArbitragingOrderProxyItem)p).Item.BSType == 'B' && ((ArbitragingOrderProxyItem)p).Item.IsComplete));
                        var fsLastCount = AllOrderProxyItems.Count(p => (((ArbitragingOrderProxyItem)p).SFFlag == 'F' && ((ArbitragingOrderProxyItem)p).Item.BSType == 'S' && ((ArbitragingOrderProxyItem)p).Item.IsComplete));
                        if (order != null) {
                            if (SBuyCount > 0 && SBuyCount <= sbLastCount) {
                                //现货买入全部成交
                                order.StkBuyStatus = 1;
                            }
                            if (SSellCount > 0 && SSellCount <= ssLastCount) {
                                //现货卖出全部成交
                                order.StkSellStatus = 1;
                            }
                            if (FBuyCount > 0 && FBuyCount <= fbLastCount) {
                                //期货平仓成交
                                order.FutCloseStatus = 1;
                            }
                            if (FSellCount > 0 && FSellCount <= fsLastCount) {
                                //期货开仓成交   
                                order.FutOpenStatus = 1;
                            }


                            // Only the stock buy and future open legs decide this status. The sell
                            // and close legs do not.
                            if (order.StkBuyStatus == 1 && order.FutOpenStatus == 1) {
                                //现货、期货都成交
                                order.ArbitrageStatus = 1;
                                ArbitragingStatus = 1;
                            }

                            // Where is deferred, so each Count and All below reads the current
                            // contents of the shared lists.
                            IEnumerable<FSArbStockHolding> _orderStkItems = null;
                            if (StockHolding != null)
                                _orderStkItems = StockHolding.Where(p => p.ArbitrageNo == ArbitragingNo);

                            IEnumerable<FSArbFutureHolding> _orderFutItems = null;
                            if (FutureHolding != null)
                                _orderFutItems = FutureHolding.Where(p => p.ArbitrageNo == ArbitragingNo);

                            bool isStkClear = false;
                            bool isFutClear = false;


                            // In these statuses, holdings decide the outcome. If both kinds exist,
                            // both at zero or less give 已完成, exactly one clear gives 5, and
                            // neither clear leaves the status unchanged. If only one kind exists,
                            // clear gives 已完成 and otherwise 5. With no holdings, nothing changes.
                            // Example: stock quantity 0 and future quantity 2 give 5.
                            if (order.ArbitrageStatus == 1 || order.ArbitrageStatus == 3 || order.ArbitrageStatus == ArbitrageStatus.平仓开始 || order.ArbitrageStatus == 5) {
                                if (_orderStkItems != null && _orderFutItems != null && _orderStkItems.Count() > 0 && _orderFutItems.Count() > 0) {
                                    if (_orderStkItems.All(p => p.CurrentQty <= 0)) {
                                        isStkClear = true;
                                    }
                                    else {
                                        isStkClear = false;
                                    }

                                    if (_orderFutItems.All(p => p.CurrentQty <= 0)) {
                                        isFutClear = true;
                                    }
                                    else {
                                        isFutClear = false;
                                    }

                                    if (isStkClear && isFutClear == true) {
                                        order.ArbitrageStatus = ArbitrageStatus.已完成;
                                    }
                                    else if ((isStkClear && !isFutClear) || (!isStkClear && isFutClear == true)) {
                                        order.ArbitrageStatus = 5;
                                    }

                                }
                                else if (_orderStkItems != null && _orderStkItems.Count() == 0 && _orderFutItems != null && _orderFutItems.Count() > 0) {

                                    if (_orderFutItems.All(p => p.CurrentQty <= 0)) {
                                        isFutClear = true;
                                    }
                                    else {
                                        isFutClear = false;
                                    }

                                    if (isFutClear) {
                                        order.ArbitrageStatus = ArbitrageStatus.已完成;
                                    }
                                    else {
                                        order.ArbitrageStatus = 5;
                                    }
                                }
                                else if (_orderStkItems != null && _orderFutItems != null && _orderFutItems.Count() == 0 && _orderStkItems.Count() > 0) {
                                    if (_orderStkItems.All(p => p.CurrentQty <= 0)) {
                                        isStkClear = true;
                                    }
                                    else {
                                        isStkClear = false;
                                    }
                                    if (isStkClear) {
                                        order.ArbitrageStatus = ArbitrageStatus.已完成;
                                    }
                                    else {
                                        order.ArbitrageStatus = 5;
                                    }
                                }
                            }
                            // Status 2 becomes 3 once all four leg statuses are nonzero.
                            if (order.ArbitrageStatus == 2 && order.StkBuyStatus != 0 && order.StkSellStatus != 0 && order.FutOpenStatus != 0 && order.FutCloseStatus != 0) {
                                order.ArbitrageStatus = 3;
                            }

                            if (order.ArbitrageStatus < ArbitrageStatus.平仓开始) {
                                // The future is looked up by exchange id joined with stock id. If
                                // it is not found, FactCost keeps its old value.
                                var symbol = QuotationCenter.QuotCenter.GetSymbol(order.FutureExchId + order.FutureStkId);
                                if (symbol != null) {
                                    // Example: buy 1,000,000, sell 0, open 1,200,000, close 0 and
                                    // rate 0.000023 give 1,000,000 + 27.6 + FactTotalFee.
                                    order.FactCost = order.FactBuyAmt - order.FactSellAmt + ((order.FactOpenAmt - order.FactCloseAmt) * FutureTradingFee.GetCustCommision(symbol.Code, symbol.ExchID, symbol.ProductID, symbol.ContractSerialNo, "SPEC").OpenCloseRate) + order.FactTotalFee;
                                    
                                }
                            }
                        }
                    }
                }
                else {
                    if (IsAutoFill) {
                        // During auto-fill, only a "DS" record on an incomplete item triggers an
                        // immediate refill of that single item.
                        if (arg.OrderRecord.StatusCode == "DS") {
                            lock (canfillorderlock) {
                                // If another fill is running, this record triggers no fill.
                                // Returning also releases proxyUpdateLock.
                                if (IsFilling) {
                                    return;
                                }
                                else {
                                    IsFilling = true;
                                }
                            }
                            try {
                                if (!IsException) {
                                    // Index futures under the "MP" strategy go out at the opposite
                                    // best price with zero price and flag 'A'. Everything else
                                    // goes out at a limit price from GetPrice for DiffQty.
                                    if (arg.OrderItem.Symbol.SymbolType == SymbolType.StockIndex && ((arg.OrderItem.BSType == 'B' && GlobalInfo.Config.FBuyPriceStrategy == "MP")
                                        || (arg.OrderItem.BSType == 'S' && GlobalInfo.Config.FSellPriceStrategy == "MP"))) {
                                        arg.OrderItem.FillOrder(OrderPriceType.OppoBestPrice, 0, 'A');
                                    }
                                    else {
                                        arg.OrderItem.FillOrder(OrderPriceType.LimitPrice, GetPrice(arg.OrderItem.Symbol, arg.OrderItem.BSType, arg.OrderItem.DiffQty));
                                    }
                                    var fillItem = AllOrderProxyItems.FirstOrDefault(x => x is ArbitragingOrderProxyItem ? (x as ArbitragingOrderProxyItem).Item == arg.OrderItem : false) as ArbitragingOrderProxyItem;
                                    // Resetting LastFillTime restarts the withdraw interval that
                                    // the timer checks for this row.
                                    if (fillItem != null)
                                        fillItem.LastFillTime = DateTimeHelper.Now;
                                }
                            }
                            catch (Exception ex) {
                                // The error is recorded and shown asynchronously. Because
                                // IsException now stays set, later commits and timer withdrawals
                                // are skipped.
                                IsException = true;
                                CommonDispatcher.Dispatcher.BeginInvoke(new Action(() => {
                                    MessageBox.Show(ex.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Hand);
                                }));
                            }
                            finally {
                                IsFilling = false;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs without proxyUpdateLock. It only recomputes the totals and button states.
        /// </summary>
        private void Proxy_StateChanged (object arg1, StateChangedEventArgs arg2) {
            RefreshInfo();
            RefreshState();
        }

        /// <summary>
        /// Knocked amounts sum TotalKnockAmt by side. For incomplete items, unknocked amounts are
        /// (OrigOrderQty − TotalKnockQty) × strategy price × ContractTimes. Example: order 1000,
        /// knocked 400, price 10.5 and multiplier 1 give 6300.
        /// </summary>
        private void RefreshInfo () {
            ExDouble buyKnockAmt = 0;
            ExDouble sellKnockAmt = 0;
            ExDouble buyUnKnockAmt = 0;
            ExDouble sellUnKnockAmt = 0;
            foreach (ArbitragingOrderProxyItem item in this.AllOrderProxyItems) {
                if (item.Item.BSType == 'B') {
                    buyKnockAmt += item.Item.TotalKnockAmt;
                    buyUnKnockAmt += item.Item.IsComplete ? 0 : (item.Item.OrigOrderQty - item.Item.TotalKnockQty) * GetPrice(item.Item.Symbol, item.Item.BSType, item.Item.UnKnockQty) * item.Item.Symbol.ContractTimes;
                }
                else if (item.Item.BSType == 'S') {
                    sellKnockAmt += item.Item.TotalKnockAmt;
                    sellUnKnockAmt += item.Item.IsComplete ? 0 : (item.Item.OrigOrderQty - item.Item.TotalKnockQty) * GetPrice(item.Item.Symbol, item.Item.BSType, item.Item.UnKnockQty) * item.Item.Symbol.ContractTimes;
                }
            }


            this.BuyKnockAmt = buyKnockAmt;
            this.SellKnockAmt = sellKnockAmt;
            // Totals are knocked plus unknocked, so they move with quotes while orders are open.
            this.BuyTotalAmt = buyKnockAmt + buyUnKnockAmt;
            this.SellTotalAmt = sellKnockAmt + sellUnKnockAmt;

            // The knocked width is knocked/(total − knocked). For example, 4000 knocked of 10000
            // gives about 0.667. With nothing knocked, or a zero total, the width is
            // double.Epsilon. When the side is fully knocked with a nonzero total, the width is
            // double.MaxValue.
            if (BuyTotalAmt != BuyKnockAmt || BuyTotalAmt == 0) {
                BuyLength = new GridLength((BuyTotalAmt - BuyKnockAmt != 0 && BuyKnockAmt > 0) ? (BuyKnockAmt / (BuyTotalAmt - BuyKnockAmt)).RealValue : double.Epsilon, GridUnitType.Star);
            }
            else {
                BuyLength = new GridLength(double.MaxValue, GridUnitType.Star);
            }
            if (SellTotalAmt != SellKnockAmt || SellTotalAmt == 0) {
                SellLength = new GridLength((SellTotalAmt - SellKnockAmt != 0 && SellKnockAmt > 0) ? (SellKnockAmt / (SellTotalAmt - SellKnockAmt)).RealValue : double.Epsilon, GridUnitType.Star);
            }
            else {
                SellLength = new GridLength(double.MaxValue, GridUnitType.Star);
            }
        }

        /// <summary>
        /// Sets each row's ItemStatus to "F" if it can be filled, else "W" if it can be withdrawn,
        /// else "N". The buttons follow any row, checked or not.
        /// </summary>
        private void RefreshState () {
            foreach (ArbitragingOrderProxyItem item in this.AllOrderProxyItems) {
                if (item.Item != null && item.Item.CanFillOrder()) {
                    item.ItemStatus = "F";
                }
                else if (item.Item != null && item.Item.CanWithdrawOrder()) {
                    item.ItemStatus = "W";
                }
                else {
                    item.ItemStatus = "N";
                }
            }
            // Skipped during auto-fill or after completion, so the buttons those modes disabled
            // stay disabled.
            if (!IsAutoFill && !IsAllComplete) {
                bool isFillEnable = false;
                bool isWithdrawEnable = false;
                foreach (ArbitragingOrderProxyItem item in this.AllOrderProxyItems) {
                    if (item.Item != null && item.Item.CanFillOrder()) {
                        isFillEnable = true;
                    }
                    else if (item.Item != null && item.Item.CanWithdrawOrder()) {
                        isWithdrawEnable = true;
                    }
                }
                IsFillEnable = isFillEnable;
                IsWithdrawEnable = isWithdrawEnable;
            }
        }


        /// <summary>
        /// Picks the configured strategy by instrument type and side, and returns the price part of
        /// the strategy result. Other symbol types or side codes give 0.
        /// </summary>
        private double GetPrice (SymbolBase sb, char bstype, long qty) {
            double price = 0;
            if (sb.SymbolType == SymbolType.StockIndex) {
                if (bstype == 'B') {
                    price = OrderPrice.GetStrategyPrice(sb, GlobalInfo.Config.FBuyPriceStrategy, bstype, qty).Item1;
                }
                else if (bstype == 'S') {
                    price = OrderPrice.GetStrategyPrice(sb, GlobalInfo.Config.FSellPriceStrategy, bstype, qty).Item1;
                }
            }
            else if (sb.SymbolType == SymbolType.Stock) {
                if (bstype == 'B') {
                    price = OrderPrice.GetStrategyPrice(sb, GlobalInfo.Config.SBuyPriceStrategy, bstype, qty).Item1;
                }
                else if (bstype == 'S') {
                    price = OrderPrice.GetStrategyPrice(sb, GlobalInfo.Config.SSellPriceStrategy, bstype, qty).Item1;
                }
            }
            return price;
        }

        /// <summary>
        /// Runs on a thread-pool thread each second after AutoFill. It first fills checked,
        /// fillable rows whose interval has passed, as one batch with a 10000 timeout. It then
        /// withdraws checked rows whose interval has passed. The withdraw phase runs even when the
        /// fill phase was skipped.
        /// </summary>
        private void TimerProc (object state) {
            bool fillOrder = true;
            lock (canfillorderlock) {
                if (IsFilling) {
                    fillOrder = false;
                }
                else {
                    IsFilling = true;
                }
            }
            if (fillOrder) {
                // A throw while starting, pricing or appending the batch takes the same way as
                // one from the commit, so IsFilling is released.
                try {
                    this.Proxy.BeginFillOrder();
                    foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                        if (item.IsChecked && item.Item.CanFillOrder() && IsNeedWithdrawAndOrder(item)) {
                            if (item.Item.Symbol.SymbolType == SymbolType.StockIndex && ((item.Item.BSType == 'B' && GlobalInfo.Config.FBuyPriceStrategy == "MP")
                                || (item.Item.BSType == 'S' && GlobalInfo.Config.FSellPriceStrategy == "MP"))) {
                                Proxy.AppendFillOrderItem(item.Item, OrderPriceType.OppoBestPrice, 0, 'A');
                            }
                            else {
                                Proxy.AppendFillOrderItem(item.Item, OrderPriceType.LimitPrice, GetPrice(item.Item.Symbol, item.Item.BSType, item.Item.DiffQty));
                            }
                            item.LastFillTime = DateTimeHelper.Now;
                        }
                    }
                    // After an earlier error, the appended batch is not committed.
                    if (!IsException) {
                        this.Proxy.CommitFillOrder(10000);
                    }
                }
                catch (Exception ex) {
                    IsException = true;
                    CommonDispatcher.Dispatcher.BeginInvoke(new Action(() => {
                        // The exception is raised again on the dispatcher thread rather than on
                        // the timer thread.
                        throw ex;
                    }));
                }
                finally {
                    IsFilling = false;
                }
            }

            // Rows filled above just had LastFillTime set to now, so they usually fail the
            // interval test here. They pass only when the configured interval is zero.
            List<BatchOrderProxyItemInfo> withDrawItems = new List<BatchOrderProxyItemInfo>();
            foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                if (item.IsChecked && IsNeedWithdrawAndOrder(item)) {
                    // Buys on QuotationOnly symbols and sells on TimeCallAuction symbols are left
                    // in place.
                    if (item.Item.Symbol.Status == SymbolStatus.QuotationOnly && item.Item.BSType == 'B') continue;
                    if (item.Item.Symbol.Status == SymbolStatus.TimeCallAuction && item.Item.BSType == 'S') continue;
                    withDrawItems.Add(item.Item);
                }
            }
            if (!IsException) {
                try {
                    this.Proxy.WithdrawOrder(withDrawItems);
                }
                catch (Exception ex) {
                    IsException = true;
                    CommonDispatcher.Dispatcher.BeginInvoke(new Action(() => {
                        throw ex;
                    }));
                }
            }
        }

        /// <summary>
        /// Compares the time since LastFillTime with the configured seconds. For index futures, the
        /// future interval is tested first, and the stock interval is still tested if it has not
        /// passed. Example: future buy 5 s, stock buy 3 s, 4 s elapsed gives true. Side codes other
        /// than 'B' and 'S' give false.
        /// </summary>
        private bool IsNeedWithdrawAndOrder (ArbitragingOrderProxyItem item) {
            bool needWithdraw = false;

            if (item.Item.BSType == 'B') {
                if (item.Item.Symbol.SymbolType == SymbolType.StockIndex) {
                    if ((DateTimeHelper.Now - item.LastFillTime).TotalMilliseconds > GlobalInfo.Config.FBuyWithdrawInterval * 1000) {//期指买撤单时间隔
                        needWithdraw = true;
                        return needWithdraw;
                    }
                }

                if ((DateTimeHelper.Now - item.LastFillTime).TotalMilliseconds > GlobalInfo.Config.SBuyWithdrawInterval * 1000) {
                    needWithdraw = true;
                }
            }
            else if (item.Item.BSType == 'S') {
                if (item.Item.Symbol.SymbolType == SymbolType.StockIndex) {
                    if ((DateTimeHelper.Now - item.LastFillTime).TotalMilliseconds > GlobalInfo.Config.FSellWithdrawInterval * 1000) {//期指卖撤单时间隔
                        needWithdraw = true;
                        return needWithdraw;
                    }
                }

                if ((DateTimeHelper.Now - item.LastFillTime).TotalMilliseconds > GlobalInfo.Config.SSellWithdrawInterval * 1000) {
                    needWithdraw = true;
                }
            }
            return needWithdraw;
        }

        /// <summary>
        /// Withdraws every checked row, whatever its state or market status, and returns null if no
        /// row is checked.
        /// </summary>
        public OrderResponse WithdrawOrder () {
            List<BatchOrderProxyItemInfo> withDrawItems = new List<BatchOrderProxyItemInfo>();
            foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                if (item.IsChecked) {
                    withDrawItems.Add(item.Item);
                }
            }
            if (withDrawItems.Count > 0) {
                return this.Proxy.WithdrawOrder(withDrawItems);
            }
            return null;
        }

        /// <summary>
        /// Manual fill of the checked items. It throws if none of them can be filled, or if the
        /// batch cannot be built. It returns null without sending anything if another fill is in
        /// progress.
        /// </summary>
        public OrderANS FillOrder () {
            // The check runs before the lock, so this throw happens even while another fill is in
            // progress.
            if (!this.AllOrderProxyItems.Any(x => x is ArbitragingOrderProxyItem && (x as ArbitragingOrderProxyItem).IsChecked && (x as ArbitragingOrderProxyItem).Item != null && (x as ArbitragingOrderProxyItem).Item.CanFillOrder())) {
                throw new Exception("请选择满足补单条件（差额大于零，并且挂单数量等于零）的证券代码");
            }

            OrderANS ansMsg = null;
            lock (canfillorderlock) {
                if (IsFilling) {
                    return null;
                }
                else {
                    IsFilling = true;
                }
            }
            // The flag is released however the fill ends, so a throw does not lock out later
            // fills.
            try {
                this.Proxy.BeginFillOrder();
                foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                    if (item.IsChecked && item.Item != null && item.Item.CanFillOrder()) {
                        if (item.Item.Symbol.SymbolType == SymbolType.StockIndex && ((item.Item.BSType == 'B' && GlobalInfo.Config.FBuyPriceStrategy == "MP")
                            || (item.Item.BSType == 'S' && GlobalInfo.Config.FSellPriceStrategy == "MP"))) {
                            Proxy.AppendFillOrderItem(item.Item, OrderPriceType.OppoBestPrice, 0, 'A');
                        }
                        else {
                            Proxy.AppendFillOrderItem(item.Item, OrderPriceType.LimitPrice, GetPrice(item.Item.Symbol, item.Item.BSType, item.Item.DiffQty));
                        }

                        item.LastFillTime = DateTimeHelper.Now;
                    }
                }
                try {

                    if (!IsException) {
                        // Commits with a 10000 timeout, unless an earlier error was recorded, in
                        // which case ansMsg stays null.
                        ansMsg = this.Proxy.CommitFillOrder(10000);
                    }
                }
                catch (Exception ex) {
                    IsException = true;
                    // The message box is shown on the calling thread, and the recorded error
                    // blocks later commits.
                    MessageBox.Show(ex.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Hand);
                }

                // For a partial failure, each answer with a nonzero ErrCode marks status '3' on
                // the first row whose exchange and trade code match. If a buy and a sell share a
                // symbol, only the first listed row is marked.
                if (ansMsg != null && !ansMsg.IsOrderAllSuccess) {
                    foreach (var item in ansMsg.OrderANSItems) {
                        if (item.ErrCode != 0) {
                            var order = AllOrderProxyItems.FirstOrDefault(x => {
                                var _item = x as ArbitragingOrderProxyItem;
                                if (_item == null || _item.Item == null) {
                                    return false;
                                }
                                else {
                                    return _item.Item.Symbol.ExchID == item.ExchID && _item.Item.Symbol.TradeCode == item.StkID;
                                }
                            }) as ArbitragingOrderProxyItem;
                            if (order != null)
                                order.Status = '3';
                        }
                    }
                }
            }
            finally {
                IsFilling = false;
            }
            return ansMsg;
        }

        /// <summary>
        /// Locks the UI first through IsAutoFill. It then withdraws the checked rows, apart from
        /// the same market-status exceptions the timer uses, and starts the timer with a one-second
        /// due time and period. The withdraw response is ignored.
        /// </summary>
        public void AutoFill () {
            IsAutoFill = true;
            List<BatchOrderProxyItemInfo> withDrawItems = new List<BatchOrderProxyItemInfo>();
            foreach (ArbitragingOrderProxyItem item in AllOrderProxyItems) {
                if (item.IsChecked) {
                    if (item.Item.Symbol.Status == SymbolStatus.QuotationOnly && item.Item.BSType == 'B') continue;
                    if (item.Item.Symbol.Status == SymbolStatus.TimeCallAuction && item.Item.BSType == 'S') continue;
                    withDrawItems.Add(item.Item);
                }
            }
            if (withDrawItems.Count > 0) {
                this.Proxy.WithdrawOrder(withDrawItems);
            }
            OrderTimer.Change(1000, 1000);
        }

        /// <summary>
        /// Setting IsPause to true also calls this.
        /// </summary>
        public void StopAutoFill () {
            IsAutoFill = false;
            // Timeout.Infinite for both arguments stops the timer. Clearing IsAutoFill has already
            // re-enabled check boxes for incomplete items and refreshed the buttons.
            OrderTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Releases the quote subscription, the account and batch listeners and the auto-fill
        /// timer. Later calls find the subscription null and do nothing.
        /// </summary>
        public void Dispose () {
            // Handlers and the timer are released only when the subscription is still live, so
            // later calls do nothing.
            if (this.SubProxy != null && !this.SubProxy.IsDisposed) {
                this.SubProxy.Dispose();
                this.SubProxy = null;
                // Removing with a new delegate works because delegates compare equal when their
                // target and method match.
                AccountCenter.Instance.AccountRTSEvent -= new EventHandler<AccountRTSEventArgs>(AccountChangedRTSHandler);
                this.Proxy.OrderItemUpdate -= new EventHandler<OrderItemUpdateEventArgs>(Proxy_OrderItemUpdate);
                this.Proxy.StateChanged -= new EventHandler<StateChangedEventArgs>(Proxy_StateChanged);
                OrderTimer.Dispose();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// When no one listens, nothing is dispatched. The handler is checked again inside because
        /// it can be removed before the queued call runs. Invoke blocks the caller until the
        /// handlers finish.
        /// </summary>
        private void OnPropertyChanged (string Name) {
            if (this.PropertyChanged != null) {
                CommonDispatcher.Dispatcher.Invoke(new Action(() => {
                    if (this.PropertyChanged != null) {
                        this.PropertyChanged(this, new PropertyChangedEventArgs(Name));
                    }
                }));
            }
        }

        /// <summary>
        /// One row per order item. Its notifications also go through the shared dispatcher, so
        /// proxy and timer threads may set its properties.
        /// </summary>
        public class ArbitragingOrderProxyItem : ArbitragingOrderProxyItemBase, INotifyPropertyChanged {
            private bool isChecked = true;
            private bool isCheckedChangeEnable = true;
            private char _SFFlag = 'S';
            /// <summary>
            /// '1' is the default. Proxy_OrderItemUpdate and FillOrder set '2' for complete rows
            /// and '3' for "NF" records or rejected fills.
            /// </summary>
            private char status = '1';
            /// <summary>
            /// Holds "N" until RefreshState assigns "F", "W" or "N".
            /// </summary>
            private string itemStatus = "N";
            /// <summary>
            /// Holds either a numeric order price or a market-order label from GlobalConst, so it
            /// is typed object.
            /// </summary>
            private object lastOrderPrice;
            private BatchOrderProxyItemInfo item;
            private long batchSerialNo;
            /// <summary>
            /// Set when the row is created, so the first timer withdrawal or refill waits a full
            /// interval from creation.
            /// </summary>
            internal DateTime LastFillTime = DateTimeHelper.Now;


            public bool IsChecked {
                get {
                    return this.isChecked;
                }
                set {
                    // Notifies even when unchanged. AllSelect and the completion paths rely on
                    // this setter.
                    this.isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }

            public bool IsCheckedChangeEnable {
                get {
                    return this.isCheckedChangeEnable;
                }
                internal set {
                    this.isCheckedChangeEnable = value; ;
                    OnPropertyChanged("IsCheckedChangeEnable");
                }
            }

            public char SFFlag {
                get {
                    return this._SFFlag;
                }
                internal set {
                    this._SFFlag = value;
                    OnPropertyChanged("SFFlag");
                }
            }

            public object LastOrderPrice {
                get {
                    return this.lastOrderPrice;
                }
                internal set {
                    this.lastOrderPrice = value;
                    OnPropertyChanged("LastOrderPrice");
                }
            }

            public char Status {
                get {
                    return this.status;
                }
                internal set {
                    // Notifies only on change, so repeated '1' updates from proxy events do not
                    // reach the UI.
                    if (this.status != value) {
                        this.status = value;
                        OnPropertyChanged("Status");
                    }
                }
            }

            public string ItemStatus {
                get {
                    return this.itemStatus;
                }
                internal set {
                    if (this.itemStatus != value) {
                        this.itemStatus = value;
                        OnPropertyChanged("ItemStatus");
                    }
                }
            }

            /// <summary>
            /// 证券批次批量补单项目信息
            /// </summary>
            public BatchOrderProxyItemInfo Item {
                get {
                    return this.item;
                }
                internal set {
                    this.item = value;
                    OnPropertyChanged("Item");
                }
            }

            public long BatchSerialNo {
                get {
                    return this.batchSerialNo;
                }
                internal set {
                    this.batchSerialNo = value;
                    OnPropertyChanged("BatchSerialNo");
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
            private void OnPropertyChanged (string name) {
                if (this.PropertyChanged != null) {
                    CommonDispatcher.Dispatcher.Invoke(new Action(() => {
                        if (this.PropertyChanged != null) {
                            this.PropertyChanged(this, new PropertyChangedEventArgs(name));
                        }
                    }));
                }
            }
        }
        /// <summary>
        /// Per instance, and created as a field initializer, so it exists before the constructor
        /// body. It guards only the test-and-set of IsFilling shared by the timer, FillOrder and
        /// the auto-fill handler.
        /// </summary>
        private object canfillorderlock = new object();
    }
}
