/*
 * Helpers that create quotes and baskets and register them with the platform's quotation and
 * basket registries. Because these registries are shared across test classes, the assembly
 * attribute runs the tests one at a time.
 */
using System;
using System.Collections.Generic;
using Cubic.Quotation;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FSArbitragingWindow.Tests
{
    /// <summary>
    /// Registers the symbols a test needs with the platform stand-in.
    /// </summary>
    internal static class Quotes
    {
        internal static T Register<T>(T symbol) where T : SymbolBase
        {
            QuotationCenter.QuotCenter.Register(symbol);
            return symbol;
        }

        internal static SymbolBase Stock(char exchId, string code, double last)
        {
            return Register(new SymbolBase { ExchID = exchId, Code = code, SymbolType = SymbolType.Stock, ContractTimes = 1, KnockPrice = last });
        }

        internal static SymbolBase Future(string code, double last)
        {
            // Futures use product IF and a multiplier of 300, the figures HoldingTests computes
            // its values with.
            return Register(new SymbolBase { ExchID = 'F', Code = code, ProductID = "IF", SymbolType = SymbolType.StockIndex, ContractTimes = 300, KnockPrice = last });
        }

        internal static CustomComboSymbol Basket(string code, SymbolBase index, params ComboSymbolItem[] items)
        {
            // The basket gets its own ComboSymbol on exchange 'B', whose price the tests set apart
            // from the index's price. The items are copied into a new list.
            var basket = new CustomComboSymbol
            {
                Symbol = Register(new ComboSymbol { ExchID = 'B', Code = code }),
                TargetIndexSymbol = index,
                Code = code,
                Name = "篮子" + code,
                ContractTimes = 300,
                Items = new List<ComboSymbolItem>(items)
            };
            CustomComboSymbol.Register(basket);
            return basket;
        }
    }
}
