/*
 * Checks that an arbitrage record's gains and income rate follow its holdings and live quotes, and
 * that status 4 divides by the stated cost instead.
 */
using Cubic.Quotation;
using Xunit;

namespace FSArbitragingWindow.Tests
{
    public class RecordTests
    {
        [Fact]
        public void Record_figures_follow_the_holdings_and_a_price_change()
        {
            // The 0.12 is the margin rate applied to net futures opened in the rate's denominator.
            FutureTradingFee.Register("IF", 0.12, 0.000023);
            Quotes.Future("IF2606", 4000);
            SymbolBase stock = Quotes.Stock('0', "600020", 10);
            var record = new FSArbitraging
            {
                ArbitrageStatus = 1,
                FutureExchId = 'F',
                FutureStkId = "IF2606",
                FactBuyAmt = 1000000,
                FactSellAmt = 100000,
                FactOpenAmt = 1200000,
                FactCloseAmt = 200000,
                FactTotalFee = 500
            };
            record.StockHolding.Add(new FSArbStockHolding { ExchId = '0', StkId = "600020", CostPrice = 10, CurrentQty = 1000, RealizedIncome = 200 });
            // One short lot opened at 4010, last 4000; 300 realized on an earlier close.
            record.FutureHolding.Add(new FSArbFutureHolding { ExchId = 'F', StkId = "IF2606", FutureCostPrice = 4010, CurrentQty = 1, RealizedIncome = 300 });

            // This is set after the record is built, so the figures must read the quote live.
            stock.KnockPrice = 11;

            Assert.Equal(1000, record.StockGains, 6);
            Assert.Equal(200, record.StockRealGains, 6);
            // A 10-point fall on one short lot yields 3000.
            Assert.Equal(3000, record.FutureGains, 6);
            Assert.Equal(300, record.FutureRealGains, 6);
            // Only the unrealized 1000 and 3000 add up here; the realized 200 and 300 stay out.
            Assert.Equal(4000, record.RealTimePL, 6);
            // Below close: bought - sold stock + (futures open - close) x margin rate + fees.
            Assert.Equal(4000 / (900000 + 1000000 * 0.12 + 500), record.FactAnnualIncomeRate, 12);

            record.ArbitrageStatus = 4;
            record.FactCost = 1400;
            // Stock gains become 2000, so the profit of 5000 is divided by the 1400 cost.
            stock.KnockPrice = 12;
            Assert.Equal(5000.0 / 1400, record.FactAnnualIncomeRate, 12);
        }
    }
}
