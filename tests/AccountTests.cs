/*
 * Exercises the pairing of futures and stock accounts held by FSArbAccount against the platform's
 * request center. The static fields register five accounts with AccountCenter before the static
 * constructor sends the server two pairs, so the accounts exist when the pairs arrive. One test
 * checks which server pairs FSArbAccount lists. The other adds, repeats, edits, moves and removes
 * a pair through FSArbAccountEditor, and records the AccountChanged event each step raises.
 */
using System.Collections.Generic;
using System.Linq;
using Cubic.Account;
using FSArbMessages;
using Xunit;

namespace FSArbitragingWindow.Tests
{
    public class AccountTests
    {
        private static readonly FAccountInfo F1 = Account(new FAccountInfo(), 101, "F001");
        private static readonly FAccountInfo F2 = Account(new FAccountInfo(), 102, "F002");
        private static readonly FAccountInfo F0 = Account(new FAccountInfo(), 100, "F000");
        private static readonly SAccountInfo S1 = Account(new SAccountInfo(), 201, "S001");
        private static readonly SAccountInfo S2 = Account(new SAccountInfo(), 202, "S002");

        static AccountTests()
        {
            // The server holds these pairs before FSArbAccount loads them; 999 is no known account.
            SetPair('0', 101, 201);
            SetPair('0', 102, 999);
        }

        /// <summary>
        /// Sets the internal id and the account id, reuses the id as the name, and adds the account
        /// to AccountCenter. The caller's own object is returned, so the tests can compare that
        /// same instance with Assert.Same.
        /// </summary>
        private static T Account<T>(T account, long internalAcctId, string acctId) where T : AccountInfo
        {
            account.InternalAcctId = internalAcctId;
            account.AcctID = acctId;
            account.AcctName = acctId;
            AccountCenter.Instance.Add(account);
            return account;
        }

        private static void SetPair(char updateFlag, long future, long stock)
        {
            var request = new SETFSArbAccountREQ { FSArbAccountGroup = new SETFSArbAccountREQ.FSArbAccount() };
            request.FSArbAccountGroup.Items.Add(new SETFSArbAccountREQ.FSArbAccount.FSArbAccountItem { UpdateFlag = updateFlag, FutureInternalAcctId = future, StockInternalAcctId = stock });
            Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(request);
        }

        [Fact]
        public void Accounts_are_the_server_pairs_of_known_accounts()
        {
            FSArbAccount pair = FSArbAccount.Accounts.Single(a => a.FAccount == F1);
            Assert.Same(S1, pair.SAccount);
            Assert.Equal(1, pair.SequenceNo);
            // The 102–999 pair must not be listed as F2 with no stock account.
            Assert.DoesNotContain(FSArbAccount.Accounts, a => a.FAccount == F2 && a.SAccount == null);
        }

        [Fact]
        public void Pairs_are_added_updated_and_removed_through_the_server()
        {
            var changes = new List<char>();
            System.EventHandler<AccountChangedEventArgs> changed = (s, e) => changes.Add(e.ChangedType);
            FSArbAccount.AccountChanged += changed;
            try
            {
                var added = new FSArbAccountEditor { FAccount = F2, SAccount = S2, SequenceNo = 2 }.Commit();
                Assert.True(added.Item1);
                Assert.Equal("添加成功！", added.Item3);
                Assert.Contains(added.Item2, FSArbAccount.Accounts);

                // Committing the same F2–S2 pair a second time fails, and the final event list
                // shows that it raises no event.
                var twice = new FSArbAccountEditor { FAccount = F2, SAccount = S2 }.Commit();
                Assert.False(twice.Item1);
                Assert.Equal("该期现账号对已存在", twice.Item3);

                FSArbAccountEditor editor = added.Item2.GetEditor();
                editor.SequenceNo = 5;
                var updated = editor.Commit();
                Assert.True(updated.Item1);
                Assert.Equal(5, added.Item2.SequenceNo);

                // A pair whose futures account changes takes its new place among the pairs.
                SetPair('0', 100, 202);
                // F0's internal id, 100, is below F1's 101, and after this change the edited pair
                // is expected first in Accounts.
                editor.FAccount = F0;
                Assert.True(editor.Commit().Item1);
                Assert.Same(added.Item2, FSArbAccount.Accounts.First());

                Assert.True(added.Item2.Remove());
                Assert.DoesNotContain(added.Item2, FSArbAccount.Accounts);
                Assert.False(added.Item2.Remove());
                // A for the add, U for the sequence edit, U for the account change and D for the
                // removal. The failed repeat and the second Remove add nothing.
                Assert.Equal(new[] { 'A', 'U', 'U', 'D' }, changes);
            }
            finally
            {
                // AccountChanged is static, so the handler is detached even when an assertion
                // throws, which keeps it out of later tests.
                FSArbAccount.AccountChanged -= changed;
            }
        }
    }
}
