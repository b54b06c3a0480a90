/*
 * Places arbitrage basket orders: a request's detail lines become a batch order input, the user
 * confirms it in a dialog, and a BatchOrderProxyMgr is built with Order as its send callback.
 * Order copies the lines back into the stored request, sends it to the request center and keeps
 * the answer, arbitrage number, batch serial and status on the instance. GroupOrder then files the
 * resulting proxy in the shared OrderManager list, grouped by arbitrage number. Because Request,
 * Answer and the numbers live in fields, one instance handles one order flow at a time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Protocol;
using Cubic.Account;
using Cubic.Business;
using Cubic.Connection;
using Cubic.GlobalInfo;
using Cubic.Trade;
using Cubic.Wizard;
using FSArbMessages;
using DMP;
using System.Collections.ObjectModel;

namespace FSArbitragingWindow
{
    public class BasketOrder
    {
        /// <summary>
        /// Shared list taken from the OrderManager singleton; adding here adds to the list that
        /// every other user of OrderManager sees.
        /// </summary>
        ObservableCollection<OrderProxyInfo> ProxyInfoItems;
        public BasketOrder()
        {
            ProxyInfoItems = OrderManager.GetInstance().ProxyInfoItems;
        }
        private FSArbTRDOrderREQ Request { get; set; }
        private FSArbTRDTradeOrderANS Answer { get; set; }
        private int ArbitragingNo { get; set; }
        private int ArbitragingStatus { get; set; }
        private string BasketName { get; set; }
        private long BatchSerialNo { get; set; }
        /// <summary>
        /// Returns null when the user cancels the dialog, and a tuple with a null proxy and the
        /// current Answer when req is null. With showDialog false the confirmation is skipped,
        /// which the list overload uses after its own combined dialog.
        /// </summary>
        internal Tuple<OrderProxyInfo, FSArbTRDTradeOrderANS> GroupOrder(FSArbTRDOrderREQ req, OrderTypeInfo t, bool showDialog = true)
        {
            ArbitragingOrderProxyInfo item = null;
            OrderProxyInfo orderProxy = null;
            if (req != null)
            {
                Request = req;
                if (showDialog)
                {
                    var frm = new ConfirmSimpleOrder()
                    {
                        Input = GetOrderInput(req),
                        BasketName = req.BasketName,
                        OrderType = t,
                        ArbitragingNo = req.ArbitrageNo,
                        FutureStkId = req.FutureStkID
                    };
                    frm.ShowDialog(GlobalInfo.MainWindowInstance);
                    if (!frm.IsSuccess)
                    {
                        return null;
                    }
                }
                ArbitragingNo = req.ArbitrageNo;
                // Resets the serial so a fresh batch starts at zero; the proxy manager gets a
                // timeout of 60000 and Order as the callback it sends through.
                BatchSerialNo = 0;
                var proxy = new BatchOrderProxyMgr(GetOrderInput(req).OrderList, OrderMode.AUTOBATCH, (Timeout)60000, null, Order);
                if (!proxy.IsErrorProxy)
                {
                    // Answer is read right after the proxy is built, so it holds whatever Order
                    // last stored on this instance.
                    item = new ArbitragingOrderProxyInfo(proxy, req.BasketName, ArbitragingNo, ArbitragingStatus, (long)(Answer.BatchSerialNo));
                    if (item != null)
                    {
                        // Entries are grouped by arbitrage number: a second order for number 7 is
                        // appended to the existing entry for 7 instead of creating a new one.
                        var instance = ProxyInfoItems.FirstOrDefault(p => p.ArbitragingNo == ArbitragingNo);
                        if (instance != null)
                            instance.OrderInfo.Add(item);
                        else
                        {
                            var o = new OrderProxyInfo();
                            o.OrderInfo.Add(item);
                            ProxyInfoItems.Add(o);
                        }
                        orderProxy = ProxyInfoItems.FirstOrDefault(p => p.ArbitragingNo == ArbitragingNo);
                    }
                }
                else
                {
                    // An error proxy aborts with its message as an exception rather than returning
                    // null, so callers must handle both outcomes.
                    throw new Exception(proxy.ErrorMsg);
                }
            }
            return new Tuple<OrderProxyInfo,FSArbTRDTradeOrderANS>(orderProxy,Answer);
        }

        /// <summary>
        /// Shows one combined confirmation for every request, then places them in list order with
        /// no further dialogs. An empty list returns an empty list without a dialog; cancelling
        /// returns null.
        /// </summary>
        internal List<Tuple<OrderProxyInfo, FSArbTRDTradeOrderANS>> GroupOrder(List<FSArbTRDOrderREQ> req, OrderTypeInfo t)
        {
            var ret = new List<Tuple<OrderProxyInfo, FSArbTRDTradeOrderANS>>();
            if (req.Count > 0)
            {
                var cReq = new List<Tuple<OrderInput, int, string, string>>();
                foreach (var item in req)
                {
                    cReq.Add(new Tuple<OrderInput, int, string, string>(GetOrderInput(item), item.ArbitrageNo, item.BasketName, item.FutureStkID));
                }
                var frm = new ConfirmMultiOrder()
                {
                    Input = cReq,
                    OrderType = t
                };
                frm.ShowDialog(GlobalInfo.MainWindowInstance);
                if (!frm.IsSuccess)
                {
                    return null;
                }
                foreach (var item in req)
                {
                    // Each call reuses this instance's fields, so the entries are built strictly
                    // one after another.
                    ret.Add(GroupOrder(item, t, false));
                }
            }
            return ret;
        }

        /// <summary>
        /// Sends the given batch through the stored Request, so GroupOrder must have set Request
        /// before this runs.
        /// </summary>
        public OrderANS Order(OrderInput input, Timeout timeout)
        {
            var group = new FSArbTRDOrderREQ.FSArbOrderDetails();
            foreach (var item in input.OrderList)
            {
                var orderItem = new FSArbTRDOrderREQ.FSArbOrderDetails.FSArbOrderDetailsItem()
                {
                    BSType = (CharField)item.BSType,
                    RegID = item.RegID,
                    ExchID = (CharField)item.ExchID,
                    StkID = item.StkID,
                    OrderQty = (Int64Field)item.OrderQty,
                    OrderPrice = (DoubleField)(double)item.OrderPrice.Value,
                    OCFlag = (CharField)item.OCFlag,
                    ByPatchSerialNo = (Int64Field)item.ByPatchSerialNo
                };
                group.Items.Add(orderItem);
            }
            // The detail group is replaced, not merged, so the request carries only the lines of
            // this batch.
            Request.FSArbOrderDetailsGroup =group;
            Request.ArbitrageNo = ArbitragingNo;
            // A zero batch serial leaves the request's own value in place; a non-zero one
            // overrides it.
            if (input.BatchSerialNo != 0)
            {
                Request.BatchSerialNo = input.BatchSerialNo;
            }
            var ans = BusinessCenter.RequestCenter.Request(Request, (Timeout)15000) as FSArbTRDTradeOrderANS;
            // No answer of this type (a time-out or another message) is a failure; a null ErrCode
            // is treated as success. Returning null leaves Answer and the other state from any
            // earlier call unchanged.
            if (ans == null || ans.ErrorMessage != null && ans.ErrorMessage.ErrCode != null && ans.ErrorMessage.ErrCode != ErrorMessages.SUCCESS)
            {
                return null;
            }
            else
            {
                // A request sent with no number (zero or less) adopts the one the server returns,
                // e.g. 0 becomes ans.ArbitrageNo; a positive number is kept.
                if (ArbitragingNo <= 0)
                {
                    ArbitragingNo = (int)(ans.ArbitrageNo);
                }
                BatchSerialNo = (long)(ans.BatchSerialNo);
                ArbitragingStatus = (int)Request.ArbitrageStatus;
                BasketName = Request.BasketId;
                Answer = ans;
                var oldANS = new OrderANS()
                {
                    BatchSerialNo = (long)(ans.BatchSerialNo),
                    SuccessCount = (int)ans.SuccessCount,
                    FailCount = (int)ans.FailCount
                };
                oldANS.BatchSerialNo = BatchSerialNo;
                // Each answer detail is copied into the older OrderANS shape, with OrderTime
                // converted to a DateTime.
                foreach (FSArbTRDTradeOrderANS.FSArbTradeOrderANSDetails.FSArbTradeOrderANSDetailsItem item in ans.FSArbTradeOrderANSDetailsGroup)
                {
                    oldANS.OrderANSItems.Add(new OrderANSDetailItem()
                    {
                        BSType = (char)item.BSType,
                        OrderQty = (long)item.OrderQty,
                        StkID = item.StkID,
                        ErrCode = (int)item.ErrCode,
                        InternalAcctId = (long)item.InternalAcctId,
                        OrderPrice = (double)item.OrderPrice,
                        OrderTime = CRootGUI.Common.Helpers.DateTimeHelper.ToDateTime(item.OrderTime),
                        ExchID = (char)item.ExchID,
                        RegID = item.RegID,
                        SerialNo = (long)item.SerialNo
                    });
                }

                return oldANS;
            }
        }

        /// <summary>
        /// Turns the template into a batch order. Each non-zero futures line goes under the futures
        /// account and each non-zero stock line under the stock account.
        /// </summary>
        public OrderInput GetOrderInput(FSArbTRDOrderREQ req)
        {
            // Futures lines are added before stock lines, so futures come first in the order list
            // regardless of their position in the request.
            var input = new OrderInput();
            input.OrderMode = OrderMode.AUTOBATCH;
            // Zero-quantity lines are dropped; a futures line's RegID is the futures account's
            // main registration for that line's exchange.
            foreach (var item in req.FSArbOrderDetailsGroup.Items.Where(p => p.OrderQty != 0 && IsFutureLine(p)).ToList())
            {
                if ((long)item.OrderQty != 0)
                    input.OrderList.Add(new OrderItem()
                    {
                        InternalAcctId = (long)req.FutureInternalAcctId,
                        StkID = (string)item.StkID,
                        BSType = (char)item.BSType,
                        OCFlag = (char)item.OCFlag,
                        ExchID = (char)item.ExchID,
                        OrderPrice = (double)item.OrderPrice,
                        MktOrderFlag = ' ',
                        OrderQty = (long)item.OrderQty,
                        RegID = TradeCenter.TraCenter.GetAcctID((long)req.FutureInternalAcctId).Account.GetMainRegIDByExchID((char)item.ExchID)
                    });
            }
            // Stock lines mirror the futures loop but use the stock account for both the account
            // id and the RegID lookup.
            foreach (var item in req.FSArbOrderDetailsGroup.Items.Where(p => p.OrderQty != 0 && !IsFutureLine(p)).ToList())
            {
                if ((long)item.OrderQty != 0)
                    input.OrderList.Add(new OrderItem()
                    {
                        InternalAcctId = (long)req.StockInternalAcctId,
                        StkID = (string)item.StkID,
                        BSType = (char)item.BSType,
                        OCFlag = (char)item.OCFlag,
                        ExchID = (char)item.ExchID,
                        OrderPrice = (double)item.OrderPrice,
                        MktOrderFlag = ' ',
                        OrderQty = (long)item.OrderQty,
                        RegID = TradeCenter.TraCenter.GetAcctID((long)req.StockInternalAcctId).Account.GetMainRegIDByExchID((char)item.ExchID)
                    });
            }
            // Throws when every line had zero quantity or the request had none, so callers never
            // receive an empty batch.
            if (input.OrderList.Count == 0)
            {
                throw new Exception("此模板没有可下单商品");
            }
            return input;
        }

        /// <summary>
        /// A line is a futures line when its symbol is the index future, as the confirm dialogs
        /// resolve it.
        /// </summary>
        private static bool IsFutureLine(FSArbTRDOrderREQ.FSArbOrderDetails.FSArbOrderDetailsItem item)
        {
            // The quotation key is the exchange char followed by the stock id, e.g. 'X' and "ABC"
            // give "XABC"; a symbol the quotation center does not know counts as a stock line.
            var symbol = BusinessCenter.QuotationCenter.GetSymbol((char)item.ExchID + item.StkID);
            return symbol != null && symbol.SymbolType == Cubic.Quotation.SymbolType.StockIndex;
        }
    }
}
