/*
 * Holds one futures holding row for display and keeps its price-based figures current from live
 * quotes. Every setter except No's raises a change notification. Setting StkId looks up the quote
 * symbol keyed by ExchId followed by StkId, so ExchId has to be set first, then subscribes
 * Symbol_Update to that symbol's Init and Update events. SetFloatPL derives NewPrice, MarketValue,
 * Despoit and FloatFL; it runs on a bid/ask update, after StkId finds a symbol, and whenever
 * CurrentQty or FutureCostPrice is set. Dispose detaches the handlers from the current symbol.
 */
using Cubic.Quotation;
using CRootGUI.Common;
using System;
using System.Linq;

namespace FSArbitragingWindow
{
   /// <summary>
   /// NotifyObjectBase supplies the lambda-based OnPropertyChanged used by the setters; IDisposable
   /// here only detaches quote event handlers.
   /// </summary>
   public  class FSArbFutureHolding : NotifyObjectBase, IDisposable
    {
        #region 显示列
        /*
             * 
             * 列表标题	含义
                ArbitrageNo            	套利编号
                FutureInternalAcctId            	期货资金账号
                ExchId            	交易所
                StkId            	代码
                Name            	名称
                BSType            	买卖符号
                OCFlag            	开平标志
              * CurrentQty*** 	* 当前持有量***
              * OpenQty*** 	* 开仓数量***
              * OpenAmt*** 	* 开仓金额***
              * CloseQty*** 	* 平仓数量***
              * SellAmt*** 	* 平仓金额***
             *  FutureCostPrice            	期货保本价
              * RealizedIncome	* 已实现盈亏***
              * TodayOpenQty*** 	* 今日开仓数量***
              * TodayOpenAmt*** 	* 今日开仓金额***
              * TodayCloseQty*** 	* 今日平仓数量***
              * TodayCloseAmt*** 	* 今日平仓金额***
              * TotalOpenFee*** 	总开仓费用**
              * TotalCloseFee*** 	* 总平仓费用***
              * LastKnockTime*** 	* 最后成交时间***
              * MarketValue*** 	* 当前市值***
              * Despoit*** 	* 保证金***
              * FloatFL*** 	* 浮动盈亏***
             */
        #endregion
        string no;
        /// <summary>
        /// Plain field access with no change notification, unlike the other settable properties.
        /// </summary>
        public string No
        {
            get { return no; }
            set { no = value; }
        }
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
        long futureInternalAcctId;
        public long FutureInternalAcctId
        {
            get { return futureInternalAcctId; }
            set
            {
                futureInternalAcctId = value;
                this.OnPropertyChanged(() => this.FutureInternalAcctId);
            }
        }
        SymbolBase symbol;
        /// <summary>
        /// Read-only; it changes only through the StkId setter and is null when no symbol was
        /// found.
        /// </summary>
        public SymbolBase Symbol
        {
            get { return symbol; }
        }
        char exchId;
        /// <summary>
        /// Enters the lookup key only when StkId is next set; changing it alone does not look the
        /// symbol up again.
        /// </summary>
        public char ExchId
        {
            get { return exchId; }
            set
            {
                exchId = value;
                this.OnPropertyChanged(() => this.ExchId);
            }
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
                // A char plus a string concatenates, so ExchId 'X' with StkId "123" gives the key
                // "X123".
                this.symbol = QuotationCenter.QuotCenter.GetSymbol(this.exchId + this.stkId);
                // With no symbol found, Symbol stays null, Name keeps its old value and the
                // derived figures keep theirs.
                if (this.symbol != null)
                {
                    // Written to the field directly, so no Name notification is raised here.
                    name = this.symbol.Name;
                    // Fills the derived figures from the symbol's current price before any quote
                    // event arrives.
                    SetFloatPL();
                    // Init and Update both route to Symbol_Update, which reacts only to bid/ask
                    // messages.
                    this.Symbol.Init += new EventHandler<UpdateEventArgs>(Symbol_Update);
                    this.Symbol.Update += new EventHandler<UpdateEventArgs>(Symbol_Update);
                }
                this.OnPropertyChanged(() => this.StkId);
            }
        }
        string name;
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                this.OnPropertyChanged(() => this.Name);
            }
        }
        char bsType;
        public char BSType
        {
            get { return bsType; }
            set
            {
                bsType = value;
                this.OnPropertyChanged(() => this.BSType);
            }
        }
        char ocFlag;
        public char OCFlag
        {
            get { return ocFlag; }
            set
            {
                ocFlag = value;
                this.OnPropertyChanged(() => this.OCFlag);
            }
        }
        long currentQty;
        public long CurrentQty
        {
            get { return currentQty; }
            set
            {
                currentQty = value;
                // Recomputes the derived figures with the new quantity; while Symbol is null this
                // does nothing.
                SetFloatPL();
                this.OnPropertyChanged(() => this.CurrentQty);
            }
        }

        long openQty;
        public long OpenQty
        {
            get { return openQty; }
            set
            {
                openQty = value;
                this.OnPropertyChanged(() => this.OpenQty);
            }
        }
        double openAmt;
        public double OpenAmt
        {
            get { return openAmt; }
            set
            {
                openAmt = value;
                this.OnPropertyChanged(() => this.OpenAmt);
            }
        }
        long closeQty;
        public long CloseQty
        {
            get { return closeQty; }
            set
            {
                closeQty = value;
                this.OnPropertyChanged(() => this.CloseQty);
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
        double futureCostPrice;
        public double FutureCostPrice
        {
            get { return futureCostPrice; }
            set
            {
                futureCostPrice = value;
                // Feeds FloatFL, so the derived figures are recomputed here too.
                SetFloatPL();
                this.OnPropertyChanged(() => this.FutureCostPrice);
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
        long todayOpenQty;
        public long TodayOpenQty
        {
            get { return todayOpenQty; }
            set
            {
                todayOpenQty = value;
                this.OnPropertyChanged(() => this.TodayOpenQty);
            }
        }
        double todayOpenAmt;
        public double TodayOpenAmt
        {
            get { return todayOpenAmt; }
            set
            {
                todayOpenAmt = value;
                this.OnPropertyChanged(() => this.TodayOpenAmt);
            }
        }
        long todayCloseQty;
        public long TodayCloseQty
        {
            get { return todayCloseQty; }
            set
            {
                todayCloseQty = value;
                this.OnPropertyChanged(() => this.TodayCloseQty);
            }
        }
        double todayCloseAmt;
        public double TodayCloseAmt
        {
            get { return todayCloseAmt; }
            set
            {
                todayCloseAmt = value;
                this.OnPropertyChanged(() => this.TodayCloseAmt);
            }
        }

        double totalOpenFee;
        public double TotalOpenFee
        {
            get { return totalOpenFee; }
            set
            {
                totalOpenFee = value;
                this.OnPropertyChanged(() => this.TotalOpenFee);
            }
        }
        double totalCloseFee;
        public double TotalCloseFee
        {
            get { return totalCloseFee; }
            set
            {
                totalCloseFee = value;
                this.OnPropertyChanged(() => this.TotalCloseFee);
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

        double marketValue;
        public double MarketValue
        {
            get { return marketValue; }
            set
            {
                marketValue = value;
                this.OnPropertyChanged(() => this.MarketValue);
            }
        }
        double despoit;
        /// <summary>
        /// In this class it is set only by SetFloatPL: quantity times last price times
        /// ContractTimes times the MarginRate from FutureTradingFee.GetCustMargin.
        /// </summary>
        public double Despoit
        {
            get { return despoit; }
            set
            {
                despoit = value;
                this.OnPropertyChanged(() => this.Despoit);
            }
        }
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
        double newPrice;
        /// <summary>
        /// Last price taken from the symbol in SetFloatPL; the other derived figures read it back.
        /// </summary>
        public double NewPrice
        {
            get { return newPrice; }
            set
            {
                newPrice = value;
                this.OnPropertyChanged(() => this.NewPrice);
            }
        }
        /// <summary>
        /// Handles both Init and Update; messages without CNSymbol.Message_BidAsk are ignored.
        /// </summary>
        void Symbol_Update(object sender, UpdateEventArgs e)
        {
            if (e.Message.Contains(CNSymbol.Message_BidAsk))
            {
                SetFloatPL();
            }

        }
        /// <summary>
        /// Does nothing while Symbol is null. Worked case: CurrentQty 2, last price 4000 and
        /// ContractTimes 300 give NewPrice 4000 and MarketValue 2,400,000; a margin rate of 0.12
        /// gives Despoit 288,000; FutureCostPrice 4010 gives FloatFL (4010 - 4000) * 300 * 2 =
        /// 6,000.
        /// </summary>
        void SetFloatPL()
        {
            if (this.Symbol != null)
            {
                // NewPrice is set first because the lines below read it back through the property.
                this.NewPrice = this.Symbol.GetLastPrice();
                this.MarketValue = this.CurrentQty * this.NewPrice * this.Symbol.ContractTimes;
                // The margin rate is looked up by this contract's code, exchange id, product id
                // and serial number, with "SPEC" as the last argument.
                this.Despoit = this.CurrentQty * this.NewPrice * this.Symbol.ContractTimes
                    * FutureTradingFee.GetCustMargin(symbol.Code, symbol.ExchID, symbol.ProductID, symbol.ContractSerialNo, "SPEC").MarginRate;
                // Cost price minus last price, scaled by ContractTimes and the held quantity.
                this.FloatFL = (FutureCostPrice - NewPrice) * this.Symbol.ContractTimes * CurrentQty;
            }
        }
        /// <summary>
        /// Removing a newly created delegate works because delegates compare equal by target and
        /// method, so this detaches the handlers added in StkId. With no symbol it does nothing,
        /// and a repeat call removes nothing more.
        /// </summary>
        public void Dispose()
        {
            if (this.Symbol != null)
            {
                this.Symbol.Init -= new EventHandler<UpdateEventArgs>(Symbol_Update);
                this.Symbol.Update -= new EventHandler<UpdateEventArgs>(Symbol_Update);
            }
        }
    }
}
