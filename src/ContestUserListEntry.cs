/*
 * Fills one ranked user row for the contest chat from an opponent's last rank and PnL and from its
 * player, which may be null. The rank is kept in rankNum, the name falls back to "N/A" and the
 * photo to the default one. Colour sprites are tinted red or blue by team in team contests and
 * white otherwise.
 */
using UnityEngine;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.ContestData;

public class ContestUserListEntry : MonoBehaviour
{
    public UILabel rankNumberLabel;
    public UILabel userNameLabel;
    public UILabel pAndLLabel;
    public UITexture userPhotoTexture;
    public UISprite[] colorSprites;
    public Color whiteCol;
    public Color blueCol;
    public Color redCol;
    public int rankNum;

    public GameObject[] entryCountIcons = new GameObject[5];

    public void initEntry(TelleDex.DataModel.OpponentContestant contestant, IPlayer inPlayer)
    {
        rankNum = contestant.LastRank;

        updatePnL(contestant.LastPNL);
        pAndLLabel.gameObject.SetActive(true);

        userNameLabel.text = inPlayer == null ? "N/A" : inPlayer.PlayerUserName;

        rankNumberLabel.text = contestant.LastRank.ToString();

        foreach (GameObject o in entryCountIcons)
        {
            o.SetActive(false);
        }

        // NumberOfEntries is a one-based index, so it must be between 1 and the icon count.
        entryCountIcons[contestant.NumberOfEntries - 1].SetActive(true);

        userPhotoTexture.mainTexture = (inPlayer != null ? inPlayer.PlayerImage : null) ?? GameDataSource.singleton.defaultUserPhoto;

        // Team mode is read from the chat popup's current contest, not from the contestant.
        if (popup_contestChat.singleton.currentContest.ContestTypeID == (int)ContestType.Team)
        {
            if (contestant.TeamID == 0)
            {
                Debug.Log("---- MAKING PLAYER RED");
                foreach (UISprite s in colorSprites)
                    s.color = redCol;
            }
            else
            {
                Debug.Log("---- MAKING PLAYER BLUE");
                foreach (UISprite s in colorSprites)
                    s.color = blueCol;
            }
        }
        else
        {
            foreach (UISprite s in colorSprites)
                s.color = whiteCol;
        }
    }

    /// <summary>
    /// Can be called again on its own to refresh the PnL text and colour without rebinding the row.
    /// </summary>
    public void updatePnL(decimal inPnL)
    {
        pAndLLabel.color = GameDataSource.singleton.getPNLColor(inPnL);
        pAndLLabel.text = EquationHelper.formatCashValue(inPnL);
    }

    public void button_selectEntry()
    {

    }
}
