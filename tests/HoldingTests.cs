/*
 * Checks that futures and stock holdings recompute market value, margin, floating profit and
 * position gap when quantity, cost or the registered quote changes. The futures holding also stops
 * following quotes once it is disposed.
 */
using Cubic.Quotation;
using Xunit;

namespace FSArbitragingWindow.Tests
{
    public class HoldingTests
    {
        [Fact]
        public void Future_holding_follows_quantity_and_price()
        {
            FutureTradingFee.Register("IF", 0.12, 0.000023);
            SymbolBase future = Quotes.Future("IF2601", 4000);
            var holding = new FSArbFutureHolding { ExchId = 'F', StkId = "IF2601", FutureCostPrice = 4010 };

            // With the IF multiplier of 300, the value is 2 × 300 × 4000 = 2,400,000 and the
            // margin is 0.12 of that, 288,000. The floating profit is 2 × 300 × (4010 − 4000) =
            // 6000.
            holding.CurrentQty = 2;
            Assert.Equal(2400000, holding.MarketValue);
            Assert.Equal(288000, holding.Despoit, 6);
            Assert.Equal(6000, holding.FloatFL);

            future.KnockPrice = 3990;
            Assert.Equal(2394000, holding.MarketValue);
            Assert.Equal(12000, holding.FloatFL);

            holding.FutureCostPrice = 4020;
            Assert.Equal(18000, holding.FloatFL);

            holding.Dispose();
            future.KnockPrice = 3980;
            Assert.Equal(18000, holding.FloatFL);
        }

        [Fact]
        public void Stock_holding_follows_quantity_and_price()
        {
            SymbolBase stock = Quotes.Stock('0', "600001", 10);
            var holding = new FSArbStockHolding { ExchId = '0', StkId = "600001", CostPrice = 9.5, ShouldQty = 1000 };

            // The floating profit is 600 × (10 − 9.5) = 300, and the gap is 1000 − 600 = 400.
            holding.CurrentQty = 600;
            Assert.Equal(300, holding.FloatFL, 6);
            Assert.Equal(400, holding.DiffQty);

            stock.KnockPrice = 11;
            Assert.Equal(900, holding.FloatFL, 6);

            holding.CurrentQty = 1000;
            Assert.Equal(0, holding.DiffQty);
            Assert.Equal(1500, holding.FloatFL, 6);
        }
    }
}
