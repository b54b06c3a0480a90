/*
 * Keeps one stock leg's position figures for display and raises a change notice on every set.
 * Setting StkId looks the quote up by ExchId plus StkId and hooks that symbol's Init and Update
 * events to Symbol_Update, which recomputes FloatFL on bid/ask messages. FloatFL is also
 * recomputed when CurrentQty or CostPrice changes, and DiffQty whenever ShouldQty or CurrentQty
 * changes. ExchId has to be set before StkId, and Dispose detaches the handlers when the row is
 * dropped.
 */
using Cubic.Quotation;
using CRootGUI.Common;
using System;

namespace FSArbitragingWindow
{
   /// <summary>
   /// One stock holding row. Setting StkId subscribes it to that symbol's quote events. Call
   /// Dispose to unsubscribe, otherwise the symbol keeps a reference to this object.
   /// </summary>
   public  class FSArbStockHolding : NotifyObjectBase, IDisposable
    {
        /// <summary>
        /// ArbitrageNo, StockInternalAcctId and the trade and fee totals further down only store
        /// their value and notify; no calculation in the class reads them.
        /// </summary>
        int arbitrageNo;
        public int ArbitrageNo
        {
            get { return arbitrageNo; }
            set
            {
                arbitrageNo = value;
                this.OnPropertyChanged(() => this.ArbitrageNo);
            }
        }
        long stockInternalAcctId;
        public long StockInternalAcctId
        {
            get { return stockInternalAcctId; }
            set
            {
                stockInternalAcctId = value;
                this.OnPropertyChanged(() => this.StockInternalAcctId);
            }
        }
        /// <summary>
        /// Changing ExchId later does not look the symbol up again; only the StkId setter does
        /// that.
        /// </summary>
        char exchId;
        public char ExchId
        {
            get { return exchId; }
            set
            {
                exchId = value;
                this.OnPropertyChanged(() => this.ExchId);
            }
        }
        /// <summary>
        /// Changes only through StkId, and it stays set after Dispose.
        /// </summary>
        SymbolBase symbol;
        public SymbolBase Symbol
        {
            get { return symbol; }
        }
        string stkId;
        public string StkId
        {
            get { return stkId; }
            set
            {
                // The earlier symbol's events are left first.
                Dispose();
                stkId = value;
                // The key is ExchId followed by StkId, so ExchId must be set first.
                this.symbol = QuotationCenter.QuotCenter.GetSymbol(this.exchId + this.stkId);
                // An unknown code leaves symbol null, so no handler is added and FloatFL keeps its
                // earlier value.
                if (this.symbol != null)
                {
                    // Computed at once so the row shows a profit before the first quote event
                    // arrives.
                    SetFloatPL();
                    // Init and Update share one handler. Because Dispose ran first, assigning the
                    // same code twice still leaves one handler per event rather than two.
                    this.Symbol.Init += new EventHandler<UpdateEventArgs>(Symbol_Update);
                    this.Symbol.Update += new EventHandler<UpdateEventArgs>(Symbol_Update);
                }
                this.OnPropertyChanged(() => this.StkId);
            }
        }
        long shouldQty;
        public long ShouldQty
        {
            get { return shouldQty; }
            set
            {
                shouldQty = value;
                // Example: ShouldQty 30000 with CurrentQty 12000 gives DiffQty 18000; holding more
                // than needed makes it negative.
                this.DiffQty = this.ShouldQty - this.CurrentQty;
                this.OnPropertyChanged(() => this.ShouldQty);
            }
        }
        long currentQty;
        public long CurrentQty
        {
            get { return currentQty; }
            set
            {
                currentQty = value;
                // The missing quantity and the floating profit depend on quantity.
                this.DiffQty = this.ShouldQty - this.CurrentQty;
                SetFloatPL();
                this.OnPropertyChanged(() => this.CurrentQty);
            }
        }
        /// <summary>
        /// Although public, any later change to ShouldQty or CurrentQty overwrites a value set
        /// here.
        /// </summary>
        long diffQty;
        public long DiffQty
        {
            get { return diffQty; }
            set
            {
                diffQty = value;
                this.OnPropertyChanged(() => this.DiffQty);
            }
        }
        long buyQty;
        public long BuyQty
        {
            get { return buyQty; }
            set
            {
                buyQty = value;
                this.OnPropertyChanged(() => this.BuyQty);
            }
        }
        double buyAmt;
        public double BuyAmt
        {
            get { return buyAmt; }
            set
            {
                buyAmt = value;
                this.OnPropertyChanged(() => this.BuyAmt);
            }
        }
        long sellQty;
        public long SellQty
        {
            get { return sellQty; }
            set
            {
                sellQty = value;
                this.OnPropertyChanged(() => this.SellQty);
            }
        }
        double sellAmt;
        public double SellAmt
        {
            get { return sellAmt; }
            set
            {
                sellAmt = value;
                this.OnPropertyChanged(() => this.SellAmt);
            }
        }
        double costPrice;
        public double CostPrice
        {
            get { return costPrice; }
            set
            {
                costPrice = value;
                // A new cost changes the floating profit, so it is recomputed straight away.
                SetFloatPL();
                this.OnPropertyChanged(() => this.CostPrice);
            }
        }
        double realizedIncome;
        public double RealizedIncome
        {
            get { return realizedIncome; }
            set
            {
                realizedIncome = value;
                this.OnPropertyChanged(() => this.RealizedIncome);
            }
        }
        double replaceCash;
        public double ReplaceCash
        {
            get { return replaceCash; }
            set
            {
                replaceCash = value;
                this.OnPropertyChanged(() => this.ReplaceCash);
            }
        }
        /// <summary>
        /// Today's figures are kept apart from BuyQty and SellQty; the class never adds one into
        /// the other.
        /// </summary>
        long todayBuyQty;
        public long TodayBuyQty
        {
            get { return todayBuyQty; }
            set
            {
                todayBuyQty = value;
                this.OnPropertyChanged(() => this.TodayBuyQty);
            }
        }
        double todayBuyAmt;
        public double TodayBuyAmt
        {
            get { return todayBuyAmt; }
            set
            {
                todayBuyAmt = value;
                this.OnPropertyChanged(() => this.TodayBuyAmt);
            }
        }
        long todaySellQty;
        public long TodaySellQty
        {
            get { return todaySellQty; }
            set
            {
                todaySellQty = value;
                this.OnPropertyChanged(() => this.TodaySellQty);
            }
        }
        double todaySellAmt;
        public double TodaySellAmt
        {
            get { return todaySellAmt; }
            set
            {
                todaySellAmt = value;
                this.OnPropertyChanged(() => this.TodaySellAmt);
            }
        }
        /// <summary>
        /// Fees are stored as given and are not taken off FloatFL.
        /// </summary>
        double totalBuyFee;
        public double TotalBuyFee
        {
            get { return totalBuyFee; }
            set
            {
                totalBuyFee = value;
                this.OnPropertyChanged(() => this.TotalBuyFee);
            }
        }
        double totalSellFee;
        public double TotalSellFee
        {
            get { return totalSellFee; }
            set
            {
                totalSellFee = value;
                this.OnPropertyChanged(() => this.TotalSellFee);
            }
        }
        long lastKnockTime;
        public long LastKnockTime
        {
            get { return lastKnockTime; }
            set
            {
                lastKnockTime = value;
                this.OnPropertyChanged(() => this.LastKnockTime);
            }
        }
        /// <summary>
        /// Written by SetFloatPL; a value set directly lasts only until the next recompute.
        /// </summary>
        double floatFL;
        public double FloatFL
        {
            get { return floatFL; }
            set
            {
                floatFL = value;
                this.OnPropertyChanged(() => this.FloatFL);
            }
        }
        /// <summary>
        /// The FactOpen values are stored only; none of them feeds FloatFL or DiffQty.
        /// </summary>
        double factOpenPrice;
        public double FactOpenPrice
        {
            get { return factOpenPrice; }
            set
            {
                factOpenPrice = value;
                this.OnPropertyChanged(() => this.FactOpenPrice);
            }
        }
        double factOpenCommission;
        public double FactOpenCommission
        {
            get { return factOpenCommission; }
            set
            {
                factOpenCommission = value;
                this.OnPropertyChanged(() => this.FactOpenCommission);
            }
        }
        double factOpenArAmt;
        public double FactOpenArAmt
        {
            get { return factOpenArAmt; }
            set
            {
                factOpenArAmt = value;
                this.OnPropertyChanged(() => this.FactOpenArAmt);
            }
        }
        long factOpenQty;
        public long FactOpenQty
        {
            get { return factOpenQty; }
            set
            {
                factOpenQty = value;
                this.OnPropertyChanged(() => this.FactOpenQty);
            }
        }
        long factOpenKnockQty;
        public long FactOpenKnockQty
        {
            get { return factOpenKnockQty; }
            set
            {
                factOpenKnockQty = value;
                this.OnPropertyChanged(() => this.FactOpenKnockQty);
            }
        }
        void Symbol_Update(object sender, UpdateEventArgs e)
        {
            // Only bid/ask messages recompute the profit; other quote messages are ignored here.
            if (e.Message.Contains(CNSymbol.Message_BidAsk))
            {
                SetFloatPL();
            }
        }
        /// <summary>
        /// The long stock's floating profit: (last - cost price) x quantity. Does nothing without
        /// a symbol.
        /// </summary>
        void SetFloatPL()
        {
            if (this.Symbol != null)
            {
                // Example: last 10.5, cost 10.2 and 30000 shares give 9000; a last price below
                // cost gives a negative figure.
                this.FloatFL = (this.Symbol.GetLastPrice() - this.CostPrice) * this.CurrentQty;
            }
        }
        public void Dispose()
        {
            // The symbol field is kept, so calling Dispose again only repeats the removal, which
            // changes nothing.
            if (this.Symbol != null)
            {
                // A fresh delegate to the same instance method compares equal to the one added, so
                // this removes the handler that StkId added.
                this.Symbol.Init -= new EventHandler<UpdateEventArgs>(Symbol_Update);
                this.Symbol.Update -= new EventHandler<UpdateEventArgs>(Symbol_Update);
            }
        }
    }
}
