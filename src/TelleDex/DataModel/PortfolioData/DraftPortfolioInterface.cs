/*
 * Contracts for a draft portfolio and its instruments. A draft holds a name, a DraftPortfolioType,
 * starting cash and a list of instruments, each with a percent distribution. Instruments are
 * added, updated and deleted by symbol and type. Each instrument turns the portfolio's total cash
 * into a cash allotment and a share count.
 */
using UnityEngine;
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;

namespace TelleDex.DataModel.PortfolioData
{
    // Public interface for draft portfolio, implementation class is internal.
    public interface IDraftPortfolio
    {
        int DraftPortfolioId { get; }
        int UserId { get;  }
        string DraftPortfolioName { get; set; }
        DraftPortfolioType DraftType { get; set; }
        decimal StartingCash { get; set; }

        List<IDraftPortfolioInstrument> DraftPortfolioInstruments { get; }
        List<IDraftPortfolioInstrument> GetSelectedDraftPortfolioInstruments(DraftPortfolioType draftType);

        void AddOrUpdateDraftPortfolioInstrument(string symbol, decimal PercentDistribution);
        void AddOrUpdateDraftPortfolioInstrument(string symbol, decimal PercentDistribution, DraftPortfolioType draftType);
        void DeleteDraftPortfolioInstrument(string symbol, DraftPortfolioType draftType);
        decimal CashAllocatedForTransactions();

        int UsageCount { get; }
    }
   
    // Public interface for draft portfolio instruments, implementation class is internal.
    public interface IDraftPortfolioInstrument
    {
        string Symbol { get; }
        DraftPortfolioType DraftType { get; }
        decimal PercentDistribution { get; set; }

        /// <summary>
        /// Returns a whole share count as an int, while the cash allotment below it is a decimal.
        /// </summary>
        int GetCalculatedShares(decimal draftPortfolioTotalCash);
        decimal GetCashAllottedForTransaction(decimal draftPortfolioTotalCash);
    }
}
