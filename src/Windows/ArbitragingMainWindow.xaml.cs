/*
 * Lets the user pick an index future and an index, builds one monitor for each basket the data
 * service returns for them, and lists the arbitrage records and order groups held by OrderManager.
 * Each order button, once it has its input, builds FSArbTRDOrderREQ messages through OrderTemplate
 * and AddLine and sends them with BasketOrder inside Place, so an exception becomes a message box.
 * It then calls Reload to refill the record list in place. The filter choice, the chosen basket
 * and the order panel height are saved to the config when they change. Monitors and their combos
 * are disposed on each future change and when the window unloads.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Cubic.Quotation;
using Cubic.Trade;
using Cubic.Wizard;
using FSArbMessages;

namespace FSArbitragingWindow
{
    /// <summary>
    /// The plug-in's window: basket monitors for a futures contract, the arbitrage records, the
    /// order panel, and the buttons that place orders and open the settings.
    /// </summary>
    public partial class ArbitragingMainWindow : WindowBase
    {
        /// <summary>
        /// Owned by the window: DisposeMonitors disposes each monitor and its combo before the list
        /// is cleared.
        /// </summary>
        private readonly ObservableCollection<ArbitragingInfo> monitors = new ObservableCollection<ArbitragingInfo>();
        /// <summary>
        /// Wraps whichever list OrderManager holds when the window is built, and is never rebuilt
        /// afterwards.
        /// </summary>
        private readonly ListCollectionView records;

        public ArbitragingMainWindow()
        {
            InitializeComponent();
            // Only StockIndex-typed symbols are offered as futures. IndexBox lists each basket's
            // target index once, because Distinct drops repeats when several baskets share an
            // index.
            FutureBox.ItemsSource = QuotationCenter.QuotCenter.Symbols.Where(p => p.SymbolType == SymbolType.StockIndex).ToList();
            IndexBox.ItemsSource = CustomComboSymbol.CustomComboSymbols.Select(p => p.TargetIndexSymbol).Distinct().ToList();
            LoadAccounts();
            MonitorList.ItemsSource = monitors;

            OrderManager manager = OrderManager.GetInstance();
            // A missing or empty list in the holder is swapped for DataManager's, so a holder
            // created without records still gets them.
            if (manager.ArbitragingList == null || manager.ArbitragingList.Count == 0)
            {
                manager.ArbitragingList = DataManager.ArbitragingList;
            }
            records = new ListCollectionView(manager.ArbitragingList);
            // With IsUnCompleted off every record shows; with it on, records at status 6 are
            // hidden. Live filtering on ArbitrageStatus applies this again when a record's status
            // changes, without calling Refresh.
            records.Filter = p => !GlobalInfo.Config.IsUnCompleted || ((FSArbitraging)p).ArbitrageStatus != ArbitrageStatus.已完成;
            records.LiveFilteringProperties.Add("ArbitrageStatus");
            records.IsLiveFiltering = true;
            RecordList.ItemsSource = records;
            UnCompletedBox.IsChecked = GlobalInfo.Config.IsUnCompleted;

            OrderPanel.ItemsSource = manager.ProxyInfoItems;
            // A zero or negative saved height leaves the row height set in the markup.
            if (GlobalInfo.Config.FHeight > 0)
            {
                OrderRow.Height = new GridLength(GlobalInfo.Config.FHeight);
            }
            // Monitors and combos are disposed when the window unloads, as well as on each future
            // change.
            Unloaded += (s, e) => DisposeMonitors();
        }

        /// <summary>
        /// The account pairs, grouped under each futures account.
        /// </summary>
        private void LoadAccounts()
        {
            // Example: two pairs that share futures account F1001 give one entry shown as F1001,
            // whose Accounts holds both pairs.
            FutureAcctBox.ItemsSource = FSArbAccount.Accounts.GroupBy(p => p.FAccount)
                .Select(g => new FutureAcctSelectedBase() { DisPlayContent = g.Key.AcctID, Accounts = g.ToList() }).ToList();
        }

        private void DisposeMonitors()
        {
            foreach (ArbitragingInfo monitor in monitors)
            {
                // The combo is read before its monitor is disposed and is disposed after it; each
                // combo from GetCombos belongs to exactly one monitor.
                Combo combo = monitor.ComboSymbol;
                monitor.Dispose();
                combo.Dispose();
            }
            monitors.Clear();
        }

        /// <summary>
        /// The monitors of the chosen future against the baskets of the chosen index.
        /// </summary>
        private void FutureBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Old monitors are always cleared first, so clearing the future selection leaves the
            // list empty.
            DisposeMonitors();
            var future = FutureBox.SelectedItem as SymbolBase;
            var index = IndexBox.SelectedItem as SymbolBase;
            if (future == null)
                return;
            // With no index chosen, a null code is passed.
            foreach (Combo combo in DataService.GetCombos(future.ProductID, index == null ? null : index.ServerCode))
            {
                monitors.Add(new ArbitragingInfo(combo, future));
            }
            // Restores the basket chosen last time, matched by combo code; when nothing matches,
            // the selection is cleared.
            MonitorList.SelectedItem = monitors.FirstOrDefault(p => p.ComboSymbol.Code == GlobalInfo.Config.ComboIndex);
        }

        private void MonitorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var monitor = MonitorList.SelectedItem as ArbitragingInfo;
            // Writing only on a real change keeps the restore in FutureBox_SelectionChanged from
            // saving the config again.
            if (monitor != null && monitor.ComboSymbol.Code != GlobalInfo.Config.ComboIndex)
            {
                GlobalInfo.Config.ComboIndex = monitor.ComboSymbol.Code;
                GlobalInfo.Config.Save();
            }
        }

        /// <summary>
        /// Reloads the records from the server into the same list, which OrderManager, every
        /// monitor and every order group hold.
        /// </summary>
        private void Reload()
        {
            // Records are disposed while they can still be reached through the list; then the list
            // is cleared and GetArbitraging refills it from the server.
            foreach (FSArbitraging record in DataManager.ArbitragingList)
            {
                record.Dispose();
            }
            DataManager.ArbitragingList.Clear();
            DataManager.GetArbitraging();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            Reload();
        }

        private void UnCompleted_Click(object sender, RoutedEventArgs e)
        {
            // The flag is saved before Refresh because the filter reads it from the config.
            GlobalInfo.Config.IsUnCompleted = UnCompletedBox.IsChecked == true;
            GlobalInfo.Config.Save();
            records.Refresh();
        }

        private void Splitter_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // ActualHeight is the row's rendered height after the drag; the constructor restores
            // it only when it is positive.
            GlobalInfo.Config.FHeight = OrderRow.ActualHeight;
            GlobalInfo.Config.Save();
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            new ArbitragingSettingWindow().ShowDialog(this, "报警设置");
        }

        private void Account_Click(object sender, RoutedEventArgs e)
        {
            new FSArbAccountWindow().ShowDialog(this, "期现账号");
            // Reloaded after the modal dialog closes, so pairs added or edited there appear in the
            // list.
            LoadAccounts();
        }

        #region 下单

        /// <summary>
        /// Copies a record's identity fields into a new order request with an empty detail group
        /// for AddLine to fill.
        /// </summary>
        private static FSArbTRDOrderREQ OrderTemplate(int arbitrageNo, int arbitrageStatus, string basketId, string basketName, char futureExchId, string futureStkId, long futureInternalAcctId, long stockInternalAcctId)
        {
            return new FSArbTRDOrderREQ()
            {
                ArbitrageNo = arbitrageNo,
                ArbitrageStatus = arbitrageStatus,
                BasketId = basketId,
                BasketName = basketName,
                FutureExchID = futureExchId,
                FutureStkID = futureStkId,
                FutureInternalAcctId = futureInternalAcctId,
                StockInternalAcctId = stockInternalAcctId
            };
        }

        /// <summary>
        /// Reuses the record's own number, status, basket, futures contract and accounts, so
        /// follow-up orders attach to that record.
        /// </summary>
        private static FSArbTRDOrderREQ OrderTemplate(FSArbitraging record)
        {
            return OrderTemplate(record.ArbitrageNo, record.ArbitrageStatus, record.BasketId, record.BasketName, record.FutureExchId, record.FutureStkId, record.FutureInternalAcctId, record.StockInternalAcctId);
        }

        /// <summary>
        /// One line at the price of the configured strategy for its leg and side. The future has
        /// an open/close flag, a stock a blank one.
        /// </summary>
        private static void AddLine(FSArbTRDOrderREQ req, SymbolBase symbol, char bsType, long qty, char ocFlag)
        {
            // Zero or negative quantities are dropped here. This is how rebalancing skips a
            // matched stock and how the top-ups skip a leg that is already full.
            if (symbol == null || qty <= 0)
                return;
            // Any flag other than blank selects the futures strategies. For example, 'S' with 'O'
            // uses FSellPriceStrategy, and 'B' with ' ' uses SBuyPriceStrategy.
            string strategy = ocFlag != ' '
                ? (bsType == 'B' ? GlobalInfo.Config.FBuyPriceStrategy : GlobalInfo.Config.FSellPriceStrategy)
                : (bsType == 'B' ? GlobalInfo.Config.SBuyPriceStrategy : GlobalInfo.Config.SSellPriceStrategy);
            // Only Item1 of the strategy result, the price, is used.
            req.FSArbOrderDetailsGroup.Items.Add(new FSArbTRDOrderREQ.FSArbOrderDetails.FSArbOrderDetailsItem()
            {
                BSType = bsType,
                ExchID = symbol.ExchID,
                StkID = symbol.Code,
                OrderQty = qty,
                OCFlag = ocFlag,
                OrderPrice = OrderPrice.GetStrategyPrice(symbol, strategy, bsType, qty).Item1
            });
        }

        /// <summary>
        /// Any exception from building or sending the order becomes a message box; callers still
        /// run Reload afterwards.
        /// </summary>
        private static void Place(Action order)
        {
            try
            {
                order();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "提示");
            }
        }

        private List<FSArbitraging> CheckedRecords()
        {
            // Reads ticks from the whole shared list, so a ticked record also counts while the
            // filter hides it.
            return OrderManager.GetInstance().ArbitragingList.Where(p => p.IsChecked).ToList();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            var monitor = MonitorList.SelectedItem as ArbitragingInfo;
            var pair = PairBox.SelectedItem as FSArbAccount;
            long count;
            // Needs a chosen basket monitor, an account pair and a positive whole basket count.
            if (monitor == null || pair == null || !long.TryParse(CountBox.Text, out count) || count <= 0)
            {
                MessageBox.Show("请选择篮子和期现账号，并填写篮子数", "提示");
                return;
            }
            Combo combo = monitor.ComboSymbol;
            // A new arbitrage has number and status 0; the basket id is the basket symbol's
            // ServerCode without its first character.
            var req = OrderTemplate(0, 0, combo.Symbol.ServerCode.Substring(1), combo.Name, monitor.FutureSymbol.ExchID, monitor.FutureSymbol.Code, pair.FAccount.InternalAcctId, pair.SAccount.InternalAcctId);
            foreach (ComboItem item in combo.Items)
            {
                // Each stock is bought at ExecuteQty times the basket count: with count 2 and
                // ExecuteQty 30000, that is 60000 shares.
                AddLine(req, item.Symbol, 'B', item.ExecuteQty * count, ' ');
            }
            // One futures lot is sold to open for each basket, so count 2 sells 2 lots.
            AddLine(req, monitor.FutureSymbol, 'S', count, 'O');
            Place(() => new BasketOrder().GroupOrder(req, OrderTypeInfo.O));
            Reload();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            var reqs = new List<FSArbTRDOrderREQ>();
            foreach (FSArbitraging record in CheckedRecords())
            {
                var req = OrderTemplate(record);
                // Marks each record as closing (status 4) in its request.
                req.ArbitrageStatus = ArbitrageStatus.平仓开始;
                foreach (FSArbStockHolding holding in record.StockHolding)
                {
                    // Stocks are sold, and futures are bought back with the close flag, at their
                    // current quantity; holdings at zero add no line.
                    AddLine(req, holding.Symbol, 'S', holding.CurrentQty, ' ');
                }
                foreach (FSArbFutureHolding holding in record.FutureHolding)
                {
                    AddLine(req, holding.Symbol, 'B', holding.CurrentQty, 'C');
                }
                reqs.Add(req);
            }
            // All ticked records go to one group call; with none ticked the list is empty.
            Place(() => new BasketOrder().GroupOrder(reqs, OrderTypeInfo.C));
            Reload();
        }

        private void Rebalance_Click(object sender, RoutedEventArgs e)
        {
            var reqs = new List<FSArbTRDOrderREQ>();
            foreach (FSArbitraging record in CheckedRecords())
            {
                var req = OrderTemplate(record);
                foreach (FSArbStockHolding holding in record.StockHolding)
                {
                    // Example: ShouldQty 30000 with CurrentQty 28000 buys 2000, and with 31000 it
                    // sells 1000; equal quantities add no line.
                    long diff = holding.ShouldQty - holding.CurrentQty;
                    AddLine(req, holding.Symbol, diff > 0 ? 'B' : 'S', Math.Abs(diff), ' ');
                }
                reqs.Add(req);
            }
            Place(() => new BasketOrder().GroupOrder(reqs, OrderTypeInfo.T));
            Reload();
        }

        private void StockTopUp_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the selected row, not on the ticked ones.
            var record = RecordList.SelectedItem as FSArbitraging;
            if (record == null)
                return;
            var req = OrderTemplate(record);
            foreach (FSArbStockHolding holding in record.StockHolding)
            {
                // Only the shortfall is bought; a stock already at or above its target gives zero
                // or less and is skipped.
                AddLine(req, holding.Symbol, 'B', holding.ShouldQty - holding.CurrentQty, ' ');
            }
            Place(() => new BasketOrder().GroupOrder(req, OrderTypeInfo.S));
            Reload();
        }

        private void FutureTopUp_Click(object sender, RoutedEventArgs e)
        {
            var record = RecordList.SelectedItem as FSArbitraging;
            if (record == null)
                return;
            var req = OrderTemplate(record);
            // Sells to open the lots still missing, OrderQty minus FutureQty, on the contract
            // found by exchange id plus code; an unknown contract adds no line.
            AddLine(req, QuotationCenter.QuotCenter.GetSymbol(record.FutureExchId + record.FutureStkId), 'S', record.OrderQty - record.FutureQty, 'O');
            Place(() => new BasketOrder().GroupOrder(req, OrderTypeInfo.F));
            Reload();
        }

        #endregion

        #region 委托

        private static OrderProxyInfo Group(object sender)
        {
            // The clicked button's DataContext is the order group of its row in OrderPanel.
            return (OrderProxyInfo)((FrameworkElement)sender).DataContext;
        }

        private void Fill_Click(object sender, RoutedEventArgs e)
        {
            // Filling goes through Place, so an error is shown as a message.
            Place(() => Group(sender).FillOrder());
        }

        private void Withdraw_Click(object sender, RoutedEventArgs e)
        {
            Group(sender).WithdrawOrder();
        }

        private void AutoFill_Click(object sender, RoutedEventArgs e)
        {
            int seconds;
            // Auto fill needs a positive whole number of seconds before the group is told to
            // start.
            if (!int.TryParse(AutoFillSecondsBox.Text, out seconds) || seconds <= 0)
            {
                MessageBox.Show("请填写自动补单时限（秒）", "提示");
                return;
            }
            Group(sender).AutoFill(seconds);
        }

        private void StopAutoFill_Click(object sender, RoutedEventArgs e)
        {
            Group(sender).StopAutoFill();
        }

        private void AutoFillSetting_Click(object sender, RoutedEventArgs e)
        {
            // A static call on OrderProxyInfo that does not depend on which group's button was
            // clicked.
            OrderProxyInfo.AutoFillSetting(this);
        }

        #endregion
    }
}
