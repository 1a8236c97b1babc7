/*
 * Friends popup that requests the friend list each time it opens. When that response arrives, it
 * fetches player records for the local user's friend IDs and fills an infinite scroller. Once
 * open, it shows a tip if the player has not seen it, then offers Facebook sync if the user has no
 * Facebook ID. The DataReady subscription added on open is removed when the closing transition
 * completes. Facebook connection and friend-list results arrive through the public methods named
 * after those events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using TelleDex.DataModel.ChatData;
using TelleDex.Common;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.UserData;
using Mivevik.SpawnSystem;

public class popup_Friends : UIDialog 
{
    #region Variables
    public InfiniteScroller myInfScroller;
    public static popup_Friends singleton;
    SpawnPool friendEntryPool = null;
    IUser localUser;
    public List<IPlayer> currentFriendList = new List<IPlayer>();
    #endregion

    #region Functions
    public override void initDialog()
    {
        singleton = this;

        myDialogType = BFWUIManager.uiDialogs.HUDFriends;
        base.initDialog();
    }
    
    public override void transitionInPrepare()
    {
        // The pool is looked up on the first open and kept for later opens.
        if (friendEntryPool == null) {
            friendEntryPool = SpawnPoolOverlord.singleton.getSpawnPool("FriendEntry");
        }
        // The user is captured before the request so that HandleDataReady can read its UserFriends
        // when the reply arrives.
        localUser = GameDataSource._userDataManager.LocalUser;

        // The handler is added on every open and removed only in transitionOutCompleted. Replies
        // other than GetFriendList leave it subscribed.
        GameDataSource._userDataManager.DataReady += HandleDataReady;
        GameDataSource._userDataManager.RequestOperationAction(OperationName.GetFriendList, null);
        
        base.transitionInPrepare();
    }

    public override void transitionInCompleted()
    {
        // An unseen tip is shown first, with showFacebookYesNoPopup named as the action to run
        // after it. Otherwise the Facebook prompt is checked straight away.
        if (!TipsController.hasTipBeenSeen("PlayWithFriendsTip")) {
            TipsController.showTipIfUnseen("PlayWithFriendsTip", string.Empty, gameObject, "showFacebookYesNoPopup");
        }
        else {
            showFacebookYesNoPopup();
        }
        base.transitionInCompleted();
    }

    public void showFacebookYesNoPopup() {
        // A user who already has a Facebook ID sees nothing here.
        if (!localUser.FacebookID.HasValue) {
            BFWUIManager.singleton.showYesNoDialog( 
                                                   "Facebook Needed",
                                                   "Use Facebook to find and connect with friends! Want to sync Facebook with King of Trading now?",
                                                   "syncFacebook", "doNotSyncFacebook",
                                                   gameObject,
                                                   false);
        }
    }
    
    void HandleDataReady(OperationResponsePackage responsePackage)
    {
        OperationName operation = responsePackage.CurrentOperationName;
        if (operation != OperationName.GetFriendList)
            return;

        // The callback clears the list and the scroller, then rebuilds both. Cell index i is added
        // together with currentFriendList[i], so each cell index matches a list position. The
        // status value is not checked.
        GameDataSource._playersDataManager.getPlayers(localUser.UserFriends, (status, players) =>
        {
            //Effectively we've retrieved friends, add them to infScroller
            myInfScroller.clearDisplay();
            // Clearing first stops friends from piling up when the list is loaded again on a later
            // open.
            currentFriendList.Clear();
            int i = 0;
            foreach (IPlayer data in players)
            {
                currentFriendList.Add(data);
                myInfScroller.addCellToDisplay(i);
                i++;
            }
            myInfScroller.ResetPosition();
        });
    }

    public void syncFacebook() {
        BFWUIManager.singleton.showWaitDialog("Connecting to Facebook...", false);
        SocialFacebookManager.singleton.facebookLogin(gameObject);
    }

    public void doNotSyncFacebook() {
        closeDialog();
    }

    public override void transitionOutCompleted()
    {
        GameDataSource._userDataManager.DataReady -= HandleDataReady;
        myInfScroller.clearDisplay();
        
        base.transitionOutCompleted();
    }
    
    public void facebookConnected()
    {
        BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);
        // The stored Facebook ID must parse as a long; Convert.ToInt64 throws otherwise. The ID is
        // saved to the user before UpdateUser is called.
        localUser.FacebookID = System.Convert.ToInt64(SocialFacebookManager.singleton.getFacebookUserId());
        GameDataSource._userDataManager.UpdateUser(false, null);
    }

    public void facebookConnectFailed()
    {
        BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);   
    }
    
    public void facebookUserListAcquired(List<string> friendList)
    {
        // One message is built from the current user's ID and name and sent to every friend ID.
        // Each ID is parsed as a long, so a non-numeric ID throws and stops the sends after it.
        // Responses are ignored.
        var stringMessage = UserNotification.GenerateTransferMessage(GameDataSource._repository.CurrentUser.UserId,
                                                                        GameDataSource._repository.CurrentUser.Username);
        foreach(var friendId in friendList) {
            
            GameDataSource._serverProxy.SendDirectChatMessage(null, System.Convert.ToInt64(friendId), stringMessage, response => {});
        }
    }

    public void button_addFacebookFriends()
    {
        SocialFacebookManager.singleton.inviteFacebookFriends(gameObject);   
    }
    
    public void button_Back()
    {
        closeDialog();
    }

    void closeDialog() {
        if (BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDContestChat)) {
            //If we've got chat open, we're just overlaying on the left of the screen. Keep chat open.
            BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDContestChat, false);
        }
        else {
            // With no chat open, the map HUD replaces this dialog.
            BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD, false);
        }
    }
    #endregion
}
