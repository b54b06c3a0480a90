/*
 * Pairs a display string with a list of FSArbAccount pairs; the constructor starts the list empty
 * rather than null.
 */
using System.Collections.Generic;

namespace FSArbitragingWindow
{
    public class FutureAcctSelectedBase
    {
        public FutureAcctSelectedBase()
        {
            Accounts = new List<FSArbAccount>();
        }
        public string DisPlayContent
        {
            get;
            set;
        }

        public List<FSArbAccount> Accounts
        {
            get;
            set;
        }
    }
}
