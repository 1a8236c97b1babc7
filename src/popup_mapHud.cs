/*
 * Drives the city map HUD, which shows the local user's name, photo and cash balance, a
 * notification indicator and a hamburger menu, and has buttons that swap this dialog for other
 * dialogs. One handler, HandleUserOperationResponse, receives replies from the user, banking and
 * instrument data managers. Each case unsubscribes from its own manager, and
 * transitionOutCompleted unsubscribes from all three. The profile display is chained: a missing
 * local user triggers GetUser, whose success runs updateProfileDisplay again, which then requests
 * BankingSummary to fill the cash label. On first showing, the welcome tip waits until instrument
 * prices are known.
 */
using UnityEngine;

using TelleDex.Common;
using TelleDex.ApiModels;
using TelleDex.DataModel;
using TelleDex.DataModel.DataCommon;
using TelleDex.DataModel.UserData;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.BankingData;
using TelleDex.DataModel.RepositoryData;

public class popup_mapHud : UIDialog 
{
	/// <summary>
	/// Assigned in initDialog and holds the most recently initialised instance.
	/// </summary>
	public static popup_mapHud singleton;
	
	public GameObject jukeboxButton;
	
	public BuildingInteraction contestInteraction1;
	public BuildingInteraction contestInteraction2;
	public BuildingInteraction contestInteraction3;
	
	public GameObject notificationsAvailableButton;
	public GameObject noNotificationsButton;
	public UILabel notificationsCountLabel;
	public GameObject notificationsAvailableContainer;
	
	public UILabel userNameLabel;
	public UILabel userCashAmountLabel;
	public UITexture userProfileImage;
	public UISprite profileInfoBackground;
	
	/// <summary>
	/// Stays false until a nonzero price is seen or GetMarketData succeeds. Once it is true, later
	/// transitions skip both the price check and the welcome tip.
	/// </summary>
	bool instrumentResponseFinished = false;
	
	public GameObject hamburgerMenuObject;
	/// <summary>
	/// Mirrors the active state of hamburgerMenuObject, so the two must always be changed together,
	/// as closeHamburgerMenu does.
	/// </summary>
	bool hamburgerMenuOpen = false;
	
	public override void initDialog ()
	{
		singleton = this;
		myDialogType = BFWUIManager.uiDialogs.HUDMapHUD;
		constantStackEntry = 50;
		
		base.initDialog ();
	}
	
	public override void transitionInPrepare()
	{
		// The labels are blanked so values from an earlier showing don't appear while fresh data
		// is requested in transitionInCompleted.
		userNameLabel.text = string.Empty;
		userCashAmountLabel.text = string.Empty;
		
		jukeboxButton.SetActive(false);
		
		closeHamburgerMenu();

		base.transitionInPrepare();
	}
	
	public override void transitionInCompleted()
	{
		// Hides the notification button at first; Update corrects it from the repository counter
		// on the next frame.
		updateNotifications(false);
		updateProfileDisplay();
		
		if (instrumentResponseFinished == false)
		{
			// do we have pricing?
			decimal firstPrice = 0m;
			// A zero price, or no instrument keyed "AAPL", is taken to mean prices haven't loaded.
			// For example, a price of 0 shows the wait dialog and subscribes, while a price of
			// 12.50 shows the tip at once.
			var firstInstrument = GameDataSource._instruments.GetInstrument("AAPL");
			if (firstInstrument != null)
				firstPrice = firstInstrument.Price;
			
			// we need pricing for tips
			if (firstPrice == 0m)
			{
				// No request is sent here. The HUD waits for the instruments manager to report
				// GetMarketData, and that reply closes the wait dialog.
				GameDataSource._instrumentsDataManager.DataReady += HandleUserOperationResponse;
				BFWUIManager.singleton.showWaitDialog("Getting the latest instrument prices. One moment...", true);
			}
			else
			{
				instrumentResponseFinished = true;
				TipsController.showTipIfUnseen("WelcomeTip", "CityTip", null);
			}
		}
		
		base.transitionInCompleted();
	}
	
	public override void transitionOutCompleted ()
	{
		// Removes the shared handler from all three managers so that replies arriving after the
		// HUD closes don't touch its labels.
		GameDataSource._bankingDataManager.DataReady -= HandleUserOperationResponse;
		GameDataSource._userDataManager.DataReady -= HandleUserOperationResponse;
		GameDataSource._instrumentsDataManager.DataReady -= HandleUserOperationResponse;
		
		base.transitionOutCompleted ();
	}
	
	/// <summary>
	/// Polls the repository every frame, so the badge count and the button state follow the counter
	/// without needing any event.
	/// </summary>
	public void Update()
	{
		int currentNotificationCount = GameDataSource._repository.TotalCurrentNotificationCounter;
		notificationsCountLabel.text = currentNotificationCount.ToString();
		updateNotifications(currentNotificationCount > 0);
	}
	
	private void updateNotifications(bool isVisible)
	{
		notificationsAvailableButton.SetActive(isVisible);
		noNotificationsButton.SetActive(!isVisible);
	}
	
	public void button_Notifications()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDNotifications);
	}

	public void button_Bank()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDBankPopup);
	}
	
	public void button_Friends()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDFriends);
	}
	
	private void updateProfileDisplay()
	{
		Debug.Log("======= updateProfileDisplay ========== ");
		// With no local user yet, GetUser is requested, and this method runs again from the
		// handler once the user arrives. A failed GetUser leaves the labels blank.
		if (GameDataSource._userDataManager.LocalUser == null)
		{
			Debug.Log("======= _localUser is null ========== ");
			getUserData();
		}
		else
		{
			userNameLabel.text = GameDataSource._userDataManager.LocalUser.Username;
			// Subscribes before requesting so the reply still reaches the handler if it arrives
			// during the call.
			GameDataSource._bankingDataManager.DataReady += HandleUserOperationResponse;
			GameDataSource._bankingDataManager.RequestOperationAction(OperationName.BankingSummary);
			// Falls back to the default photo when the user has no image.
			userProfileImage.mainTexture = GameDataSource._userDataManager.LocalUser.UserImage ?? GameDataSource.singleton.defaultUserPhoto;
		}
	}
	
	private void getUserData ()
	{
		GameDataSource._userDataManager.DataReady += HandleUserOperationResponse;
		GameDataSource._userDataManager.RequestOperationAction(OperationName.GetUser);
	}
	
	void HandleUserOperationResponse (OperationResponsePackage response)
	{
		// Replies for operations not listed here are ignored and leave every subscription as it
		// is.
		switch (response.CurrentOperationName)
		{
		case OperationName.GetUser:
			GameDataSource._userDataManager.DataReady -= HandleUserOperationResponse;
			if (string.IsNullOrEmpty (response.Errors) == true)
			{
				updateProfileDisplay();
			}
			break;
		case OperationName.GetMarketData:
			GameDataSource._instrumentsDataManager.DataReady -= HandleUserOperationResponse;
			
			if (string.IsNullOrEmpty (response.Errors) == true)
			{
				instrumentResponseFinished = true;
				BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup);
				
				// can we show a tip?
				TipsController.showTipIfUnseen("WelcomeTip", "CityTip", null);
			}
			else
			{
				// On failure the wait dialog is replaced by an OK dialog.
				// instrumentResponseFinished stays false, so the next transition checks prices
				// again.
				BFWUIManager.singleton.closeDialogThenShowOk(BFWUIManager.uiDialogs.commonWaitPopup, "Prices Unavailable", "Unable to get the latest instrument prices. Error: " + response.Errors);
			}
			break;
		case OperationName.BankingSummary:
			GameDataSource._bankingDataManager.DataReady -= HandleUserOperationResponse;
			if (string.IsNullOrEmpty (response.Errors) == true)
			{
				// Formats CurrentBalance from the banking summary; a reply with errors leaves the
				// label blank.
				userCashAmountLabel.text = EquationHelper.formatNumberValue( (response.ResponseObject as BankingSummaryBase).CurrentBalance );
			}
			break;
		}
	}
	
	public void button_ToggleHamburgerMenu()
	{
		hamburgerMenuOpen = !hamburgerMenuOpen;
		hamburgerMenuObject.SetActive(hamburgerMenuOpen);
	}
	
	public void button_Contests()
	{		
		closeHamburgerMenu();
		// The contests dialog serves both the lobby and the my-contests views, so the page type is
		// set before it opens.
		popup_contests.singleton.setPageType(popup_contests.contestPageTypes.Lobby);
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMyContests);
	}
	
	public void button_myContests()
	{
		closeHamburgerMenu();
		popup_contests.singleton.setPageType(popup_contests.contestPageTypes.MyContests);
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMyContests);
	}
	
	public void button_draftPortfolios()
	{
		closeHamburgerMenu();
		// Clearing the contest makes the portfolio book list every portfolio type and offer the
		// type chooser when creating a portfolio.
		popup_portfolioBook.singleton.selectedContest = null;
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDPortfolioBookPopup);
	}
	
	public void button_MyAccount()
	{
		closeHamburgerMenu();
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMyAccount);
	}

	public void button_BankIAP()
	{
		BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDBankPopup);
	}
	
	void closeHamburgerMenu()
	{
		hamburgerMenuOpen = false;
		hamburgerMenuObject.SetActive(false);
	}
}
