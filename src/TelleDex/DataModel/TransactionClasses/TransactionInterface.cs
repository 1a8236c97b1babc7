/*
 * Contracts for holdings and transactions. IHoldingsCalculator keeps holdings by symbol, split
 * into all, long and short lists, totals their value and escrow, and is changed through its
 * internal_ methods. Each IHolding exposes shares, escrow and traded value along with average
 * price, current value and PnL. An ITransaction describes one trade and serializes to a request,
 * and ITransactionInternal lets its price be set afterward.
 */
using System;
using System.Collections.Generic;
using TelleDex.Common;
using TelleDex.DataModel.InstrumentData;
using ProtoBuf;
using UnityEngine;

namespace TelleDex.DataModel.TransactionClasses
{
    public interface IHoldingsCalculator
    {
        List<IHolding> AllHoldings { get; }
        List<IHolding> LongHoldings { get; }
        List<IHolding> ShortHoldings { get; }

        IHolding GetHolding(string symbol);
        decimal GetTotalValue();
        decimal GetTotalEscrow();

        // internal functions.
        void internal_UpdateForTransaction(string symbol, int shares, decimal value, decimal escrow);
        void internal_ClearHoldings();
        List<IHolding>  GetSelectedHoldings(DraftPortfolioType draftType);
    }

    public interface IHolding
    {
        string Symbol { get; set; }
        int Shares { get; set; }
        decimal Escrow { get; set; }
        decimal TradedValue { get; set; }
        IInstrument Instrument { get; }

        decimal GetAveragePrice();
        decimal GetCurrentValue();
        decimal GetPnL();
        decimal GetPercentPnL();
    }

    public interface ITransaction
    {
        int UserId { get; }
        int ContestId { get; }
        AssetClass AssetClassType { get; }
        int CurrentTransactionType { get; }
        string Symbol { get; }
        int Shares { get; }
        decimal Price { get; }
        decimal Amount { get; }
        DateTime? TimePosted { get; }

        // methods.
        ApiModels.TelleDexRequestBase Serialize();
    }

    public interface ITransactionInternal : ITransaction
    {
        void SetPrice(decimal price);
    }
}
