using TelleDex.ApiModels;

namespace TelleDex.Common
{
	/// <summary>
	/// Outcome of an operation. GeneralDetails is null on success and holds the error text on
	/// failure.
	/// </summary>
	public class OperationResponseStatus
	{
		public bool IsSuccess { get; private set; }
		public string GeneralDetails { get; private set; }

		private OperationResponseStatus()
		{
		}

		public OperationResponseStatus(TelleDexResponseBase response)
		{
			IsSuccess = response != null && response.isSuccess;
			if (!IsSuccess)
			{
				GeneralDetails = response == null || string.IsNullOrEmpty(response.errors) ? "The request failed." : response.errors;
			}
		}

		public static OperationResponseStatus SuccessStatus()
		{
			return new OperationResponseStatus { IsSuccess = true };
		}
	}

	/// <summary>
	/// What DataReady hands to listeners. Errors is empty on success.
	/// </summary>
	public class OperationResponsePackage
	{
		public OperationName CurrentOperationName;
		public OperationResponseStatus ResponseStatus;
		public object ResponseObject;
		public string Errors;
	}
}
