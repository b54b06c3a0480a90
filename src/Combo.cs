/*
 * Tracks a combo quote against its target index quote and derives the fit error, a configurable
 * warning flag, impact estimates and counts of suspended or limit-hit items. The constructor
 * subscribes to Init and Update on both symbols and to the settings object's changes, then runs
 * every calculation once. A later quote event carrying Last reruns them all, and one carrying
 * SuspendedFlag reruns only the suspension count. Derived values are written through private
 * setters that raise change notifications. ComboItem follows its own symbol to refresh
 * ExecuteAmount, and Dispose on both types detaches the handlers that their constructors attached.
 */
using CRootGUI.Common;
using Cubic.GlobalInfo;
using Cubic.Quotation;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Versioning;

namespace FSArbitragingWindow
{
    /// <summary>
    /// 组合对象
    /// </summary>
    public class Combo : NotifyObjectBase
    {
        /// <summary>
        /// Filled once from the application config in the constructor and may stay null, in which
        /// case IsWarning is always false.
        /// </summary>
        private ComboSetting ComboSetting;
        /// <summary>
        /// Either symbol may be null; the matching subscriptions are then skipped, and fit error
        /// and impact keep their initial zeros.
        /// </summary>
        public Combo(ComboSymbol symbol, SymbolBase targetIndexSymbol, string code, string name, int contractTimes,
            IEnumerable<ComboItem> items)
        {
            Symbol = symbol;
            TargetIndexSymbol = targetIndexSymbol;
            if (symbol != null)
            {
                // Handlers go on each symbol's Init and Update events, so this Combo stays
                // subscribed until Dispose removes them.
                symbol.GetQuotation();
                symbol.Init += symbol_Update;
                symbol.Update += symbol_Update;
            }
            if (targetIndexSymbol != null)
            {
                targetIndexSymbol.GetQuotation();
                targetIndexSymbol.Init += symbol_Update;
                targetIndexSymbol.Update += symbol_Update;
            }
            Code = code;
            Name = name;
            ContractTimes = contractTimes;
            // Each Combo reads and subscribes to its own settings object, so a settings change
            // re-evaluates only this instance's warning.
            GlobalInfo.Config.GetNodeInAppConfig(out ComboSetting);
            if (ComboSetting != null)
            {
                ComboSetting.PropertyChanged += comboSetting_PropertyChanged;

            }
            // The sequence is copied into a new collection, and null becomes an empty one, so the
            // count calculations below never see a null Items during construction.
            if (items != null)
                Items = new ObservableCollection<ComboItem>(items);
            else
                Items = new ObservableCollection<ComboItem>();
            // Order matters: ChangedIcon reads FitError and FitErrorRate, so it must run after
            // CalculateFitError, and Items must already be assigned before the three count methods
            // run.
            CalculateFitError();
            ChangedIcon();
            CalculateDeclineLimitCount();
            CalculateSurgedLimitCount();
            CalculateSuspensionCount();
            CalculateBImpact();
            CalculateSImpact();
        }

        /// <summary>
        /// Only the warning depends on the settings, so no other figure is recomputed here.
        /// </summary>
        void comboSetting_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ChangedIcon();
        }

        /// <summary>
        /// 改变图标
        /// </summary>
        private void ChangedIcon()
        {
            // Example with only the absolute flag set and limit text "5": FitError 6.2 gives a
            // warning, FitError -8 gives none, and limit text "abc" gives none.
            if (ComboSetting != null)
            {
                var errFlag = ComboSetting.ErrorFlag;
                var errRateFlag = ComboSetting.ErrorRateFlag;
                var errContent = ComboSetting.ErrorContent;
                var errRateContent = ComboSetting.ErrorRateContent;
                double errLimit, errRateLimit;
                // Each limit counts only when its flag is set. The warning compares strictly
                // greater than the limit and uses signed values, so a negative error never trips a
                // positive limit. A blank or not yet numeric limit counts as no limit.
                if (errFlag && errRateFlag)
                {
                    // Both limits must parse when both flags are set; if either text fails, the
                    // warning is cleared even when the other limit alone would trip.
                    if (double.TryParse(errContent, out errLimit) && double.TryParse(errRateContent, out errRateLimit))
                        IsWarning = ((FitError > errLimit) || (FitErrorRate > errRateLimit));
                    else
                        IsWarning = false;
                }
                else if (errFlag && !errRateFlag)
                {
                    if (double.TryParse(errContent, out errLimit))
                        IsWarning = (FitError > errLimit);
                    else
                        IsWarning = false;
                }
                else if (!errFlag && errRateFlag)
                {
                    if (double.TryParse(errRateContent, out errRateLimit))
                        IsWarning = FitErrorRate > errRateLimit;
                    else
                        IsWarning = false;
                }
                else
                {
                    IsWarning = false;
                }
            }
            else
            {
                IsWarning = false;
            }
        }

        private bool isWarning;
        public bool IsWarning
        {
            get { return isWarning; }
            // Like every setter in this file, this raises PropertyChanged on each assignment, even
            // when the value does not change.
            set
            {
                isWarning = value;
                OnPropertyChanged(() => IsWarning);
            }
        }

        /// <summary>
        /// 代码
        /// </summary>
        private string code;
        /// <summary>
        /// 代码
        /// </summary>
        public string Code
        {
            get { return code; }
            set
            {
                code = value;
                OnPropertyChanged(() => Code);
            }
        }

        /// <summary>
        /// 名称
        /// </summary>
        private string name;
        /// <summary>
        /// 名称
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                OnPropertyChanged(() => Name);
            }
        }

        private ComboSymbol symbol;
        /// <summary>
        /// 组合的证券对象，新增的通过这里生成
        /// </summary>
        public ComboSymbol Symbol
        {
            get { return symbol; }
            private set
            {
                symbol = value;
                OnPropertyChanged(() => Symbol);
            }
        }

        SymbolBase targetIndexSymbol;
        /// <summary>
        /// 组合目标对应的指数
        /// </summary>
        public SymbolBase TargetIndexSymbol
        {
            get { return targetIndexSymbol; }
            set
            {
                targetIndexSymbol = value;
                OnPropertyChanged(() => TargetIndexSymbol);
            }
        }

        private int _contractTimes;
        /// <summary>
        /// 合约乘数
        /// </summary>
        public int ContractTimes
        {
            get { return _contractTimes; }
            set
            {
                // Zero is replaced by 300, while negative values are stored as given. With 300 the
                // impact formulas below divide it back out, so impact equals the raw price gap.
                _contractTimes = value == 0 ? 300 : value;
                OnPropertyChanged(() => ContractTimes);
            }
        }

        private double indexYield;
        public double IndexYield
        {
            get { return indexYield; }
            private set
            {
                indexYield = value;
                OnPropertyChanged(() => IndexYield);
            }
        }

        private double fitError;
        /// <summary>
        /// 拟合误差
        /// </summary>
        public double FitError
        {
            get { return fitError; }
            private set
            {
                fitError = value;
                OnPropertyChanged(() => FitError);
            }
        }

        private double fitErrorRate;
        /// <summary>
        /// 拟合误差率
        /// </summary>
        public double FitErrorRate
        {
            get { return fitErrorRate; }
            private set
            {
                fitErrorRate = value;
                OnPropertyChanged(() => FitErrorRate);
            }
        }

        private int suspensionCount;
        /// <summary>
        /// 停牌数量 
        /// </summary>
        public int SuspensionCount
        {
            get { return suspensionCount; }
            private set
            {
                suspensionCount = value;
                OnPropertyChanged(() => SuspensionCount);
            }
        }

        private int surgedLimitCount;
        /// <summary>
        /// 涨停数量
        /// </summary>
        public int SurgedLimitCount
        {
            get { return surgedLimitCount; }
            private set
            {
                surgedLimitCount = value;
                OnPropertyChanged(() => SurgedLimitCount);
            }
        }

        private int declineLimitCount;
        /// <summary>
        /// 跌停总数
        /// </summary>
        public int DeclineLimitCount
        {
            get { return declineLimitCount; }
            private set
            {
                declineLimitCount = value;
                OnPropertyChanged(() => DeclineLimitCount);
            }
        }
        private double bImpact;
        /// <summary>
        /// 估算卖出冲击
        /// </summary>
        public double BImpact
        {
            get { return bImpact; }
            private set
            {
                bImpact = value;
                OnPropertyChanged(() => BImpact);
            }
        }


        private double sImpact;
        /// <summary>
        /// 估算买入冲击
        /// </summary>
        public double SImpact
        {
            get { return sImpact; }
            private set
            {
                sImpact = value;
                OnPropertyChanged(() => SImpact);
            }
        }
        private ObservableCollection<ComboItem> items;
        /// <summary>
        /// 相应的明细列表
        /// </summary>
        public ObservableCollection<ComboItem> Items
        {
            get { return items; }
            set
            {
                items = value;
                OnPropertyChanged(() => Items);
            }
        }

        private ObservableCollection<SymbolBase> futureItems;
        public ObservableCollection<SymbolBase> FutureItems
        {
            get { return futureItems; }
            set
            {
                futureItems = value;
                OnPropertyChanged(() => FutureItems);
            }
        }

        private bool comboFlag;
        public bool ComboFlag
        {
            get { return comboFlag; }
            set
            {
                comboFlag = value;
                OnPropertyChanged(() => ComboFlag);
            }
        }

        /// <summary>
        /// One handler serves Init and Update of both the combo symbol and the index symbol, and
        /// the sender is ignored. The two checks are independent, so an event carrying both fields
        /// recomputes the suspension count twice.
        /// </summary>
        void symbol_Update(object sender, UpdateEventArgs e)
        {
            if (e.UpdateFields.Contains(SymbolField.Last))
            {
                CalculateFitError();
                ChangedIcon();
                CalculateDeclineLimitCount();
                CalculateSurgedLimitCount();
                CalculateSuspensionCount();
                CalculateBImpact();
                CalculateSImpact();
            }
            if (e.UpdateFields.Contains(SymbolField.SuspendedFlag))
            {
                CalculateSuspensionCount();
            }
        }

        /// <summary>
        /// 计算拟合误差
        /// </summary>
        private void CalculateFitError()
        {
            // With either symbol missing, FitError and FitErrorRate keep their previous values
            // instead of being reset.
            if (Symbol == null || TargetIndexSymbol == null)
                return;
            // A zero price on either side is treated as no quote, and both results drop to 0.
            if (symbol.KnockPrice == 0 || targetIndexSymbol.KnockPrice == 0)
            {
                FitError = 0;
                FitErrorRate = 0;
            }
            else
            {
                // Example: combo 3512.347 and index 3500.10 give 12.247, rounded to 12.25. The
                // rate below then uses that rounded value: 12.25 / 3500.10 ≈ 0.0035.
                FitError = Math.Round(symbol.KnockPrice - targetIndexSymbol.KnockPrice, 2);
                if (targetIndexSymbol.KnockPrice != 0)
                {
                    FitErrorRate = FitError / targetIndexSymbol.KnockPrice;
                }
                else
                {
                    FitErrorRate = 0;
                }
            }
        }

        /// <summary>
        /// 计算停牌数量
        /// </summary>
        private void CalculateSuspensionCount()
        {
            // The count updates only when the list is non-empty and every item has a symbol;
            // otherwise the previous count is kept, not reset to 0.
            if (Items != null && Items.Count > 0)
            {
                if (Items.All(p => p.Symbol != null))
                {
                    // An item that is both flagged 'T' and in NoTrading status is counted once.
                    this.SuspensionCount = Items.Count(p => (p.Symbol.SuspendedFlag == 'T') || (p.Symbol.Status == SymbolStatus.NoTrading));
                }
            }
        }
        /// <summary>
        /// 计算涨停数量
        /// </summary>
        private void CalculateSurgedLimitCount()
        {
            // Same guard as the suspension count: an empty list or any item without a symbol
            // leaves the old value.
            if (Items != null && Items.Count > 0)
            {
                if (Items.All(p => p.Symbol != null))
                {
                    this.SurgedLimitCount = Items.Count(p => p.Symbol.Status == SymbolStatus.SurgedLimit);
                }
            }
        }
        /// <summary>
        /// 计算估算冲击
        /// </summary>
        private void CalculateBImpact()
        {
            // TargetIndexSymbol is not used in the formula, but it must be non-null or BImpact
            // keeps its previous value.
            if (TargetIndexSymbol != null && Symbol != null)
            {
                if (Symbol.SellAutoCostPrice > 0 && Symbol.GetLastPrice() > 0)
                {
                    // Example: SellAutoCostPrice 3520.4 and last price 3518.0 give a 2.4 gap. With
                    // ContractTimes 300 that yields 2.4; with 200 it yields 1.6, rounded to two
                    // decimals.
                    BImpact = Math.Round(((Symbol.SellAutoCostPrice - Symbol.GetLastPrice()) * ContractTimes) / 300, 2);

                }
                else
                {
                    BImpact = 0;
                }
            }
        }
        /// <summary>
        /// Mirrors CalculateBImpact with the sign reversed: last price minus BuyAutoCostPrice,
        /// scaled by ContractTimes / 300.
        /// </summary>
        private void CalculateSImpact()
        {
            if (TargetIndexSymbol != null && Symbol != null)
            {
                // A non-positive cost or last price sets 0, for example when there is no auto cost
                // price yet.
                if (Symbol.BuyAutoCostPrice > 0 && Symbol.GetLastPrice() > 0)
                {
                    SImpact = Math.Round(((Symbol.GetLastPrice() - Symbol.BuyAutoCostPrice) * ContractTimes) / 300, 2);
                }
                else
                {
                    SImpact = 0;
                }
            }

        }
        /// <summary>
        /// 计算跌停数量
        /// </summary>
        private void CalculateDeclineLimitCount()
        {
            // Same guard as the other counts: the value updates only when every item has a symbol.
            if (Items != null && Items.Count > 0)
            {
                if (Items.All(p => p.Symbol != null))
                {
                    this.DeclineLimitCount = Items.Count(p => p.Symbol.Status == SymbolStatus.DeclineLimit);
                }
            }
        }
        /// <summary>
        /// 克隆一个新组合
        /// </summary>
        /// <returns></returns>
        public Combo Clone()
        {
            // Items are cloned one by one and null entries are dropped, but both symbols are
            // shared by reference. The new Combo attaches its own handlers to them, so the
            // original and the clone both react to the same quotes.
            List<ComboItem> newItems = null;
            if (Items != null)
            {
                newItems = new List<ComboItem>();
                foreach (var item in Items)
                {
                    if (item == null)
                        continue;
                    newItems.Add(item.Clone());
                }
            }
            // Derived figures and the warning are not copied; the constructor recomputes them from
            // the shared symbols. ContractTimes is already non-zero here.
            return new Combo(symbol, targetIndexSymbol, Code, Name, ContractTimes, newItems);
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        public void Dispose()
        {
            // Removes exactly the handlers the constructor attached. Without this, the symbols and
            // the settings object keep a reference to this Combo through their events.
            if (ComboSetting != null)
            {
                ComboSetting.PropertyChanged -= comboSetting_PropertyChanged;
            }
            if (symbol != null)
            {
                symbol.Init -= symbol_Update;
                symbol.Update -= symbol_Update;
            }
            if (targetIndexSymbol != null)
            {
                targetIndexSymbol.Init -= symbol_Update;
                targetIndexSymbol.Update -= symbol_Update;
            }

            // Items are disposed but left in the collection, so the count properties still read
            // them afterwards.
            if (items != null)
            {
                foreach (var item in items)
                {
                    item.Dispose();
                }
            }
            // Clearing through the setters raises change notifications for Symbol and
            // TargetIndexSymbol.
            Symbol = null;
            TargetIndexSymbol = null;
        }
    }
    public class ComboItem : NotifyObjectBase
    {
        /// <summary>
        /// The symbol must be non-null, because its events are subscribed immediately.
        /// </summary>
        public ComboItem(SymbolBase symbol, int executeQty)
        {
            Symbol = symbol;
            ExecuteQty = executeQty;
            symbol.Init += symbol_Update;
            symbol.Update += symbol_Update;
        }

        /// <summary>
        /// Only updates carrying Last refresh ExecuteAmount, which is computed on demand from
        /// KnockPrice and is never stored.
        /// </summary>
        void symbol_Update(object sender, UpdateEventArgs e)
        {
            if (e.UpdateFields.Contains(SymbolField.Last))
                OnPropertyChanged(() => ExecuteAmount);
        }

        /// <summary>
        /// The clone shares the same symbol and subscribes to it separately. Status and Weight are
        /// copied by the initializer after the constructor has run.
        /// </summary>
        public ComboItem Clone()
        {
            return new ComboItem(Symbol, ExecuteQty)
            {
                Status = Status,
                Weight = Weight
            };
        }
        /// <summary>
        /// Needs a current non-null Symbol to detach from, so it cannot be called after Dispose.
        /// Detaching comes first so that the old symbol stops refreshing this item.
        /// </summary>
        public void SetValue(SymbolBase symbol, int executeQty)
        {
            Symbol.Init -= symbol_Update;
            Symbol.Update -= symbol_Update;

            Symbol = symbol;
            ExecuteQty = executeQty;

            symbol.Init += symbol_Update;
            symbol.Update += symbol_Update;
        }

        SymbolBase symbol;
        /// <summary>
        /// 证券
        /// </summary>
        public SymbolBase Symbol
        {
            get { return symbol; }
            private set
            {
                symbol = value;
                OnPropertyChanged(() => Symbol);
                // ExecuteAmount depends on the symbol, so it is re-announced along with Symbol.
                OnPropertyChanged(() => ExecuteAmount);
            }
        }

        private int executeQty;
        /// <summary>
        /// 估计成交数量
        /// </summary>
        public int ExecuteQty
        {
            get { return executeQty; }
            set
            {
                executeQty = value;
                OnPropertyChanged(() => ExecuteQty);
                OnPropertyChanged(() => ExecuteAmount);
            }
        }
        /// <summary>
        /// 估计成交额
        /// </summary>
        public double ExecuteAmount
        {
            get
            {
                if (Symbol == null)
                    return 0;
                // Example: KnockPrice 10.5 × ExecuteQty 1000 = 10500.
                return Symbol.KnockPrice * ExecuteQty;
            }
        }

        private double weight;
        /// <summary>
        /// 成分股成分权重
        /// </summary>
        public double Weight
        {
            get { return weight; }
            set
            {
                weight = value;
                OnPropertyChanged(() => Weight);
            }
        }
        private SymbolStatus status;
        /// <summary>
        /// 证券状态
        /// </summary>
        public SymbolStatus Status
        {
            get { return status; }
            set
            {
                status = value;
                OnPropertyChanged(() => Status);
            }
        }

        public static string ExecuteAmountPropertyName = "ExecuteAmount";

        /// <summary>
        /// The field is cleared directly, so no Symbol change notification is raised; ExecuteAmount
        /// then returns 0. A second call returns early.
        /// </summary>
        public void Dispose()
        {
            if (symbol == null)
                return;
            symbol.Init -= symbol_Update;
            symbol.Update -= symbol_Update;
            symbol = null;
        }
    }
}
