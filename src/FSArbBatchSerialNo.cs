/*
 * Pairs an arbitrage number with one batch serial number, raising a change notification on every
 * set so bound views update.
 */
namespace FSArbitragingWindow
{
   public class FSArbBatchSerialNo:CRootGUI.Common.NotifyObjectBase
    {
        private int arbitragingNo;
        public int ArbitragingNo
        {
            get { return arbitragingNo; }
            set { arbitragingNo = value; OnPropertyChanged(() => ArbitragingNo); }
        }

        private long batchSerialNo;
        public long BatchSerialNo
        {
            get { return batchSerialNo; }
            set { batchSerialNo = value; OnPropertyChanged(() => BatchSerialNo); }
        }
    }
}
