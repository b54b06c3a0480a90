/*
 * Builds a confirmation window that summarizes several order batches, one summary row per batch.
 * The caller sets Input before the window first activates. OnFirstActived then turns each batch's
 * OrderItems into StockOrderInfo rows, totals buy, sell and close amounts and counts per batch
 * into DetailList, and sizes the window from the longest batch. The OK and Cancel commands close
 * the host window, and IsSuccess, which the caller reads afterwards, becomes true only when OK
 * closed it. OrderType picks the header text through the OrderTypeChanged handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using Cubic.Wizard;
using Cubic.Trade;
using Cubic.Business;
using CRootGUI.Common.Helpers;
using CRootGUI.Common;
using Cubic.Quotation;

namespace FSArbitragingWindow
{

    /// <summary>
    /// ConfirmMultiOrder.xaml 的交互逻辑
    /// </summary>
    public class ConfirmMultiOrder : WindowBase
    {
        /// <summary>
        /// Number of batches shown; it stays 0 until OnFirstActived copies Input.Count into it.
        /// </summary>
        public static readonly DependencyProperty CountProperty = DependencyProperty.Register("Count", typeof(int), typeof(ConfirmMultiOrder), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public int Count
        {
            get { return (int)GetValue(CountProperty); }
            set { SetValue(CountProperty, value); }
        }

        /// <summary>
        /// Each tuple is one batch: Item1 holds the orders, and Item2, Item3 and Item4 become the
        /// row's ArbitragingNo, BasketName and FutureStkId. OnFirstActived is the only code that
        /// reads it, so it must be set before the first activation.
        /// </summary>
        public List<Tuple<OrderInput, int, string, string>> Input { private get; set; }

        /// <summary>
        /// Starts false and is set true only by the default OK command, so a caller can tell a
        /// confirm from a cancel.
        /// </summary>
        public bool IsSuccess { get; private set; }

        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(string), typeof(ConfirmMultiOrder), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public string HeaderContent
        {
            get { return (string)GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        /// <summary>
        /// Defaults to O, which the change handler does not map, so HeaderContent stays empty
        /// unless OrderType becomes C or T.
        /// </summary>
        public static readonly DependencyProperty OrderTypeProperty = DependencyProperty.Register("OrderType", typeof(OrderTypeInfo), typeof(ConfirmMultiOrder), new FrameworkPropertyMetadata(OrderTypeInfo.O, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));


        public OrderTypeInfo OrderType
        {
            get { return (OrderTypeInfo)GetValue(OrderTypeProperty); }
            set { SetValue(OrderTypeProperty, value); }
        }

        public event PropertyChangedHandler OrderTypeChanged;

        /// <summary>
        /// Holds one summary per Input batch; the constructor replaces the null default with an
        /// empty collection that OnFirstActived fills.
        /// </summary>
        public static readonly DependencyProperty DetailListProperty = DependencyProperty.Register("DetailList", typeof(ObservableCollection<DetailInfo>), typeof(ConfirmMultiOrder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public ObservableCollection<DetailInfo> DetailList
        {
            get { return (ObservableCollection<DetailInfo>)GetValue(DetailListProperty); }
            set { SetValue(DetailListProperty, value); }
        }

        /// <summary>
        /// Loads the window's XAML by relative path, wires the header handler, creates the empty
        /// DetailList and installs the default OK and Cancel commands.
        /// </summary>
        public ConfirmMultiOrder()
        {
            Application.LoadComponent(this, XamlHelper.GetRelativeUri("OrderWindows\\ConfirmMultiOrder.xaml", UriKind.Relative));
            OrderTypeChanged += ConfirmMultiOrder_OrderTypeChanged;
            DetailList = new ObservableCollection<DetailInfo>();
            IsSuccess = false;
            OKButtonCommand = DefaultOKButtonCommand;
            CancelButtonCommand = DefaultCancelButtonCommand;
        }

        /// <summary>
        /// Maps OrderType to the header text: C and T each get a fixed caption, and any other value
        /// leaves HeaderContent as it was.
        /// </summary>
        void ConfirmMultiOrder_OrderTypeChanged()
        {
            if (OrderType == OrderTypeInfo.C)
            {
                HeaderContent = "平仓";
            }
            else if (OrderType == OrderTypeInfo.T)
            {
                HeaderContent = "现货一键调仓";
            }
        }

        /// <summary>
        /// When Input is null or empty, no rows are built, Count stays 0 and the window keeps its
        /// size, but the base activation still runs.
        /// </summary>
        protected override void OnFirstActived()
        {
            if (Input != null && Input.Count > 0)
            {
                Count = Input.Count;
                foreach (Tuple<OrderInput, int, string, string> detail in Input)
                {
                    // Null items are skipped, so a batch can end up with fewer rows than its
                    // OrderList has entries.
                    ObservableCollection<StockOrderInfo> orderList = new ObservableCollection<StockOrderInfo>();
                    foreach (OrderItem item in detail.Item1.OrderList)
                    {
                        if (item == null) continue;
                        StockOrderInfo orderInfo = new StockOrderInfo();
                        orderInfo.MktOrderFlag = item.MktOrderFlag;
                        orderInfo.OrderPrice = item.OrderPrice;
                        // The account and symbol are resolved through the shared trade and
                        // quotation centers; the symbol key is ExchID and StkID joined into one
                        // string.
                        orderInfo.AcctID = TradeCenter.TraCenter.GetAcctID(item.InternalAcctId);
                        orderInfo.BSType = item.BSType;
                        orderInfo.OrdQty = item.OrderQty;
                        orderInfo.OCFlag = item.OCFlag;
                        orderInfo.Symbol = BusinessCenter.QuotationCenter.GetSymbol(item.ExchID + item.StkID);
                        orderList.Add(orderInfo);
                    }

                    // Checks run in order: a stock buy, then a stock sell, then a close on a stock
                    // index. An order that matches none of them is still listed but adds to no
                    // total.
                    int stockBuyCount = 0;
                    int futureCloseCount = 0, futureCount = 0;

                    double stockBuyAmt = 0;
                    double futureSellAmt = 0, futureCloseAmt = 0;
                    foreach (StockOrderInfo item in orderList)
                    {
                        if (item.BSType == 'B' && item.Symbol.SymbolType == SymbolType.Stock)
                        {
                            // The amount is price times quantity, summed via ExDouble and
                            // converted back to double at each step; e.g. 10.5 x 100 plus 20 x 200
                            // gives 1050 + 4000 = 5050.
                            stockBuyAmt = (double)((ExDouble)stockBuyAmt + item.OrderPrice * (ExDouble)item.OrdQty);
                            stockBuyCount += 1;
                        }
                        else if (item.BSType == 'S' && item.Symbol.SymbolType == SymbolType.Stock)
                        {
                            // Stock sell orders feed futureSellAmt and futureCount, which become
                            // the row's SellAmt and SellCount.
                            futureSellAmt = (double)((ExDouble)futureSellAmt + item.OrderPrice * (ExDouble)item.OrdQty);
                            futureCount += 1;
                        }
                        else if (item.OCFlag == 'C' && item.Symbol.SymbolType == SymbolType.StockIndex)
                        {
                            // Close amounts are also multiplied by the symbol's ContractTimes;
                            // e.g. price 4000, quantity 2 and ContractTimes 300 give 2,400,000.
                            futureCloseAmt = (double)((ExDouble)futureCloseAmt + item.OrderPrice * (ExDouble)item.OrdQty * (ExDouble)item.Symbol.ContractTimes);
                            futureCloseCount += 1;
                        }

                    }
                    // Each row keeps its own orderList, so each batch shows only that batch's
                    // orders.
                    DetailList.Add(new DetailInfo() { ArbitragingNo = detail.Item2, BasketName = detail.Item3, FutureStkId = detail.Item4, SellAmt = futureSellAmt, SellCount = futureCount, BuyCount = stockBuyCount, BuyAmt = stockBuyAmt, CloseAmt = futureCloseAmt, CloseCount = futureCloseCount, OrderList = orderList });
                }

                double height = 0;
                // DetailList has at least one row here, because Input.Count > 0 and each batch
                // adds exactly one row, so Max has input to work on.
                int maxCount = DetailList.Max(p => { return p.OrderList.Count; });
                // Height is 240 plus 20 per row of the longest batch: 3 rows give 300 and 6 rows
                // give 360. A longest batch of 0 rows, or of 7 or more, falls back to 350.
                if (maxCount > 0 && maxCount < 7)
                {
                    height = 240 + 20 * (maxCount);
                }
                else
                {
                    height = 350;
                }

                // Sizes the hosting Window when one exists, otherwise this control itself.
                if (Window != null)
                {
                    Window.Height = height;
                }
                else
                {
                    this.Height = height;
                }
            }
            base.OnFirstActived();
        }

        /// <summary>
        /// Copies the theme dictionary found under the built key into both Resources and
        /// DynamicResource, first each top-level key and then each merged dictionary. Nothing is
        /// copied when Resources is null or no dictionary matches.
        /// </summary>
        protected override void OnResourceLoaded()
        {
            if (this.Resources != null)
            {
                string resourceKey = typeof(ConfirmStockOrder).FullName + "_" + this.ResourceKey;
                ResourceDictionary dictionary = ThemeManager.FindResourceDictionaryByKey(resourceKey);
                if (dictionary != null)
                {
                    //Note: The dupliciated key may be in Resource and MergedDictionaries. 
                    foreach (var key in dictionary.Keys)
                    {
                        Resources.Add(key, dictionary[key]);
                        DynamicResource.Add(key, dictionary[key]);
                    }
                    foreach (ResourceDictionary mergeDic in dictionary.MergedDictionaries)
                    {
                        Resources.MergedDictionaries.Add(mergeDic);
                        DynamicResource.MergedDictionaries.Add(mergeDic);
                    }
                }
            }
        }

        /// <summary>
        /// Bound to the OK button; it holds DefaultOKButtonCommand unless a caller replaces it.
        /// </summary>
        public static readonly DependencyProperty OKButtonCommandProperty = DependencyProperty.Register("OKButtonCommand", typeof(IControlCommand), typeof(ConfirmMultiOrder), new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));
        public IControlCommand OKButtonCommand
        {
            get { return (IControlCommand)GetValue(OKButtonCommandProperty); }
            set { SetValue(OKButtonCommandProperty, value); }
        }

        /// <summary>
        /// Each read builds a new ControlCommand with no can-execute check. Its action marks
        /// success and closes the host window; with no Window it does nothing and IsSuccess stays
        /// false.
        /// </summary>
        public IControlCommand DefaultOKButtonCommand
        {
            get
            {
                string cmdName = "DefaultOKButtonCommand";
                Action<ControlCommand> cmdAction = (cc) =>
                {
                    if (Window != null)
                    {
                        this.IsSuccess = true;
                        Window.Close();
                    }
                };
                Func<ControlCommand, bool> canCmd = null;
                return new ControlCommand(cmdAction, canCmd, false, cmdName);
            }
        }

        public static readonly DependencyProperty CancelButtonCommandProperty = DependencyProperty.Register("CancelButtonCommand", typeof(IControlCommand), typeof(ConfirmMultiOrder), new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));
        public IControlCommand CancelButtonCommand
        {
            get { return (IControlCommand)GetValue(CancelButtonCommandProperty); }
            set { SetValue(CancelButtonCommandProperty, value); }
        }

        /// <summary>
        /// Same shape as the OK command, but it closes without touching IsSuccess, so a cancelled
        /// window reports false.
        /// </summary>
        public IControlCommand DefaultCancelButtonCommand
        {
            get
            {
                string cmdName = "DefaultCancelButtonCommand";
                Action<ControlCommand> cmdAction = (cc) =>
                {
                    if (Window != null)
                    {
                        Window.Close();
                    }
                };
                Func<ControlCommand, bool> canCmd = null;
                return new ControlCommand(cmdAction, canCmd, false, cmdName);
            }
        }
    }
}
