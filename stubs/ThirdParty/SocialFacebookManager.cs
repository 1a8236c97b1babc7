// Stand-in for the game's Facebook wrapper (the Facebook SDK and its sign-in service cannot be had here).
// Sign-in succeeds only when a Facebook id is set (environment variable GAME_FACEBOOK_ID, or FacebookId);
// the friend picker returns the ids that GAME_FACEBOOK_FRIENDS (comma separated) or FriendIds lists.
// Results reach the caller's object through SendMessage, a frame later, as the SDK's callbacks would. The session
// outlives the game, as the SDK's does on the device: the signed-in state is kept in PlayerPrefs.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SocialFacebookManager : MonoBehaviour
{
    public static SocialFacebookManager singleton;

    public static string FacebookId = Environment.GetEnvironmentVariable("GAME_FACEBOOK_ID");
    public static string FriendIds = Environment.GetEnvironmentVariable("GAME_FACEBOOK_FRIENDS");

    // No picture can be fetched here.
    public Texture2D tempUserPhoto;

    private bool LoggedIn
    {
        get { return PlayerPrefs.GetInt("FacebookSession") == 1; }
        set { PlayerPrefs.SetInt("FacebookSession", value ? 1 : 0); }
    }

    void Awake()
    {
        singleton = this;
    }

    public void facebookLogin(GameObject callbackTarget = null)
    {
        LoggedIn = !string.IsNullOrEmpty(FacebookId);
        StartCoroutine(reply(callbackTarget, LoggedIn ? "facebookConnected" : "facebookConnectFailed", null));
    }

    public void facebookLogout()
    {
        LoggedIn = false;
    }

    public void facebookIsSessionValid(Action<bool> callback)
    {
        callback(LoggedIn);
    }

    public string getFacebookUserId()
    {
        return LoggedIn ? FacebookId : null;
    }

    public void inviteFacebookFriends(GameObject callbackTarget)
    {
        List<string> friends = new List<string>();
        if (LoggedIn && !string.IsNullOrEmpty(FriendIds))
        {
            foreach (string id in FriendIds.Split(','))
            {
                if (id.Trim().Length > 0)
                    friends.Add(id.Trim());
            }
        }
        StartCoroutine(reply(callbackTarget, "facebookUserListAcquired", friends));
    }

    private IEnumerator reply(GameObject target, string message, object value)
    {
        yield return null;
        if (target == null)
            yield break;
        if (value == null)
            target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        else
            target.SendMessage(message, value, SendMessageOptions.DontRequireReceiver);
    }
}
