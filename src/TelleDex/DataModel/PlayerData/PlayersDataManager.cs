using System;
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;

namespace TelleDex.DataModel.PlayerData
{
	/// <summary>
	/// Caches other players' profiles and fetches the ones it does not have.
	/// </summary>
	public class PlayersDataManager : DataManagerBase
	{
		private IDataRepositoryManager _repository;
		// Callbacks waiting for a GetPlayers reply, by the request they sent.
		private Dictionary<TelleDexRequestBase, Action<OperationResponseStatus>> _pending = new Dictionary<TelleDexRequestBase, Action<OperationResponseStatus>>();

		public IPlayers _players = new Players();

		public PlayersDataManager(IDataRepositoryManager repository)
		{
			_repository = repository;
		}

		/// <summary>
		/// Calls back at once when every player is cached; otherwise asks the server for the missing
		/// ones and calls back with all of them when the reply arrives. A null list gives an empty one.
		/// </summary>
		public void getPlayers(List<int> playerIds, Action<OperationResponseStatus, List<IPlayer>> callback)
		{
			if (playerIds == null)
			{
				playerIds = new List<int>();
			}
			List<int> missing = new List<int>();
			foreach (int id in playerIds)
			{
				if (!_players.ContainsPlayer(id) && !missing.Contains(id))
				{
					missing.Add(id);
				}
			}
			if (missing.Count == 0)
			{
				callback(OperationResponseStatus.SuccessStatus(), _players.GetPlayers(playerIds));
				return;
			}
			PlayerProfilesRequest request = new PlayerProfilesRequest { UserIDs = missing };
			_pending[request] = status => callback(status, _players.GetPlayers(playerIds));
			_repository.RequestServerOperation(OperationName.GetPlayers, request);
		}

		public override void HandleServerOperationResponse(OperationName operationName, ResponseData ResponseData)
		{
			if (operationName != OperationName.GetPlayers)
			{
				return;
			}
			PlayerProfilesResponse response = ResponseData.getResponse<PlayerProfilesResponse>();
			if (response.isSuccess && response.Profiles != null)
			{
				foreach (PlayerProfileBase profile in response.Profiles)
				{
					_players.AddOrUpdatePlayer(profile);
				}
			}
			Action<OperationResponseStatus> waiting;
			if (ResponseData.Request != null && _pending.TryGetValue(ResponseData.Request, out waiting))
			{
				_pending.Remove(ResponseData.Request);
				waiting(new OperationResponseStatus(response));
			}
		}
	}
}
