/*
 * Loads the instrument list, and only after a successful reply asks for the sectors and the
 * prices. Sector lists go to the repository's KVPortfolios and are copied onto each instrument's
 * SectorClassTypes. Prices are parsed from JSON text and applied symbol by symbol. applySectors
 * runs both when the instruments arrive and when the sectors arrive, so whichever reply comes
 * second fills the sector names in.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using TelleDex.ApiModels;
using TelleDex.Common;

namespace TelleDex.DataModel.InstrumentData
{
	/// <summary>
	/// Loads the instruments, the sectors (KVPortfolios) and the prices. Prices come as JSON text:
	/// [{"Symbol":"AAPL","Price":123.45,"PreviousClose":120.0}, ...].
	/// </summary>
	public class InstrumentsDataManager : DataManagerBase
	{
		/// <summary>
		/// Json.NET fills these fields by name from each entry of the price JSON.
		/// </summary>
		private class MarketQuote
		{
			public string Symbol;
			public decimal Price;
			public decimal PreviousClose;
		}

		private IDataRepositoryManager _repository;
		private Instruments _instruments = new Instruments();

		public InstrumentsDataManager(IDataRepositoryManager repository)
		{
			_repository = repository;
		}

		public IInstruments Instruments
		{
			get { return _instruments; }
		}

		/// <summary>
		/// GetInstruments also fetches the sectors and prices once the instruments have arrived.
		/// </summary>
		public override void RequestOperationAction(OperationName operationName, Dictionary<string, object> supportingData)
		{
			switch (operationName)
			{
			case OperationName.GetInstruments:
				_repository.RequestServerOperation(OperationName.GetInstruments, new req_GetInstruments());
				break;
			case OperationName.GetKVPortfolios:
				_repository.RequestServerOperation(OperationName.GetKVPortfolios, new req_GetKVPortfolios());
				break;
			case OperationName.GetMarketData:
				_repository.RequestServerOperation(OperationName.GetMarketData, new req_GetMarketData());
				break;
			}
		}

		public override void HandleServerOperationResponse(OperationName operationName, ResponseData ResponseData)
		{
			switch (operationName)
			{
			case OperationName.GetInstruments:
				resp_GetInstruments instrumentsResponse = ResponseData.getResponse<resp_GetInstruments>();
				// On failure nothing is added or requested, but the package below is still sent
				// with the instruments already held.
				if (instrumentsResponse.isSuccess && instrumentsResponse.instruments != null)
				{
					foreach (InstrumentBase data in instrumentsResponse.instruments)
					{
						_instruments.AddOrUpdateInstrument(new Instrument(data));
					}
					// Sectors loaded by an earlier GetKVPortfolios are applied to the new
					// instruments straight away.
					applySectors();
					// The sector and price requests follow each successful GetInstruments reply,
					// so loading the instruments again fetches both again.
					RequestOperationAction(OperationName.GetKVPortfolios, null);
					RequestOperationAction(OperationName.GetMarketData, null);
				}
				sendResponsePackage(operationName, _instruments, new OperationResponseStatus(instrumentsResponse));
				break;
			case OperationName.GetKVPortfolios:
				resp_GetKVPortfolios sectorsResponse = ResponseData.getResponse<resp_GetKVPortfolios>();
				if (sectorsResponse.isSuccess)
				{
					// The sectors come as JSON text inside data. An empty data gives an empty
					// list, while malformed JSON throws from DeserializeObject here.
					List<KVPortfolio> sectors = string.IsNullOrEmpty(sectorsResponse.data) ? null : JsonConvert.DeserializeObject<List<KVPortfolio>>(sectorsResponse.data);
					_repository.KVPortfolios = sectors ?? new List<KVPortfolio>();
					applySectors();
				}
				sendResponsePackage(operationName, _repository.KVPortfolios, new OperationResponseStatus(sectorsResponse));
				break;
			case OperationName.GetMarketData:
				resp_GetMarketData marketResponse = ResponseData.getResponse<resp_GetMarketData>();
				// Exactly one package goes out per reply: UpdateMarketData sends it on success,
				// the else branch sends it on failure.
				if (marketResponse.isSuccess)
				{
					UpdateMarketData(marketResponse.data);
				}
				else
				{
					sendResponsePackage(operationName, null, new OperationResponseStatus(marketResponse));
				}
				break;
			}
		}

		/// <summary>
		/// Applies a price list to the known instruments and raises DataReady for GetMarketData.
		/// </summary>
		public void UpdateMarketData(string marketData)
		{
			// Malformed JSON throws here, before LatestPriceData is stored or any package is sent.
			List<MarketQuote> quotes = string.IsNullOrEmpty(marketData) ? null : JsonConvert.DeserializeObject<List<MarketQuote>>(marketData);
			if (quotes != null)
			{
				foreach (MarketQuote quote in quotes)
				{
					_instruments.UpdateInstrumentPrice(quote.Symbol, quote.Price, quote.PreviousClose);
				}
			}
			// The raw text is stored even when it is empty or parsed to no quotes.
			_repository.LatestPriceData = marketData;
			// Passes a null status, unlike the failure path, which builds one from the reply.
			sendResponsePackage(OperationName.GetMarketData, null, null);
		}

		// Each instrument lists the names of the sectors that contain its symbol.
		private void applySectors()
		{
			List<KVPortfolio> sectors = _repository.KVPortfolios ?? new List<KVPortfolio>();
			foreach (IInstrument instrument in _instruments)
			{
				((Instrument)instrument).SectorClassTypes = sectors
					.Where(x => x.Symbols != null && x.Symbols.Contains(instrument.InstrumentSymbol))
					.Select(x => x.Name).Distinct().ToList();
			}
		}
	}
}
