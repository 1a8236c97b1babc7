/*
 * Keeps a UI marker over a world-space target. Each frame it projects the target, plus an offset,
 * through the game camera. It shows or hides the marker's children by whether that point is in
 * view, and moves the marker to the matching point under the UI camera. Taps either switch from
 * the map HUD to a set dialog or, when a contest is assigned, open its chat.
 */
using UnityEngine;
using TelleDex.DataModel.ContestData;
using TelleDex.DataModel.PlayerData;

public class BuildingInteraction : MonoBehaviour
{
    public Transform target;
    public Vector2 positionOffset;
    public Camera gameCamera;
    public Camera uiCamera;
    private Transform mTrans;
    // Starts as shown (the children are active), so the first Update hides them for a target out of view.
    private bool mIsVisible = true;
    public BFWUIManager.uiDialogs openDialogOnTap;
    public IContest myContest;
    public int TopPlayerID;
    public IPlayer TopPlayer;
    public UITexture userPhotoTexture;

    public bool disableIfInvisible = true;

    void Awake()
    {
        mTrans = transform;
    }

    /// <summary>
    /// Records the new state and sets every child's active flag to match. The marker object itself
    /// stays active, so Update keeps running.
    /// </summary>
    void SetVisible(bool val)
    {
        mIsVisible = val;
        for (int i = 0, imax = mTrans.childCount; i < imax; ++i)
            NGUITools.SetActive(mTrans.GetChild(i).gameObject, val);
    }

    public void button_selectBuilding()
    {
        if (openDialogOnTap == BFWUIManager.uiDialogs.none)
            return;

        BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.HUDMapHUD, false);
        BFWUIManager.singleton.transitionToDialog(openDialogOnTap, false);
    }

    public void SetPlayerData(TelleDex.DataModel.PlayerData.IPlayer player)
    {
        TopPlayer = player;
        if (userPhotoTexture != null) {
            Texture2D playerPhoto = null;
            if (player != null) {
                playerPhoto = player.PlayerImage;
            }
            if (playerPhoto == null)
                playerPhoto = GameDataSource.singleton.defaultUserPhoto;

            userPhotoTexture.mainTexture = playerPhoto;
        }
    }

    public void openContest()
    {
        if (myContest == null)
            return;
        popup_contestChat.singleton.currentContest = myContest;
        BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDMapHUD, BFWUIManager.uiDialogs.HUDContestChat, false);
    }

    virtual public void Update()
    {
        if (target == null) return;

        Vector3 wpos = target.position;
        wpos.x += positionOffset.x;
        wpos.y += positionOffset.y;
        // Viewport x and y run from 0 to 1 across the camera's view. z is the distance in front of
        // the camera and is negative when the point is behind it.
        Vector3 pos = gameCamera.WorldToViewportPoint(wpos);

        // Orthographic cameras skip the behind-camera check. With disableIfInvisible off, a point
        // in front counts as visible even when it is off screen.
        bool isVisible = (gameCamera.orthographic || pos.z > 0f) &&
            (!disableIfInvisible || pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f);

        if (mIsVisible != isVisible) SetVisible(isVisible);
        if (isVisible)
        {
            transform.position = uiCamera.ViewportToWorldPoint(pos);
            // Snaps local x and y down to whole units and flattens z. For example, 12.7 becomes 12
            // and -3.2 becomes -4.
            pos = mTrans.localPosition;
            pos.x = Mathf.FloorToInt(pos.x);
            pos.y = Mathf.FloorToInt(pos.y);
            pos.z = 0f;
            mTrans.localPosition = pos;
        }
        // Runs every frame the target is set, visible or not, so subclasses can react to either
        // state.
        OnUpdate(isVisible);
    }

    protected virtual void OnUpdate(bool isVisible)
    { }

}
