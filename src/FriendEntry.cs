/*
 * Shows one friend in an infinite scroller and is rebound by index as rows are reused; vertical
 * drags are passed on to the scroller.
 */
using UnityEngine;
using TelleDex.DataModel.PlayerData;

public class FriendEntry : MonoBehaviour
{

    public UILabel friendNameLabel;
    public UITexture friendPhotoTexture;

    private InfiniteScroller myInfScroller;

    public void initEntry(IPlayer inUser)
    {
        myInfScroller = NGUITools.FindInParents<InfiniteScroller>(this.gameObject);

        Debug.Log("--- IN FRIEND: " + inUser.PlayerUserName);
        friendNameLabel.text = inUser.PlayerUserName;
        // Players without an image get the default photo.
        friendPhotoTexture.mainTexture = inUser.PlayerImage ?? GameDataSource.singleton.defaultUserPhoto;
    }

    public void button_selectFriend()
    {

    }

    public void infScrollerUpdateIdx(int inIndex)
    {
        initEntry(popup_Friends.singleton.currentFriendList[inIndex]);
    }

    public void OnDrag(Vector2 data)
    {
        // Horizontal motion is dropped, so the scroller only moves vertically.
        data.x = 0;
        myInfScroller.updateScroll(data);
    }
}
