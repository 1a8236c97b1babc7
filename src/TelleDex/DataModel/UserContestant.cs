/*
 * Tracks the local user's position in one contest: cash, the transaction list and the holdings
 * kept by an IHoldingsCalculator. Every transaction changes cash and holdings through
 * UpdateAssetsForTransaction, either one at a time through AddTransaction or by replaying the
 * whole server history after UpdateUserTransactionHistory replaces the list. PnL and the trade
 * limit are derived from cash plus holdings value.
 */
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.TransactionClasses;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace TelleDex.DataModel
{
    public class UserContestant
    {
        /// <summary>
        /// Base for AvailableCash and for PnL; set from the contest's starting cash.
        /// </summary>
        public decimal StartingCash;
        public List<ITransaction> TransactionHistory;
        public IHoldingsCalculator CurrentHoldingsCalculator;

        public UserContestant(int contestId, int playerId, decimal startingCash)
        {
            this.ContestId = contestId;
            this.PlayerId = playerId;
            this.StartingCash = startingCash;
            this.AvailableCash = this.StartingCash;
            this.TransactionHistory = new List<ITransaction>();
            
            this.CurrentHoldingsCalculator = new HoldingsCalculator();
        }

        #region ---------Public Proerties--------
        public int ContestId
        {
            get;
            set;
        }
        public int PlayerId
        {
            get;
            set;
        }

        public decimal AvailableCash
        {
            get;
            set;
        }

        private IInstruments _instruments
        {
            get { return GameDataSource._instruments; }
        }
        #endregion
        public void AddTransaction(ITransaction transaction)
        {                       
            UpdateAssetsForTransaction(transaction);
            this.TransactionHistory.Add(transaction);
        }

        /// <summary>
        /// PnL is cash plus each holding's current value and escrow, minus StartingCash. Example:
        /// starting cash 1,000,000, cash 900,000 and one holding worth 110,000 with no escrow give
        /// 10,000.
        /// </summary>
        public decimal CalculatePotentialPnL()
        {
            decimal holdingsTotal = 0;
            foreach (IHolding holding in CurrentHoldingsCalculator.AllHoldings)
            {
                holdingsTotal += holding.GetCurrentValue() + holding.Escrow;                
            }
            decimal rawTotal = this.AvailableCash + holdingsTotal;

            return rawTotal - StartingCash;
        }
       
        /// <summary>
        /// Resets cash and holdings before replaying, so the result depends only on the history
        /// list and its order.
        /// </summary>
        private void Calculate_Assets_FromTransactionHistory()
        {
            AvailableCash = this.StartingCash;                       
            CurrentHoldingsCalculator.internal_ClearHoldings();
            foreach (ITransaction transaction in this.TransactionHistory)
            {
                UpdateAssetsForTransaction(transaction);
            }
        }

        /// <summary>
        /// A single trade may use a quarter of cash plus total holdings value; with 1,000,000 cash
        /// and no holdings the limit is 250,000.
        /// </summary>
        public decimal GetMaxAllowedTradeAmount()
        {
            return (CurrentHoldingsCalculator.GetTotalValue() + this.AvailableCash) * 0.25m;
        }

        private void UpdateAssetsForTransaction(ITransaction transaction)
        {
            // Transaction types not matched below leave cash and holdings unchanged.
            switch (transaction.CurrentTransactionType)
            {
                // Covering a short releases escrow in proportion to the shares covered. Example:
                // with -10 shares and 2,000 escrow, buying 4 shares for 400 gives coveringShares 4
                // and escrowReturn -(4/-10)*2000 = 800, so amountRequired is -400, cash rises by
                // 400 and escrow drops by 800.
                case (int)TransactionTypes.Buy:
                    decimal escrowReturn = 0;
                    decimal amountRequired = transaction.Amount;
                    IHolding currentHolding = CurrentHoldingsCalculator.GetHolding(transaction.Symbol);
                    if (currentHolding != null && currentHolding.Shares < 0 && currentHolding.Escrow > 0)
                    {
                        // buying to cover shorts
                        int coveringShares = Math.Min((-currentHolding.Shares), transaction.Shares);
                        // The cast to decimal keeps the share ratio from being truncated by
                        // integer division.
                        escrowReturn = -((decimal)coveringShares/currentHolding.Shares) *currentHolding.Escrow;
                        amountRequired -= escrowReturn;
                    }
                    
                    AvailableCash -= amountRequired;
                        
                    CurrentHoldingsCalculator.internal_UpdateForTransaction(transaction.Symbol, transaction.Shares, transaction.Amount, 
                        -escrowReturn);
                    break;
                case (int)TransactionTypes.Sell:
                    AvailableCash += transaction.Amount;
                    CurrentHoldingsCalculator.internal_UpdateForTransaction(transaction.Symbol, -transaction.Shares, -transaction.Amount, 0);
                    break;
                // A short sale takes its amount out of cash and puts twice that amount into
                // escrow, which counts back into PnL; the holding's shares and cost go negative.
                case (int)TransactionTypes.SellShort:

                    AvailableCash -= transaction.Amount;
                    CurrentHoldingsCalculator.internal_UpdateForTransaction(transaction.Symbol, -transaction.Shares, -transaction.Amount,
                        transaction.Amount * 2);
                    break;
            }
        }

        /// <summary>
        /// Replaces the local history with the server's list, wrapping each entry for the current
        /// user, then recomputes cash and holdings from scratch; an empty list resets to starting
        /// cash with no holdings.
        /// </summary>
        public void UpdateUserTransactionHistory(List<ContestTransactionBase> serverTransactions)
        {
            this.TransactionHistory.Clear();
            foreach (ContestTransactionBase item in serverTransactions)
            {
                ITransaction transaction = new Transaction(DataRepositoryManager.instance.UserId, item);
                TransactionHistory.Add(transaction);
            }

            Calculate_Assets_FromTransactionHistory();
        }
    }
}
