/*
 * Represents one trade. It is built either locally from user, contest, asset class, type, symbol
 * and share count with no price yet, or from a server transaction record. SetPrice fills in price
 * and amount, and Serialize packs the fields into a request for the server.
 */
using System;
using TelleDex.ApiModels;
using TelleDex.Common;


namespace TelleDex.DataModel.TransactionClasses
{
	public class Transaction : ITransaction, ITransactionInternal
	{
		int _userId;
		int _contestId;
		AssetClass _assetClass;
		int _transactionType;
		string _symbol;
		int _shares;
		decimal _price;
		decimal _amount;
		DateTime? _timePosted;

		/// <summary>
		/// Price and amount stay zero and TimePosted null until SetPrice is called.
		/// </summary>
		public Transaction (int userId, int contestId, AssetClass assetClass, int transactionType, string symbol, int shares)
		{
			_userId = userId;
			_contestId = contestId;
			_assetClass = assetClass;
			_transactionType = transactionType;
			_symbol = symbol;
			_shares = shares;
		}

		/// <summary>
		/// The asset class is not read from the server record, so it keeps the enum's default
		/// value.
		/// </summary>
		public Transaction (int userId, ContestTransactionBase serverTransaction)
		{
			_userId = userId;
			_contestId = serverTransaction.ContestID;
			_transactionType = serverTransaction.TransactionType;
			_symbol = serverTransaction.Symbol;
			// Convert.ToInt32 rounds the amount to the nearest whole number, while _amount below
			// uses the unrounded amount times price.
			_shares = Convert.ToInt32 (serverTransaction.Amount);
			_price = (decimal)serverTransaction.Price;
			_amount = (decimal)(serverTransaction.Amount * serverTransaction.Price);
			_timePosted = serverTransaction.TimePosted;
		}

		public int UserId {
			get {
				return _userId;
			}
		}
			
		public int ContestId {
			get {
				return _contestId;
			}
		}

		public AssetClass AssetClassType {
			get {
				return _assetClass;
			}
		}

		public int CurrentTransactionType {
			get {
				return _transactionType;
			}
		}

		public string Symbol {
			get {
				return _symbol;
			}
		}

		public int Shares {
			get {
				return _shares;
			}
		}

		public decimal Price {
			get {
				return _price;
			}
		}

		public decimal Amount {
			get {
				return _amount;
			}
		}

		public DateTime? TimePosted {
			get {
				return _timePosted;
			}
		}

		/// <summary>
		/// Asset class, transaction type and price are sent as strings; the other fields keep their
		/// numeric types.
		/// </summary>
		public TelleDexRequestBase Serialize ()
		{
			return new RootDataRequest () {
				data = new {
					UserID = _userId,
					ContestID = _contestId,
					AssetClassType = _assetClass.ToString(),
					TransactionType = _transactionType.ToString(),
					Symbol = _symbol,
					Shares = _shares,
					Price = _price.ToString()
				}
			};
		}

		public void SetPrice (decimal price)
		{
			_price = price;
			// Example: 10 shares at 4.5 give an amount of 45; locally built transactions get their
			// amount only here.
			_amount = _shares * price;
		}
	}
}
