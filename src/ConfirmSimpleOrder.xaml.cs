/*
 * Builds a confirmation window for a single order batch. The caller sets Input before the window
 * first activates. OnFirstActived then turns its OrderItems into StockOrderInfo rows in OrderList,
 * publishes stock-buy and index-sell totals through the count and amount properties, and sizes the
 * window from the row count. The OK and Cancel commands close the host window, and IsSuccess, read
 * by the caller afterwards, becomes true only through OK. OrderType chooses the header text
 * through the OrderTypeChanged handler.
 */
using System;
using System.Linq;
using System.Windows;
using System.Collections.ObjectModel;
using CRootGUI.Common.Helpers;
using CRootGUI.Common;
using Cubic.Wizard;
using Cubic.Trade;
using Cubic.Business;
using Cubic.Quotation;

namespace FSArbitragingWindow
{
    /// <summary>
    /// ConfirmSimpleOrder.xaml 的交互逻辑
    /// </summary>
    public class ConfirmSimpleOrder : WindowBase
    {
        /// <summary>
        /// Rows shown for the batch; the constructor replaces the null default with an empty
        /// collection, and OnFirstActived appends the converted orders to it.
        /// </summary>
        public static readonly DependencyProperty OrderListProperty = DependencyProperty.Register("OrderList", typeof(ObservableCollection<StockOrderInfo>), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public ObservableCollection<StockOrderInfo> OrderList
        {
            get { return (ObservableCollection<StockOrderInfo>)GetValue(OrderListProperty); }
            set { SetValue(OrderListProperty, value); }
        }
        /// <summary>
        /// The batch to confirm; it can only be read inside the class and is used solely in
        /// OnFirstActived, so it must be set before the first activation.
        /// </summary>
        public OrderInput Input { private get; set; }

        /// <summary>
        /// Starts false and is set true only by the default OK command.
        /// </summary>
        public bool IsSuccess { get; private set; }

        /// <summary>
        /// Number of stock buy rows, written once by OnFirstActived after the totals loop.
        /// </summary>
        public static readonly DependencyProperty StockBuyCountProperty = DependencyProperty.Register("StockBuyCount", typeof(int), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public int StockBuyCount
        {
            get { return (int)GetValue(StockBuyCountProperty); }
            set { SetValue(StockBuyCountProperty, value); }
        }
        /// <summary>
        /// Index sell quantity shown to the user; it stays at the default 0 when no index sell row
        /// exists.
        /// </summary>
        public static readonly DependencyProperty FutureQtyProperty = DependencyProperty.Register("FutureQty", typeof(long), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata((long)0, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public long FutureQty
        {
            get { return (long)GetValue(FutureQtyProperty); }
            set { SetValue(FutureQtyProperty, value); }
        }

        /// <summary>
        /// Sum of price times quantity over the stock buy rows.
        /// </summary>
        public static readonly DependencyProperty StockBuyAmtProperty = DependencyProperty.Register("StockBuyAmt", typeof(double), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public double StockBuyAmt
        {
            get { return (double)GetValue(StockBuyAmtProperty); }
            set { SetValue(StockBuyAmtProperty, value); }
        }

        /// <summary>
        /// Sum of index sell values, including the contract multiplier; orders with a market flag
        /// are priced through a strategy lookup in OnFirstActived.
        /// </summary>
        public static readonly DependencyProperty FutureAmtProperty = DependencyProperty.Register("FutureAmt", typeof(double), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public double FutureAmt
        {
            get { return (double)GetValue(FutureAmtProperty); }
            set { SetValue(FutureAmtProperty, value); }
        }

        /// <summary>
        /// Display value; nothing in this class sets BasketName, FutureStkId or ArbitragingNo, so
        /// they keep their defaults unless a caller assigns them.
        /// </summary>
        public static readonly DependencyProperty FutureStkIdProperty = DependencyProperty.Register("FutureStkId", typeof(string), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public string FutureStkId
        {
            get { return (string)GetValue(FutureStkIdProperty); }
            set { SetValue(FutureStkIdProperty, value); }
        }

        public static readonly DependencyProperty BasketNameProperty = DependencyProperty.Register("BasketName", typeof(string), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public string BasketName
        {
            get { return (string)GetValue(BasketNameProperty); }
            set { SetValue(BasketNameProperty, value); }
        }

        public static readonly DependencyProperty ArbitragingNoProperty = DependencyProperty.Register("ArbitragingNo", typeof(int), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public int ArbitragingNo
        {
            get { return (int)GetValue(ArbitragingNoProperty); }
            set { SetValue(ArbitragingNoProperty, value); }
        }

        public static readonly DependencyProperty HeaderContentProperty = DependencyProperty.Register("HeaderContent", typeof(string), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(string.Empty, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));

        public string HeaderContent
        {
            get { return (string)GetValue(HeaderContentProperty); }
            set { SetValue(HeaderContentProperty, value); }
        }

        /// <summary>
        /// Defaults to T, which the change handler does not map, so HeaderContent stays empty until
        /// OrderType becomes O, S or F.
        /// </summary>
        public static readonly DependencyProperty OrderTypeProperty = DependencyProperty.Register("OrderType", typeof(OrderTypeInfo), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(OrderTypeInfo.T, FrameworkPropertyMetadataOptions.Journal | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, ControlBase.DefaultPropertyChangedCallback));


        public OrderTypeInfo OrderType
        {
            get { return (OrderTypeInfo)GetValue(OrderTypeProperty); }
            set { SetValue(OrderTypeProperty, value); }
        }

        public event PropertyChangedHandler OrderTypeChanged;

        /// <summary>
        /// Loads the XAML by relative path, installs the default commands, creates the empty
        /// OrderList that OnFirstActived fills, and wires the header handler.
        /// </summary>
        public ConfirmSimpleOrder()
        {
            Application.LoadComponent(this, XamlHelper.GetRelativeUri("OrderWindows\\ConfirmSimpleOrder.xaml", UriKind.Relative));
            OKButtonCommand = DefaultOKButtonCommand;
            CancelButtonCommand = DefaultCancelButtonCommand;
            OrderList = new ObservableCollection<StockOrderInfo>();
            IsSuccess = false;
            OrderTypeChanged += ConfirmSimpleOrder_OrderTypeChanged;
        }

        /// <summary>
        /// O, S and F each set a fixed caption; any other value leaves HeaderContent unchanged.
        /// </summary>
        void ConfirmSimpleOrder_OrderTypeChanged()
        {
            if (OrderType == OrderTypeInfo.O)
            {
                HeaderContent = "开仓";
            }
            else if (OrderType == OrderTypeInfo.S)
            {
                HeaderContent = "补开现货";
            }
            else if (OrderType == OrderTypeInfo.F)
            {
                HeaderContent = "补开期货";
            }
        }

        /// <summary>
        /// When Input or its OrderList is null, only the base activation runs. An empty OrderList
        /// still runs and ends with zero totals and the 350 fallback height.
        /// </summary>
        protected override void OnFirstActived()
        {
            if (Input != null && Input.OrderList != null)
            {
                foreach (OrderItem item in Input.OrderList)
                {
                    // Null items are skipped rather than shown as blank rows.
                    if (item == null) continue;
                    StockOrderInfo orderInfo = new StockOrderInfo();
                    orderInfo.MktOrderFlag = item.MktOrderFlag;
                    orderInfo.OrderPrice = item.OrderPrice;
                    orderInfo.AcctID = TradeCenter.TraCenter.GetAcctID(item.InternalAcctId);
                    orderInfo.BSType = item.BSType;
                    orderInfo.OrdQty = item.OrderQty;
                    orderInfo.OCFlag = item.OCFlag;
                    // The symbol key is ExchID followed by StkID as one string.
                    orderInfo.Symbol = BusinessCenter.QuotationCenter.GetSymbol(item.ExchID + item.StkID);
                    OrderList.Add(orderInfo);
                }

                // futureCount is a long to match FutureQty. Rows that are neither stock buys nor
                // index sells stay in the list but add to no total.
                int stockBuyCount = 0;
                long futureCount = 0;

                double stockBuyAmt = 0;
                double futureSellAmt = 0;
                foreach (StockOrderInfo item in OrderList)
                {
                    if (item.BSType == 'B' && item.Symbol.SymbolType == SymbolType.Stock)
                    {
                        // E.g. 100 shares at 12.5 plus 200 at 8 give 1250 + 1600 = 2850, with
                        // StockBuyCount 2.
                        stockBuyAmt = (double)((ExDouble)stockBuyAmt + item.OrderPrice * (ExDouble)item.OrdQty);
                        stockBuyCount += 1;
                    }
                    else if (item.BSType == 'S' && item.Symbol.SymbolType == SymbolType.StockIndex)
                    {
                        // A space in MktOrderFlag means the order's own price is used; any other
                        // flag takes Item1 of GetStrategyPrice for a sell of that quantity. The
                        // price is then multiplied by quantity and ContractTimes: price 4000,
                        // quantity 1 and ContractTimes 300 add 1,200,000.
                        futureSellAmt = (double)((ExDouble)futureSellAmt + (item.MktOrderFlag == ' ' ? item.OrderPrice : OrderPrice.GetStrategyPrice(item.Symbol, "MP", 'S', item.OrdQty, 0).Item1) * (ExDouble)item.OrdQty * (ExDouble)item.Symbol.ContractTimes);
                        // The quantity is assigned, not added, so with several index sells
                        // FutureQty ends up as the quantity of the last one in list order.
                        futureCount = item.OrdQty;
                    }
                }
                // Totals are pushed to the dependency properties only after the loop, so each one
                // changes once rather than once per row.
                StockBuyCount = stockBuyCount;
                StockBuyAmt = stockBuyAmt;
                FutureQty = futureCount;
                FutureAmt = futureSellAmt;

                double height = 0;
                // Height is 160 plus 20 per row for 1 to 9 rows, so 5 rows give 260 and 9 give
                // 340; zero rows, or ten or more, use 350.
                if (OrderList.Count > 0 && OrderList.Count < 10)
                {
                    height = 160 + 20 * OrderList.Count;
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
        /// Looks up the theme dictionary under the built key and copies its entries and merged
        /// dictionaries into both Resources and DynamicResource. Nothing is copied if Resources is
        /// null or no dictionary is found.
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
        /// Command for the OK button; the constructor installs the default one.
        /// </summary>
        public static readonly DependencyProperty OKButtonCommandProperty = DependencyProperty.Register("OKButtonCommand", typeof(IControlCommand), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));
        public IControlCommand OKButtonCommand
        {
            get { return (IControlCommand)GetValue(OKButtonCommandProperty); }
            set { SetValue(OKButtonCommandProperty, value); }
        }

        /// <summary>
        /// Each read builds a new command object with no can-execute predicate. Its action sets
        /// IsSuccess and closes the host Window, and does nothing when Window is null.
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

        public static readonly DependencyProperty CancelButtonCommandProperty = DependencyProperty.Register("CancelButtonCommand", typeof(IControlCommand), typeof(ConfirmSimpleOrder), new FrameworkPropertyMetadata(ControlBase.DefaultControlCommandChangedCallback));
        public IControlCommand CancelButtonCommand
        {
            get { return (IControlCommand)GetValue(CancelButtonCommandProperty); }
            set { SetValue(CancelButtonCommandProperty, value); }
        }

        /// <summary>
        /// Closes the host Window without setting IsSuccess, so a cancel reads as false; like OK,
        /// it does nothing when there is no Window.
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
