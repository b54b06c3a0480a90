/*
 * Checks how a Combo built by DataService from a registered basket derives its fit error, limit
 * and suspension counts, impacts and warning flag from the basket, index and item quotes. Each
 * test gets a new ComboSetting placed in GlobalInfo.Config, and the warning test changes it live.
 */
using Cubic.Quotation;
using Xunit;

namespace FSArbitragingWindow.Tests
{
    public class ComboTests
    {
        private readonly ComboSetting setting = new ComboSetting();

        public ComboTests()
        {
            GlobalInfo.Config = new ArbitragingConfig { ArbitragingSetting = new ArbitragingSetting { ComboSetting = setting } };
        }

        /// <summary>
        /// Builds a 100-share item on exchange '1' priced at 10, with the given status and
        /// suspension flag.
        /// </summary>
        private static ComboSymbolItem Item(string code, SymbolStatus status = 0, char suspendedFlag = ' ')
        {
            SymbolBase symbol = Quotes.Stock('1', code, 10);
            symbol.Status = status;
            symbol.SuspendedFlag = suspendedFlag;
            return new ComboSymbolItem { Symbol = symbol, ExecuteQty = 100 };
        }

        [Fact]
        public void A_price_update_gives_fit_error_counts_and_impacts()
        {
            var index = Quotes.Stock('0', "000301", 4000);
            var basket = Quotes.Basket("K1", index, Item("000101", SymbolStatus.SurgedLimit), Item("000102", SymbolStatus.DeclineLimit),
                Item("000103", SymbolStatus.NoTrading), Item("000104", 0, 'T'), Item("000105"));
            basket.Symbol.SellAutoCostPrice = 4015;
            basket.Symbol.BuyAutoCostPrice = 4010;
            Combo combo = DataService.convertFromCustomComboSymbolToCombo(basket);

            // No basket quote yet: no fit error.
            Assert.Equal(0, combo.FitError);
            Assert.Equal(0, combo.FitErrorRate);

            basket.Symbol.KnockPrice = 4012.346;

            // 4012.346 − 4000 = 12.346, which is expected rounded to 12.35; the rate uses the
            // rounded value, 12.35 / 4000.
            Assert.Equal(12.35, combo.FitError);
            Assert.Equal(12.35 / 4000, combo.FitErrorRate, 10);
            Assert.Equal(1, combo.SurgedLimitCount);
            Assert.Equal(1, combo.DeclineLimitCount);
            // The NoTrading status and the 'T' suspension flag each count, giving 2.
            Assert.Equal(2, combo.SuspensionCount);
            // 2.65 is 4015 − 4012.346 and 2.35 is 4012.346 − 4010, each to two places.
            Assert.Equal(2.65, combo.BImpact);
            Assert.Equal(2.35, combo.SImpact);

            index.KnockPrice = 0;
            Assert.Equal(0, combo.FitError);
        }

        [Fact]
        public void IsWarning_follows_each_flag_and_its_limit()
        {
            var index = Quotes.Stock('0', "000302", 4000);
            var basket = Quotes.Basket("K2", index);
            // The fit error is 4020 − 4000 = 20 and its rate is 20 / 4000 = 0.005; the limits
            // below are set against these values.
            basket.Symbol.KnockPrice = 4020;
            Combo combo = DataService.convertFromCustomComboSymbolToCombo(basket);
            Assert.False(combo.IsWarning);

            setting.ErrorContent = "10";
            setting.ErrorFlag = true;
            Assert.True(combo.IsWarning);
            // A limit still being typed is no limit yet.
            setting.ErrorContent = "1-";
            Assert.False(combo.IsWarning);
            setting.ErrorContent = "30";
            Assert.False(combo.IsWarning);

            setting.ErrorFlag = false;
            setting.ErrorRateFlag = true;
            setting.ErrorRateContent = "0.001";
            Assert.True(combo.IsWarning);
            setting.ErrorRateContent = " ";
            Assert.False(combo.IsWarning);

            // With both flags on, the combo warns when either value is over its limit: 20 over 10
            // warns even though 0.005 is under 0.01.
            setting.ErrorFlag = true;
            Assert.False(combo.IsWarning);
            setting.ErrorRateContent = "0.01";
            Assert.False(combo.IsWarning);
            setting.ErrorContent = "10";
            Assert.True(combo.IsWarning);

            // After Dispose the combo no longer follows setting changes, so IsWarning keeps its
            // last value.
            combo.Dispose();
            setting.ErrorContent = "30";
            Assert.True(combo.IsWarning);
        }
    }
}
