// Stand-in for the trading client platform's global services (Cubic.GlobalInfo, Cubic.Business,
// Cubic.Connection). The real platform is not available; this holds only what the plug-in calls.
using System;
using System.Collections.Generic;
using DMP;

namespace Cubic.Connection
{
    /// <summary>
    /// A request time limit in milliseconds.
    /// </summary>
    public struct Timeout
    {
        public Timeout(int milliseconds)
        {
            Milliseconds = milliseconds;
        }

        public int Milliseconds { get; private set; }

        public static explicit operator Timeout(int milliseconds)
        {
            return new Timeout(milliseconds);
        }
    }
}

namespace Cubic.GlobalInfo
{
    /// <summary>
    /// The platform's request channel; here every request goes to the arbitrage server stand-in.
    /// </summary>
    public class RequestCenter
    {
        public static readonly RequestCenter ReqCenter = new RequestCenter();

        private RequestCenter()
        {
        }

        public IMessage Request(IMessage message, Cubic.Connection.Timeout timeout = default(Cubic.Connection.Timeout))
        {
            return FSArbMessages.FSArbServer.Instance.Handle(message);
        }
    }

    public static class GlobalContext
    {
        public static string ExecutionPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }
    }

    /// <summary>
    /// The platform's code tables: a code's display name within a named table.
    /// </summary>
    public class GlobalConst
    {
        private static readonly Dictionary<string, GlobalConst> Consts = new Dictionary<string, GlobalConst>();

        static GlobalConst()
        {
            Register("BSType", "B", "买入");
            Register("BSType", "S", "卖出");
            Register("OCFlag", "O", "开仓");
            Register("OCFlag", "C", "平仓");
            Register("ExchID", "0", "上交所");
            Register("ExchID", "1", "深交所");
            Register("ExchID", "F", "中金所");
            // An exchange's market-order table, and the market-order types the plug-in sends.
            Register("Exch_Mkt", "F", "Mkt_F");
            Register("Mkt_F", "A", "对手方最优价");
        }

        public string DisplayName { get; private set; }

        public static void Register(string name, string id, string displayName)
        {
            Consts[name + "\n" + id] = new GlobalConst { DisplayName = displayName };
        }

        public static GlobalConst GetGlobalConst(string name, string id)
        {
            GlobalConst gc;
            return Consts.TryGetValue(name + "\n" + id, out gc) ? gc : null;
        }

        /// <summary>
        /// The display name of the code, or the code itself when the table lacks it.
        /// </summary>
        public static string TransGlobalConstById(string name, string id)
        {
            GlobalConst gc = GetGlobalConst(name, id);
            return gc != null ? gc.DisplayName : id;
        }
    }
}

namespace Cubic.Business
{
    public static class BusinessCenter
    {
        public static Cubic.GlobalInfo.RequestCenter RequestCenter
        {
            get { return Cubic.GlobalInfo.RequestCenter.ReqCenter; }
        }

        public static Cubic.Quotation.QuotationCenter QuotationCenter
        {
            get { return Cubic.Quotation.QuotationCenter.QuotCenter; }
        }
    }
}
