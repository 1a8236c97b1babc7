/*
 * Shows one notification row and acts on it when pressed. initEntry stores the notification, shows
 * at most one of the four style holders, fills that style's text and zebra background, and for
 * contest notifications picks the long, short or all icon. button_viewEntry later reads the stored
 * notification: contest notifications open the results, preview or chat dialog for a contest taken
 * from the local cache or fetched from the server, and friend invites open a yes/no dialog.
 * initEntry must run before any button handler, since every handler reads _notification.
 */
using ChatWebClient_2017;
using TelleDex.DataModel.ChatData;
using TelleDex.DataModel.ContestData;
using TelleDex.ApiModels;
using TelleDex.Common;

using System;

using UnityEngine;

public class NotificationsListEntry
    : MonoBehaviour
{
    /// <summary>
    /// Turns this item to light grey or to dark, to create a zebra striped affect
    /// </summary>
    public UISprite     greyBack;

    /// <summary>
    /// We need different holders for the different kinds of notification styles
    /// </summary>
    public GameObject   styleContest,
                        styleUser,
                        styleNews,
                        styleChat;

    /// <summary>
    /// The contest icon for longs
    /// </summary>
    public GameObject   contest_icon_long;

    /// <summary>
    /// The contest icon for shorts
    /// </summary>
    public GameObject   contest_icon_short;

    /// <summary>
    /// The contest icon for long/short ('All') contests
    /// </summary>
    public GameObject   contest_icon_longShort;

    /// <summary>
    /// The contest's info
    /// </summary>
    public UILabel      contest_label_info,                         
                        user_label_info,
                        news_label_info,
                        chat_label_info;

    /// <summary>
    /// The notification data object this entry best represents
    /// </summary>
    TelleDex.DataModel.ChatData.INotification _notification;

	/// <summary>
	/// Initializes the entry from a notification object
	/// </summary>
    /// <param name="isGreyEntry">If set to <c>true</c> make the background grey.</param>
    public void initEntry(bool isGreyEntry, INotification notification)
    {
        // Kept so that button_viewEntry and the friend-invite callbacks act on the same
        // notification that was displayed.
        _notification = notification;

        SetNotificationButtonVisibility (notification.GetNotificationStyle ());
        SetNotificationButtonDisplay (notification);

        // True gives alpha 0.7 and false gives 0.1, so a caller alternating the flag per row gets
        // the zebra striping.
        greyBack.alpha = isGreyEntry ? .7f : .1f;
	}

    /// <summary>
    /// Make the correct notification button visible
    /// </summary>
    /// <param name="style">Style.</param>
    private void SetNotificationButtonVisibility(TelleDex.DataModel.ChatData.NotificationStyle style)
    {
        // Each holder is active only when its style matches, so a style outside these four leaves
        // all four hidden.
        styleChat.SetActive(style == TelleDex.DataModel.ChatData.NotificationStyle.Chat);

        styleUser.SetActive(style == TelleDex.DataModel.ChatData.NotificationStyle.User);

        styleNews.SetActive(style == TelleDex.DataModel.ChatData.NotificationStyle.News);

        styleContest.SetActive(style == TelleDex.DataModel.ChatData.NotificationStyle.Contest);
    }

    /// <summary>
    /// Set the notification display
    /// </summary>
    /// <param name="notification">Notification.</param>
    private void SetNotificationButtonDisplay(INotification notification)
    {
        switch (notification.GetNotificationStyle())
        {
            case TelleDex.DataModel.ChatData.NotificationStyle.User:
                user_label_info.text = notification.GetDisplayMessage ();
                break;

            case TelleDex.DataModel.ChatData.NotificationStyle.Contest:
                // Hiding all three icons first means none stays on from a previous notification if
                // the property lookup or conversion below throws.
                contest_icon_long.SetActive (false);
                contest_icon_longShort.SetActive (false);
                contest_icon_short.SetActive (false);

                contest_label_info.text = notification.GetDisplayMessage ();

                // The stored property is converted to an int and cast to DraftPortfolioType; a
                // value other than Long, Short or All leaves every icon hidden.
                DraftPortfolioType thisType = (DraftPortfolioType)Convert.ToInt32(notification.NotificationProperties["contestPortfolioTypeId"]);

                contest_icon_long.SetActive(thisType == DraftPortfolioType.Long);
                contest_icon_short.SetActive(thisType == DraftPortfolioType.Short);
                contest_icon_longShort.SetActive(thisType == DraftPortfolioType.All);
                break;

            case TelleDex.DataModel.ChatData.NotificationStyle.News:
                news_label_info.text = notification.GetDisplayMessage ();
                break;

            // Chat notifications set no text, so chat_label_info keeps whatever it last held.
            case TelleDex.DataModel.ChatData.NotificationStyle.Chat:
                break;
        }
    }

	/// <summary>
	/// Button function for when the notifcation item is used
	/// this is called contest, because a contest notification is most frequently interacted with
	/// </summary>
	public void button_viewEntry()
    {
        TelleDex.DataModel.ChatData.NotificationStyle style = _notification.GetNotificationStyle();

        Debug.Log("--- VIEW ENTRY STYLE: " + style);

        switch (style)
        {
            case TelleDex.DataModel.ChatData.NotificationStyle.Contest:
                // Only this prefix is looked up in the local contest cache; any other contest
                // notification is fetched from the server.
                if (_notification.NotificationPrefix == "@@ContestEvent:")
                {
                    GetContestFromLocalCache();
                }
                else
                {
                    GetContestFromServer();
                }
                break;

            case TelleDex.DataModel.ChatData.NotificationStyle.Chat:
                break;

            case TelleDex.DataModel.ChatData.NotificationStyle.News:
                break;

            case TelleDex.DataModel.ChatData.NotificationStyle.User:
                // Only friend invites react to a press; other user notifications do nothing.
                if (_notification.NotificationPrefix == "@@FBFriendInvite:")
                {
                    // The yes and no handlers are passed by name together with this gameObject, so
                    // renaming acceptMyFriend or rejectMyInvite breaks this dialog.
                    BFWUIManager.singleton.showYesNoDialog("Facebook Invite", _notification.GetDisplayMessage() + " Do you accept?", "acceptMyFriend", "rejectMyInvite", gameObject, false);
                }
                break;
        }
	}

    private void GetContestFromLocalCache()
    {
        // int.Parse throws if the stored contestId is not a whole number.
        int contestId = int.Parse(_notification.NotificationProperties["contestId"]);

        // The result is used below without a null check, so the contest must already be in the
        // cache.
        IContest contest = GameDataSource._contestDataManager.Contests.GetContestById (contestId);

        // Completed contests go to results. Otherwise a contest with no contestant info for the
        // local user, or info for another player, opens the preview. For example, an active
        // contest whose PlayerId equals the local UserId goes to chat.
        if (contest.State == ContestState.Complete)
        {
            popup_Results.singleton.currentContest = contest;
            BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDNotifications, BFWUIManager.uiDialogs.HUDContestResults, false);
        }
        else if (contest.UserContestantInfo == null || contest.UserContestantInfo.PlayerId != GameDataSource._userDataManager.LocalUser.UserId)
        {
            popup_contestPreview.singleton.currentContest = contest;
            // The contests page is switched to the lobby before the preview opens.
            popup_contests.singleton.setPageType(popup_contests.contestPageTypes.Lobby);
            BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDNotifications, BFWUIManager.uiDialogs.HUDContestPreview, false);
        }
        else
        {
            popup_contestChat.singleton.currentContest = contest;
            BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDNotifications, BFWUIManager.uiDialogs.HUDContestChat, false);
        }
    }

    private void GetContestFromServer()
    {
        IContest myContest = null;

        int contestId = int.Parse (_notification.NotificationProperties["contestId"]);
        int contestTypeId = int.Parse(_notification.NotificationProperties["contestTypeId"]);

        Debug.Log("Getting contest from server, need contest id " + contestId);
        // The request is asynchronous, so myContest is only set inside the callback, after this
        // method has returned.
        GameDataSource._serverProxy.GetContestList(contestTypeId, 0, null, (resp_GetContestList response) =>
        {
            // A failed response takes no action and leaves the row as it was.
            if(response.isSuccess)
            {
                // The fetched list is searched by ScheduledContestID; a missing match means the
                // contest is no longer listed.
                ScheduledContestBase contest = response.contests.Find(x => x.ScheduledContestID == contestId);

                if (contest != null)
                {
                    myContest = new Contest(contest);
                    //Check for Result
                    if (myContest.State == ContestState.Complete)
                    {
                        popup_Results.singleton.currentContest = myContest;
                        BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDNotifications, BFWUIManager.uiDialogs.HUDContestResults, false);
                    }
                    // Every Contest gets a contestant of the local user, so entry is told by the
                    // local My Contests cache.
                    else if (GameDataSource._contestDataManager.Contests.GetContestById(contestId) == null)
                    {
                        popup_contestPreview.singleton.currentContest = myContest;
                        popup_contests.singleton.setPageType(popup_contests.contestPageTypes.Lobby);
                        BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDNotifications, BFWUIManager.uiDialogs.HUDContestPreview, false);
                    }
                    else
                    {
                        // Chat gets the cached contest rather than the one just built from the
                        // server data.
                        popup_contestChat.singleton.currentContest = GameDataSource._contestDataManager.Contests.GetContestById(contestId);
                        BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDNotifications, BFWUIManager.uiDialogs.HUDContestChat, false);
                    }
                }
                else
                {
                    // The row is hidden and the notification deleted from persisted state, so the
                    // missing contest is not offered again.
                    BFWUIManager.singleton.showOkDialog("Notice", "The original contest is no longer available", "OK", null, false);
                    gameObject.SetActive(false);
                    GameDataSource._repository.CurrentUser.PersistedState.DeleteNotification(_notification.NotificationId);
                }
            }
        });
    }

    public void acceptMyFriend()
    {
        // The notifications dialog closes at once. The notification is deleted only when the
        // AddFriend callback runs, and the callback does not check the response.
        popup_Notifications.singleton.button_Back();

        GameDataSource._serverProxy.AddFriend(Convert.ToInt32(_notification.NotificationProperties["fromUserId"]), (TelleDexResponseBase response) =>
        {
            GameDataSource._repository.CurrentUser.PersistedState.DeleteNotification(_notification.NotificationId);
        });
    }

    public void rejectMyInvite()
    {
        // Rejecting makes no server call; it only deletes the notification and closes the dialog.
        GameDataSource._repository.CurrentUser.PersistedState.DeleteNotification(_notification.NotificationId);
        popup_Notifications.singleton.button_Back();
    }
}
