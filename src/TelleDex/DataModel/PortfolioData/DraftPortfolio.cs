/*
 * A draft portfolio is built from the server's FullPortfolio and holds its instruments as
 * symbol-and-side entries, each with a percent of StartingCash. Entries are added, updated and
 * removed by that pair, so one symbol can sit on both sides. The draft converts back to a
 * FullPortfolio, where share counts are worked out at call time from the prices in
 * GameDataSource._instruments.
 */
using System;
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;

namespace TelleDex.DataModel.PortfolioData
{
	/// <summary>
	/// A draft portfolio: for each instrument a side and a percent of the starting cash.
	/// </summary>
	public class DraftPortfolio : IDraftPortfolio
	{
		private List<IDraftPortfolioInstrument> _instruments = new List<IDraftPortfolioInstrument>();

		public DraftPortfolio(FullPortfolio serverPortfolio, int userId)
		{
			UserId = userId;
			DraftPortfolioId = serverPortfolio.ID;
			DraftPortfolioName = serverPortfolio.Name;
			// Both casts from the server's integers to the enum take the value unchecked.
			DraftType = (DraftPortfolioType)serverPortfolio.PortfolioTypeID;
			StartingCash = serverPortfolio.StartingCash;
			UsageCount = serverPortfolio.UsageCount;
			if (serverPortfolio.PortfolioInstruments != null)
			{
				foreach (PortfolioInstrumentBase item in serverPortfolio.PortfolioInstruments)
				{
					// Going through AddOrUpdate merges server entries with the same symbol and
					// side, and the last percent wins.
					AddOrUpdateDraftPortfolioInstrument(item.Symbol, item.SharesPercent, (DraftPortfolioType)item.PortfolioTypeID);
				}
			}
		}

		public int DraftPortfolioId { get; private set; }
		public int UserId { get; private set; }
		public string DraftPortfolioName { get; set; }
		public DraftPortfolioType DraftType { get; set; }
		public decimal StartingCash { get; set; }
		public int UsageCount { get; private set; }

		public List<IDraftPortfolioInstrument> DraftPortfolioInstruments
		{
			get { return _instruments; }
		}

		public List<IDraftPortfolioInstrument> GetSelectedDraftPortfolioInstruments(DraftPortfolioType draftType)
		{
			return _instruments.FindAll(x => x.DraftType == draftType);
		}

		/// <summary>
		/// Adds on the short side for a short portfolio, otherwise on the long side.
		/// </summary>
		public void AddOrUpdateDraftPortfolioInstrument(string symbol, decimal PercentDistribution)
		{
			// Any draft type other than Short, Long included, puts the instrument on the long
			// side.
			AddOrUpdateDraftPortfolioInstrument(symbol, PercentDistribution,
				DraftType == DraftPortfolioType.Short ? DraftPortfolioType.Short : DraftPortfolioType.Long);
		}

		public void AddOrUpdateDraftPortfolioInstrument(string symbol, decimal PercentDistribution, DraftPortfolioType draftType)
		{
			// The match needs both symbol and side, so adding a symbol on the other side creates a
			// second entry.
			IDraftPortfolioInstrument existing = _instruments.Find(x => x.Symbol == symbol && x.DraftType == draftType);
			if (existing != null)
			{
				existing.PercentDistribution = PercentDistribution;
			}
			else
			{
				_instruments.Add(new DraftPortfolioInstrument(symbol, draftType, PercentDistribution));
			}
		}

		public void DeleteDraftPortfolioInstrument(string symbol, DraftPortfolioType draftType)
		{
			// Removes every match. A symbol and side that are absent leave the list unchanged.
			_instruments.RemoveAll(x => x.Symbol == symbol && x.DraftType == draftType);
		}

		public decimal CashAllocatedForTransactions()
		{
			decimal total = 0m;
			foreach (IDraftPortfolioInstrument instrument in _instruments)
			{
				// Example: StartingCash 10000 with entries at 30 and 50 percent gives 3000 + 5000
				// = 8000, which leaves 2000 unallocated.
				total += instrument.GetCashAllottedForTransaction(StartingCash);
			}
			return total;
		}

		/// <summary>
		/// The wire form of a draft, with each instrument's share count at the current price.
		/// </summary>
		public static FullPortfolio CreateServerPortfolioFromClientDraftPorfolio(IDraftPortfolio draft)
		{
			FullPortfolio portfolio = new FullPortfolio
			{
				ID = draft.DraftPortfolioId,
				Name = draft.DraftPortfolioName,
				PortfolioTypeID = (int)draft.DraftType,
				StartingCash = draft.StartingCash,
				UsageCount = draft.UsageCount,
				PortfolioInstruments = new List<PortfolioInstrumentBase>()
			};
			foreach (IDraftPortfolioInstrument instrument in draft.DraftPortfolioInstruments)
			{
				portfolio.PortfolioInstruments.Add(new PortfolioInstrumentBase
				{
					PortfolioTypeID = (int)instrument.DraftType,
					Symbol = instrument.Symbol,
					SharesAbsolute = instrument.GetCalculatedShares(draft.StartingCash),
					SharesPercent = instrument.PercentDistribution
				});
			}
			return portfolio;
		}
	}

	public class DraftPortfolioInstrument : IDraftPortfolioInstrument
	{
		public DraftPortfolioInstrument(string symbol, DraftPortfolioType draftType, decimal percentDistribution)
		{
			Symbol = symbol;
			DraftType = draftType;
			PercentDistribution = percentDistribution;
		}

		public string Symbol { get; private set; }
		public DraftPortfolioType DraftType { get; private set; }
		public decimal PercentDistribution { get; set; }

		/// <summary>
		/// Whole shares the allotted cash buys at the current price; 0 without a price.
		/// </summary>
		public int GetCalculatedShares(decimal draftPortfolioTotalCash)
		{
			decimal price = GameDataSource._instruments == null ? 0m : GameDataSource._instruments.GetInstrumentPrice(Symbol);
			// Example: 10000 cash at 25 percent is 2500. At a price of 120 that is 20.83, floored
			// to 20 shares. A missing or non-positive price gives 0.
			return price <= 0 ? 0 : (int)Math.Floor(GetCashAllottedForTransaction(draftPortfolioTotalCash) / price);
		}

		public decimal GetCashAllottedForTransaction(decimal draftPortfolioTotalCash)
		{
			// PercentDistribution is on a 0 to 100 scale, so 25 means a quarter of the cash.
			return draftPortfolioTotalCash * PercentDistribution / 100m;
		}
	}
}
