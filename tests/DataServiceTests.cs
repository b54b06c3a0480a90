/*
 * Checks which registered baskets DataService.GetCombos returns for a futures product and a second
 * code argument, and that item fields survive the conversion to a combo. The constructor clears
 * CustomComboSymbol's registry, so baskets from other tests do not appear.
 */
using System.Linq;
using Cubic.Quotation;
using Xunit;

namespace FSArbitragingWindow.Tests
{
    public class DataServiceTests
    {
        public DataServiceTests()
        {
            GlobalInfo.Config = new ArbitragingConfig { ArbitragingSetting = new ArbitragingSetting { ComboSetting = new ComboSetting() } };
            CustomComboSymbol.Clear();
        }

        [Fact]
        public void GetCombos_gives_the_baskets_of_the_product_index()
        {
            var hs300 = Quotes.Stock('0', "000300", 4000);
            var sz300 = Quotes.Stock('1', "399300", 4000);
            var zz500 = Quotes.Stock('0', "000905", 6000);
            var item = new ComboSymbolItem { Symbol = Quotes.Stock('0', "600000", 10), ExecuteQty = 300, Status = SymbolStatus.SUSPEND, Weight = 0.5 };
            Quotes.Basket("C1", hs300, item);
            Quotes.Basket("C2", sz300);
            Quotes.Basket("C3", zz500);

            // The product is matched without regard to case: "if" finds C1, as "IF" does.
            var combo = DataService.GetCombos("if", "0000905").Single(c => c.Code == "C1");
            Assert.Equal(new[] { "C1", "C2", "C3" }, DataService.GetCombos("IF", "0000905").Select(c => c.Code));
            Assert.Equal(new[] { "C3" }, DataService.GetCombos("IC", "0000905").Select(c => c.Code));
            Assert.Equal(new[] { "C2" }, DataService.GetCombos("IC", " ").Select(c => c.Code));
            // The converted item keeps the basket item's quantity, status and weight.
            Assert.Equal(300, combo.Items.Single().ExecuteQty);
            Assert.Equal(SymbolStatus.SUSPEND, combo.Items.Single().Status);
            Assert.Equal(0.5, combo.Items.Single().Weight);
        }
    }
}
