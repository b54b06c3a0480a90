/*
 * Stores one basket's counts and amounts in plain auto-properties that raise no change notice.
 * OrderList is an ObservableCollection, so only orders added to or removed from it are announced.
 */
using System.Collections.ObjectModel;
using Cubic.Trade;

namespace FSArbitragingWindow
{
    /// <summary>
    /// One basket's row in the multi-order confirm dialog.
    /// </summary>
    public class DetailInfo
    {
        public int ArbitragingNo { get; set; }

        public string BasketName { get; set; }

        public string FutureStkId { get; set; }

        public int BuyCount { get; set; }

        public double BuyAmt { get; set; }

        public int SellCount { get; set; }

        public double SellAmt { get; set; }

        public int CloseCount { get; set; }

        public double CloseAmt { get; set; }

        public ObservableCollection<StockOrderInfo> OrderList { get; set; }
    }
}
