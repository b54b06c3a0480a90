// Stand-in for the futures-spot arbitrage server behind the platform's request center. The real
// server is not available. This one keeps account pairs, arbitrage records with their holdings and
// batch numbers, and each batch's orders, in memory, and answers from what was sent to it.
using System;
using System.Collections.Generic;
using System.Linq;
using Cubic.Account;
using Cubic.Quotation;
using Cubic.Trade;
using CRootGUI.Common.Helpers;
using Protocol;

namespace FSArbMessages
{
    public class FSArbServer
    {
        public static readonly FSArbServer Instance = new FSArbServer();

        /// <summary>One order line of a batch and the orders sent for it.</summary>
        public class OrderLine
        {
            public int ArbitrageNo;
            public long BatchSerialNo;
            public long InternalAcctId;
            public string RegID;
            public char ExchID;
            public string StkID;
            public char BSType;
            public char OCFlag;
            public long OrigQty;
            public long KnockQty;
            public double KnockAmt;
            public long LiveQty;
            public readonly List<OrderRecord> Records = new List<OrderRecord>();
        }

        private readonly object sync = new object();
        private readonly List<QRYFSArbAccountANS.QueryFSArbAccount.QueryFSArbAccountItem> pairs = new List<QRYFSArbAccountANS.QueryFSArbAccount.QueryFSArbAccountItem>();
        private readonly List<FSArbitragingInfo> records = new List<FSArbitragingInfo>();
        private readonly List<FSArbStockHoldingInfo> stockHoldings = new List<FSArbStockHoldingInfo>();
        private readonly List<FSArbFutureHoldingInfo> futureHoldings = new List<FSArbFutureHoldingInfo>();
        private readonly List<FSArbBatchSerialNoInfo> batchNos = new List<FSArbBatchSerialNoInfo>();
        private readonly Dictionary<long, List<OrderLine>> batches = new Dictionary<long, List<OrderLine>>();
        private readonly List<Tuple<OrderLine, OrderRecord>> reports = new List<Tuple<OrderLine, OrderRecord>>();
        private int lastArbitrageNo;
        private long lastBatchSerialNo, lastSerialNo;

        /// <summary>Raised for each order record: sent, refused, withdrawn or filled.</summary>
        public event Action<OrderLine, OrderRecord> RecordReported;

        public DMP.IMessage Handle(DMP.IMessage message)
        {
            DMP.IMessage answer;
            lock (sync)
                answer = HandleLocked(message);
            Flush();
            return answer;
        }

        private DMP.IMessage HandleLocked(DMP.IMessage message)
        {
            if (message is QRYFSArbAccountREQ)
            {
                var ans = new QRYFSArbAccountANS { ErrorMessage = Success() };
                ans.QueryFSArbAccountGroup.Items.AddRange(pairs);
                return ans;
            }
            if (message is SETFSArbAccountREQ)
                return SetAccounts((SETFSArbAccountREQ)message);
            if (message is QRYFSArbInfoREQ)
            {
                var ans = new QRYFSArbInfoANS();
                ans.FSArbitragingInfosGroup.Items.AddRange(records);
                ans.FSArbStockHoldingInfosGroup.Items.AddRange(stockHoldings);
                ans.FSArbFutureHoldingInfosGroup.Items.AddRange(futureHoldings);
                ans.FSArbBatchSerialNoGroupGroup.Items.AddRange(batchNos);
                return ans;
            }
            if (message is FSArbTRDOrderREQ)
                return Order((FSArbTRDOrderREQ)message);
            throw new NotSupportedException("未知请求：" + message.GetType().Name);
        }

        private static ErrorMessage Success()
        {
            return new ErrorMessage { ErrCode = ErrorMessages.SUCCESS };
        }

        private SETFSArbAccountANS SetAccounts(SETFSArbAccountREQ request)
        {
            foreach (var item in request.FSArbAccountGroup)
            {
                var pair = pairs.FirstOrDefault(p => p.FutureInternalAcctId == item.FutureInternalAcctId && p.StockInternalAcctId == item.StockInternalAcctId);
                if (item.UpdateFlag == '0' && pair != null)
                    return new SETFSArbAccountANS { ErrorMessage = new ErrorMessage { ErrCode = 1, ErrMsg = "该期现账号对已存在" } };
                if (item.UpdateFlag != '0' && pair == null)
                    return new SETFSArbAccountANS { ErrorMessage = new ErrorMessage { ErrCode = 2, ErrMsg = "该期现账号对不存在" } };
                if (item.UpdateFlag == '0')
                {
                    pairs.Add(new QRYFSArbAccountANS.QueryFSArbAccount.QueryFSArbAccountItem
                    {
                        FutureInternalAcctId = item.FutureInternalAcctId,
                        StockInternalAcctId = item.StockInternalAcctId,
                        SequenceNo = pairs.Count == 0 ? 1 : pairs.Max(p => p.SequenceNo) + 1
                    });
                }
                else if (item.UpdateFlag == '1')
                {
                    pairs.Remove(pair);
                }
            }
            return new SETFSArbAccountANS { ErrorMessage = Success() };
        }

        private FSArbTRDTradeOrderANS Order(FSArbTRDOrderREQ request)
        {
            FSArbitragingInfo record = records.FirstOrDefault(r => r.ArbitrageNo == request.ArbitrageNo);
            if (request.ArbitrageNo > 0 && record == null)
                return new FSArbTRDTradeOrderANS { ErrorMessage = new ErrorMessage { ErrCode = 3, ErrMsg = "套利编号不存在" } };
            // Only the batch that creates the record sets its futures and stock targets.
            bool creates = record == null;
            if (record == null)
            {
                record = new FSArbitragingInfo
                {
                    ArbitrageNo = ++lastArbitrageNo,
                    ArbitrageStatus = request.ArbitrageStatus,
                    BasketId = request.BasketId,
                    BasketName = request.BasketName,
                    CreateTime = DateTimeHelper.ToLong(DateTime.Now),
                    FutureExchID = request.FutureExchID,
                    FutureStkID = request.FutureStkID,
                    FutureInternalAcctId = request.FutureInternalAcctId,
                    StockInternalAcctId = request.StockInternalAcctId,
                };
                records.Add(record);
            }
            else if (request.ArbitrageStatus > record.ArbitrageStatus)
            {
                // A higher status sent is the client's close start.
                record.ArbitrageStatus = request.ArbitrageStatus;
                record.CloseBeginTime = DateTimeHelper.ToLong(DateTime.Now);
            }
            long batchSerialNo = request.BatchSerialNo > 0 ? request.BatchSerialNo : ++lastBatchSerialNo;
            if (!batches.ContainsKey(batchSerialNo))
            {
                batches[batchSerialNo] = new List<OrderLine>();
                batchNos.Add(new FSArbBatchSerialNoInfo { ArbitrageNo = record.ArbitrageNo, BatchSerialNo = batchSerialNo });
            }
            var ans = new FSArbTRDTradeOrderANS { ErrorMessage = Success(), ArbitrageNo = record.ArbitrageNo, BatchSerialNo = batchSerialNo };
            foreach (var detail in request.FSArbOrderDetailsGroup)
            {
                bool future = detail.OCFlag == 'O' || detail.OCFlag == 'C';
                var line = new OrderLine
                {
                    ArbitrageNo = record.ArbitrageNo,
                    BatchSerialNo = batchSerialNo,
                    InternalAcctId = future ? request.FutureInternalAcctId : request.StockInternalAcctId,
                    RegID = detail.RegID,
                    ExchID = detail.ExchID,
                    StkID = detail.StkID,
                    BSType = detail.BSType,
                    OCFlag = detail.OCFlag,
                    OrigQty = detail.OrderQty,
                };
                batches[batchSerialNo].Add(line);
                if (creates && future && line.OCFlag == 'O')
                    record.OrderQty += line.OrigQty;
                if (creates && !future && line.BSType == 'B')
                    StockHolding(line).ShouldQty += line.OrigQty;
                OrderANSDetailItem placed = PlaceLocked(line, line.OrigQty, (double)detail.OrderPrice, ' ');
                ans.FSArbTradeOrderANSDetailsGroup.Items.Add(new FSArbTRDTradeOrderANS.FSArbTradeOrderANSDetails.FSArbTradeOrderANSDetailsItem
                {
                    SerialNo = placed.SerialNo,
                    InternalAcctId = line.InternalAcctId,
                    RegID = line.RegID,
                    ExchID = line.ExchID,
                    StkID = line.StkID,
                    BSType = line.BSType,
                    OrderQty = line.OrigQty,
                    OrderPrice = placed.OrderPrice,
                    OrderTime = DateTimeHelper.ToLong(placed.OrderTime),
                    ErrCode = placed.ErrCode,
                });
                if (placed.ErrCode == 0)
                    ans.SuccessCount++;
                else
                    ans.FailCount++;
            }
            return ans;
        }

        private FSArbStockHoldingInfo StockHolding(OrderLine line)
        {
            var holding = stockHoldings.FirstOrDefault(h => h.ArbitrageNo == line.ArbitrageNo && h.ExchID == line.ExchID && h.StkID == line.StkID);
            if (holding == null)
            {
                holding = new FSArbStockHoldingInfo { ArbitrageNo = line.ArbitrageNo, StockInternalAcctId = line.InternalAcctId, ExchID = line.ExchID, StkID = line.StkID };
                stockHoldings.Add(holding);
            }
            return holding;
        }

        private FSArbFutureHoldingInfo FutureHolding(OrderLine line)
        {
            var holding = futureHoldings.FirstOrDefault(h => h.ArbitrageNo == line.ArbitrageNo && h.ExchID == line.ExchID && h.StkID == line.StkID);
            if (holding == null)
            {
                holding = new FSArbFutureHoldingInfo { ArbitrageNo = line.ArbitrageNo, FutureInternalAcctId = line.InternalAcctId, ExchID = line.ExchID, StkID = line.StkID, BSType = line.BSType };
                futureHoldings.Add(holding);
            }
            return holding;
        }

        /// <summary>The lines of a batch, or null.</summary>
        public List<OrderLine> GetBatch(long batchSerialNo)
        {
            lock (sync)
            {
                List<OrderLine> lines;
                return batches.TryGetValue(batchSerialNo, out lines) ? lines.ToList() : null;
            }
        }

        /// <summary>Sends an order for qty of a line; refused when nothing is left to place or an order is live.</summary>
        public OrderANSDetailItem Place(OrderLine line, long qty, double price, char mktOrderFlag)
        {
            OrderANSDetailItem detail;
            lock (sync)
                detail = PlaceLocked(line, qty, price, mktOrderFlag);
            Flush();
            return detail;
        }

        private OrderANSDetailItem PlaceLocked(OrderLine line, long qty, double price, char mktOrderFlag)
        {
            bool refused = qty <= 0 || line.LiveQty > 0 || qty > line.OrigQty - line.KnockQty;
            var record = new OrderRecord { OrigSerialNo = ++lastSerialNo, StatusCode = refused ? "NF" : "NS", OrderPrice = price, MktOrderFlag = mktOrderFlag };
            if (!refused)
                line.LiveQty += qty;
            line.Records.Add(record);
            Report(line, record);
            return new OrderANSDetailItem
            {
                SerialNo = record.OrigSerialNo,
                InternalAcctId = line.InternalAcctId,
                RegID = line.RegID,
                ExchID = line.ExchID,
                StkID = line.StkID,
                BSType = line.BSType,
                OrderQty = qty,
                OrderPrice = price,
                OrderTime = DateTime.Now,
                ErrCode = refused ? 1 : 0,
            };
        }

        /// <summary>Withdraws what is live of a line; false when nothing is.</summary>
        public bool Withdraw(OrderLine line)
        {
            lock (sync)
            {
                if (line.LiveQty <= 0)
                    return false;
                line.LiveQty = 0;
                OrderRecord live = line.Records.Last(r => r.StatusCode == "NS");
                var record = new OrderRecord { OrigSerialNo = live.OrigSerialNo, StatusCode = "DS", OrderPrice = live.OrderPrice, MktOrderFlag = live.MktOrderFlag };
                line.Records.Add(record);
                Report(line, record);
            }
            Flush();
            return true;
        }

        /// <summary>
        /// The exchange fills qty of the live order with serial number serialNo at price: the line,
        /// the record's holdings and the account's execution push follow.
        /// </summary>
        public void Knock(long serialNo, long qty, double price)
        {
            OrderLine line;
            OrderRecord record;
            lock (sync)
            {
                line = batches.Values.SelectMany(l => l).First(l => l.Records.Any(r => r.OrigSerialNo == serialNo));
                qty = Math.Min(qty, line.LiveQty);
                SymbolBase symbol = QuotationCenter.QuotCenter.GetSymbol(line.ExchID + line.StkID);
                int times = symbol != null && symbol.ContractTimes > 0 ? symbol.ContractTimes : 1;
                double amount = qty * price * times;
                line.LiveQty -= qty;
                line.KnockQty += qty;
                line.KnockAmt += amount;
                record = new OrderRecord { OrigSerialNo = serialNo, StatusCode = "KN", OrderPrice = price, MktOrderFlag = ' ' };
                line.Records.Add(record);
                Hold(line, qty, price, times);
                Report(line, record);
            }
            Flush();
            // The stock trading execution report; futures lines have none.
            if (line.OCFlag == 'O' || line.OCFlag == 'C')
                return;
            AccountCenter.Instance.Push(new TRDKnockExecutionANS
            {
                InternalAcctId = line.InternalAcctId,
                StkID = line.StkID,
                KnockQty = qty,
                StkOptKnockQty = qty,
                KnockNetAmt = qty * price,
                ArbitrageKnockAmt = qty * price,
                Commission = qty * price * StockTradingFee.GetCustTradingFee(line.ExchID, null, null, line.BSType).CommisionRate,
            });
        }

        private void Hold(OrderLine line, long qty, double price, int times)
        {
            double amount = qty * price * times;
            FSArbitragingInfo record = records.First(r => r.ArbitrageNo == line.ArbitrageNo);
            long now = DateTimeHelper.ToLong(DateTime.Now);
            if (line.OCFlag == 'O' || line.OCFlag == 'C')
            {
                FSArbFutureHoldingInfo holding = FutureHolding(line);
                holding.LastKnockTime = now;
                if (line.OCFlag == 'O')
                {
                    holding.FutureCostPrice = (holding.FutureCostPrice * holding.CurrentQty + price * qty) / (holding.CurrentQty + qty);
                    holding.CurrentQty += qty; holding.OpenQty += qty; holding.OpenAmt += amount;
                    holding.TodayOpenQty += qty; holding.TodayOpenAmt += amount; record.FactOpenAmt += amount;
                }
                else
                {
                    double gain = (holding.FutureCostPrice - price) * times * qty;
                    holding.RealizedIncome += holding.BSType == 'S' ? gain : -gain;
                    holding.CurrentQty -= qty; holding.CloseQty += qty; holding.CloseAmt += amount;
                    holding.TodayCloseQty += qty; holding.TodayCloseAmt += amount; record.FactCloseAmt += amount;
                }
            }
            else
            {
                FSArbStockHoldingInfo holding = StockHolding(line);
                holding.LastKnockTime = now;
                if (line.BSType == 'B')
                {
                    holding.CostPrice = (holding.CostPrice * holding.CurrentQty + amount) / (holding.CurrentQty + qty);
                    holding.CurrentQty += qty; holding.BuyQty += qty; holding.BuyAmt += amount;
                    holding.TodayBuyQty += qty; holding.TodayBuyAmt += amount; record.FactBuyAmt += amount;
                }
                else
                {
                    holding.RealizedIncome += amount - holding.CostPrice * qty;
                    holding.CurrentQty -= qty; holding.SellQty += qty; holding.SellAmt += amount;
                    holding.TodaySellQty += qty; holding.TodaySellAmt += amount; record.FactSellAmt += amount;
                }
            }
            Progress(record, line);
        }

        /// <summary>
        /// The record's statuses after a fill: a leg is done (1) once every line of its kind in the
        /// batch that holds the filled line is filled, the record is opened (1) once stock buys and
        /// futures opens are, and from close start (4) on it is 5 when one side's holdings are all
        /// at zero and 6 when both are.
        /// </summary>
        private void Progress(FSArbitragingInfo record, OrderLine filled)
        {
            List<OrderLine> lines = batches.Values.First(l => l.Contains(filled));
            Func<Func<OrderLine, bool>, bool> done = kind => lines.Any(kind) && lines.Where(kind).All(l => l.KnockQty >= l.OrigQty);
            if (done(l => l.OCFlag != 'O' && l.OCFlag != 'C' && l.BSType == 'B'))
                record.StkBuyStatus = 1;
            if (done(l => l.OCFlag != 'O' && l.OCFlag != 'C' && l.BSType == 'S'))
                record.StkSellStatus = 1;
            if (done(l => l.OCFlag == 'O'))
                record.FutOpenStatus = 1;
            if (done(l => l.OCFlag == 'C'))
                record.FutCloseStatus = 1;
            if (record.ArbitrageStatus == 0 && record.StkBuyStatus == 1 && record.FutOpenStatus == 1)
                record.ArbitrageStatus = 1;
            if (record.ArbitrageStatus < 4)
                return;
            bool stockClear = stockHoldings.Where(h => h.ArbitrageNo == record.ArbitrageNo).All(h => h.CurrentQty <= 0);
            bool futureClear = futureHoldings.Where(h => h.ArbitrageNo == record.ArbitrageNo).All(h => h.CurrentQty <= 0);
            if (stockClear && futureClear)
                record.ArbitrageStatus = 6;
            else if (stockClear || futureClear)
                record.ArbitrageStatus = 5;
        }

        /// <summary>
        /// Records are reported after the server's lock is released, so a listener may call back.
        /// </summary>
        private void Report(OrderLine line, OrderRecord record)
        {
            reports.Add(Tuple.Create(line, record));
        }

        private void Flush()
        {
            List<Tuple<OrderLine, OrderRecord>> reported;
            lock (sync)
            {
                reported = reports.ToList();
                reports.Clear();
            }
            var handler = RecordReported;
            foreach (var report in reported)
            {
                if (handler != null)
                    handler(report.Item1, report.Item2);
            }
        }
    }
}
