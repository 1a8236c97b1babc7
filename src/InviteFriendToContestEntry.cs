/*
 * Shows one friend as a selectable invite row in the contest chat. Pressing it toggles the
 * selection, swaps the selected and unselected sprites, and adds or removes the player through the
 * chat popup. infScrollerUpdateIdx rebinds a reused row to another friend.
 */
using UnityEngine;
using TelleDex.DataModel.PlayerData;

public class InviteFriendToContestEntry : MonoBehaviour
{

    public UILabel userNameLabel;
    public UITexture userPhotoTexture;

    public UISprite selectedSprite;
    public UISprite unSelectedSprite;
    public UISprite inactiveSprite;

    /// <summary>
    /// Reset by initEntry with the sprites, so a reused row starts unselected.
    /// </summary>
    private bool isSelected = false;


    private IPlayer myUser;
    public void initEntry(IPlayer inPlayer)
    {
        myUser = inPlayer;
        isSelected = false;

        userNameLabel.text = inPlayer.PlayerUserName;

        // Players without an image get the default photo.
        userPhotoTexture.mainTexture = inPlayer.PlayerImage ?? GameDataSource.singleton.defaultUserPhoto;

        unSelectedSprite.gameObject.SetActive(true);
        inactiveSprite.gameObject.SetActive(false);
        selectedSprite.gameObject.SetActive(false);
    }

    public void button_selectFriend()
    {
        isSelected = !isSelected;

        unSelectedSprite.gameObject.SetActive(!isSelected);
        selectedSprite.gameObject.SetActive(isSelected);

        if (isSelected)
        {
            popup_contestChat.singleton.inviteFriend_addFriend(myUser);
        }
        else
        {
            popup_contestChat.singleton.inviteFriend_removeFriend(myUser);
        }
    }

    public void infScrollerUpdateIdx(int inIndex)
    {
        // The index points into the chat popup's current friend list.
        initEntry(popup_contestChat.singleton.currentFriendList[inIndex]);
    }
}
