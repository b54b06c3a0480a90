/*
 * Holds the arbitrage window's saved settings on top of AppConfigRoot: price strategy names,
 * withdraw intervals and auto-fill switches for the S and F buy and sell sides, layout values, and
 * the nested ArbitragingSetting tree of trade and combo options.
 */
using System.ComponentModel;
using CRootGUI.Common;
using CRootGUI.Common.Utils;
using ClientPlatformInterfaceBase;

namespace FSArbitragingWindow
{
    public class ArbitragingConfig : AppConfigRoot
    {
        /// <summary>
        /// DefaultValue is metadata only: each auto-property still starts at null, zero or false
        /// until something that reads the attribute assigns it, and the same holds for every
        /// default below.
        /// </summary>
        [DefaultValue("AT")]
        public string SBuyPriceStrategy { get; set; }

        [DefaultValue("AT")]
        public string FBuyPriceStrategy { get; set; }

        [DefaultValue("AT")]
        public string SSellPriceStrategy { get; set; }

        [DefaultValue("AT")]
        public string FSellPriceStrategy { get; set; }

        [DefaultValue(5)]
        public int SBuyWithdrawInterval { get; set; }

        [DefaultValue(5)]
        public int SSellWithdrawInterval { get; set; }

        [DefaultValue(2)]
        public int FBuyWithdrawInterval { get; set; }
        [DefaultValue(2)]

        public int FSellWithdrawInterval { get; set; }

        [DefaultValue(true)]
        public bool IsUnCompleted { get; set; }

        [DefaultValue(false)]
        public bool SBuyAutoFill { get; set; }

        [DefaultValue(false)]
        public bool SSellAutoFill { get; set; }

        [DefaultValue(false)]
        public bool FBuyAutoFill { get; set; }

        [DefaultValue(false)]
        public bool FSellAutoFill { get; set; }

        public double FHeight { get; set; }

        public string ComboIndex { get; set; }

        public ArbitragingSetting ArbitragingSetting { get; set; }
    }
}
