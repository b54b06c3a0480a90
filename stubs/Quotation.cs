// Stand-in for the trading client platform's quotes (Cubic.Quotation): symbols, baskets, quote
// subscriptions and fee tables. The real platform is not available; symbols, baskets and rates are
// data that a caller registers, and a price change raises Update with the field that changed.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Cubic.Quotation
{
    public enum SymbolField
    {
        Last = 1,
        LastPrice = 1,
        BuyPrice1 = 2,
        NowBuy1 = 2,
        SellPrice1 = 3,
        NowSell1 = 3,
        PreClosePrice = 4,
        Status = 5,
        SuspendedFlag = 6,
        LevelProperty = 7,
    }

    public enum SymbolType
    {
        Stock = 1,
        Stocks = 1,
        StockIndex = 2,
        MoniFuture = 2,
    }

    public enum SymbolStatus
    {
        Stop = 1,
        SUSPEND = 1,
        NoTrading = 1,
        Limit = 2,
        SurgedLimit = 2,
        DeclineLimit = 3,
        Close = 4,
        QuotationOnly = 5,
        TimeCallAuction = 6,
    }

    public static class CNSymbol
    {
        public const string Message_BidAsk = "BidAsk";
    }

    public class UpdateEventArgs : EventArgs
    {
        public UpdateEventArgs(ICollection<SymbolField> updateFields, string message)
        {
            UpdateFields = updateFields;
            Message = message;
        }

        public ICollection<SymbolField> UpdateFields { get; private set; }

        public string Message { get; private set; }
    }

    public class SymbolBase
    {
        private double knockPrice, closePrice, buyPrice1, sellPrice1;
        private SymbolStatus status;
        private char suspendedFlag;

        public char ExchID { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string ProductID { get; set; }
        public string ContractSerialNo { get; set; }
        public int ContractTimes { get; set; }
        public DateTime EndDate { get; set; }
        public SymbolType SymbolType { get; set; }
        public string Type { get; set; }
        public string TradeType { get; set; }
        public double SellAutoCostPrice { get; set; }
        public double BuyAutoCostPrice { get; set; }

        /// <summary>The exchange character followed by the code, as the quote center keys it.</summary>
        public string ServerCode { get { return ExchID + Code; } }

        public string TradeCode { get { return Code; } }

        public event EventHandler<UpdateEventArgs> Init;
        public event EventHandler<UpdateEventArgs> Update;

        public double KnockPrice
        {
            get { return knockPrice; }
            set { knockPrice = value; Raise(SymbolField.Last); }
        }

        /// <summary>The previous close.</summary>
        public double ClosePrice
        {
            get { return closePrice; }
            set { closePrice = value; Raise(SymbolField.PreClosePrice); }
        }

        public double BuyPrice1
        {
            get { return buyPrice1; }
            set { buyPrice1 = value; Raise(SymbolField.BuyPrice1); }
        }

        public double SellPrice1
        {
            get { return sellPrice1; }
            set { sellPrice1 = value; Raise(SymbolField.SellPrice1); }
        }

        public SymbolStatus Status
        {
            get { return status; }
            set { status = value; Raise(SymbolField.Status); }
        }

        public char SuspendedFlag
        {
            get { return suspendedFlag; }
            set { suspendedFlag = value; Raise(SymbolField.SuspendedFlag); }
        }

        /// <summary>The last price, or the previous close before the first trade.</summary>
        public double GetLastPrice()
        {
            return KnockPrice > 0 ? KnockPrice : ClosePrice;
        }

        /// <summary>Sends the full current quote to the Init handlers.</summary>
        public void GetQuotation(int timeout = 0)
        {
            var handler = Init;
            if (handler != null)
                handler(this, new UpdateEventArgs(new[] { SymbolField.Last, SymbolField.BuyPrice1, SymbolField.SellPrice1, SymbolField.PreClosePrice, SymbolField.Status, SymbolField.SuspendedFlag }, CNSymbol.Message_BidAsk));
        }

        private void Raise(SymbolField field)
        {
            var handler = Update;
            if (handler != null)
                handler(this, new UpdateEventArgs(new[] { field }, CNSymbol.Message_BidAsk));
        }
    }

    /// <summary>A basket quoted as one symbol.</summary>
    public class ComboSymbol : SymbolBase
    {
    }

    public class ComboSymbolItem
    {
        public SymbolBase Symbol { get; set; }
        public int ExecuteQty { get; set; }
        public double Weight { get; set; }
        public SymbolStatus Status { get; set; }
    }

    /// <summary>The user's baskets, each tracking an index.</summary>
    public class CustomComboSymbol
    {
        private static readonly List<CustomComboSymbol> Combos = new List<CustomComboSymbol>();

        public static ReadOnlyCollection<CustomComboSymbol> CustomComboSymbols
        {
            get { lock (Combos) return Combos.ToList().AsReadOnly(); }
        }

        public static void Register(CustomComboSymbol combo)
        {
            lock (Combos) Combos.Add(combo);
        }

        public static void Clear()
        {
            lock (Combos) Combos.Clear();
        }

        public ComboSymbol Symbol { get; set; }
        public SymbolBase TargetIndexSymbol { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int ContractTimes { get; set; }
        public List<ComboSymbolItem> Items { get; set; }
    }

    public class QuotationCenter
    {
        public static readonly QuotationCenter QuotCenter = new QuotationCenter();

        private readonly Dictionary<string, SymbolBase> symbols = new Dictionary<string, SymbolBase>();

        private QuotationCenter()
        {
        }

        public void Register(SymbolBase symbol)
        {
            lock (symbols) symbols[symbol.ServerCode] = symbol;
        }

        public IEnumerable<SymbolBase> Symbols
        {
            get { lock (symbols) return symbols.Values.ToList(); }
        }

        /// <summary>The symbol by exchange character and code, or null.</summary>
        public SymbolBase GetSymbol(string serverCode)
        {
            SymbolBase symbol;
            lock (symbols) return symbols.TryGetValue(serverCode, out symbol) ? symbol : null;
        }
    }

    /// <summary>
    /// Follows the quotes of a set of symbols and passes on the updates of the fields asked for.
    /// </summary>
    public class SubscribeProxy : IDisposable
    {
        private readonly SymbolField[] fields;
        private readonly List<SymbolBase> subscribed = new List<SymbolBase>();

        public SubscribeProxy(params SymbolField[] fields)
        {
            this.fields = fields;
        }

        public EventHandler<UpdateEventArgs> Init { get; set; }
        public EventHandler<UpdateEventArgs> Update { get; set; }
        public bool IsDisposed { get; private set; }

        public void SubscribeAsync(SymbolBase symbol, Action callback = null, Cubic.Connection.Timeout timeout = default(Cubic.Connection.Timeout))
        {
            SubscribeAsync(new[] { symbol }, callback, timeout);
        }

        public void SubscribeAsync(IEnumerable<SymbolBase> symbols, Action callback = null, Cubic.Connection.Timeout timeout = default(Cubic.Connection.Timeout))
        {
            foreach (SymbolBase symbol in symbols.Where(s => s != null).ToList())
            {
                lock (subscribed)
                {
                    if (subscribed.Contains(symbol))
                        continue;
                    subscribed.Add(symbol);
                }
                symbol.Init += OnInit;
                symbol.Update += OnUpdate;
                symbol.GetQuotation();
            }
            if (callback != null)
                callback();
        }

        public void UnSubscribe(IEnumerable<SymbolBase> symbols)
        {
            foreach (SymbolBase symbol in symbols.Where(s => s != null).ToList())
            {
                lock (subscribed)
                {
                    if (!subscribed.Remove(symbol))
                        continue;
                }
                symbol.Init -= OnInit;
                symbol.Update -= OnUpdate;
            }
        }

        public void UnSubscribeAll()
        {
            List<SymbolBase> all;
            lock (subscribed) all = subscribed.ToList();
            UnSubscribe(all);
        }

        public void Dispose()
        {
            UnSubscribeAll();
            IsDisposed = true;
        }

        private void OnInit(object sender, UpdateEventArgs e)
        {
            if (Init != null && e.UpdateFields.Any(fields.Contains))
                Init(sender, e);
        }

        private void OnUpdate(object sender, UpdateEventArgs e)
        {
            if (Update != null && e.UpdateFields.Any(fields.Contains))
                Update(sender, e);
        }
    }

    public class FutureFeeRate
    {
        public double MarginRate { get; set; }
        public double OpenCloseRate { get; set; }
    }

    /// <summary>The customer's futures margin and commission rates, by product.</summary>
    public static class FutureTradingFee
    {
        private static readonly Dictionary<string, FutureFeeRate> Rates = new Dictionary<string, FutureFeeRate>();

        public static void Register(string productId, double marginRate, double openCloseRate)
        {
            lock (Rates) Rates[productId] = new FutureFeeRate { MarginRate = marginRate, OpenCloseRate = openCloseRate };
        }

        private static FutureFeeRate Get(string productId)
        {
            FutureFeeRate rate;
            lock (Rates) return Rates.TryGetValue(productId ?? string.Empty, out rate) ? rate : new FutureFeeRate();
        }

        public static FutureFeeRate GetCustMargin(string code, char exchId, string productId, string contractSerialNo, string hedgeFlag)
        {
            return Get(productId);
        }

        public static FutureFeeRate GetCustCommision(string code, char exchId, string productId, string contractSerialNo, string hedgeFlag)
        {
            return Get(productId);
        }
    }

    public class StockFeeRate
    {
        public double CommisionRate { get; set; }
    }

    /// <summary>The customer's stock commission rates, by exchange and side.</summary>
    public static class StockTradingFee
    {
        private static readonly Dictionary<string, double> Rates = new Dictionary<string, double>();

        public static void Register(char exchId, char bsType, double commisionRate)
        {
            lock (Rates) Rates[exchId.ToString() + bsType] = commisionRate;
        }

        public static StockFeeRate GetCustTradingFee(char exchId, string type, string tradeType, char bsType)
        {
            double rate;
            lock (Rates) Rates.TryGetValue(exchId.ToString() + bsType, out rate);
            return new StockFeeRate { CommisionRate = rate };
        }
    }
}
