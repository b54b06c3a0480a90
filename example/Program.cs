// The example host: it does the trading client platform's part (the data the platform supplies and
// its proxy) on the platform stand-in, then starts the plug-in as the platform would. Windows only.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using ClientPlatformInterfaceBase;
using Cubic.Account;
using Cubic.Quotation;
using FSArbMessages;

namespace FSArbitragingWindow.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var app = new Application();

            // One index, one index future on it, three stocks and one basket of them on the index.
            SymbolBase index = Symbol(new SymbolBase { ExchID = '1', Code = "399300", Name = "沪深300", SymbolType = SymbolType.Stock, ContractTimes = 1 }, 3950);
            Symbol(new SymbolBase { ExchID = 'F', Code = "IF2701", Name = "沪深300指数期货", ProductID = "IF", SymbolType = SymbolType.StockIndex, ContractTimes = 300, EndDate = DateTime.Today.AddDays(40) }, 3972);
            var items = new List<ComboSymbolItem>
            {
                new ComboSymbolItem { Symbol = Symbol(new SymbolBase { ExchID = '0', Code = "600000", Name = "浦发银行", SymbolType = SymbolType.Stock, ContractTimes = 1 }, 10.2), ExecuteQty = 30000, Weight = 0.3 },
                new ComboSymbolItem { Symbol = Symbol(new SymbolBase { ExchID = '0', Code = "600036", Name = "招商银行", SymbolType = SymbolType.Stock, ContractTimes = 1 }, 35.1), ExecuteQty = 12000, Weight = 0.4 },
                new ComboSymbolItem { Symbol = Symbol(new SymbolBase { ExchID = '1', Code = "000001", Name = "平安银行", SymbolType = SymbolType.Stock, ContractTimes = 1 }, 11.5), ExecuteQty = 25000, Weight = 0.3 },
            };
            var basket = (ComboSymbol)Symbol(new ComboSymbol { ExchID = 'B', Code = "B300", Name = "沪深300篮子", ContractTimes = 1 }, 3955);
            basket.BuyAutoCostPrice = 3957;
            basket.SellAutoCostPrice = 3953;
            CustomComboSymbol.Register(new CustomComboSymbol { Symbol = basket, TargetIndexSymbol = index, Code = "B300", Name = "沪深300篮子", ContractTimes = 300, Items = items });

            FutureTradingFee.Register("IF", 0.12, 0.000023);
            foreach (char exchId in new[] { '0', '1' })
            {
                StockTradingFee.Register(exchId, 'B', 0.0003);
                StockTradingFee.Register(exchId, 'S', 0.0013);
            }

            // A logged-in futures account and stock account, and the pair of them on the server.
            var future = new FAccountInfo { InternalAcctId = 1001, AcctID = "F1001", AcctName = "期货账户", IsLoginCheck = true };
            future.SetRegID('F', "F0001001");
            var stock = new SAccountInfo { InternalAcctId = 2001, AcctID = "S2001", AcctName = "现货账户", IsLoginCheck = true };
            stock.SetRegID('0', "A000002001");
            stock.SetRegID('1', "0000002001");
            AccountCenter.Instance.Add(future);
            AccountCenter.Instance.Add(stock);
            var pair = new SETFSArbAccountREQ { FSArbAccountGroup = new SETFSArbAccountREQ.FSArbAccount() };
            pair.FSArbAccountGroup.Items.Add(new SETFSArbAccountREQ.FSArbAccount.FSArbAccountItem { UpdateFlag = '0', FutureInternalAcctId = 1001, StockInternalAcctId = 2001 });
            Cubic.GlobalInfo.RequestCenter.ReqCenter.Request(pair);

            // The exchange's part: an order still live 3 seconds after it is sent fills at its price,
            // or at the last price when it is a market order.
            FSArbServer.Instance.RecordReported += (line, record) =>
            {
                if (record.StatusCode != "NS")
                    return;
                Task.Delay(3000).ContinueWith(t =>
                {
                    double price = record.OrderPrice > 0 ? record.OrderPrice : QuotationCenter.QuotCenter.GetSymbol(line.ExchID + line.StkID).GetLastPrice();
                    if (line.LiveQty > 0)
                        FSArbServer.Instance.Knock(record.OrigSerialNo, line.LiveQty, price);
                });
            };

            var host = new Window { Title = "示例平台", Width = 300, Height = 120 };
            host.Show();
            new FSArbitragingPlugin().Start(new PlatformProxy(host));
            app.Run(host);
        }

        private static SymbolBase Symbol(SymbolBase symbol, double price)
        {
            symbol.ClosePrice = price;
            symbol.KnockPrice = price;
            symbol.BuyPrice1 = price;
            symbol.SellPrice1 = price;
            QuotationCenter.QuotCenter.Register(symbol);
            return symbol;
        }
    }

    /// <summary>
    /// The platform's proxy: its main window, and an error log written to the console.
    /// </summary>
    public class PlatformProxy : IPlatformProxy
    {
        public PlatformProxy(Window mainWindow)
        {
            MainWindow = mainWindow;
        }

        public Window MainWindow { get; private set; }

        public void LogErrMsg(Exception exception)
        {
            Console.Error.WriteLine(exception);
        }

        public void LogErrMsg(Exception exception, string format, params object[] args)
        {
            Console.Error.WriteLine(format, args);
        }
    }
}
