// Stand-in for the trading client platform's trading services (Cubic.Trade): strategy prices,
// the batch order manager and the order confirm dialog. The real platform is not available; orders
// go to the arbitrage server stand-in (FSArbMessages.FSArbServer), which keeps them.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Cubic.Account;
using Cubic.Connection;
using Cubic.Quotation;
using FSArbMessages;

namespace Cubic.Trade
{
    public enum OrderMode
    {
        AUTOBATCH,
    }

    public enum OrderPriceType
    {
        ByPrice,
        LimitPrice,
        Special,
        OppoBestPrice,
    }

    public class OrderItem
    {
        public long InternalAcctId { get; set; }
        public string RegID { get; set; }
        public char ExchID { get; set; }
        public string StkID { get; set; }
        public char BSType { get; set; }
        public char OCFlag { get; set; }
        public double? OrderPrice { get; set; }
        public char MktOrderFlag { get; set; }
        public long OrderQty { get; set; }
        public long ByPatchSerialNo { get; set; }
    }

    public class OrderInput
    {
        public OrderInput()
        {
            OrderList = new List<OrderItem>();
        }

        public OrderMode OrderMode { get; set; }
        public List<OrderItem> OrderList { get; private set; }
        public long BatchSerialNo { get; set; }
    }

    public class OrderANSDetailItem
    {
        public long SerialNo { get; set; }
        public long InternalAcctId { get; set; }
        public string RegID { get; set; }
        public char ExchID { get; set; }
        public string StkID { get; set; }
        public char BSType { get; set; }
        public long OrderQty { get; set; }
        public double OrderPrice { get; set; }
        public DateTime OrderTime { get; set; }
        public int ErrCode { get; set; }
    }

    public class OrderANS
    {
        public OrderANS()
        {
            OrderANSItems = new List<OrderANSDetailItem>();
        }

        public long BatchSerialNo { get; set; }
        public int SuccessCount { get; set; }
        public int FailCount { get; set; }
        public List<OrderANSDetailItem> OrderANSItems { get; private set; }

        public bool IsOrderAllSuccess
        {
            get { return OrderANSItems.All(i => i.ErrCode == 0); }
        }
    }

    public class OrderResponse
    {
        public int SuccessCount { get; set; }
        public int FailCount { get; set; }
    }

    /// <summary>One order sent for a line, and its state: NS sent, NF refused, DS withdrawn, KN filled.</summary>
    public class OrderRecord
    {
        public long OrigSerialNo { get; set; }
        public string StatusCode { get; set; }
        public double OrderPrice { get; set; }
        public char MktOrderFlag { get; set; }
    }

    public class OrderItemUpdateEventArgs : EventArgs
    {
        public OrderItemUpdateEventArgs(BatchOrderProxyItemInfo orderItem, OrderRecord orderRecord)
        {
            OrderItem = orderItem;
            OrderRecord = orderRecord;
        }

        public BatchOrderProxyItemInfo OrderItem { get; private set; }
        public OrderRecord OrderRecord { get; private set; }
    }

    public class StateChangedEventArgs : EventArgs
    {
    }

    public static class OrderPrice
    {
        /// <summary>
        /// (price, amount) for qty on a side. "AT" is the opposite best price; "MP", a market
        /// order, is estimated at it too. Without a quote on that side the last price is used.
        /// </summary>
        public static Tuple<double, double> GetStrategyPrice(SymbolBase symbol, string strategy, char bsType, long qty, int level = 0)
        {
            double price = bsType == 'B' ? symbol.SellPrice1 : symbol.BuyPrice1;
            if (price <= 0)
                price = symbol.GetLastPrice();
            return new Tuple<double, double>(price, price * qty);
        }
    }

    /// <summary>One line of a batch: its orders, fills and what is still to place.</summary>
    public class BatchOrderProxyItemInfo : INotifyPropertyChanged
    {
        internal BatchOrderProxyItemInfo(FSArbServer.OrderLine line)
        {
            Line = line;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>Its line changed: the quantities that follow the line are raised.</summary>
        internal void OnLineChanged()
        {
            var handler = PropertyChanged;
            if (handler == null)
                return;
            foreach (string name in new[] { "TotalKnockQty", "UnKnockQty", "DiffQty" })
                handler(this, new PropertyChangedEventArgs(name));
        }

        internal FSArbServer.OrderLine Line { get; private set; }

        public string StkId { get { return Line.StkID; } }
        public char BSType { get { return Line.BSType; } }
        public char OCFlag { get { return Line.OCFlag; } }
        public long OrigOrderQty { get { return Line.OrigQty; } }
        public long TotalKnockQty { get { return Line.KnockQty; } }
        public double TotalKnockAmt { get { return Line.KnockAmt; } }
        /// <summary>Sent and not yet filled or withdrawn.</summary>
        public long UnKnockQty { get { return Line.LiveQty; } }
        /// <summary>Still to place: neither filled nor live.</summary>
        public long DiffQty { get { return Line.OrigQty - Line.KnockQty - Line.LiveQty; } }
        public bool IsComplete { get { return Line.KnockQty >= Line.OrigQty; } }
        public IEnumerable<OrderRecord> Records { get { return Line.Records.ToList(); } }

        public SymbolBase Symbol
        {
            get { return QuotationCenter.QuotCenter.GetSymbol(Line.ExchID + Line.StkID); }
        }

        public bool CanFillOrder()
        {
            return DiffQty > 0 && UnKnockQty == 0;
        }

        public bool CanWithdrawOrder()
        {
            return UnKnockQty > 0;
        }

        public OrderANS FillOrder(OrderPriceType priceType, double price, char mktOrderFlag = ' ')
        {
            var ans = new OrderANS { BatchSerialNo = Line.BatchSerialNo };
            BatchOrderProxyMgr.Place(ans, this, priceType, price, mktOrderFlag);
            return ans;
        }
    }

    /// <summary>
    /// The platform's batch order manager: sends a batch through the caller's send callback, or
    /// rebuilds one from the server, and follows its lines.
    /// </summary>
    public class BatchOrderProxyMgr
    {
        private List<Tuple<BatchOrderProxyItemInfo, OrderPriceType, double, char>> fills;

        public BatchOrderProxyMgr()
        {
            OrderItemInfos = new List<BatchOrderProxyItemInfo>();
            State = '0';
        }

        public BatchOrderProxyMgr(List<OrderItem> orderList, OrderMode mode, Timeout timeout, object state, Func<OrderInput, Timeout, OrderANS> send)
            : this()
        {
            var input = new OrderInput { OrderMode = mode };
            input.OrderList.AddRange(orderList);
            try
            {
                Answer = send(input, timeout);
            }
            catch (Exception ex)
            {
                ErrorMsg = ex.Message;
            }
            if (Answer == null)
            {
                IsErrorProxy = true;
                ErrorMsg = ErrorMsg ?? "批量委托被拒绝";
                return;
            }
            Load(Answer.BatchSerialNo, FSArbServer.Instance.GetBatch(Answer.BatchSerialNo));
        }

        public OrderANS Answer { get; private set; }
        public bool IsErrorProxy { get; private set; }
        public string ErrorMsg { get; private set; }
        public long BatchSerialNo { get; private set; }
        public List<BatchOrderProxyItemInfo> OrderItemInfos { get; private set; }
        /// <summary>'1' running, '2' every line complete.</summary>
        public char State { get; private set; }

        private EventHandler<OrderItemUpdateEventArgs> orderItemUpdate;
        private EventHandler<StateChangedEventArgs> stateChanged;

        /// <summary>The server's records are followed only while someone listens.</summary>
        public event EventHandler<OrderItemUpdateEventArgs> OrderItemUpdate
        {
            add { orderItemUpdate += value; Follow(); }
            remove { orderItemUpdate -= value; Follow(); }
        }

        public event EventHandler<StateChangedEventArgs> StateChanged
        {
            add { stateChanged += value; Follow(); }
            remove { stateChanged -= value; Follow(); }
        }

        private void Follow()
        {
            FSArbServer.Instance.RecordReported -= Server_RecordReported;
            if (orderItemUpdate != null || stateChanged != null)
                FSArbServer.Instance.RecordReported += Server_RecordReported;
        }

        /// <summary>Rebuilds the batch from the server; throws when the server has no such batch.</summary>
        public void ReloadInit(long batchSerialNo, object state = null)
        {
            List<FSArbServer.OrderLine> lines = FSArbServer.Instance.GetBatch(batchSerialNo);
            if (lines == null)
                throw new InvalidOperationException("批次" + batchSerialNo + "不存在");
            Load(batchSerialNo, lines);
        }

        private void Load(long batchSerialNo, List<FSArbServer.OrderLine> lines)
        {
            BatchSerialNo = batchSerialNo;
            OrderItemInfos = lines.Select(l => new BatchOrderProxyItemInfo(l)).ToList();
            State = OrderItemInfos.All(i => i.IsComplete) ? '2' : '1';
        }

        private void Server_RecordReported(FSArbServer.OrderLine line, OrderRecord record)
        {
            BatchOrderProxyItemInfo item = OrderItemInfos.FirstOrDefault(i => i.Line == line);
            if (item == null)
                return;
            item.OnLineChanged();
            var update = orderItemUpdate;
            if (update != null)
                update(this, new OrderItemUpdateEventArgs(item, record));
            char old = State;
            State = OrderItemInfos.All(i => i.IsComplete) ? '2' : '1';
            var changed = stateChanged;
            if (old != State && changed != null)
                changed(this, new StateChangedEventArgs());
        }

        public void BeginFillOrder()
        {
            fills = new List<Tuple<BatchOrderProxyItemInfo, OrderPriceType, double, char>>();
        }

        public void AppendFillOrderItem(BatchOrderProxyItemInfo item, OrderPriceType priceType, double price, char mktOrderFlag = ' ')
        {
            fills.Add(Tuple.Create(item, priceType, price, mktOrderFlag));
        }

        /// <summary>Places each appended line's still-to-place quantity.</summary>
        public OrderANS CommitFillOrder(int timeout)
        {
            var ans = new OrderANS { BatchSerialNo = BatchSerialNo };
            foreach (var fill in fills ?? Enumerable.Empty<Tuple<BatchOrderProxyItemInfo, OrderPriceType, double, char>>())
                Place(ans, fill.Item1, fill.Item2, fill.Item3, fill.Item4);
            fills = null;
            return ans;
        }

        internal static void Place(OrderANS ans, BatchOrderProxyItemInfo item, OrderPriceType priceType, double price, char mktOrderFlag)
        {
            bool market = priceType == OrderPriceType.Special || priceType == OrderPriceType.OppoBestPrice;
            OrderANSDetailItem detail = FSArbServer.Instance.Place(item.Line, item.DiffQty, market ? 0 : price, market ? mktOrderFlag : ' ');
            ans.OrderANSItems.Add(detail);
            if (detail.ErrCode == 0)
                ans.SuccessCount++;
            else
                ans.FailCount++;
        }

        public OrderResponse WithdrawOrder(List<BatchOrderProxyItemInfo> items)
        {
            var response = new OrderResponse();
            foreach (BatchOrderProxyItemInfo item in items)
            {
                if (FSArbServer.Instance.Withdraw(item.Line))
                    response.SuccessCount++;
                else
                    response.FailCount++;
            }
            return response;
        }
    }

    public class TradeAccount
    {
        public AccountInfo Account { get; set; }

        public override string ToString()
        {
            return Account == null ? string.Empty : Account.AcctID;
        }
    }

    public class TradeCenter
    {
        public static readonly TradeCenter TraCenter = new TradeCenter();

        /// <summary>The trading account of an internal account id, or null when it is unknown.</summary>
        public TradeAccount GetAcctID(long internalAcctId)
        {
            AccountInfo account = AccountCenter.Instance.AccountInfos.FirstOrDefault(a => a.InternalAcctId == internalAcctId);
            return account == null ? null : new TradeAccount { Account = account };
        }
    }

    /// <summary>One order line as the order confirm dialogs show it.</summary>
    public class StockOrderInfo
    {
        public TradeAccount AcctID { get; set; }
        public SymbolBase Symbol { get; set; }
        public char BSType { get; set; }
        public char OCFlag { get; set; }
        public double? OrderPrice { get; set; }
        public char MktOrderFlag { get; set; }
        public long OrdQty { get; set; }
    }

    /// <summary>The platform's stock order confirm dialog; its theme is shared by plug-in dialogs.</summary>
    public class ConfirmStockOrder : Cubic.Wizard.WindowBase
    {
    }
}
