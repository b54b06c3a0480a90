/*
 * Supplies combo data for the window: GetCombos filters the platform's custom combo symbols by
 * target index and converts each match to a Combo, and GetNeedQty reloads the listed batches and
 * totals their DiffQty for one security.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cubic.GlobalInfo;
using Cubic.Quotation;
using Cubic.Account;
using Cubic.Business;
using Cubic.Connection;
using Cubic.Trade;
using System.Collections.ObjectModel;

namespace FSArbitragingWindow
{
    public class DataService
    {
        /// <summary>
        /// A blank target falls back to a fixed server code. For product IF, matched
        /// case-insensitively through ToUpper, combos whose target is the chosen symbol or one of
        /// two fixed codes are kept; any other product keeps exact matches only. Returns an empty
        /// list when no combo symbols are available.
        /// </summary>
        public static IEnumerable<Combo> GetCombos(string productId,string targetIndexSymbol)
        {
            if (string.IsNullOrWhiteSpace(targetIndexSymbol))
            {
                targetIndexSymbol = "1399300";
            }
            var comboItems = new List<Combo>();
            ReadOnlyCollection<CustomComboSymbol> comboSymbols = CustomComboSymbol.CustomComboSymbols;
            if (comboSymbols != null)
            {
                var symbols = new List<CustomComboSymbol>();
                if (productId.ToUpper() == "IF")
                {
                    symbols = comboSymbols.ToList().Where(p => p.TargetIndexSymbol.ServerCode == targetIndexSymbol || p.TargetIndexSymbol.ServerCode == "0000300" || p.TargetIndexSymbol.ServerCode == "1399300").ToList(); //只显示选择标的物与沪深300的
                }
                else
                {
                    symbols = comboSymbols.ToList().Where(p => p.TargetIndexSymbol.ServerCode == targetIndexSymbol).ToList();
                }
                foreach (CustomComboSymbol comboSymbol in symbols)
                {
                    // Combos keep the order in which CustomComboSymbols lists them.
                    var item = convertFromCustomComboSymbolToCombo(comboSymbol);
                    comboItems.Add(item);
                }
            }
            return comboItems;
        }

        /// <summary>
        /// Copies each symbol with its execute quantity, status and weight into a Combo, keeping item
        /// order.
        /// </summary>
        public static Combo convertFromCustomComboSymbolToCombo(CustomComboSymbol comboSymbol)
        {
            var comboItems = new List<ComboItem>();
            foreach (ComboSymbolItem item in comboSymbol.Items)
            {
                var comboItem = new ComboItem(item.Symbol, item.ExecuteQty) { Status = item.Status, Weight = item.Weight };
                comboItems.Add(comboItem);
            }

            var combo = new Combo(comboSymbol.Symbol, comboSymbol.TargetIndexSymbol, comboSymbol.Code, comboSymbol.Name, comboSymbol.ContractTimes, comboItems);
            return combo;
        }

        /// <summary>
        /// Sums DiffQty over every listed batch. A batch that fails to reload is skipped silently.
        /// </summary>
        public static long GetNeedQty(List<long> batchSerialNo, string stkID, char bsType, char ocFlag)
        {
            // Starts at zero, so an empty serial list, or one where every reload fails, returns 0.
            long qty = 0;
            // One manager is reloaded for each serial in turn, so after each successful reload
            // OrderItemInfos reflects the batch being summed.
            var proxyMgr = new BatchOrderProxyMgr();
            foreach (var item in batchSerialNo)
            {
                try
                {
                    proxyMgr.ReloadInit(item, null);
                }
                catch (Exception)
                { 
                    continue;
                }
                // A whitespace char such as ' ' turns a filter off, and each active filter adds
                // the DiffQty of its own first match separately; with bsType 'B' and ocFlag ' ',
                // only the BSType lookup runs.
                if (!string.IsNullOrWhiteSpace(bsType.ToString()))
                {
                    var proxy = proxyMgr.OrderItemInfos.FirstOrDefault(p => p.StkId == stkID && p.BSType == bsType);
                    if (proxy != null)
                    {
                        qty += proxy.DiffQty;
                    }
                }
                if (!string.IsNullOrWhiteSpace(ocFlag.ToString()))
                {
                    // Only the first item per filter counts, so further items in one batch with
                    // the same stock id and flag are ignored.
                    var proxy = proxyMgr.OrderItemInfos.FirstOrDefault(p => p.StkId == stkID && p.OCFlag == ocFlag);
                    if (proxy != null)
                    {
                        qty += proxy.DiffQty;
                    }
                }
            }
            return qty;
        }
    }
}
