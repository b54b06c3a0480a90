/*
 * Checks DataService.GetNeedQty, which sums the quantity of an order line still left to place
 * across batches after orders are sent, partly filled and withdrawn. Send places one batch for
 * accounts 101 and 201 and returns the server's answer. WithdrawAll reloads a batch's orders and
 * cancels every one of them.
 */
using System.Collections.Generic;
using System.Linq;
using Cubic.Trade;
using FSArbMessages;
using Protocol;
using Xunit;

namespace FSArbitragingWindow.Tests
{
    public class NeedQtyTests
    {
        /// <summary>
        /// An arbitrage number of 0 asks for a new one; passing a returned number adds a batch to
        /// that arbitrage, as the test asserts.
        /// </summary>
        private static FSArbTRDTradeOrderANS Send(int arbitrageNo, params FSArbTRDOrderREQ.FSArbOrderDetails.FSArbOrderDetailsItem[] lines)
        {
            var request = new FSArbTRDOrderREQ { ArbitrageNo = arbitrageNo, FutureInternalAcctId = 101, StockInternalAcctId = 201 };
            request.FSArbOrderDetailsGroup.Items.AddRange(lines);
            return (FSArbTRDTradeOrderANS)Cubic.Business.BusinessCenter.RequestCenter.Request(request);
        }

        private static FSArbTRDOrderREQ.FSArbOrderDetails.FSArbOrderDetailsItem Line(char bsType, char exchId, string stkId, long qty, char ocFlag = ' ')
        {
            return new FSArbTRDOrderREQ.FSArbOrderDetails.FSArbOrderDetailsItem { BSType = bsType, ExchID = exchId, StkID = stkId, OrderQty = qty, OrderPrice = 10.0, OCFlag = ocFlag };
        }

        private static void WithdrawAll(long batchSerialNo)
        {
            var proxy = new BatchOrderProxyMgr();
            proxy.ReloadInit(batchSerialNo);
            proxy.WithdrawOrder(proxy.OrderItemInfos);
        }

        [Fact]
        public void GetNeedQty_sums_what_is_left_to_place_over_batches()
        {
            Quotes.Stock('0', "600010", 10);
            var first = Send(0, Line('B', '0', "600010", 1000), Line('S', 'F', "IF2603", 2, 'O'));
            var second = Send(first.ArbitrageNo, Line('B', '0', "600010", 500));
            Assert.Equal(first.ArbitrageNo, second.ArbitrageNo);

            FSArbServer.Instance.Knock(first.FSArbTradeOrderANSDetailsGroup.First().SerialNo, 400, 10);
            var batches = new List<long> { first.BatchSerialNo, second.BatchSerialNo };
            // Live orders are not still to place.
            Assert.Equal(0, DataService.GetNeedQty(batches, "600010", 'B', ' '));

            WithdrawAll(first.BatchSerialNo);
            WithdrawAll(second.BatchSerialNo);

            // 1100 is the first batch's 1000 less the 400 filled, plus the second batch's 500.
            Assert.Equal(1100, DataService.GetNeedQty(batches, "600010", 'B', ' '));
            Assert.Equal(0, DataService.GetNeedQty(batches, "600010", 'S', ' '));
            // The futures line is found with a blank side and the open flag 'O'.
            Assert.Equal(2, DataService.GetNeedQty(batches, "IF2603", ' ', 'O'));
            // A batch the server does not hold is skipped, before or after one it holds.
            Assert.Equal(500, DataService.GetNeedQty(new List<long> { 987654, second.BatchSerialNo, 987655 }, "600010", 'B', ' '));
        }
    }
}
