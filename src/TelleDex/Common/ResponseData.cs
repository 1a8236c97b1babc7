using System;
using Newtonsoft.Json;
using TelleDex.ApiModels;

namespace TelleDex.Common
{
	/// <summary>
	/// A server reply as JSON text, with the request it answers.
	/// </summary>
	public class ResponseData
	{
		public string raw;
		public TelleDexRequestBase Request;

		public ResponseData(string json, TelleDexRequestBase request)
		{
			raw = json;
			Request = request;
		}

		/// <summary>
		/// Parses the reply. An empty or unreadable body gives a failed T instead of an exception.
		/// </summary>
		public T getResponse<T>() where T : TelleDexResponseBase, new()
		{
			try
			{
				T response = raw == null ? null : JsonConvert.DeserializeObject<T>(raw);
				if (response != null)
				{
					return response;
				}
			}
			catch (Exception e)
			{
				return new T { status = TelleDexResponseBase.STATUS_FAILED, errors = "The server reply could not be read: " + e.Message };
			}
			return new T { status = TelleDexResponseBase.STATUS_FAILED, errors = "The server sent an empty reply." };
		}
	}
}
