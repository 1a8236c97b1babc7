/*
 * Tracks stock positions per symbol and derives money figures from them. Holding keeps one
 * symbol's share count, escrow and accumulated traded value, looks up its instrument from
 * GameDataSource on first use and prices itself from Instrument.Price. HoldingsCalculator owns the
 * list of holdings, splits it by the sign of Shares into long (zero or more) and short (negative)
 * views, and sums current value and escrow across it. internal_UpdateForTransaction merges a trade
 * into the list by adding a new holding, accumulating into an existing one or removing it.
 */
using System.Collections.Generic;
using TelleDex.Common;
using TelleDex.DataModel.InstrumentData;

namespace TelleDex.DataModel.TransactionClasses
{
	///////////////////////////////////////////////////////////////////////
	//	HOLDING
	///////////////////////////////////////////////////////////////////////
	#region HOLDING
	public class Holding : IHolding
	{
		/// <summary>
		/// Cached lookup result; it stays null while GetInstrument finds no match, so each later
		/// read retries the lookup and logs the error again.
		/// </summary>
		IInstrument _instrument;

		/// <summary>
		/// The value argument becomes TradedValue, the running cost that average price and PnL are
		/// measured against.
		/// </summary>
		public Holding (string symbol, int shares, decimal value, decimal escrow)
		{
			Symbol = symbol;
			Shares = shares;
			Escrow = escrow;
			TradedValue = value;
		}

		public string Symbol { get; set; }
		public int Shares { get; set; }
		public decimal Escrow { get; set; }
		public decimal TradedValue { get; set; }

		public IInstrument Instrument {
			get {
				if (_instrument == null) {
					_instrument = GameDataSource._instruments.GetInstrument (Symbol);
					if (_instrument == null) {
						UnityEngine.Debug.LogError ("--- (" + Symbol + ") Holding: Instrument not found.");
					}
				}
				return _instrument;
			}
		}

		public decimal GetAveragePrice ()
		{
			// Zero shares return 0 instead of dividing, e.g. TradedValue 500 over 20 shares gives
			// 25.
			return Shares == 0 ? 0m : TradedValue / Shares;
		}

		public decimal GetCurrentValue ()
		{
			// Short holdings have negative Shares, so their current value comes out negative.
			return Shares * Instrument.Price;
		}

		public decimal GetPnL ()
		{
			// Example: 10 shares at price 12 against TradedValue 100 gives a PnL of 20.
			return Shares * Instrument.Price - TradedValue;
		}

		public decimal GetPercentPnL ()
		{
			try {
				// Dividing by the absolute TradedValue keeps the sign of the result equal to the
				// sign of the PnL; 20 on 100 gives 20. A zero TradedValue raises a decimal
				// DivideByZeroException, which the catch turns into 0.
				return (Shares * Instrument.Price - TradedValue) * 100m / System.Math.Abs (TradedValue);
			} catch {
				UnityEngine.Debug.LogError ("--- GetPercentPnL: Failed to calculate.");
				return 0m;
			}
		}

	}
	#endregion
		



	///////////////////////////////////////////////////////////////////////
	//	Holdings Calculator
	///////////////////////////////////////////////////////////////////////

	#region HOLDINGS CALCULATOR
	public class HoldingsCalculator : IHoldingsCalculator
	{
		/// <summary>
		/// The one list every view filters; AllHoldings hands out this list itself, so changes made
		/// through it change the calculator's state.
		/// </summary>
		List<IHolding> _holdings;

		public HoldingsCalculator ()
		{
			_holdings = new List<IHolding> ();
		}

		public List<IHolding> AllHoldings {
			get {
				return _holdings;
			}
		}

		public List<IHolding> LongHoldings {
			get {
				// FindAll builds a new list on each read, and a holding with zero shares counts as
				// long.
				return _holdings.FindAll (x => x.Shares >= 0);
			}
		}

		public List<IHolding> ShortHoldings {
			get {
				return _holdings.FindAll (x => x.Shares < 0);
			}
		}
		
		public IHolding GetHolding (string symbol)
		{
			// First holding whose symbol matches exactly, or null when there is none.
			return _holdings.Find(x => x.Symbol == symbol);
		}

		public decimal GetTotalValue ()
		{
			decimal value = 0;
			foreach (IHolding h in _holdings) {
				value += h.GetCurrentValue ();
			}
			return value;
		}

		public decimal GetTotalEscrow ()
		{
			decimal escrow = 0;
			foreach (IHolding h in _holdings) {
				escrow += h.Escrow;
			}
			return escrow;
		}

		/// <summary>
		/// INTERNAL FOR UNIT TESTING, DO NOT USE
		/// </summary>
		public void internal_UpdateForTransaction (string symbol, int shares, decimal value, decimal escrow)
		{
			// An unknown symbol adds a new holding with the given figures. A share count that
			// exactly cancels the existing one, e.g. -10 against 10, removes the holding without
			// adding its value or escrow. Any other count, e.g. -4 against 10, leaves 6 shares
			// with value and escrow summed.
			IHolding holding = _holdings.Find(x => x.Symbol == symbol);
			if (holding == null) {
				holding = new Holding (symbol, shares, value, escrow);
				_holdings.Add (holding);
			} else {
				if ((shares * -1) == holding.Shares) {
					// this is a covering transaction.  so remove the stock from holdings.
					_holdings.Remove (holding);
				} else {
					holding.Shares += shares;
					holding.Escrow += escrow;
					holding.TradedValue += value;
				}
			}
		}

		/// <summary>
		/// INTERNAL FOR UNIT TESTING, DO NOT USE
		/// </summary>
		public void internal_ClearHoldings ()
		{
			_holdings.Clear ();
		}

		/// <summary>
		/// Get the proper set of holdings list
		/// </summary>
		public List<IHolding> GetSelectedHoldings (DraftPortfolioType draftType)
		{
			List<IHolding> holdings;

			// Every draft type other than Long gets the short holdings, using the same filters as
			// LongHoldings and ShortHoldings.
			if (draftType == DraftPortfolioType.Long) {
				holdings = _holdings.FindAll (x => x.Shares >= 0);
			} else {
				holdings = _holdings.FindAll (x => x.Shares < 0);
			}
			return holdings;
		}

	}
	#endregion



}
