using UnityEngine;
using TelleDex.Common;
using TelleDex.DataModel;
using TelleDex.DataModel.BankingData;
using TelleDex.DataModel.ChatData;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.PortfolioData;
using TelleDex.DataModel.UserData;
using TelleDex.Server;

/// <summary>
/// The scene's access point to the data layer. Awake builds the repository on the ServerProxy of
/// this GameObject and publishes its managers; Update drives the repository's interval action.
/// </summary>
public class GameDataSource : MonoBehaviour
{
	public static GameDataSource singleton;

	public static DataRepositoryManager _repository;
	public static ServerProxy _serverProxy;
	public static IUserDataManager _userDataManager;
	public static IContestDataManager _contestDataManager;
	public static IPortfolioDataManager _PortfolioDataManager;
	public static InstrumentsDataManager _instrumentsDataManager;
	public static IInstruments _instruments;
	public static PlayersDataManager _playersDataManager;
	public static BankingDataManager _bankingDataManager;
	public static ChatDataManager _chatDataManager;
	public static NotificationsProcessor _notificationsProcessor;

	// Avatar for users and players without an image.
	public Texture2D defaultUserPhoto;
	public Color textColorStandard = Color.white;
	public Color textColorProfit = Color.green;
	public Color textColorLoss = Color.red;

	void Awake()
	{
		singleton = this;
		_serverProxy = GetComponent<ServerProxy>();
		if (_serverProxy == null)
		{
			_serverProxy = gameObject.AddComponent<ServerProxy>();
		}
		_repository = new DataRepositoryManager(_serverProxy);
		_userDataManager = (IUserDataManager)_repository.GetDataManager(DataManagerName.User);
		_contestDataManager = (IContestDataManager)_repository.GetDataManager(DataManagerName.Contest);
		_PortfolioDataManager = (IPortfolioDataManager)_repository.GetDataManager(DataManagerName.Portfolio);
		_instrumentsDataManager = (InstrumentsDataManager)_repository.GetDataManager(DataManagerName.Instrument);
		_instruments = _instrumentsDataManager.Instruments;
		_playersDataManager = (PlayersDataManager)_repository.GetDataManager(DataManagerName.Player);
		_bankingDataManager = (BankingDataManager)_repository.GetDataManager(DataManagerName.Banking);
		_chatDataManager = (ChatDataManager)_repository.GetDataManager(DataManagerName.Chat);
		_notificationsProcessor = _chatDataManager._notificationsProcessor;
	}

	void Update()
	{
		_repository.ExecuteIntervalAction();
	}

	/// <summary>
	/// Colour for a profit or loss figure: profit above 0, loss below, standard at 0.
	/// </summary>
	public Color getPNLColor(decimal value)
	{
		return value > 0 ? textColorProfit : value < 0 ? textColorLoss : textColorStandard;
	}
}
