using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Mivevik.SpawnSystem;

/// <summary>
/// Owns every dialog of the UI root and the stack of open ones. Dialogs open and close through their
/// UIDialogTransition; a transition takes a frame unless it is asked to be instant. Also runs the start
/// of the app: landing, then the wait popup while the pools and save data load, then welcome or login.
/// </summary>
public class BFWUIManager : MonoBehaviour
{
	#region Variables
	public enum uiDialogs
	{
		none,
		landingDialog,
		titleScreenDialog,
		loadingDialog,
		welcomeDialog,
		loginDialog,
		signupDialog,
		aboutDialog,
		termsOfServicePopup,
		privacyPolicyPopup,
		commonWaitPopup,
		commonOkayPopup,
		commonYesNoPopup,
		HUDMapHUD,
		// The map HUD is the main HUD that the loading dialog opens.
		mainHudDialog = HUDMapHUD,
		HUDGameTip,
		HUDNotifications,
		HUDBankPopup,
		HUDFriends,
		HUDMyAccount,
		HUDSettingsPopup,
		HUDMyContests,
		HUDContestPreview,
		HUDContestChat,
		HUDContestPortfolio,
		HUDContestResults,
		HUDPortfolioBookPopup,
		HUDDraftPortfolio,
		HUDMarketboard,
		HUDStockProfilePopup,
		HUDShareSellingConfirmation,
		HUDLeaderboard,
		HUDHelpPopup
	}

	enum dialogStates { Closed, Opening, Open, Closing }

	public static BFWUIManager singleton;

	// Open dialogs, top first. A dialog with a constantStackEntry keeps that place counted from the top;
	// the others stack by opening order just below the entry 0 popups.
	public List<UIDialog> dialogStack = new List<UIDialog>();

	Dictionary<uiDialogs, UIDialog> dialogs = new Dictionary<uiDialogs, UIDialog>();
	Dictionary<UIDialog, dialogStates> dialogState = new Dictionary<UIDialog, dialogStates>();
	// What to run once a dialog's running transition has ended.
	Dictionary<UIDialog, Action> afterTransition = new Dictionary<UIDialog, Action>();
	int transitionsRunning = 0;

	public bool dialogTransitionActive
	{
		get { return transitionsRunning > 0; }
	}
	#endregion

	#region Start
	void Awake()
	{
		singleton = this;
		foreach (UIDialog thisDialog in GetComponentsInChildren<UIDialog>(true))
		{
			thisDialog.initDialog();
		}
	}

	void Start()
	{
		transitionToDialog(uiDialogs.landingDialog, false);
		StartCoroutine(startUp());
	}

	IEnumerator startUp()
	{
		// The landing dialog opens the wait popup; the pools and the saved data load while it shows.
		while (!isDialogOpen(uiDialogs.commonWaitPopup))
			yield return null;

		if (SpawnPoolOverlord.singleton != null)
			yield return StartCoroutine(SpawnPoolOverlord.singleton.generateSpawnPools());
		SaveGameController.initSaveGameController();
		TipsController.initTipsController();
		TipsController.loadTips();

		// The login dialog logs saved credentials in by itself.
		bool hasCredentials = !string.IsNullOrEmpty(SaveGameController.getSaveGameDataStringValue("LoggedInUserName"))
			&& !string.IsNullOrEmpty(SaveGameController.getSaveGameDataStringValue("LoggedInUserPassword"));
		closeOpenDialog(uiDialogs.landingDialog);
		closeDialogThenOpenDialog(uiDialogs.commonWaitPopup, hasCredentials ? uiDialogs.loginDialog : uiDialogs.welcomeDialog);
	}

	public void registerDialog(UIDialog inDialog)
	{
		if (dialogs.ContainsKey(inDialog.myDialogType))
			Debug.LogWarning("--- Dialog " + inDialog.myDialogType + " registered twice; " + inDialog.name + " replaces " + dialogs[inDialog.myDialogType].name);
		dialogs[inDialog.myDialogType] = inDialog;
		dialogState[inDialog] = dialogStates.Closed;
	}
	#endregion

	#region Opening and closing
	public void transitionToDialog(uiDialogs dialog, bool instant)
	{
		UIDialog thisDialog = getDialog(dialog);
		if (thisDialog == null)
			return;

		switch (dialogState[thisDialog])
		{
			case dialogStates.Closed:
				beginTransitionIn(thisDialog, instant);
				break;
			case dialogStates.Closing:
				// Opens again once it has left the screen.
				queueAfterTransition(thisDialog, () => transitionToDialog(dialog, instant));
				break;
		}
	}

	public void closeOpenDialog(uiDialogs dialog, bool instant = false)
	{
		UIDialog thisDialog = getDialog(dialog);
		if (thisDialog == null)
			return;

		switch (dialogState[thisDialog])
		{
			case dialogStates.Open:
				beginTransitionOut(thisDialog, instant);
				break;
			case dialogStates.Opening:
			case dialogStates.Closing:
				// A close asked while closing also undoes a reopen already queued (closeDialogThenShowWait).
				queueAfterTransition(thisDialog, () => closeOpenDialog(dialog, instant));
				break;
		}
	}

	/// <summary>
	/// Opens the second dialog once the first has left the screen (at once when it is not open).
	/// </summary>
	public void closeDialogThenOpenDialog(uiDialogs closeDialog, uiDialogs openDialog, bool instant = false)
	{
		closeDialogThen(closeDialog, instant, () => transitionToDialog(openDialog, instant));
	}

	public void closeDialogThenShowOk(uiDialogs closeDialog, string title, string body, string okCommand = "", GameObject cmdTarget = null, bool instant = false)
	{
		closeDialogThen(closeDialog, instant, () => showOkDialog(title, body, okCommand, cmdTarget, instant));
	}

	public void closeDialogThenShowWait(uiDialogs closeDialog, string message, bool instant = false)
	{
		closeDialogThen(closeDialog, instant, () => showWaitDialog(message, instant));
	}

	public void closeAllDialogsExcept(uiDialogs keepDialog, bool instant = false)
	{
		foreach (UIDialog thisDialog in new List<UIDialog>(dialogStack))
		{
			if (thisDialog.myDialogType != keepDialog)
				closeOpenDialog(thisDialog.myDialogType, instant);
		}
	}

	public bool isDialogOpen(uiDialogs dialog)
	{
		UIDialog thisDialog;
		if (!dialogs.TryGetValue(dialog, out thisDialog))
			return false;
		return dialogState[thisDialog] == dialogStates.Open || dialogState[thisDialog] == dialogStates.Opening;
	}
	#endregion

	#region Common popups
	public void showWaitDialog(string message, bool instant = false)
	{
		if (deferWhileClosing(uiDialogs.commonWaitPopup, () => showWaitDialog(message, instant)))
			return;
		popup_wait.singleton.populateDialog(message);
		transitionToDialog(uiDialogs.commonWaitPopup, instant);
	}

	/// <summary>
	/// okCommand is sent to cmdTarget once the popup has closed; an empty command or a null target
	/// sends nothing.
	/// </summary>
	public void showOkDialog(string title, string body, string okCommand = "", GameObject cmdTarget = null, bool instant = false)
	{
		if (deferWhileClosing(uiDialogs.commonOkayPopup, () => showOkDialog(title, body, okCommand, cmdTarget, instant)))
			return;
		popup_okDialog.singleton.populateDialog(title, body);
		popup_okDialog.singleton.setActionCommands(okCommand ?? string.Empty, cmdTarget);
		transitionToDialog(uiDialogs.commonOkayPopup, instant);
	}

	public void showYesNoDialog(string title, string body, string yesCommand, string noCommand, GameObject cmdTarget, bool instant = false)
	{
		if (deferWhileClosing(uiDialogs.commonYesNoPopup, () => showYesNoDialog(title, body, yesCommand, noCommand, cmdTarget, instant)))
			return;
		popup_yesNoDialog.singleton.populateDialog(title, body);
		popup_yesNoDialog.singleton.setActionCommands(yesCommand, noCommand, cmdTarget);
		transitionToDialog(uiDialogs.commonYesNoPopup, instant);
	}
	#endregion

	#region Transitions
	UIDialog getDialog(uiDialogs dialog)
	{
		UIDialog thisDialog;
		if (!dialogs.TryGetValue(dialog, out thisDialog))
			Debug.LogError("--- No dialog is registered as " + dialog);
		return thisDialog;
	}

	void closeDialogThen(uiDialogs closeDialog, bool instant, Action then)
	{
		UIDialog thisDialog = getDialog(closeDialog);
		if (thisDialog == null || dialogState[thisDialog] == dialogStates.Closed)
		{
			then();
			return;
		}
		if (dialogState[thisDialog] == dialogStates.Opening)
		{
			queueAfterTransition(thisDialog, () => closeDialogThen(closeDialog, instant, then));
			return;
		}
		closeOpenDialog(closeDialog, instant);
		queueAfterTransition(thisDialog, then);
	}

	// A popup that is leaving the screen still sends its command when it has left, so a new one waits.
	bool deferWhileClosing(uiDialogs dialog, Action show)
	{
		UIDialog thisDialog;
		if (!dialogs.TryGetValue(dialog, out thisDialog) || dialogState[thisDialog] != dialogStates.Closing)
			return false;
		queueAfterTransition(thisDialog, show);
		return true;
	}

	void queueAfterTransition(UIDialog inDialog, Action then)
	{
		Action queued;
		afterTransition.TryGetValue(inDialog, out queued);
		afterTransition[inDialog] = queued + then;
	}

	void beginTransitionIn(UIDialog inDialog, bool instant)
	{
		dialogState[inDialog] = dialogStates.Opening;
		addToStack(inDialog);
		transitionsRunning++;

		inDialog.gameObject.SetActive(true);
		inDialog.transitionInPrepare();
		UIDialogTransition transition = inDialog.GetComponent<UIDialogTransition>();
		if (transition != null)
			transition.transitionDialogIn();

		if (instant)
			endTransitionIn(inDialog);
		else
			StartCoroutine(waitThenEnd(inDialog, true));
	}

	void endTransitionIn(UIDialog inDialog)
	{
		UIDialogTransition transition = inDialog.GetComponent<UIDialogTransition>();
		if (transition != null)
			transition.transitionInCompleted();
		dialogState[inDialog] = dialogStates.Open;
		transitionsRunning--;
		inDialog.transitionInCompleted();
		runAfterTransition(inDialog);
	}

	void beginTransitionOut(UIDialog inDialog, bool instant)
	{
		dialogState[inDialog] = dialogStates.Closing;
		transitionsRunning++;

		UIDialogTransition transition = inDialog.GetComponent<UIDialogTransition>();
		if (transition != null)
			transition.transitionDialogOut();

		if (instant)
			endTransitionOut(inDialog);
		else
			StartCoroutine(waitThenEnd(inDialog, false));
	}

	void endTransitionOut(UIDialog inDialog)
	{
		UIDialogTransition transition = inDialog.GetComponent<UIDialogTransition>();
		if (transition != null)
			transition.transitionOutCompleted();
		else
			inDialog.gameObject.SetActive(false);
		dialogState[inDialog] = dialogStates.Closed;
		dialogStack.Remove(inDialog);
		transitionsRunning--;
		inDialog.transitionOutCompleted();
		runAfterTransition(inDialog);
	}

	IEnumerator waitThenEnd(UIDialog inDialog, bool transitionIn)
	{
		yield return null;
		if (transitionIn)
			endTransitionIn(inDialog);
		else
			endTransitionOut(inDialog);
	}

	void runAfterTransition(UIDialog inDialog)
	{
		Action then;
		if (afterTransition.TryGetValue(inDialog, out then))
		{
			afterTransition.Remove(inDialog);
			then();
		}
	}

	void addToStack(UIDialog inDialog)
	{
		dialogStack.Remove(inDialog);
		int index = 0;
		while (index < dialogStack.Count && stackPlace(dialogStack[index]) < stackPlace(inDialog))
			index++;
		dialogStack.Insert(index, inDialog);
	}

	static float stackPlace(UIDialog inDialog)
	{
		return inDialog.constantStackEntry < 0 ? 0.5f : inDialog.constantStackEntry;
	}
	#endregion
}

// Named by the using lines of some screens; the manager itself is in the global namespace.
namespace BFWUIManager_Namespace
{
}
