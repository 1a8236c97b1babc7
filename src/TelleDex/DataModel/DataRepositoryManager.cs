using System;
using System.Collections.Generic;
using TelleDex.ApiModels;
using TelleDex.Common;
using TelleDex.DataModel.ChatData;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.UserData;
using TelleDex.Server;
using UnityEngine;

namespace TelleDex.DataModel
{
	/// <summary>
	/// Owns the data managers, sends their requests through the server proxy and hands each reply
	/// to the manager the factory's table names.
	/// </summary>
	public class DataRepositoryManager : IDataRepositoryManager
	{
		/// <summary>
		/// Seconds between interval actions while a user is logged in.
		/// </summary>
		public const double IntervalSeconds = 5;

		public static DataRepositoryManager instance;

		private IServerProxy _serverProxy;
		private Dictionary<DataManagerName, IDataManager> _dataManagers;
		private Dictionary<OperationName, DataManagerName> _operationMapping;
		private DateTime _nextIntervalAction = DateTime.MinValue;

		public event ContestEvent ContestFinished;

		public string pushNotificationToken;
		public bool pushTokenSubmitted;
		public DateTime? InstrumentsStamp;
		public DateTime? KVPortfolioStamp;
		public DateTime? ContestTypesStamp;
		/// <summary>
		/// Time of the last my-contests reply.
		/// </summary>
		public DateTime lastContesFinishedCheck;
		public List<ContestStat> MyContestStats = new List<ContestStat>();

		public DataRepositoryManager(IServerProxy serverProxy)
		{
			instance = this;
			// The proxy stamps every request, the login too, with CurrentUser's id.
			CurrentUser = new User();
			KVPortfolios = new List<KVPortfolio>();
			_serverProxy = serverProxy;
			_serverProxy.ServerDataReceived += handleServerData;
			_dataManagers = DataManagersFactory.CreateDataManagers(this);
			_operationMapping = DataManagersFactory.CreateOperationDataManagerMapping();
		}

		public int UserId
		{
			get { return CurrentUser == null ? 0 : CurrentUser.UserId; }
		}

		/// <summary>
		/// Contests in a start or end notice window, counted by the interval action.
		/// </summary>
		public int ContestEventNotificationCounter { get; private set; }

		public int TotalCurrentNotificationCounter
		{
			get
			{
				int stored = CurrentUser == null || CurrentUser.PersistedState == null ? 0 : CurrentUser.PersistedState.Notifications.Count;
				return stored + ContestEventNotificationCounter;
			}
		}

		public IUser CurrentUser { get; set; }
		public Int64 SessionToken { get; set; }
		public TimeSpan ServerClockSync { get; set; }
		public List<KVPortfolio> KVPortfolios { get; set; }
		public string LatestPriceData { get; set; }

		public void RequestServerOperation(OperationName operationName, TelleDexRequestBase request)
		{
			_serverProxy.GetData(operationName, request);
		}

		public IDataManager GetDataManager(DataManagerName dataManagerName)
		{
			return _dataManagers[dataManagerName];
		}

		/// <summary>
		/// After login: loads the instruments (then sectors and prices) and initialises every manager.
		/// </summary>
		public void InitializeInstruments()
		{
			GetDataManager(DataManagerName.Instrument).RequestOperationAction(OperationName.GetInstruments);
			InitializeAllDataManagers();
		}

		public void InitializeAllDataManagers()
		{
			foreach (IDataManager manager in _dataManagers.Values)
			{
				manager.Initialize();
			}
		}

		public void WriteDebug(string message)
		{
			Debug.Log(message);
		}

		/// <summary>
		/// Called every frame; at most every IntervalSeconds while logged in, runs each manager's
		/// interval action, polls general messages and recounts the contest notices.
		/// </summary>
		public void ExecuteIntervalAction()
		{
			if (SessionToken == 0 || CurrentUser == null || DateTime.Now < _nextIntervalAction)
			{
				return;
			}
			_nextIntervalAction = DateTime.Now.AddSeconds(IntervalSeconds);
			foreach (IDataManager manager in _dataManagers.Values)
			{
				manager.ExecuteIntervalAction();
			}
			ChatDataManager chat = (ChatDataManager)GetDataManager(DataManagerName.Chat);
			chat.GetLatestGeneralMessages();

			int count = 0;
			INotification notification;
			foreach (IContestInternal contest in ((IContestDataManager)GetDataManager(DataManagerName.Contest)).Contests.GetAllContests())
			{
				if (chat._notificationsProcessor.TryGetContestEventNotification(-1, contest, out notification))
				{
					count++;
				}
			}
			ContestEventNotificationCounter = count;
		}

		private void handleServerData(OperationName operationName, ResponseData responseData)
		{
			DataManagerName managerName;
			if (!_operationMapping.TryGetValue(operationName, out managerName))
			{
				WriteDebug("No data manager takes the reply to " + operationName + "; ignored.");
				return;
			}
			GetDataManager(managerName).HandleServerOperationResponse(operationName, responseData);
		}
	}
}
