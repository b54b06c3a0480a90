// Stand-in for the trading client platform's accounts (Cubic.Account). The real platform is not
// available; accounts are data that a caller registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Cubic.Account
{
    public abstract class AccountInfo
    {
        private readonly Dictionary<char, string> regIds = new Dictionary<char, string>();

        public long InternalAcctId { get; set; }
        public string AcctID { get; set; }
        public string AcctName { get; set; }
        public bool IsLoginCheck { get; set; }

        public void SetRegID(char exchId, string regId)
        {
            regIds[exchId] = regId;
        }

        /// <summary>The account's main registration id on an exchange, or null.</summary>
        public string GetMainRegIDByExchID(char exchId)
        {
            string regId;
            return regIds.TryGetValue(exchId, out regId) ? regId : null;
        }

        public override string ToString()
        {
            return AcctID;
        }
    }

    public class FAccountInfo : AccountInfo
    {
    }

    public class SAccountInfo : AccountInfo
    {
    }

    public class AccountRTSEventArgs : EventArgs
    {
        public AccountRTSEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; private set; }
    }

    public class AccountCenter
    {
        public static readonly AccountCenter Instance = new AccountCenter();

        private readonly List<AccountInfo> accounts = new List<AccountInfo>();

        private AccountCenter()
        {
        }

        public IEnumerable<AccountInfo> AccountInfos
        {
            get { lock (accounts) return accounts.ToList(); }
        }

        public event EventHandler<AccountRTSEventArgs> AccountRTSEvent;

        public void Add(AccountInfo account)
        {
            lock (accounts) accounts.Add(account);
        }

        public T GetAccount<T>(long internalAcctId) where T : AccountInfo
        {
            lock (accounts) return accounts.OfType<T>().FirstOrDefault(a => a.InternalAcctId == internalAcctId);
        }

        /// <summary>Pushes a real-time message (an execution report) to the account listeners.</summary>
        public void Push(DMP.IMessage message)
        {
            var handler = AccountRTSEvent;
            if (handler != null)
                handler(this, new AccountRTSEventArgs(message));
        }
    }
}
