// Stand-in for the platform's message protocol (DMP, Protocol) and the arbitrage server's messages
// (FSArbMessages). The real ones are not available; this holds only the fields the plug-in uses.
using System;
using System.Collections;
using System.Collections.Generic;

namespace DMP
{
    public interface IMessage
    {
        uint Code { get; }
    }
}

namespace Protocol
{
    public class CharField
    {
        public char Value;
        public static implicit operator CharField(char value) { return new CharField { Value = value }; }
        public static implicit operator char(CharField field) { return field == null ? ' ' : field.Value; }
    }

    public class Int64Field
    {
        public long Value;
        public static implicit operator Int64Field(long value) { return new Int64Field { Value = value }; }
        public static implicit operator long(Int64Field field) { return field == null ? 0 : field.Value; }
    }

    public class DoubleField
    {
        public double Value;
        public static implicit operator DoubleField(double value) { return new DoubleField { Value = value }; }
        public static explicit operator double(DoubleField field) { return field == null ? 0 : field.Value; }
    }

    public static class ErrorMessages
    {
        public const int SUCCESS = 0;
    }

    public class ErrorMessage
    {
        public int? ErrCode;
        public string ErrMsg;
    }

    /// <summary>
    /// A repeating group of a message.
    /// </summary>
    public class MessageGroup<T> : IEnumerable<T>
    {
        public readonly List<T> Items = new List<T>();

        public IEnumerator<T> GetEnumerator() { return Items.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
    }

    /// <summary>
    /// An execution report pushed to an account.
    /// </summary>
    public class TRDKnockExecutionANS : DMP.IMessage
    {
        public uint Code { get { return 40006u; } }
        public long InternalAcctId;
        public string StkID;
        public DoubleField KnockNetAmt;
        public DoubleField Commission;
        public DoubleField TransFee1;
        public DoubleField TransFee2;
        public DoubleField TransFee3;
        public DoubleField TransFee4;
        public DoubleField TransFee5;
        public DoubleField ArbitrageKnockAmt;
        public Int64Field StkOptKnockQty;
        public Int64Field KnockQty;
    }
}

namespace FSArbMessages
{
    using Protocol;

    public class QRYFSArbAccountREQ : DMP.IMessage
    {
        public uint Code { get { return 41001u; } }
    }

    public class QRYFSArbAccountANS : DMP.IMessage
    {
        public uint Code { get { return 41002u; } }
        public ErrorMessage ErrorMessage;
        public QueryFSArbAccount QueryFSArbAccountGroup = new QueryFSArbAccount();

        public class QueryFSArbAccount : MessageGroup<QueryFSArbAccount.QueryFSArbAccountItem>
        {
            public class QueryFSArbAccountItem
            {
                public long FutureInternalAcctId;
                public long StockInternalAcctId;
                public long SequenceNo;
            }
        }
    }

    public class SETFSArbAccountREQ : DMP.IMessage
    {
        public uint Code { get { return 41003u; } }
        public FSArbAccount FSArbAccountGroup;

        public class FSArbAccount : MessageGroup<FSArbAccount.FSArbAccountItem>
        {
            public class FSArbAccountItem
            {
                /// <summary>'0' add, '1' remove, '2' update.</summary>
                public char UpdateFlag;
                public long FutureInternalAcctId;
                public long StockInternalAcctId;
                public string FutureAcctName;
                public string StockAcctName;
            }
        }
    }

    public class SETFSArbAccountANS : DMP.IMessage
    {
        public uint Code { get { return 41004u; } }
        public ErrorMessage ErrorMessage;
    }

    public class FSArbTRDOrderREQ : DMP.IMessage
    {
        public uint Code { get { return 41005u; } }
        public int ArbitrageNo;
        public int ArbitrageStatus;
        public string BasketId;
        public string BasketName;
        public char FutureExchID;
        public string FutureStkID;
        public long FutureInternalAcctId;
        public long StockInternalAcctId;
        public long BatchSerialNo;
        public FSArbOrderDetails FSArbOrderDetailsGroup = new FSArbOrderDetails();

        public class FSArbOrderDetails : MessageGroup<FSArbOrderDetails.FSArbOrderDetailsItem>
        {
            public class FSArbOrderDetailsItem
            {
                public CharField BSType;
                public string RegID;
                public CharField ExchID;
                public string StkID;
                public Int64Field OrderQty;
                public DoubleField OrderPrice;
                public CharField OCFlag;
                public Int64Field ByPatchSerialNo;
            }
        }
    }

    public class FSArbTRDTradeOrderANS : DMP.IMessage
    {
        public uint Code { get { return 41006u; } }
        public ErrorMessage ErrorMessage;
        public int ArbitrageNo;
        public long BatchSerialNo;
        public int SuccessCount;
        public int FailCount;
        public FSArbTradeOrderANSDetails FSArbTradeOrderANSDetailsGroup = new FSArbTradeOrderANSDetails();

        public class FSArbTradeOrderANSDetails : MessageGroup<FSArbTradeOrderANSDetails.FSArbTradeOrderANSDetailsItem>
        {
            public class FSArbTradeOrderANSDetailsItem
            {
                public char BSType;
                public long OrderQty;
                public string StkID;
                public int ErrCode;
                public long InternalAcctId;
                public double OrderPrice;
                public long OrderTime;
                public char ExchID;
                public string RegID;
                public long SerialNo;
            }
        }
    }

    public class QRYFSArbInfoREQ : DMP.IMessage
    {
        public uint Code { get { return 41007u; } }
    }

    public class QRYFSArbInfoANS : DMP.IMessage
    {
        public uint Code { get { return 41008u; } }
        public MessageGroup<FSArbitragingInfo> FSArbitragingInfosGroup = new MessageGroup<FSArbitragingInfo>();
        public MessageGroup<FSArbStockHoldingInfo> FSArbStockHoldingInfosGroup = new MessageGroup<FSArbStockHoldingInfo>();
        public MessageGroup<FSArbFutureHoldingInfo> FSArbFutureHoldingInfosGroup = new MessageGroup<FSArbFutureHoldingInfo>();
        public MessageGroup<FSArbBatchSerialNoInfo> FSArbBatchSerialNoGroupGroup = new MessageGroup<FSArbBatchSerialNoInfo>();
    }

    public class FSArbitragingInfo
    {
        public int ArbitrageNo;
        public int ArbitrageType;
        public int ArbitrageStatus;
        public string BasketId;
        public string BasketName;
        public long CreateTime;
        public long CloseBeginTime;
        public int convertQty;
        public char ExchID;
        public char FutureExchID;
        public string FutureStkID;
        public long OrderQty;
        public long FutureInternalAcctId;
        public long StockInternalAcctId;
        public double ExpectedIncome;
        public double ExpectedAnnualIncomeRate;
        public double FactAnnualIncomeRate;
        public double FactBuyAmt;
        public double FactSellAmt;
        public double FactOpenAmt;
        public double FactCloseAmt;
        public double FactCost;
        public double FactIncome;
        public double FactReplaceCash;
        public double FactStkBuyFee;
        public double FactStkSellFee;
        public double FactFutureOpenFee;
        public double FactFutureCloseFee;
        public double FactTotalFee;
        public int StkBuyStatus;
        public int StkSellStatus;
        public int FutOpenStatus;
        public int FutCloseStatus;
    }

    public class FSArbStockHoldingInfo
    {
        public int ArbitrageNo;
        public long StockInternalAcctId;
        public char ExchID;
        public string StkID;
        public long ShouldQty;
        public long CurrentQty;
        public long BuyQty;
        public double BuyAmt;
        public long SellQty;
        public double SellAmt;
        public double CostPrice;
        public double RealizedIncome;
        public double ReplaceCash;
        public long TodayBuyQty;
        public double TodayBuyAmt;
        public long TodaySellQty;
        public double TodaySellAmt;
        public double TotalBuyFee;
        public double TotalSellFee;
        public long LastKnockTime;
    }

    public class FSArbFutureHoldingInfo
    {
        public int ArbitrageNo;
        public long FutureInternalAcctId;
        public char ExchID;
        public string StkID;
        public char BSType;
        public long CurrentQty;
        public long OpenQty;
        public double OpenAmt;
        public long CloseQty;
        public double CloseAmt;
        public double FutureCostPrice;
        public double RealizedIncome;
        public long TodayOpenQty;
        public double TodayOpenAmt;
        public long TodayCloseQty;
        public double TodayCloseAmt;
        public double TotalOpenFee;
        public double TotalCloseFee;
        public long LastKnockTime;
    }

    public class FSArbBatchSerialNoInfo
    {
        public int ArbitrageNo;
        public long BatchSerialNo;
    }
}
