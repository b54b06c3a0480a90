/*
 * Loads arbitrage records, their stock holdings, future holdings and batch serial numbers from one
 * query reply into static observable collections shared by the window. It also rebuilds
 * order-proxy groups from that same cached reply. The static constructor creates the collections
 * and runs the query once, so the first use of the type triggers a blocking request.
 * GetGroupProxyData only reads the reply stored by GetArbitraging and never queries itself, so its
 * result reflects the last reply received.
 */
using System;
using System.Linq;
using FSArbitragingWindow;
using FSArbMessages;
using CRootGUI.Common.Helpers;
using System.Collections.ObjectModel;
using Cubic.Trade;
using Cubic.Business;
using ClientPlatformInterfaceBase;
namespace FSArbitragingWindow
{
    public class DataManager
    {
        /// <summary>
        /// Last reply kept for GetGroupProxyData, so both methods work from the same snapshot. A
        /// request that throws leaves the previous reply here. A reply of another type becomes null
        /// through the as cast, and both methods then do nothing.
        /// </summary>
        private static QRYFSArbInfoANS ans = null;

        /// <summary>
        /// Arbitrage records that passed the account and date filter in GetArbitraging; each one
        /// carries its own filtered copy of the holdings.
        /// </summary>
        public static ObservableCollection<FSArbitraging> ArbitragingList { get; set; }

        public static ObservableCollection<FSArbStockHolding> ArbStockHolding { get; set; }

        public static ObservableCollection<FSArbFutureHolding> ArbFutureHolding { get; set; }

        public static ObservableCollection<FSArbBatchSerialNo> BatchSerialNo { get; set; }

        public DataManager()
        {
        }
        /// <summary>
        /// Runs once before the type is first used. The collections are created before
        /// GetArbitraging because that method fills them.
        /// </summary>
        static DataManager()
        {
            ArbitragingList = new ObservableCollection<FSArbitraging>();
            ArbStockHolding = new ObservableCollection<FSArbStockHolding>();
            ArbFutureHolding = new ObservableCollection<FSArbFutureHolding>();
            BatchSerialNo = new ObservableCollection<FSArbBatchSerialNo>();
            GetArbitraging();
        }

        /// <summary>
        /// Queries the server and refreshes the shared collections. Holdings and batch numbers are
        /// loaded before the arbitrage records because each record copies the holdings with its
        /// ArbitrageNo at that moment. Records built by an earlier call keep their older copies.
        /// </summary>
        internal static void GetArbitraging()
        {
            try
            {
                // Blocks the calling thread until a reply arrives or the timeout of 15000 given to
                // the request center runs out.
                ans = Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(new QRYFSArbInfoREQ(), new Cubic.Connection.Timeout(15000)) as QRYFSArbInfoANS;
            }
            catch (Exception ex)
            {
                // On failure the error is logged and shown, and the method returns before any
                // collection is touched, so the previously loaded data stays visible.
                GlobalInfo.PlatformProxy.LogErrMsg(ex, "获取期现套利列表异常：{0}", new object[] { ex.ToString() });
                System.Windows.MessageBox.Show("获取期现套利列表异常", "提示");
                return;
            }
            if (ans != null)
            {
                if (ans.FSArbStockHoldingInfosGroup != null)
                {
                    // Each group replaces its collection only when the group is present. A null
                    // group keeps what an earlier call loaded, and those older holdings are then
                    // the ones copied into the records below.
                    ArbStockHolding.Clear();
                    foreach (var info in ans.FSArbStockHoldingInfosGroup)
                    {
                        ArbStockHolding.Add(new FSArbStockHolding()
                        {
                            ArbitrageNo = info.ArbitrageNo,
                            ExchId = info.ExchID,
                            StkId = info.StkID,
                            BuyAmt = info.BuyAmt,
                            BuyQty = info.BuyQty,
                            CostPrice = info.CostPrice,
                            CurrentQty = info.CurrentQty,
                            LastKnockTime = info.LastKnockTime,
                            RealizedIncome = info.RealizedIncome,
                            ReplaceCash = info.ReplaceCash,
                            SellAmt = info.SellAmt,
                            SellQty = info.SellQty,
                            ShouldQty = info.ShouldQty,
                            StockInternalAcctId = info.StockInternalAcctId,
                            TodayBuyAmt = info.TodayBuyAmt,
                            TodayBuyQty = info.TodayBuyQty,
                            TodaySellAmt = info.TodaySellAmt,
                            TodaySellQty = info.TodaySellQty,
                            TotalBuyFee = info.TotalBuyFee,
                            TotalSellFee = info.TotalSellFee
                        });
                    }
                }
                if (ans.FSArbFutureHoldingInfosGroup != null)
                {
                    ArbFutureHolding.Clear();
                    foreach (var info in ans.FSArbFutureHoldingInfosGroup)
                    {
                        ArbFutureHolding.Add(new FSArbFutureHolding()
                        {
                            ArbitrageNo = info.ArbitrageNo,
                            ExchId = info.ExchID,
                            StkId = info.StkID,
                            OpenAmt = info.OpenAmt,
                            OpenQty = info.OpenQty,
                            BSType = info.BSType,
                            FutureCostPrice = info.FutureCostPrice,
                            CurrentQty = info.CurrentQty,
                            LastKnockTime = info.LastKnockTime,
                            RealizedIncome = info.RealizedIncome,
                            SellAmt = info.CloseAmt,
                            CloseQty = info.CloseQty,
                            FutureInternalAcctId = info.FutureInternalAcctId,
                            TodayOpenAmt = info.TodayOpenAmt,
                            TodayOpenQty = info.TodayOpenQty,
                            TodayCloseAmt = info.TodayCloseAmt,
                            TodayCloseQty = info.TodayCloseQty,
                            TotalOpenFee = info.TotalOpenFee,
                            TotalCloseFee = info.TotalCloseFee
                        });
                    }
                }
                if (ans.FSArbBatchSerialNoGroupGroup != null)
                {
                    BatchSerialNo.Clear();
                    foreach (var info in ans.FSArbBatchSerialNoGroupGroup)
                    {
                        BatchSerialNo.Add(new FSArbBatchSerialNo()
                        {
                            ArbitragingNo = info.ArbitrageNo,
                            BatchSerialNo = info.BatchSerialNo
                        });
                    }
                }
                // Records are appended to ArbitragingList without a Clear here, unlike the three
                // collections above.
                if (ans.FSArbitragingInfosGroup != null)
                {
                    foreach (var item in ans.FSArbitragingInfosGroup)
                    {
                        // Both accounts must be found among the locally known accounts and have
                        // IsLoginCheck set, or the record is skipped. This also ensures sAccount
                        // and fAccount are non-null when their AcctID is read in the initializer.
                        var sAccount = Cubic.Account.AccountCenter.Instance.AccountInfos.FirstOrDefault(p => p.InternalAcctId == item.StockInternalAcctId);
                        var fAccount = Cubic.Account.AccountCenter.Instance.AccountInfos.FirstOrDefault(p => p.InternalAcctId == item.FutureInternalAcctId);
                        if (sAccount != null && sAccount.IsLoginCheck && fAccount != null && fAccount.IsLoginCheck)
                        {
                            var createTime = DateTimeHelper.ToDateTime(item.CreateTime);
                            // Keeps every record created on today's local date, plus earlier
                            // records whose status is nonzero. For example, a record created
                            // yesterday with status 0 is dropped, one created yesterday with
                            // status 2 is kept, and one created today is kept whatever its status.
                            if (createTime.Date == DateTime.Now.Date || item.ArbitrageStatus != 0)
                            {
                                // Times of zero or below become null instead of being converted.
                                // Each holding collection is a new collection filtered by
                                // ArbitrageNo, so later Clear or Add on ArbStockHolding or
                                // ArbFutureHolding does not reach this record, though the holding
                                // objects themselves are shared.
                                ArbitragingList.Add(
                                 new FSArbitraging()
                                 {
                                     IsChecked = false,
                                     ArbitrageNo = item.ArbitrageNo,
                                     ArbitrageType = item.ArbitrageType,
                                     ArbitrageStatus = item.ArbitrageStatus,
                                     BasketId = item.BasketId,
                                     BasketName = item.BasketName,
                                     CloseBeginTime = item.CloseBeginTime <= 0 ? null : (DateTime?)DateTimeHelper.ToDateTime(item.CloseBeginTime),
                                     ConvertQty = item.convertQty,
                                     CreateTime = item.CreateTime <= 0 ? null : (DateTime?)DateTimeHelper.ToDateTime(item.CreateTime),
                                     ExchId = item.ExchID,
                                     ExpectedAnnualIncomeRate = item.ExpectedAnnualIncomeRate,
                                     ExpectedIncome = item.ExpectedIncome,
                                     FutureExchId = item.FutureExchID,
                                     FactAnnualIncomeRate = item.FactAnnualIncomeRate,
                                     FactBuyAmt = item.FactBuyAmt,
                                     FactSellAmt = item.FactSellAmt,
                                     FactCloseAmt = item.FactCloseAmt,
                                     FactCost = item.FactCost,
                                     FactFutureCloseFee = item.FactFutureCloseFee,
                                     FactFutureOpenFee = item.FactFutureOpenFee,
                                     FactIncome = item.FactIncome,
                                     FactOpenAmt = item.FactOpenAmt,
                                     FactReplaceCash = item.FactReplaceCash,
                                     FactStkBuyFee = item.FactStkBuyFee,
                                     FactStkSellFee = item.FactStkSellFee,
                                     FactTotalFee = item.FactTotalFee,
                                     FutCloseStatus = item.FutCloseStatus,
                                     FutOpenStatus = item.FutOpenStatus,
                                     FutureInternalAcctId = item.FutureInternalAcctId,
                                     FutureStkId = item.FutureStkID,
                                     OrderQty = item.OrderQty,
                                     StkBuyStatus = item.StkBuyStatus,
                                     StkSellStatus = item.StkSellStatus,
                                     StockInternalAcctId = item.StockInternalAcctId,
                                     StockAcctId = sAccount.AcctID,
                                     FutureAcctId = fAccount.AcctID,
                                     StockHolding = new ObservableCollection<FSArbStockHolding>(ArbStockHolding.Where(p => p.ArbitrageNo == item.ArbitrageNo)),
                                     FutureHolding = new ObservableCollection<FSArbFutureHolding>(ArbFutureHolding.Where(p => p.ArbitrageNo == item.ArbitrageNo))
                                 });
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds order-proxy groups from the cached reply, one ArbitragingOrderProxyInfo per batch
        /// serial number linked to an arbitrage record. No account or date filter is applied here,
        /// so records left out of ArbitragingList still get entries. Returns an empty collection
        /// when there is no reply or no record group.
        /// </summary>
        internal static ObservableCollection<OrderProxyInfo> GetGroupProxyData()
        {
            var items = new ObservableCollection<OrderProxyInfo>();
            if (ans != null && ans.FSArbitragingInfosGroup != null)
            {
                foreach (var item in ans.FSArbitragingInfosGroup)
                {
                    // The try wraps one record, so an error is logged and the loop moves on to the
                    // next record. Entries already added for the failing record stay in the
                    // result.
                    try
                    {
                        // If the batch group is null, this throws, and the catch below logs it and
                        // skips the record.
                        var batchSerialNos = from p in ans.FSArbBatchSerialNoGroupGroup
                                             where p.ArbitrageNo == item.ArbitrageNo
                                             select p.BatchSerialNo;
                        if (batchSerialNos != null)
                        {
                            // The query is deferred, so the matching against the batch group, and
                            // any exception it raises, happens here while enumerating.
                            foreach (var batchSerialNo in batchSerialNos)
                            {
                                // Each batch serial number gets its own manager, reloaded from
                                // that number before it is wrapped in an entry.
                                var batchOrderProxyMgr = new BatchOrderProxyMgr();
                                batchOrderProxyMgr.ReloadInit(batchSerialNo);
                                if (batchOrderProxyMgr != null)
                                {
                                    // An existing group whose ArbitragingNo matches receives the
                                    // new entry; otherwise a new group is created holding just
                                    // this entry.
                                    var orderInfo = items.FirstOrDefault(p => p.ArbitragingNo == item.ArbitrageNo);
                                    if (orderInfo != null)
                                    {
                                        //已有，合并其他符合条件的批量委托单
                                        orderInfo.OrderInfo.Add(new ArbitragingOrderProxyInfo(batchOrderProxyMgr, item.BasketName, item.ArbitrageNo,
                                            item.ArbitrageStatus, batchSerialNo));
                                    }
                                    else
                                    {
                                        var newOrderInfo = new OrderProxyInfo();
                                        newOrderInfo.OrderInfo.Add(new ArbitragingOrderProxyInfo(batchOrderProxyMgr, item.BasketName, item.ArbitrageNo,
                                            item.ArbitrageStatus, batchSerialNo));
                                        items.Add(newOrderInfo);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        GlobalInfo.PlatformProxy.LogErrMsg(ex, "获取期现套利批次异常：{0}", new object[] { ex.ToString() });
                    }
                }
            }
            return items;
        }
    }
}
