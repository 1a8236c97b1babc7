/*
 * Instrument holds one symbol's description and latest prices, and Instruments keeps instruments
 * both in an insertion-ordered list and in a dictionary by symbol, with both holding the same
 * objects. An instrument's description comes from an InstrumentBase or from another Instrument.
 * Its prices only change through UpdatePrice. AddOrUpdateInstrument merges a repeated symbol into
 * the object already stored rather than replacing it, so code holding that object sees the new
 * values. Lookups with a null or unknown symbol give null or 0 rather than throwing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel.PlayerData;
using UnityEngine;

namespace TelleDex.DataModel.InstrumentData
{
	/// <summary>
	/// A tradable instrument with its latest price.
	/// </summary>
	public class Instrument : IInstrument
	{
		public Instrument(InstrumentBase data)
		{
			// The symbol is set only here; neither Update overload changes it.
			InstrumentSymbol = data.Symbol;
			SectorClassTypes = new List<string>();
			Update(data);
		}

		public string InstrumentSymbol { get; private set; }
		public string InstrumentName { get; private set; }
		public DateTime TimeLastUpdated { get; private set; }
		public AssetClass AssetClassType { get; private set; }
		/// <summary>
		/// Names of the sectors (KVPortfolios) that list this symbol.
		/// </summary>
		public List<string> SectorClassTypes { get; internal set; }
		public decimal Price { get; private set; }
		public decimal PreviousDayClosingPrice { get; private set; }
		public Texture2D InstrumentImage { get; private set; }

		public decimal PriceChangeSinceClosing
		{
			get { return Price - PreviousDayClosingPrice; }
		}

		/// <summary>
		/// In percent: 2.5 means 2.5 %. 0 without a previous close.
		/// </summary>
		public decimal PercentChangeSinceClosing
		{
			// The zero check keeps decimal division from throwing. For example, a close of 200 and
			// a price of 205 give 5 * 100 / 200 = 2.5.
			get { return PreviousDayClosingPrice == 0 ? 0 : PriceChangeSinceClosing * 100m / PreviousDayClosingPrice; }
		}

		/// <summary>
		/// Takes the server's description; the price is left as it is.
		/// </summary>
		internal void Update(InstrumentBase data)
		{
			InstrumentName = data.Name;
			AssetClass assetClass;
			// Matching ignores case; a Type that names no AssetClass member, or is null, becomes
			// Equity.
			AssetClassType = Enum.TryParse(data.Type, true, out assetClass) ? assetClass : AssetClass.Equity;
			InstrumentImage = Player.convertBase64ToTexture2D(data.ImageBase64);
		}

		/// <summary>
		/// Copies the name, asset class and image only; price, close, update time and
		/// SectorClassTypes stay as they were.
		/// </summary>
		internal void Update(Instrument other)
		{
			InstrumentName = other.InstrumentName;
			AssetClassType = other.AssetClassType;
			InstrumentImage = other.InstrumentImage;
		}

		public void UpdatePrice(decimal latestPrice, decimal previousClosePrice)
		{
			Price = latestPrice;
			PreviousDayClosingPrice = previousClosePrice;
			// Local time of this call, not of the quote.
			TimeLastUpdated = DateTime.Now;
		}
	}

	/// <summary>
	/// Instruments by symbol, in the order they were added. Updates change the cached object in
	/// place, since holdings keep references to it.
	/// </summary>
	public class Instruments : IInstruments
	{
		private readonly List<IInstrument> _list = new List<IInstrument>();
		private readonly Dictionary<string, IInstrument> _bySymbol = new Dictionary<string, IInstrument>();

		public int Count { get { return _list.Count; } }

		public bool ContainsInstrument(string instrumentSymbol)
		{
			return instrumentSymbol != null && _bySymbol.ContainsKey(instrumentSymbol);
		}

		public void AddOrUpdateInstrument(IInstrument instrument)
		{
			// Checking first keeps Dictionary.Add below from throwing on a repeated symbol.
			IInstrument existing = GetInstrument(instrument.InstrumentSymbol);
			if (existing == null)
			{
				_list.Add(instrument);
				_bySymbol.Add(instrument.InstrumentSymbol, instrument);
			}
			else if (existing != instrument && existing is Instrument && instrument is Instrument)
			{
				((Instrument)existing).Update((Instrument)instrument);
			}
		}

		/// <summary>
		/// Unknown symbols are ignored.
		/// </summary>
		public void UpdateInstrumentPrice(string instrumentSymbol, decimal price, decimal previousClosePrice)
		{
			IInstrument instrument = GetInstrument(instrumentSymbol);
			if (instrument != null)
			{
				instrument.UpdatePrice(price, previousClosePrice);
			}
		}

		public IInstrument GetInstrument(string symbol)
		{
			IInstrument instrument = null;
			if (symbol != null)
			{
				_bySymbol.TryGetValue(symbol, out instrument);
			}
			return instrument;
		}

		/// <summary>
		/// The result is a new collection whose entries are the same objects as here, in the order
		/// of ids; unknown ids are dropped.
		/// </summary>
		public IInstruments GetInstruments(IEnumerable<string> ids)
		{
			Instruments result = new Instruments();
			foreach (string symbol in ids)
			{
				IInstrument instrument = GetInstrument(symbol);
				if (instrument != null)
				{
					// A repeated id finds the same object already in result, so
					// AddOrUpdateInstrument does nothing and the result has no duplicates.
					result.AddOrUpdateInstrument(instrument);
				}
			}
			return result;
		}

		/// <summary>
		/// 0 for an unknown symbol.
		/// </summary>
		public decimal GetInstrumentPrice(string symbol)
		{
			IInstrument instrument = GetInstrument(symbol);
			return instrument == null ? 0m : instrument.Price;
		}

		public List<IInstrument> GetAllInstrumentsAsList()
		{
			// A copy, so callers can't change this list, though its instruments are shared.
			return new List<IInstrument>(_list);
		}

		public IEnumerator GetEnumerator()
		{
			return _list.GetEnumerator();
		}
	}
}
