/*
 * Keeps the user's draft portfolios in a list and sends the list, create, save and delete requests
 * through the repository. A list reply replaces the cache and a create reply adds the new draft. A
 * delete reply removes the draft by the id the original request carried, while a save reply leaves
 * the cache as it is, since the save was sent from the cached draft. Every reply, and a save for
 * an unknown id, ends in one response package.
 */
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;

namespace TelleDex.DataModel.PortfolioData
{
	/// <summary>
	/// The user's draft portfolios (the portfolio book), cached by id.
	/// </summary>
	public class PortfoliosDataManager : DataManagerBase, IPortfolioDataManager
	{
		private IDataRepositoryManager _repository;
		private List<IDraftPortfolio> _draftPortfolios = new List<IDraftPortfolio>();

		public PortfoliosDataManager(IDataRepositoryManager repository)
		{
			_repository = repository;
		}

		public List<IDraftPortfolio> AllDraftPortfolios
		{
			// A copy, so callers editing the list do not change the cache; the draft objects
			// themselves are shared.
			get { return new List<IDraftPortfolio>(_draftPortfolios); }
		}

		public IDraftPortfolio GetDraftPortfolio(int draftPortfolioId)
		{
			return _draftPortfolios.Find(x => x.DraftPortfolioId == draftPortfolioId);
		}

		public void ClearDraftPortfolios()
		{
			_draftPortfolios.Clear();
		}

		/// <summary>
		/// GetDraftPortfolios and CreateDraftPortfolio take no data; SaveDraftPortfolio and
		/// DeleteDraftPortfolio take "portfolioId" (int).
		/// </summary>
		public override void RequestOperationAction(OperationName operationName, Dictionary<string, object> supportingData)
		{
			switch (operationName)
			{
			case OperationName.GetDraftPortfolios:
				_repository.RequestServerOperation(operationName, new req_GetDraftPortfolios());
				break;
			case OperationName.CreateDraftPortfolio:
				// The server gives the new portfolio its id and starting cash.
				_repository.RequestServerOperation(operationName, new PortfolioRequest
				{
					portfolio = new FullPortfolio
					{
						Name = "New Portfolio",
						PortfolioTypeID = (int)DraftPortfolioType.Long,
						PortfolioInstruments = new List<PortfolioInstrumentBase>()
					}
				});
				break;
			case OperationName.SaveDraftPortfolio:
				// supportingData must hold "portfolioId" as a boxed int; a null dictionary, a
				// missing key or another type throws here.
				IDraftPortfolio draft = GetDraftPortfolio((int)supportingData["portfolioId"]);
				if (draft == null)
				{
					// An unknown id is answered at once through the same package path, with no
					// request sent.
					sendResponsePackage(operationName, null, failure("That portfolio is not in the portfolio book."));
					break;
				}
				_repository.RequestServerOperation(operationName, new PortfolioRequest { portfolio = DraftPortfolio.CreateServerPortfolioFromClientDraftPorfolio(draft) });
				break;
			case OperationName.DeleteDraftPortfolio:
				// Delete does not check the cache; the server decides whether the id exists.
				_repository.RequestServerOperation(operationName, new IDRequest { ID = (int)supportingData["portfolioId"] });
				break;
			}
		}

		public override void HandleServerOperationResponse(OperationName operationName, ResponseData ResponseData)
		{
			switch (operationName)
			{
			case OperationName.GetDraftPortfolios:
				resp_GetDraftPortfolios listResponse = ResponseData.getResponse<resp_GetDraftPortfolios>();
				if (listResponse.isSuccess && listResponse.portfolios != null)
				{
					// A successful list replaces the whole cache, and a failed one keeps the
					// previous drafts. Each draft takes the UserId current when the reply arrives.
					_draftPortfolios = listResponse.portfolios.ConvertAll(x => (IDraftPortfolio)new DraftPortfolio(x, _repository.UserId));
				}
				// Always a list, so the book can show it without checking the status.
				sendResponsePackage(operationName, AllDraftPortfolios, new OperationResponseStatus(listResponse));
				break;
			case OperationName.CreateDraftPortfolio:
				PortfolioResponse createResponse = ResponseData.getResponse<PortfolioResponse>();
				// The new id goes out boxed; the book opens the cached draft by it.
				object newId = null;
				if (createResponse.isSuccess)
				{
					// On success the reply's portfolio is taken to be present; it holds the id the
					// server assigned.
					_draftPortfolios.Add(new DraftPortfolio(createResponse.portfolio, _repository.UserId));
					newId = createResponse.portfolio.ID;
				}
				sendResponsePackage(operationName, newId, new OperationResponseStatus(createResponse));
				break;
			case OperationName.SaveDraftPortfolio:
				sendResponsePackage(operationName, null, new OperationResponseStatus(ResponseData.getResponse<PortfolioResponse>()));
				break;
			case OperationName.DeleteDraftPortfolio:
				TelleDexResponseBase deleteResponse = ResponseData.getResponse<TelleDexResponseBase>();
				if (deleteResponse.isSuccess)
				{
					_draftPortfolios.RemoveAll(x => x.DraftPortfolioId == ((IDRequest)ResponseData.Request).ID);
				}
				sendResponsePackage(operationName, null, new OperationResponseStatus(deleteResponse));
				break;
			}
		}

		private static OperationResponseStatus failure(string errors)
		{
			// Builds a failed base response, so the local error goes through the same status
			// constructor and ends up in GeneralDetails.
			return new OperationResponseStatus(new TelleDexResponseBase { status = TelleDexResponseBase.STATUS_FAILED, errors = errors });
		}
	}
}
