/*
 * Contracts for an instrument collection and for a single instrument with its prices. The
 * collection adds or updates instruments, updates current and previous-close prices by symbol, and
 * looks instruments up by symbol or by a set of ids. Each IInstrument exposes its current and
 * previous close prices and its change since the close, and it is refreshed through UpdatePrice.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelleDex.Common;
using UnityEngine;

namespace TelleDex.DataModel.InstrumentData
{
	public interface IInstruments : IEnumerable
	{
	    int Count { get; } 

        // Instrument add & retrieve functions.
	    bool ContainsInstrument(string instrumentSymbol);
        void AddOrUpdateInstrument(IInstrument instrument);
        void UpdateInstrumentPrice(string instrumentSymbol, decimal price, decimal previousClosePrice);

        IInstrument GetInstrument(string symbol);
        /// <summary>
        /// Returns another IInstruments, so the filtered subset supports the same lookups.
        /// </summary>
        IInstruments GetInstruments(IEnumerable<string> ids);
        Decimal GetInstrumentPrice(string symbol);
        List<IInstrument> GetAllInstrumentsAsList();
	}

    public interface IInstrument
    {
        // Properties.
        string InstrumentSymbol { get; }
        string InstrumentName { get; }
        DateTime TimeLastUpdated { get; }
        AssetClass AssetClassType { get; }
        List<string> SectorClassTypes { get; }
        decimal Price { get; }
        decimal PreviousDayClosingPrice { get; }
        Texture2D InstrumentImage { get; }
        decimal PriceChangeSinceClosing { get; }
        decimal PercentChangeSinceClosing { get; }

        // Methods.
        void UpdatePrice(decimal latestPrice, decimal previousClosePrice);
    }
}
