/*
 * Shows the futures/stock account pairs from FSArbAccount.Accounts in PairList, one
 * FSArbAccountRow each, followed by a single row in Add mode with a blank editor. Row buttons find
 * their row through the clicked element's DataContext, then switch its Mode or commit its editor.
 * While the window is loaded, the rows follow FSArbAccount.AccountChanged: added pairs go in ahead
 * of the Add row and removed pairs are dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using CRootGUI.Common;
using Cubic.Account;
using Cubic.Wizard;

namespace FSArbitragingWindow
{
    /// <summary>
    /// The futures/stock account pairs: one row a pair, and a last row that adds one.
    /// </summary>
    public partial class FSArbAccountWindow : WindowBase
    {
        /// <summary>
        /// The Add row must stay last, because added pairs are inserted at Count - 1.
        /// </summary>
        private readonly ObservableCollection<FSArbAccountRow> rows = new ObservableCollection<FSArbAccountRow>();

        public FSArbAccountWindow()
        {
            // These lists are set once and raise no change notification, so they hold only the
            // accounts known when the window opens.
            FutureAccounts = AccountCenter.Instance.AccountInfos.OfType<FAccountInfo>().ToList();
            StockAccounts = AccountCenter.Instance.AccountInfos.OfType<SAccountInfo>().ToList();
            InitializeComponent();
            foreach (FSArbAccount account in FSArbAccount.Accounts)
            {
                rows.Add(new FSArbAccountRow() { Account = account });
            }
            rows.Add(new FSArbAccountRow() { Editor = new FSArbAccountEditor(), Mode = OperateMode.Add });
            PairList.ItemsSource = rows;
            FSArbAccount.AccountChanged += FSArbAccount_AccountChanged;
            // Unsubscribing on Unloaded keeps the static event from holding on to a closed window.
            Unloaded += (s, e) => FSArbAccount.AccountChanged -= FSArbAccount_AccountChanged;
        }

        public List<FAccountInfo> FutureAccounts { get; private set; }

        public List<SAccountInfo> StockAccounts { get; private set; }

        private void FSArbAccount_AccountChanged(object sender, AccountChangedEventArgs e)
        {
            // Change types other than 'A' and 'D' are ignored. If no row matches a removed pair,
            // FirstOrDefault gives null and Remove(null) changes nothing.
            if (e.ChangedType == 'A')
            {
                rows.Insert(rows.Count - 1, new FSArbAccountRow() { Account = e.Account });
            }
            else if (e.ChangedType == 'D')
            {
                rows.Remove(rows.FirstOrDefault(p => p.Account == e.Account));
            }
        }

        private static FSArbAccountRow Row(object sender)
        {
            // Each button in a row template has that row as its DataContext.
            return (FSArbAccountRow)((FrameworkElement)sender).DataContext;
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            FSArbAccountRow row = Row(sender);
            row.Editor = row.Account.GetEditor();
            row.Mode = OperateMode.Update;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Only the mode is reset. The editor is left in place, and a later Edit replaces it.
            Row(sender).Mode = OperateMode.Normal;
        }

        private void Commit_Click(object sender, RoutedEventArgs e)
        {
            FSArbAccountRow row = Row(sender);
            if (row.Editor.FAccount == null || row.Editor.SAccount == null)
            {
                MessageBox.Show("请选择期货账号和现货账号", "提示");
                return;
            }
            // The message is shown whether or not the commit succeeds. On failure the row keeps
            // its mode and editor so the input can be corrected.
            Tuple<bool, FSArbAccount, string> result = row.Editor.Commit();
            MessageBox.Show(result.Item3, "提示");
            if (result.Item1)
            {
                if (row.Mode == OperateMode.Add)
                    row.Editor = new FSArbAccountEditor();
                else
                    row.Mode = OperateMode.Normal;
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // The row itself is removed only by the 'D' branch of the AccountChanged handler.
            MessageBox.Show(Row(sender).Account.Remove() ? "删除成功！" : "删除失败！", "提示");
        }
    }

    /// <summary>
    /// One row of the account pairs window: the pair, its editor and the cell's mode.
    /// </summary>
    public class FSArbAccountRow : NotifyObjectBase
    {
        /// <summary>
        /// This is null for the Add row, and its setter raises no PropertyChanged.
        /// </summary>
        public FSArbAccount Account { get; set; }

        private FSArbAccountEditor editor;
        public FSArbAccountEditor Editor
        {
            get { return editor; }
            set
            {
                editor = value;
                // Notifying here lets the row's cell swap between its view and its editor.
                OnPropertyChanged(() => Editor);
            }
        }

        private OperateMode mode;
        public OperateMode Mode
        {
            get { return mode; }
            set
            {
                mode = value;
                OnPropertyChanged(() => Mode);
            }
        }
    }
}
