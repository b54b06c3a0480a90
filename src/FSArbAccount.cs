/*
 * Keeps the process-wide sorted set of futures and stock account pairs and keeps it in step with
 * the server. The static constructor fills the set once from a query, keeping only pairs whose two
 * internal ids both resolve in AccountCenter. AddOrUpdate and Remove send a SETFSArbAccountREQ
 * first and touch the set only when the reply carries no error code. Each local change then raises
 * the static AccountChanged event with 'A', 'U' or 'D', while the instance setters raise
 * PropertyChanged. Readers get copies through Accounts.
 */
using FSArbMessages;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;


namespace FSArbitragingWindow
{
    public class FSArbAccount : INotifyPropertyChanged
    {
        /// <summary>
        /// Orders pairs by futures AcctID, then by stock AcctID, with null first; (F 5, S 9) sorts
        /// after (F 5, S 2) and before (F 7, S 1). Two pairs with equal ids on both sides compare
        /// as 0, so the set holds at most one of them and Remove finds a pair by these ids.
        /// </summary>
        private class FSArbAccountComparer : IComparer<FSArbAccount>
        {
            internal static readonly FSArbAccountComparer Instance = new FSArbAccountComparer();

            private FSArbAccountComparer() { }

            public int Compare(FSArbAccount x, FSArbAccount y)
            {
                if (x == null && y == null) return 0;
                if (x == null) return -1;
                if (y == null) return 1;

                if (x.FAccount.AcctID != y.FAccount.AcctID) return x.FAccount.AcctID.CompareTo(y.FAccount.AcctID);

                return x.SAccount.AcctID.CompareTo(y.SAccount.AcctID);
            }
        }

        /// <summary>
        /// Shared by every instance and ordered by FSArbAccountComparer, so a pair's accounts may
        /// change only while it is out of the set, as AddOrUpdate does.
        /// </summary>
        private static readonly SortedSet<FSArbAccount> MyAccounts;

        /// <summary>
        /// Returns a fresh read-only copy taken under the set's SyncRoot, so a caller's list does
        /// not show later adds or removals.
        /// </summary>
        public static ReadOnlyCollection<FSArbAccount> Accounts
        {
            get
            {
                lock (((System.Collections.ICollection)MyAccounts).SyncRoot)
                    return MyAccounts.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Runs once, on first use of the type. A failing request is logged and leaves the set
        /// empty; a reply item whose futures or stock account is not found is skipped, and an item
        /// with the same two ids as one already added is not added again.
        /// </summary>
        static FSArbAccount()
        {
            MyAccounts = new SortedSet<FSArbAccount>(FSArbAccountComparer.Instance);

            QRYFSArbAccountANS response = null;
            try
            {
                response = Cubic.Business.BusinessCenter.RequestCenter.Request(new QRYFSArbAccountREQ()) as QRYFSArbAccountANS;
            }
            catch (Exception err)
            {
                GlobalInfo.PlatformProxy.LogErrMsg(err, "获取期现套利账号异常：{0}", err.ToString());
            }

            if (response != null && response.QueryFSArbAccountGroup != null)
            {
                foreach (QRYFSArbAccountANS.QueryFSArbAccount.QueryFSArbAccountItem acct in response.QueryFSArbAccountGroup)
                {
                    Cubic.Account.FAccountInfo fAcct = Cubic.Account.AccountCenter.Instance.GetAccount<Cubic.Account.FAccountInfo>(acct.FutureInternalAcctId);
                    Cubic.Account.SAccountInfo sAcct = Cubic.Account.AccountCenter.Instance.GetAccount<Cubic.Account.SAccountInfo>(acct.StockInternalAcctId);

                    if (fAcct != null && sAcct != null)
                    {
                        var obj =
                            new FSArbAccount()
                            {
                                FAccount = fAcct,
                                SAccount = sAcct,
                                SequenceNo = (int)acct.SequenceNo,
                            };
                        MyAccounts.Add(obj);
                    }
                }
            }
        }

        /// <summary>
        /// Adds a new pair when editor.ArbAccount is null, else updates that pair, and returns
        /// (success, pair, message). The server is asked first; the set and AccountChanged change
        /// only after a reply with no ErrorMessage or with ErrCode 0. A null editor fails at once;
        /// editor.FAccount and editor.SAccount are read without checks, and an exception from the
        /// request is not caught here.
        /// </summary>
        internal static Tuple<bool, FSArbAccount, string> AddOrUpdate(FSArbAccountEditor editor)
        {
            string msg = null;
            if (editor == null)
            {
                msg = "修改的对象为空。";
                return new Tuple<bool, FSArbAccount, string>(false, null, msg);
            }

            var request = new SETFSArbAccountREQ();
            request.FSArbAccountGroup = new SETFSArbAccountREQ.FSArbAccount();
            var acct = new SETFSArbAccountREQ.FSArbAccount.FSArbAccountItem();
            // The flag '2' goes with an update and '0' with an add; Remove sends '1'.
            if (editor.ArbAccount != null)
                acct.UpdateFlag = '2';
            else
                acct.UpdateFlag = '0';
            acct.FutureInternalAcctId = editor.FAccount.InternalAcctId;
            acct.StockInternalAcctId = editor.SAccount.InternalAcctId;
            acct.StockAcctName = editor.SAccount.AcctName;
            acct.FutureAcctName = editor.FAccount.AcctName;
            request.FSArbAccountGroup.Items.Add(acct);

            var response = Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(request) as SETFSArbAccountANS;

            if (response != null)
            {
                // A missing ErrorMessage counts as success, as does ErrCode 0.
                if (response.ErrorMessage == null || response.ErrorMessage.ErrCode == 0)
                {
                    FSArbAccount account = null;
                    if (editor.ArbAccount == null)
                    {
                        account = new FSArbAccount();
                        account.SAccount = editor.SAccount;
                        account.FAccount = editor.FAccount;
                        account.SequenceNo = editor.SequenceNo;

                        MyAccounts.Add(account);

                        OnAccountChanged(account, 'A');

                        msg = "添加成功！";
                    }
                    else
                    {
                        account = editor.ArbAccount;
                        // The accounts are the set's sort keys, so the pair leaves the set while
                        // they change and goes back in at its new place.
                        MyAccounts.Remove(account);
                        account.SAccount = editor.SAccount;
                        account.FAccount = editor.FAccount;
                        account.SequenceNo = editor.SequenceNo;
                        MyAccounts.Add(account);

                        OnAccountChanged(account, 'U');

                        msg = "修改成功！";
                    }

                    return new Tuple<bool, FSArbAccount, string>(true, account, msg);
                }
            }

            // Reached on a null reply or a nonzero ErrCode; in the second case the server's ErrMsg
            // becomes the message.
            if (response == null)
                msg = "收到的应答消息为空。";
            else msg = response.ErrorMessage.ErrMsg;

            return new Tuple<bool, FSArbAccount, string>(false, null, msg);
        }

        /// <summary>
        /// The sender passed to handlers is the changed pair itself, and ChangedType is 'A', 'U' or
        /// 'D'.
        /// </summary>
        internal static event EventHandler<AccountChangedEventArgs> AccountChanged;
        private static void OnAccountChanged(FSArbAccount account, Char changedtype)
        {
            if (AccountChanged != null)
                AccountChanged(account, new AccountChangedEventArgs(account, changedtype));

        }
        private Cubic.Account.SAccountInfo sAccount;
        /// <summary>
        /// This setter and the two below raise PropertyChanged on every assignment, even of an
        /// equal value.
        /// </summary>
        public Cubic.Account.SAccountInfo SAccount
        {
            get { return sAccount; }
            set
            {
                sAccount = value;
                OnPropertyChanged("SAccount");
            }
        }
        private Cubic.Account.FAccountInfo fAccount;
        public Cubic.Account.FAccountInfo FAccount
        {
            get { return fAccount; }
            set
            {
                fAccount = value;
                OnPropertyChanged("FAccount");
            }
        }

        private int _SequenceNo;
        public int SequenceNo
        {
            get { return _SequenceNo; }
            set
            {
                _SequenceNo = value;
                OnPropertyChanged("SequenceNo");
            }
        }

        /// <summary>
        /// Private, so pairs come only from the static constructor and AddOrUpdate.
        /// </summary>
        private FSArbAccount()
        {
        }

        /// <summary>
        /// Copies the editor's three values through the setters, so each raises PropertyChanged;
        /// MyAccounts is left as it is.
        /// </summary>
        private void Update(FSArbAccountEditor editor)
        {
            this.SAccount = editor.SAccount;
            this.FAccount = editor.FAccount;
            this.SequenceNo = editor.SequenceNo;
        }

        /// <summary>
        /// Builds a new FSArbAccountEditor on this pair on each call.
        /// </summary>
        internal FSArbAccountEditor GetEditor()
        {
            var result = new FSArbAccountEditor(this);
            return result;
        }

        /// <summary>
        /// Asks the server to delete this pair, sending both internal ids and names with flag '1'.
        /// Only a reply with no error code removes it from MyAccounts and raises 'D'; a null reply
        /// or an error code returns false with no message, and request exceptions are not caught.
        /// </summary>
        internal bool Remove()
        {
            var request = new SETFSArbAccountREQ();
            request.FSArbAccountGroup = new SETFSArbAccountREQ.FSArbAccount();
            var acct = new SETFSArbAccountREQ.FSArbAccount.FSArbAccountItem();
            acct.FutureInternalAcctId = this.FAccount.InternalAcctId;
            acct.StockInternalAcctId = this.SAccount.InternalAcctId;
            acct.FutureAcctName = this.FAccount.AcctName;
            acct.StockAcctName = this.SAccount.AcctName;
            acct.UpdateFlag = '1';
            request.FSArbAccountGroup.Items.Add(acct);
            var response = Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(request) as SETFSArbAccountANS;

            if (response != null)
            {
                if (response.ErrorMessage == null || response.ErrorMessage.ErrCode == 0)
                {
                    MyAccounts.Remove(this);
                    OnAccountChanged(this, 'D');
                    return true;
                }
            }

            return false;
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion
    }

    /// <summary>
    /// Carries the changed pair and its change letter to AccountChanged handlers; both are set once
    /// in the constructor.
    /// </summary>
    class AccountChangedEventArgs : EventArgs
    {
        internal FSArbAccount Account
        {
            get; private set;
        }

        internal Char ChangedType
        {
            get; private set;
        }

        internal AccountChangedEventArgs(FSArbAccount account, Char changedtype)
        {
            this.Account = account;
            this.ChangedType = changedtype;
        }
    }
}
