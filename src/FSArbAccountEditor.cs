/*
 * Editable holder for one FSArbAccount's stock account, future account and sequence number,
 * raising PropertyChanged on each set so bound editors refresh. Commit hands the editor to
 * FSArbAccount.AddOrUpdate and returns that tuple unchanged.
 */
using System;
using Cubic.Account;
using System.ComponentModel;

namespace FSArbitragingWindow
{
    public class FSArbAccountEditor : INotifyPropertyChanged
    {
        private SAccountInfo sAccount;

        public SAccountInfo SAccount
        {
            get { return sAccount; }
            set 
            {
                sAccount = value;
                this.OnPropertyChanged("SAccount");
            }
        }

        private FAccountInfo fAccount;
        public FAccountInfo FAccount
        {
            get { return fAccount; }
            set 
            {
                fAccount = value;
                this.OnPropertyChanged("FAccount");
            }
        }

        private int _SequenceNo;
        public int SequenceNo
        {
            get { return _SequenceNo; }
            set
            {
                _SequenceNo = value;
                this.OnPropertyChanged("SequenceNo");
            }
        }

        /// <summary>
        /// Set only by the copying constructor; the parameterless constructor leaves it null.
        /// </summary>
        internal readonly FSArbAccount ArbAccount;

        internal FSArbAccountEditor()
        { }

        /// <summary>
        /// Copies the values out of arbAccount, so reassigning these properties does not change
        /// arbAccount before Commit.
        /// </summary>
        internal FSArbAccountEditor(FSArbAccount arbAccount)
        {
            this.ArbAccount = arbAccount;
            this.FAccount = arbAccount.FAccount;
            this.SAccount = arbAccount.SAccount;
            this.SequenceNo = arbAccount.SequenceNo;
        }

        /// <summary>
        /// 添加或者更新配置记录
        /// </summary>
        internal Tuple<bool, FSArbAccount, string> Commit()
        {
            return FSArbAccount.AddOrUpdate(this);
        }

        #region INotifyPropertyChanged 成员

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyname)
        {
            // The event is null while nobody has subscribed, hence the check.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyname));
            }
        }

        #endregion
    }
}
