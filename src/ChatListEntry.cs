/*
 * Fills one chat row from a message. Name, body and a formatted post time are set at once. The
 * sender's photo arrives later through an asynchronous player lookup. The background, sizing
 * sprite and scroll collider are sized to the body label's height.
 */
using UnityEngine;
using System.Collections.Generic;

using TelleDex.DataModel;
using TelleDex.ApiModels;
using Mivevik.SpawnSystem;
using TelleDex.DataModel.PlayerData;
using TelleDex.Common;

public class ChatListEntry : MonoBehaviour {

    public UILabel userNameLabel; // Member monikor
    public UILabel timeLabel;
    public UILabel chatBodyLabel;
    public UITexture userPhotoTexture;

    public UISprite greyBackSprite;
    public UISprite sizingSprite;
    public BoxCollider scrollBoxCollider;
    
    public void initEntry(ChatMessageBase inChat, bool isGrey) {
        userNameLabel.text = inChat.FromUserName;
        chatBodyLabel.text = inChat.Message;
        // Twelve-hour time with AM/PM, then weekday, month name, two-digit day and year.
        timeLabel.text = inChat.TimePosted.ToString("hh:mm:ss tt, dddd, MMMM dd, yyyy");
        Debug.LogWarning(timeLabel.text);

        GameDataSource._playersDataManager.getPlayers(new List<int> { inChat.FromUserID }, delegate (OperationResponseStatus status, List<IPlayer> players)
        {
            // Find returns null if the sender is missing from the reply; the default photo is used then.
            IPlayer sender = players.Find(s => s.PlayerId == inChat.FromUserID);
            Texture2D tempPic = (sender != null ? sender.PlayerImage : null);
            userPhotoTexture.mainTexture = (tempPic ?? GameDataSource.singleton.defaultUserPhoto);
            return;
        }
        );

        // Row height is the label height plus 5, never below 50. A 30-unit label gives 50. An
        // 80-unit label gives 85, a sizing sprite of 95, a collider centre of -(42 + 10) = -52 by
        // integer division, and a collider height of 105.
        int newHeight = chatBodyLabel.height + 5;
        if (newHeight < 50) newHeight = 50;

        greyBackSprite.height = newHeight;
        sizingSprite.height = newHeight + 10;
        scrollBoxCollider.center = new Vector3(-51f, (float)-(newHeight/2 + 10), 0f);
        scrollBoxCollider.size = new Vector3(sizingSprite.width, newHeight + 20, 0f);

        greyBackSprite.gameObject.SetActive(isGrey);
    }
        
}
