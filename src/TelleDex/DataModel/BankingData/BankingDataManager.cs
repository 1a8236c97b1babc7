/*
 * Turns the banking operations into server requests through the repository and turns their replies
 * into response packages. BankingSummary sends a bare request and hands back the summary object
 * from the reply, while DepositCC sends the card form and hands back only a status. Any other
 * operation name is ignored in both directions.
 */
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;

namespace TelleDex.DataModel.BankingData
{
	/// <summary>
	/// The user's balance and card deposits.
	/// </summary>
	public class BankingDataManager : DataManagerBase
	{
		private IDataRepositoryManager _repository;

		public BankingDataManager(IDataRepositoryManager repository)
		{
			_repository = repository;
		}

		/// <summary>
		/// BankingSummary takes no data; DepositCC takes "bankDeposit" (PaymentFormCC).
		/// </summary>
		public override void RequestOperationAction(OperationName operationName, Dictionary<string, object> supportingData)
		{
			switch (operationName)
			{
			case OperationName.BankingSummary:
				_repository.RequestServerOperation(operationName, new TelleDexRequestBase());
				break;
			case OperationName.DepositCC:
				// supportingData must hold "bankDeposit" as a PaymentFormCC: a null dictionary, a
				// missing key or another type throws here before anything is sent.
				_repository.RequestServerOperation(operationName, new req_DepositCC { form = (PaymentFormCC)supportingData["bankDeposit"] });
				break;
			}
		}

		public override void HandleServerOperationResponse(OperationName operationName, ResponseData ResponseData)
		{
			switch (operationName)
			{
			case OperationName.BankingSummary:
				BankingSummaryResponse summaryResponse = ResponseData.getResponse<BankingSummaryResponse>();
				// getResponse always returns an object, a failed one when the body is empty or
				// unreadable, so summaryResponse can be read without a null check.
				sendResponsePackage(operationName, summaryResponse.BankingSummary, new OperationResponseStatus(summaryResponse));
				break;
			case OperationName.DepositCC:
				sendResponsePackage(operationName, null, new OperationResponseStatus(ResponseData.getResponse<resp_DepositCC>()));
				break;
			}
		}
	}
}
