/*
 * Merges the legs of every order batch added to OrderInfo into AllOrderProxyItems and
 * RunningItems. It totals their buy and sell amounts and progress widths, and switches the fill,
 * withdraw and auto fill buttons on or off. Each added batch's proxy events, and quote updates
 * from SubProxy, re-run RefreshInfo and RefreshState. FillOrder and WithdrawOrder group the
 * checked legs by batch serial number and send each group to its batch. AutoFill withdraws the
 * checked legs and starts a one-second timer whose TimerProc refills and withdraws stale legs
 * until WithdrawTimeout passes. IsFilling, taken under canfillorderlock, keeps the timer,
 * FillOrder and event-driven refills from filling at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Threading;
using Cubic.Trade;
using Cubic.Business;
using System.ComponentModel;
using Cubic.Quotation;
using CRootGUI.Common;
using CRootGUI.Common.Helpers;
using Cubic.GlobalInfo;
using Cubic.Account;
using Cubic.Connection;

using CancelInfo = System.Collections.Generic.Dictionary<long, System.Collections.Generic.List<Cubic.Trade.BatchOrderProxyItemInfo>>;
using System.Windows;

namespace FSArbitragingWindow
{
    /// <summary>
    /// 委托显示信息
    /// </summary>
    public class OrderProxyInfo : INotifyPropertyChanged
    {
        //=====界面变量====
        private bool isAllComplete = false;
        /// <summary>
        /// Header amounts, all recomputed together by RefreshInfo; the two GridLength fields are
        /// star weights derived from the knocked and unknocked amounts of each side.
        /// </summary>
        private ExDouble sellTotalAmt;
        private string basketName;
        private ExDouble sellKnockAmt;
        private GridLength sellLength;
        private ExDouble buyTotalAmt;
        private ExDouble buyKnockAmt;
        private GridLength buyLength;
        /// <summary>
        /// Proxy_StateChanged uses this number to find the matching entry in OrderManager's
        /// arbitrage list once every batch is done.
        /// </summary>
        private int arbitragingNo;

        /// <summary>
        /// Only set through BatchSerialNo; the fill and withdraw code matches legs against the
        /// batches' own serial numbers, not this one.
        /// </summary>
        private string batchSerialNo;
        private int arbitragingStatus;

        //CollectionChange
        public ObservableCollection<ArbitragingOrderProxyInfo> OrderInfo = new ObservableCollection<ArbitragingOrderProxyInfo>();

        public List<string> BatchList = new List<string>();

        public OrderProxyInfo()
        {
            // Batches reach the merged lists only through this handler, and adding a batch to
            // OrderInfo is what hooks its proxy events.
            OrderInfo.CollectionChanged += OrderInfo_CollectionChanged;

            // SubProxy is a field initializer, so it exists before this body runs; both its first
            // snapshot and later pushes only recompute amounts. Nothing here subscribes any
            // symbol; the only SubscribeAsync call is in the IsPause setter.
            SubProxy.Init = SubProxy_Update;
            SubProxy.Update = SubProxy_Update;
        }

        //===UI 监听 CollctionChnage
        void  OrderInfo_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Each new batch in turn updates the header fields, has its proxy events hooked,
            // copies its legs into both merged lists and refreshes buttons and amounts; the
            // complete state, the timer and the auto fill flag follow once for the whole change.
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                if (e.NewItems == null)
                    return;
                foreach (ArbitragingOrderProxyInfo arbitragingOrderProxyInfo in e.NewItems)
                {
                    if(null != arbitragingOrderProxyInfo)
                    {
                        // ArbitragingStatus below is overwritten by every added batch, while the
                        // number and the basket name keep the first non-zero and non-empty values
                        // seen.
                        if (ArbitragingNo == 0)
                        {
                            ArbitragingNo = arbitragingOrderProxyInfo.ArbitragingNo;
                        }                        
                        ArbitragingStatus = arbitragingOrderProxyInfo.ArbitragingStatus;
                        if (string.IsNullOrEmpty(basketName))
                        {
                            BasketName = arbitragingOrderProxyInfo.BasketName;
                        }

                        //启动成交推送
                        arbitragingOrderProxyInfo.Proxy.OrderItemUpdate += Proxy_OrderItemUpdate;
                        arbitragingOrderProxyInfo.Proxy.StateChanged += Proxy_StateChanged;
                        
                    }
                    
                    // Legs are shared by reference, so a later Status or checkbox change on a leg
                    // shows both here and in its batch; RunningItems receives only the legs the
                    // batch lists as running.
                    foreach (ArbitragingOrderProxyItemBase allOrderProxyItem in arbitragingOrderProxyInfo.AllOrderProxyItems)
                    {
                        AllOrderProxyItems.Add(allOrderProxyItem);
                    }

                    foreach (ArbitragingOrderProxyItemBase arbitragingOrderProxyItemBase in arbitragingOrderProxyInfo.RunningItems)
                    {
                        RunningItems.Add(arbitragingOrderProxyItemBase);
                    }

                    RefreshState();
                    
                    RefreshInfo();
                }

                //刷新全选状态
                if(OrderInfo.All(p => p.Proxy.State == '2'))
                {
                    AllSelect = false;
                    IsAllComplete = true;
                }
                else
                {
                    AllSelect = true;
                    IsAllComplete = false;
                }
                
                // The timer is created stopped, on the first Add, with no due time and no
                // period. Only AutoFill starts it, so AutoFill and StopAutoFill need at least one
                // Add to have happened first. Later Adds keep it, so StopAutoFill stops a running
                // auto fill.
                if (OrderTimer == null)
                    OrderTimer = new Timer(new TimerCallback(TimerProc));

            }
            else if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
            {
                // Removal takes the legs off both lists and detaches the proxy events attached on
                // Add.
                if (e.OldItems == null)
                    return;
                foreach (ArbitragingOrderProxyInfo orderProxyInfo in e.OldItems)
                {
                    orderProxyInfo.Proxy.OrderItemUpdate -= Proxy_OrderItemUpdate;
                    orderProxyInfo.Proxy.StateChanged -= Proxy_StateChanged;
                    foreach (ArbitragingOrderProxyItemBase allOrderProxyItem in orderProxyInfo.AllOrderProxyItems)
                    {
                        AllOrderProxyItems.Remove(allOrderProxyItem);
                    }
                    foreach (ArbitragingOrderProxyItemBase arbitragingOrderProxyItemBase in orderProxyInfo.RunningItems)
                    {
                        RunningItems.Remove(arbitragingOrderProxyItemBase);
                    }
                }
                RefreshState();
                RefreshInfo();
            }

            {
                // Runs for every kind of collection change, not only Add and Remove, and the casts
                // assume each leg is an ArbitragingOrderProxyItem. If any side and kind that has
                // at least one leg has its auto fill option on, IsAutoFill becomes true; one stock
                // buy leg with SBuyAutoFill set is enough. This locks the checkboxes and buttons
                // but does not start OrderTimer, and nothing here sets IsAutoFill back to false.
                var stockBuyCount = AllOrderProxyItems.Count(p => (p as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).SFFlag == 'S'
                                                          && (p as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).Item.BSType == 'B');
                var stockSellCount = AllOrderProxyItems.Count(p => (p as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).SFFlag == 'S'
                                                          && (p as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).Item.BSType == 'S');
                var futureBuyCount = AllOrderProxyItems.Count(p => (p as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).SFFlag == 'F'
                                                          && (p as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).Item.BSType == 'B');
                var futureSellCount = AllOrderProxyItems.Count(p => (p as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).SFFlag == 'F'
                                                          && (p as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).Item.BSType == 'S');
                if ((stockBuyCount > 0 && GlobalInfo.Config.SBuyAutoFill) || (stockSellCount > 0 && GlobalInfo.Config.SSellAutoFill)
                    || (futureBuyCount > 0 && GlobalInfo.Config.FBuyAutoFill) || (futureSellCount > 0 && GlobalInfo.Config.FSellAutoFill))
                {
                    IsAutoFill = true;
                }
            }
        }
        

        /// <summary>
        /// Called by a batch proxy whenever one of its orders changes. Amounts and buttons are
        /// refreshed first; the matching leg is then the one whose Item equals the updated order
        /// item, and legs of other types never match.
        /// </summary>
        void Proxy_OrderItemUpdate(object o, OrderItemUpdateEventArgs arg)
        {
            RefreshInfo();

            RefreshState();

            var temp = AllOrderProxyItems.FirstOrDefault(x => x is ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem ? (x as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).Item == arg.OrderItem : false) as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem;

            if (temp != null)
            {
                //回来已经挂上去的单子要刷新价格
                if (arg.OrderRecord.StatusCode == "NS")
                {
                    // For StatusCode "NS" the leg's last order price is refreshed. With a market
                    // order flag other than a space it becomes the constant looked up first by the
                    // symbol's exchange and then by that flag; otherwise it is the record's own
                    // order price.
                    if (arg.OrderRecord.MktOrderFlag != ' ')
                    {
                        temp.LastOrderPrice = GlobalConst.TransGlobalConstById(GlobalConst.TransGlobalConstById("Exch_Mkt", temp.Item.Symbol.ExchID.ToString()), arg.OrderRecord.MktOrderFlag.ToString());
                    }
                    else
                    {
                        temp.LastOrderPrice = arg.OrderRecord.OrderPrice;
                    }
                }

                //委托状态
                if (arg.OrderRecord.StatusCode == "NF")
                {
                    temp.Status = '3';
                }
                else
                {
                    temp.Status = '1';
                }
            }

            //全撤状态
            if (arg.OrderItem.IsComplete)
            {
                 // A finished order item leaves its leg unchecked, locked and out of the running
                 // list. Invoke waits for the dispatcher, so the removal from RunningItems has
                 // happened on the UI thread before this handler goes on.
                 if (temp != null)
                    {
                        temp.IsChecked = false;
                        temp.IsCheckedChangeEnable = false;
                        temp.Status = '2';

                        CommonDispatcher.Dispatcher.Invoke(new Action(() =>
                        {
                            RunningItems.Remove(temp);
                        }));
                    }
            }
            else if (IsAutoFill)
            {
                // While auto fill is on, each update of an unfinished item switches the auto fill
                // button off. An item whose record has status "DS" is refilled at once from here,
                // in addition to the timer's own refills.
                IsAutoFillEnable = false;
                //如果委托状态为已挂单才补单
                if (arg.OrderRecord.StatusCode == "DS")
                {
                    lock (canfillorderlock)
                    {
                        // If the timer or FillOrder already holds IsFilling, this update's refill
                        // is dropped, not queued; a later "DS" update for the item can try again.
                        if (!IsFilling) IsFilling = true;
                        else return;
                    }
                    try
                    {
                        if (!IsException)
                        {
                            // Futures whose side uses the "MP" price strategy go as a Special fill
                            // at price 0 with flag 'A', and stocks go by the price GetPrice gives
                            // for the item's DiffQty. Futures under any other strategy, and any
                            // side whose auto fill option is off, match no branch and are not
                            // refilled here, whereas TimerProc prices such futures with GetPrice.
                            if (arg.OrderItem.Symbol.SymbolType == SymbolType.MoniFuture &&
                                arg.OrderItem.BSType == 'B' &&
                                GlobalInfo.Config.FBuyAutoFill && GlobalInfo.Config.FBuyPriceStrategy == "MP")
                            {
                                arg.OrderItem.FillOrder(OrderPriceType.Special, 0, 'A');
                            }
                            else if (arg.OrderItem.Symbol.SymbolType == SymbolType.MoniFuture &&
                                arg.OrderItem.BSType == 'S' &&
                                GlobalInfo.Config.FSellAutoFill && GlobalInfo.Config.FSellPriceStrategy == "MP")
                            {
                                arg.OrderItem.FillOrder(OrderPriceType.Special, 0, 'A');
                            }
                            else if (arg.OrderItem.Symbol.SymbolType == SymbolType.Stocks &&
                                     arg.OrderItem.BSType == 'B' &&
                                     GlobalInfo.Config.SBuyAutoFill)
                            {
                                arg.OrderItem.FillOrder(OrderPriceType.ByPrice,
                                                        GetPrice(arg.OrderItem.Symbol, arg.OrderItem.BSType, arg.OrderItem.DiffQty),
                                                        ' ');
                            }
                            else if (arg.OrderItem.Symbol.SymbolType == SymbolType.Stocks && arg.OrderItem.BSType == 'S' && GlobalInfo.Config.SSellAutoFill)
                            {
                                arg.OrderItem.FillOrder(OrderPriceType.ByPrice, GetPrice(arg.OrderItem.Symbol, arg.OrderItem.BSType, arg.OrderItem.DiffQty), ' ');
                            }
                             
                            //补单成交后，刷新时间
                            var item = AllOrderProxyItems.FirstOrDefault(x => x is ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem ? (x as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).Item == arg.OrderItem : false) as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem;
                            // The leg's LastFillTime is set whenever no exception is recorded,
                            // whether or not a branch above sent a fill; this restarts its
                            // interval in IsNeedWithdrawAndOrder.
                            if (item != null)
                            {
                                item.LastFillTime = DateTimeHelper.Now;
                            }
                        }
                    }
                    catch (System.Exception ex)
                    {
                        // A failed refill sets IsException, which nothing in this class clears, so
                        // every later commit and timer withdrawal of this view is skipped. The
                        // message box opens on whichever thread raised the event.
                        IsException = true;
                        MessageBox.Show(ex.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    finally
                    {
                        IsFilling = false;
                    }
                }

            }
        }

        void Proxy_StateChanged(object arg1, StateChangedEventArgs arg2)
        {
            RefreshInfo();

            RefreshState();

            // Unlike the Add path, a state change can only move the view to all complete; a batch
            // leaving state '2' does not set IsAllComplete back to false here.
            if (OrderInfo.All(p => p.Proxy.State == '2'))
            {
                AllSelect = false;
                IsAllComplete = true;

                //同步套利状态
                ObservableCollection<FSArbitraging> arbitragingList = OrderManager.GetInstance(null).ArbitragingList;
                // Once all batches are done, the status is copied from the OrderManager entry
                // whose ArbitrageNo equals this view's ArbitragingNo; without such an entry the
                // status from the last Add stays.
                if (arbitragingList != null && arbitragingList.Count > 0)
                {
                    FSArbitraging arbitraging = arbitragingList.FirstOrDefault(p => p.ArbitrageNo == ArbitragingNo);
                    if (arbitraging != null)
                    {
                        ArbitragingStatus = arbitraging.ArbitrageStatus;
                    }
                }
            }
        }

        //界面配置
        /// <summary>
        /// 打开自动补单主窗体之前弹出主窗体
        /// </summary>
        /// <param name="wb"></param>
        internal static void AutoFillSetting(Cubic.Wizard.WindowBase wb)
        {
            // Opens the AutoFillSetting dialog modally over wb, with Mode set to 2.
            AutoFillSetting setting = new AutoFillSetting();
            setting.Mode = 2;
            setting.ShowDialog(wb);
        }

        #region UI Property
        /// <summary>
        /// UI综合委托显示
        /// </summary>
        public ObservableCollection<ArbitragingOrderProxyItemBase> OrderProxyItems
        {
            get
            {
                // The view shows RunningItems by default; the IsOnlyShowRunning setter raises a
                // change for this property so a bound view re-reads the list.
                if (IsOnlyShowRunning == false)
                {
                    return AllOrderProxyItems;
                }
                return RunningItems;
            }
        }
        /// <summary>
        /// 界面右边监听套利全撤或者煎蛋状态
        /// </summary>
        public bool IsAllComplete
        {
            get { return isAllComplete; }
            set
            {
                // There is no equality check, so every assignment raises the change and re-applies
                // AllSelect, which rewrites the checkbox of every enabled leg. True switches all
                // four action buttons off; false switches only the auto fill button on and leaves
                // fill and withdraw to RefreshState.
                isAllComplete = value;

                if (value)
                {
                    AllSelect = false;
                    IsFillEnable = false;
                    IsWithdrawEnable = false;
                    IsAutoFillEnable = false;
                    IsStopAutoFillEnble = false;
                }
                else
                {
                    AllSelect = true;
                    IsAutoFillEnable = true;
                }

                OnPropertyChanged("IsAllComplete");
            }
        }

        /// <summary>
        /// 总卖出金额
        /// </summary>
        public ExDouble SellTotalAmt
        {
            get { return sellTotalAmt; }
            set { if (sellTotalAmt != value) { sellTotalAmt = value; OnPropertyChanged("SellTotalAmt"); } }
        }

        /// <summary>
        /// 篮子名称
        /// </summary>
        public string BasketName
        {
            get { return basketName; }
            // Private setter: only the first non-empty basket name from an added batch sets it.
            private set { if (basketName != value) { basketName = value; OnPropertyChanged("BasketName"); } }
        }

        /// <summary>
        /// 已成交卖出金额
        /// </summary>
        public ExDouble SellKnockAmt
        {
            get { return sellKnockAmt; }
            set { if (sellKnockAmt != value) { sellKnockAmt = value; OnPropertyChanged("SellKnockAmt"); } }
        }

        /// <summary>
        /// 卖出进度百分比
        /// </summary>
        public GridLength SellLength
        {
            get { return sellLength; }
            set { if (sellLength != value) { sellLength = value; OnPropertyChanged("SellLength"); } }
        }

        /// <summary>
        /// 总买入金额
        /// </summary>
        public ExDouble BuyTotalAmt
        {
            get { return buyTotalAmt; }
            set { if (buyTotalAmt != value) { buyTotalAmt = value; OnPropertyChanged("BuyTotalAmt"); } }
        }

        /// <summary>
        /// 已成交买入金额
        /// </summary>
        public ExDouble BuyKnockAmt
        {
            get { return buyKnockAmt; }
            set { if (buyKnockAmt != value) { buyKnockAmt = value; OnPropertyChanged("BuyKnockAmt"); } }
        }

        /// <summary>
        /// 买入进度百分比
        /// </summary>
        public GridLength BuyLength
        {
            get { return buyLength; }
            set { if (buyLength != value) { buyLength = value; OnPropertyChanged("BuyLength"); } }
        }

        /// <summary>
        /// 套利编号
        /// </summary>
        public int ArbitragingNo
        {
            get { return arbitragingNo; }
            set { if (arbitragingNo != value) { arbitragingNo = value; OnPropertyChanged("ArbitragingNo"); } }
        }

        /// <summary>
        /// 批次编号
        /// </summary>
        public string BatchSerialNo
        {
            get { return batchSerialNo; }
            // Unlike the other header properties, this raises a change even when the value is
            // unchanged.
            set { batchSerialNo = value; OnPropertyChanged("BatchSerialNo"); }
        }

        /// <summary>
        /// 套利状态
        /// </summary>
        public int ArbitragingStatus
        {
            get { return arbitragingStatus; }
            private set { if (arbitragingStatus != value) { arbitragingStatus = value; OnPropertyChanged("ArbitragingStatus"); } }
        }
        /// <summary>
        /// 选择框
        /// </summary>
        private bool allSelect = true;

        public bool AllSelect
        {
            get { return allSelect; }
            set
            {
                // The new value is stored before the loop, and only legs whose
                // IsCheckedChangeEnable is true follow it. Locked legs, such as completed ones or
                // every leg during auto fill, keep their checkbox as it was.
                allSelect = value;

                foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
                {
                    if (item.IsCheckedChangeEnable)
                    {
                        item.IsChecked = allSelect;
                    }
                }

                OnPropertyChanged("AllSelect");
            }
        }

        /// <summary>
        /// 补单按钮是否可用
        /// </summary>
        private bool isFillEnable = false;
        public bool IsFillEnable
        {
            get { return isFillEnable; }
            set
            {
                isFillEnable = value;
                OnPropertyChanged("IsFillEnable");
            }
        }

        /// <summary>
        /// 撤单按钮是否可用
        /// </summary>
        private bool isWithdrawEnable = false;
        public bool IsWithdrawEnable
        {
            get { return isWithdrawEnable; }
            set
            {
                isWithdrawEnable = value;
                OnPropertyChanged("IsWithdrawEnable");
            }
        }

        /// <summary>
        /// 自动补单按钮是否可用
        /// </summary>
        private bool isAutoFillEnable = true;
        /// <summary>
        /// Starts true, so the auto fill button is usable before any batch arrives.
        /// </summary>
        public bool IsAutoFillEnable
        {
            get { return isAutoFillEnable; }
            set
            {
                isAutoFillEnable = value;
                OnPropertyChanged("IsAutoFillEnable");
            }
        }

        /// <summary>
        /// 停止自动按钮是否可用
        /// </summary>
        private bool isStopAutoFillEnble = false;
        public bool IsStopAutoFillEnble
        {
            get { return isStopAutoFillEnble; }
            set
            {
                isStopAutoFillEnble = value;
                OnPropertyChanged("IsStopAutoFillEnble");
            }
        }

        /// <summary>
        /// 自动补单状态
        /// </summary>
        private bool isAutoFill = false;
        public bool IsAutoFill
        {
            get { return isAutoFill; }
            set
            {
                // True disables the buttons and locks every leg's checkbox. False unlocks only the
                // legs whose item is not complete, then calls RefreshState, which recomputes fill
                // and withdraw because isAutoFill is already false. The timer is not touched here;
                // AutoFill, StopAutoFill and TimerProc change it alongside this property.
                isAutoFill = value;

                if (isAutoFill)
                {
                    IsAutoFillEnable = false;
                    IsStopAutoFillEnble = true;
                    IsFillEnable = false;
                    IsWithdrawEnable = false;

                    //自动补单限制所有单子不能点选
                    foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
                    {
                        item.IsCheckedChangeEnable = false;
                    }
                }
                else
                {
                    IsAutoFillEnable = true;
                    IsStopAutoFillEnble = false;

                    foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
                    {
                        item.IsCheckedChangeEnable = !item.Item.IsComplete;
                    }

                    RefreshState();
                }

                OnPropertyChanged("IsAutoFill");
            }
        }

        /// <summary>
        /// 只是查看运行中的订单
        /// </summary>
        private bool isOnlyShowRunning = true;
        public bool IsOnlyShowRunning
        {
            get
            {
                return isOnlyShowRunning;
            }
            set
            {
                // An unchanged value returns early, so the view re-reads OrderProxyItems only when
                // the choice really changes.
                if (isOnlyShowRunning == value)
                    return;

                isOnlyShowRunning = value;

                OnPropertyChanged("IsOnlyShowRunning");
                OnPropertyChanged("OrderProxyItems");
            }
        }

        /// <summary>
        /// 暂停
        /// </summary>
        private bool isPause = false;
        public bool IsPause
        {
            get
            {
                return isPause;
            }
            set
            {
                // Setting the current value does nothing, and since isPause starts false, the
                // resume branch runs only after a pause. Resuming subscribes each distinct symbol
                // among the legs once and re-attaches the handlers. Pausing drops every
                // subscription and stops auto fill, which needs OrderTimer to exist.
                if (isPause == value)
                    return;

                if (!value)//非暂停状态
                {
                    List<SymbolBase> symbols = new List<SymbolBase>();

                    foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
                    {
                        if (!symbols.Contains(item.Item.Symbol))
                        {
                            symbols.Add(item.Item.Symbol);
                        }
                    }

                    if (symbols.Count > 0)
                    {
                        SubProxy.Init = SubProxy_Update;//restart
                        SubProxy.Update = SubProxy_Update;
                        SubProxy.SubscribeAsync(symbols);
                    }
                }
                else
                {
                    SubProxy.UnSubscribeAll();
                    StopAutoFill();
                }
                // The flag changes only after the subscription work, so a throw above leaves it as
                // it was.
                isPause = value;
            }
        }


        /// <summary>
        /// Watches the LastPrice, NowBuy1 and NowSell1 fields of the subscribed symbols; Dispose
        /// sets it to null.
        /// </summary>
        private SubscribeProxy SubProxy = new SubscribeProxy(SymbolField.LastPrice, SymbolField.NowBuy1, SymbolField.NowSell1);

        void SubProxy_Update(object sender, UpdateEventArgs e)
        {
            // RefreshInfo prices unfilled quantities through GetPrice, so each quote update
            // re-totals the amounts; buttons are not refreshed from quotes.
            RefreshInfo();

        }


        #endregion

        #region method
        /// <summary>
        /// 所有次级委托
        /// </summary>
        public ObservableCollection<ArbitragingOrderProxyItemBase> AllOrderProxyItems = new ObservableCollection<ArbitragingOrderProxyItemBase>();

        /// <summary>
        /// 运行中的次级委托
        /// </summary>
        public ObservableCollection<ArbitragingOrderProxyItemBase> RunningItems = new RWObservableCollection<ArbitragingOrderProxyItemBase>();

        //刷新界面信息
        private void RefreshInfo()
        {
            //刷新柱形图
            ExDouble buyKnockAmt = new ExDouble(0);
            ExDouble sellKnockAmt = new ExDouble(0);

            ExDouble buyUnKnockAmt = new ExDouble(0);
            ExDouble sellUnKnockAmt = new ExDouble(0);
            // Each leg adds its TotalKnockAmt to its side. An unfinished leg also adds
            // (OrigOrderQty − TotalKnockQty) × the GetPrice result for its UnKnockQty ×
            // ContractTimes. For example, a buy leg of 1000 with 400 knocked for 4000, priced at
            // 10 with ContractTimes 1, gives BuyKnockAmt 4000 and BuyTotalAmt 4000 + 6000 = 10000.
            // Legs with any other BSType are skipped, and the cast needs every leg to be an
            // ArbitragingOrderProxyItem.
            foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem p in AllOrderProxyItems)
            {
                if (p.Item.BSType == 'B')
                {
                    buyKnockAmt += p.Item.TotalKnockAmt;
                    buyUnKnockAmt += p.Item.IsComplete ? 0 : (p.Item.OrigOrderQty - p.Item.TotalKnockQty) * GetPrice(p.Item.Symbol, p.Item.BSType, p.Item.UnKnockQty) * p.Item.Symbol.ContractTimes;
                }
                else if (p.Item.BSType == 'S')
                {
                    sellKnockAmt += p.Item.TotalKnockAmt;
                    sellUnKnockAmt += p.Item.IsComplete ? 0 : (p.Item.OrigOrderQty - p.Item.TotalKnockQty) * GetPrice(p.Item.Symbol, p.Item.BSType, p.Item.UnKnockQty) * p.Item.Symbol.ContractTimes;
                }
                 
            }

            BuyKnockAmt = buyKnockAmt;
            SellKnockAmt = sellKnockAmt;

            BuyTotalAmt = buyKnockAmt + buyUnKnockAmt;
            SellTotalAmt = sellKnockAmt + sellUnKnockAmt;

            // Each length is a star weight of knocked against unknocked amount, so 4000 knocked of
            // 10000 gives 4000 / 6000 ≈ 0.667. Nothing knocked, or a zero total, gives
            // double.Epsilon, which keeps the width near zero but still a valid GridLength. A side
            // fully knocked with a non-zero total gives double.MaxValue.
            if (BuyTotalAmt != BuyKnockAmt || BuyTotalAmt == 0)
            {
                BuyLength = new GridLength((BuyTotalAmt - BuyKnockAmt == 0 || !(BuyKnockAmt > 0)) ? double.Epsilon : (BuyKnockAmt / (BuyTotalAmt - BuyKnockAmt)).RealValue, GridUnitType.Star);
            }
            else
            {
                BuyLength = new GridLength(double.MaxValue, GridUnitType.Star);
            }

            if (SellTotalAmt != SellKnockAmt || SellTotalAmt == 0)
            {
                SellLength = new GridLength((SellTotalAmt - SellKnockAmt == 0 || !(SellKnockAmt > 0)) ? double.Epsilon : (SellKnockAmt / (SellTotalAmt - SellKnockAmt)).RealValue, GridUnitType.Star);
            }
            else
            {
                SellLength = new GridLength(double.MaxValue, GridUnitType.Star);
            }

        }

        //刷新按钮
        private void RefreshState()
        {
            // Each leg's ItemStatus is "F" when its item can be filled, else "W" when it can be
            // withdrawn, else "N"; "N" also covers a null Item, and fill wins when both apply.
            foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
            {
                if (item.Item != null && item.Item.CanFillOrder())
                {
                    item.ItemStatus = "F";
                }
                else if (item.Item != null && item.Item.CanWithdrawOrder())
                {
                    item.ItemStatus = "W";
                }
                else
                {
                    item.ItemStatus = "N";
                }
            }

            //在自动补单状态时按钮应为不可用
            if (!IsAutoFill && !IsAllComplete)
            {
                // While auto filling or after completion, the two buttons keep what the IsAutoFill
                // or IsAllComplete setters gave them. Otherwise fill is enabled if any leg can be
                // filled, and withdraw if any other leg can be withdrawn; a leg that can do both
                // counts only toward fill.
                bool fillEnable = false;
                bool withdrawEnable = false;

                foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
                {
                    if (item.Item != null && item.Item.CanFillOrder())
                    {
                        fillEnable = true;
                    }
                    else if (item.Item != null && item.Item.CanWithdrawOrder())
                    {
                        withdrawEnable = true;
                    }
                }

                IsFillEnable = fillEnable;
                IsWithdrawEnable = withdrawEnable;
            }
        }

        //----------------------------------------------------公共方法-------------------------------------------------------------------
        /// <summary>
        /// 计算折算金额
        /// </summary>
        /// <param name="sb"></param>
        /// <param name="bstype"></param>
        /// <returns></returns>
        private double GetPrice(SymbolBase sb, char bstype, long qty)
        {
            // Asks Cubic.Trade.OrderPrice for the price under the configured strategy for the
            // symbol's kind and side, passing qty along, and keeps Item1 of the result. Any other
            // symbol type or side returns 0.
            double price = 0;

            if (sb.SymbolType == SymbolType.MoniFuture)
            {
                if (bstype == 'B')
                {
                    price = Cubic.Trade.OrderPrice.GetStrategyPrice(sb, GlobalInfo.Config.FBuyPriceStrategy, bstype, qty).Item1;
                }
                else if (bstype == 'S')
                {
                    price = Cubic.Trade.OrderPrice.GetStrategyPrice(sb, GlobalInfo.Config.FSellPriceStrategy, bstype, qty).Item1;
                }
            }
            else if (sb.SymbolType == SymbolType.Stocks)
            {
                if (bstype == 'B')
                {
                    price = Cubic.Trade.OrderPrice.GetStrategyPrice(sb, GlobalInfo.Config.SBuyPriceStrategy, bstype, qty).Item1;
                }
                else if (bstype == 'S')
                {
                    price = Cubic.Trade.OrderPrice.GetStrategyPrice(sb, GlobalInfo.Config.SSellPriceStrategy, bstype, qty).Item1;
                }
            }

            return price;
        }
        #endregion

        
        #region 自动、手动补单、撤单


        /// <summary>
        /// 自动补单/撤单步骤
        /// </summary>
        private void TimerProc(object state)
        {
            // Runs on a thread-pool thread about once a second after AutoFill. Once more than
            // WithdrawTimeout seconds have passed since AutoFill, for example over 60000 ms with a
            // timeout of 60, auto fill ends and the timer is parked without a final fill or
            // withdraw.
            TimeSpan elapsed = DateTimeHelper.Now - Now;

            if (elapsed.TotalMilliseconds > WithdrawTimeout * 1000)
            {
                IsAutoFill = false;
                OrderTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
                return;
            }

            // The tick works on copies, legs taken before batches so that every leg's batch is
            // there: a batch added meanwhile on the UI thread waits for the next tick.
            var proxyItems = AllOrderProxyItems.ToList();
            var orderInfos = OrderInfo.ToList();

            //保证补单方式跟挂单方式一致
            bool lockSuccess = true;
            // The flag is tried, not waited for. If FillOrder or the event refill is filling, this
            // tick skips its fill pass but still runs the withdraw pass below.
            lock (canfillorderlock)
            {
                if (IsFilling) lockSuccess = false;
                else IsFilling = true;
            }

            if (lockSuccess)
            {
                // A throw while opening, pricing or appending takes the same way as one from the
                // commit, so IsFilling is released.
                try
                {
                    foreach (ArbitragingOrderProxyInfo arbitragingOrderProxyInfo in orderInfos)
                    {
                        // Each batch is opened, checked stale legs are appended to the batch whose
                        // serial number matches theirs, and each batch is committed with 10000,
                        // the same sequence FillOrder uses. A leg whose batch is not in the copy
                        // is skipped but still gets a new LastFillTime.
                        arbitragingOrderProxyInfo.Proxy.BeginFillOrder();
                    }

                    foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in proxyItems)
                    {
                        if (item.IsChecked && item.Item.CanFillOrder() && IsNeedWithdrawAndOrder(item))
                        {
                            // Futures whose side uses "MP" go as a Special fill at price 0 with
                            // flag 'A'; every other leg, stocks and futures on other strategies
                            // alike, goes by the price GetPrice gives for its DiffQty.
                            if (item.Item.Symbol.SymbolType == SymbolType.MoniFuture && ((item.Item.BSType == 'B' && GlobalInfo.Config.FBuyPriceStrategy == "MP") || (item.Item.BSType == 'S' && GlobalInfo.Config.FSellPriceStrategy == "MP")))
                            {
                                ArbitragingOrderProxyInfo temp = orderInfos.FirstOrDefault(p => p.BatchSerialNo == item.BatchSerialNo);
                                if (temp != null)
                                {
                                    temp.Proxy.AppendFillOrderItem(item.Item, OrderPriceType.Special, 0, 'A');
                                }
                            }
                            else
                            {
                                ArbitragingOrderProxyInfo temp = orderInfos.FirstOrDefault(p => p.BatchSerialNo == item.BatchSerialNo);
                                if (temp != null)
                                {
                                    temp.Proxy.AppendFillOrderItem(item.Item, OrderPriceType.ByPrice,
                                                                GetPrice(item.Item.Symbol, item.Item.BSType, item.Item.DiffQty),
                                                                ' ');
                                }
                            }

                            //记录成交时间
                            item.LastFillTime = DateTimeHelper.Now;
                        }
                    }

                    // IsException here reflects only earlier ticks or calls, because a throw
                    // during this tick's appending jumps straight to the catch.
                    if (!IsException)
                    {
                        foreach (ArbitragingOrderProxyInfo arbitragingOrderProxyInfo in orderInfos)
                        {
                            arbitragingOrderProxyInfo.Proxy.CommitFillOrder(10000);
                        }
                        
                    }
                }
                catch (System.Exception ex)
                {
                    IsException = true;

                    // The exception is posted to the dispatcher with BeginInvoke, so it surfaces
                    // on the UI thread rather than the timer thread. This tick then carries on to
                    // the withdraw pass, which the new IsException skips.
                    CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            throw ex;
                        }));
                }
                finally
                {
                    IsFilling = false;
                }
            }

            Dictionary<long, List<BatchOrderProxyItemInfo>> cancelItems = new Dictionary<long, List<BatchOrderProxyItemInfo>>();
            // Checked legs past their interval are grouped by batch serial number for withdrawal,
            // except buy legs whose symbol is Stop and sell legs whose symbol is Limit, which stay
            // in place. CanWithdrawOrder is not consulted here.
            foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in proxyItems)
            {
                if (item.IsChecked && IsNeedWithdrawAndOrder(item))
                {
                    if (item.Item.Symbol.Status == SymbolStatus.Stop && item.Item.BSType == 'B')
                    {
                        //停牌证券买单不撤，一直保留。收到行情解除停牌信息后，恢复买单单价为前一个有效价格。
                        continue;
                    }

                    if (item.Item.Symbol.Status == SymbolStatus.Limit && item.Item.BSType == 'S')
                    {
                        //涨停证券的卖单不撤单，一直保留。收到行情解除涨停信息后，恢复买单单价为前一个有效价格。
                        continue;
                    }

                    if (item.IsChecked)
                    {
                        if (cancelItems.ContainsKey(item.BatchSerialNo))
                        {
                            cancelItems[item.BatchSerialNo].Add(item.Item);
                        }
                        else
                        {
                            cancelItems.Add(item.BatchSerialNo, new List<BatchOrderProxyItemInfo>() { item.Item });
                        }
                    }
                }
            }

            if (!IsException)
            {
                try
                {

                    // Each group goes to the batch in the copy with the same serial number, and a
                    // group without one is dropped. A throw from one batch stops the groups after
                    // it and sets IsException.
                    foreach (var batchSerialNo in cancelItems.Keys)
                    {
                        ArbitragingOrderProxyInfo temp = orderInfos.FirstOrDefault(p => p.BatchSerialNo == batchSerialNo);
                        if (temp != null)
                        {
                            temp.Proxy.WithdrawOrder(cancelItems[batchSerialNo]);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    IsException = true;
                    CommonDispatcher.Dispatcher.BeginInvoke(new Action(() =>
                        {
                            throw ex;
                        }));
                }
            }
        }

        /// <summary>
        /// Measures the time since the leg's LastFillTime. A future is due once either its futures
        /// interval or the stock interval for its side has passed, because the stock check also
        /// runs when the futures one fails; a stock uses only the stock interval. For example, with
        /// FBuyWithdrawInterval 10 and SBuyWithdrawInterval 3, a futures buy leg last filled 4
        /// seconds ago is due. A BSType other than 'B' or 'S' is never due.
        /// </summary>
        private bool IsNeedWithdrawAndOrder(ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item)
        {
            //满足补撤
            bool needWithdraw = false;
            //自动补单
            if (item.Item.BSType == 'B')
            {
                if (item.Item.Symbol.SymbolType == SymbolType.MoniFuture)
                {
                    TimeSpan interval = DateTimeHelper.Now - item.LastFillTime;
                    if (interval.TotalMilliseconds > GlobalInfo.Config.FBuyWithdrawInterval * 1000)
                    {
                        needWithdraw = true;
                    }
                }
                if (!needWithdraw)
                {
                    TimeSpan interval = DateTimeHelper.Now - item.LastFillTime;
                    if (interval.TotalMilliseconds > GlobalInfo.Config.SBuyWithdrawInterval * 1000)
                    {
                        needWithdraw = true;
                    }
                }
            }
            else if (item.Item.BSType == 'S')
            {
                if (item.Item.Symbol.SymbolType == SymbolType.MoniFuture)
                {
                    TimeSpan interval = DateTimeHelper.Now - item.LastFillTime;
                    if (interval.TotalMilliseconds > GlobalInfo.Config.FSellWithdrawInterval * 1000)
                    {
                        needWithdraw = true;
                    }
                }
                if (!needWithdraw)
                {
                    TimeSpan interval = DateTimeHelper.Now - item.LastFillTime;
                    if (interval.TotalMilliseconds > GlobalInfo.Config.SSellWithdrawInterval * 1000)
                    {
                        needWithdraw = true;
                    }
                }
            }
            return needWithdraw;
        }

        /// <summary>
        /// 撤单
        /// </summary>
        public Cubic.Trade.OrderResponse WithdrawOrder()
        {
            // Every checked leg is grouped by its batch serial number and sent to the live
            // OrderInfo batch with that number, with no IsFilling check, no Stop or Limit
            // exception and no CanWithdrawOrder test. The method returns null in every case.
            Dictionary<long, List<BatchOrderProxyItemInfo>> cancelItems = new Dictionary<long, List<BatchOrderProxyItemInfo>>();
            foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
            {
                if (item.IsChecked)
                {
                    if (cancelItems.ContainsKey(item.BatchSerialNo))
                    {
                        cancelItems[item.BatchSerialNo].Add(item.Item);
                    }
                    else
                    {
                        cancelItems.Add(item.BatchSerialNo, new List<BatchOrderProxyItemInfo>() { item.Item });
                    }
                }
            }

            if (cancelItems.Count > 0)
            {
                foreach (var batchSerialNo in cancelItems.Keys)
                {
                    ArbitragingOrderProxyInfo temp = OrderInfo.FirstOrDefault(p => p.BatchSerialNo == batchSerialNo);
                    if (temp != null)
                    {
                        temp.Proxy.WithdrawOrder(cancelItems[batchSerialNo]);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 手动补单
        /// </summary>
        public OrderANS FillOrder()
        {
            // Throws before taking the flag when no checked leg with an item can be filled, so
            // callers must be ready to catch it.
            if (!AllOrderProxyItems.Any(x => x is ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem
                && (x as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).IsChecked
                && (x as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).Item != null
                && (x as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem).Item.CanFillOrder()))
            {
                throw new System.Exception("请选择满足补单条件（差额大于零，并且挂单数量等于零）的证券代码");
            }

            OrderANS result = null;

            //保证补单方式跟挂单方式一致
            lock (canfillorderlock)
            {
                // If a timer tick or an event refill holds the flag, the call returns null without
                // filling, the same value it returns when IsException stops the commit.
                if (IsFilling) return null;
                IsFilling = true;
            }

            // The flag is released however the fill ends, so a throw does not lock out later
            // fills.
            try
            {
                foreach (ArbitragingOrderProxyInfo arbitragingOrderProxyInfo in OrderInfo)
                {
                    arbitragingOrderProxyInfo.Proxy.BeginFillOrder();
                }


                //对AllOrderItems要过滤是否押进去勾选了才补单
                foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
                {
                    // Unlike TimerProc, a checked fillable leg is appended without waiting for its
                    // interval. Its LastFillTime still restarts, which delays the timer's next
                    // fill or withdraw of that leg.
                    if (item.IsChecked && item.Item != null && item.Item.CanFillOrder())
                    {
                        if (item.Item.Symbol.SymbolType == SymbolType.MoniFuture && ((item.Item.BSType == 'B' && GlobalInfo.Config.FBuyPriceStrategy == "MP") || (item.Item.BSType == 'S' && GlobalInfo.Config.FSellPriceStrategy == "MP")))
                        {
                            ArbitragingOrderProxyInfo temp = OrderInfo.FirstOrDefault(p => p.BatchSerialNo == item.BatchSerialNo);
                            if (temp != null)
                            {
                                temp.Proxy.AppendFillOrderItem(item.Item, OrderPriceType.Special, 0, 'A');
                            }
                        }
                        else
                        {
                            ArbitragingOrderProxyInfo temp = OrderInfo.FirstOrDefault(p => p.BatchSerialNo == item.BatchSerialNo);
                            if (temp != null)
                            {
                                temp.Proxy.AppendFillOrderItem(item.Item, OrderPriceType.ByPrice,
                                                               GetPrice(item.Item.Symbol, item.Item.BSType,
                                                                        item.Item.DiffQty), ' ');
                            }
                        }

                        //记录成交时间
                        item.LastFillTime = DateTimeHelper.Now;
                    }
                }


                // A commit failure is shown and recorded in IsException instead of being thrown,
                // so the answers gathered before it are still checked below.
                try
                {
                    if (!IsException)
                    {
                        foreach (ArbitragingOrderProxyInfo arbitragingOrderProxyInfo in OrderInfo)
                        {
                            // Every batch's answer is kept, so refused legs can be marked below.
                            OrderANS ans = arbitragingOrderProxyInfo.Proxy.CommitFillOrder(10000);
                            // The first batch's answer becomes the result, and each later answer's
                            // items are appended to its OrderANSItems.
                            if (result == null) result = ans;
                            else result.OrderANSItems.AddRange(ans.OrderANSItems);
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    IsException = true;
                    MessageBox.Show(ex.Message, "警告", MessageBoxButton.OK, MessageBoxImage.Error);
                }
             

                if (result != null && !result.IsOrderAllSuccess)
                {
                    foreach (var t in result.OrderANSItems)
                    {
                        // For each refused item, the first leg with the same ExchID and a
                        // TradeCode equal to StkID is marked '3'. If that code appears in several
                        // legs, such as a buy and a sell, only the first one in AllOrderProxyItems
                        // is marked.
                        if (t.ErrCode != 0)//在已确认的情况下，返回不是0的情况都是错误的
                        {
                            var temp = AllOrderProxyItems.FirstOrDefault(x =>
                            {
                                ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item = x as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem;
                                if (item != null && item.Item != null)
                                {
                                    return item.Item.Symbol.ExchID == t.ExchID && item.Item.Symbol.TradeCode == t.StkID;
                                }
                                return false;
                            }) as ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem;
                            if (temp != null)
                            {
                                temp.Status = '3';
                            }
                        }
                    }
                }
            }
            finally
            {
                IsFilling = false;
            }

            return result;
        }

        //用于统一补单方式和挂单方式
        private readonly object canfillorderlock = new object();

        /// <summary>
        /// 正式发起自动补单
        /// </summary>
        public void AutoFill(int timeout)
        {
            // Records the start for TimerProc's timeout, with timeout given in seconds, and sets
            // IsAutoFill, which locks the checkboxes and buttons.
            Now = DateTimeHelper.Now;
            WithdrawTimeout = timeout;

            IsAutoFill = true;

            // Every checked leg is withdrawn at once, grouped by batch, except Stop buys and Limit
            // sells. The interval and CanWithdrawOrder are not checked, and IsFilling is not
            // taken.
            Dictionary<long, List<BatchOrderProxyItemInfo>> cancelItems = new Dictionary<long, List<BatchOrderProxyItemInfo>>();
            foreach (ArbitragingOrderProxyInfo.ArbitragingOrderProxyItem item in AllOrderProxyItems)
            {
                if (item.IsChecked)
                {
                    if (item.Item.Symbol.Status == SymbolStatus.Stop && item.Item.BSType == 'B')
                    {
                        //停牌证券买单不撤，一直保留。收到行情解除停牌信息后，恢复买单单价为前一个有效价格。
                        continue;
                    }

                    if (item.Item.Symbol.Status == SymbolStatus.Limit && item.Item.BSType == 'S')
                    {
                        //涨停证券的卖单不撤单，一直保留。收到行情解除涨停信息后，恢复买单单价为前一个有效价格。
                        continue;
                    }

                    if (cancelItems.ContainsKey(item.BatchSerialNo))
                    {
                        cancelItems[item.BatchSerialNo].Add(item.Item);
                    }
                    else
                    {
                        cancelItems.Add(item.BatchSerialNo, new List<BatchOrderProxyItemInfo>() { item.Item });
                    }
                }
            }

            if (cancelItems.Count > 0)
            {
                foreach (var batchSerialNo in cancelItems.Keys)
                {
                    ArbitragingOrderProxyInfo temp = OrderInfo.FirstOrDefault(p => p.BatchSerialNo == batchSerialNo);
                    if (temp != null)
                    {
                        temp.Proxy.WithdrawOrder(cancelItems[batchSerialNo]);
                    }
                }
            }

            // The first tick comes after 1000 ms and then every 1000 ms, until TimerProc's
            // timeout, StopAutoFill or Dispose.
            OrderTimer.Change(1000, 1000);
        }

        /// <summary>
        /// 停止自动补单
        /// </summary>
        public void StopAutoFill()
        {
            IsAutoFill = false;
            // Parking the timer does not wait for a tick already running on the pool thread, which
            // can still finish its fill and withdraw passes.
            OrderTimer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
        }

        /// <summary>
        /// Shared by TimerProc, FillOrder and the event refill; it is taken only inside
        /// canfillorderlock and released in each caller's finally.
        /// </summary>
        private bool IsFilling = false;
        /// <summary>
        /// Read before every commit, every timer withdrawal and each event refill.
        /// </summary>
        private bool IsException = false;
        /// <summary>
        /// Start time and timeout in seconds of the current auto fill; AutoFill sets both and
        /// TimerProc reads them.
        /// </summary>
        private DateTime Now;
        private int WithdrawTimeout;
        private Timer OrderTimer;
        #endregion

        public void Dispose()
        {
            // The null and IsDisposed guards let Dispose be called more than once. Each child
            // batch is disposed along with this one and stops driving it, and the auto fill timer
            // is released.
            if (SubProxy != null && !SubProxy.IsDisposed)
            {
                foreach (ArbitragingOrderProxyInfo orderProxyInfo in OrderInfo)
                {
                    orderProxyInfo.Proxy.OrderItemUpdate -= Proxy_OrderItemUpdate;
                    orderProxyInfo.Proxy.StateChanged -= Proxy_StateChanged;
                    orderProxyInfo.Dispose();
                }

                SubProxy.Dispose();

                SubProxy = null;

                // OrderTimer stays null if no batch was ever added.
                if (OrderTimer != null)
                    OrderTimer.Dispose();
            }
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        void OnPropertyChanged(string Name)
        {
            // Skips the dispatcher when nobody listens. Invoke waits for the UI thread, so a
            // setter called from the timer or a proxy thread blocks until the change is delivered.
            // The handler is checked again there because listeners can detach in between.
            if (PropertyChanged != null)
            {
                CommonDispatcher.Dispatcher.Invoke(new Action(() =>
                {
                    if (PropertyChanged != null)
                    {
                        PropertyChanged(this, new PropertyChangedEventArgs(Name));
                    }
                }));
            }
        }
        #endregion
    }
}
