/*
 * Fills one contestant row in the contest preview from an opponent record and its player, which
 * may be null. The name falls back to "N/A", exactly one entry-count icon is shown, and every
 * colour sprite is tinted by team when the preview's current contest is a team contest, and white
 * otherwise.
 */
using UnityEngine;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.ContestData;


public class ContestContestantsEntry : MonoBehaviour
{

    public UILabel userNameLabel;
    public UITexture userPhotoTexture;
    public UISprite[] colorSprites;
    public Color whiteCol;
    public Color blueCol;
    public Color redCol;

    private TelleDex.DataModel.OpponentContestant myContestant;
    private IPlayer myPlayer;

    public GameObject[] entryCountIcons = new GameObject[5];


    public void initEntry(TelleDex.DataModel.OpponentContestant inContestant, IPlayer inPlayer)
    {
        myContestant = inContestant;
        myPlayer = inPlayer;

        userNameLabel.text = (inPlayer == null) ? "N/A" : inPlayer.PlayerUserName;

        foreach (GameObject o in entryCountIcons)
        {
            o.SetActive(false);
        }

        // NumberOfEntries is used as a one-based index, so it must be between 1 and the icon
        // array's length; 3 entries lights the third icon.
        entryCountIcons[myContestant.NumberOfEntries - 1].SetActive(true);

        if (inPlayer != null)
        {
            if (inPlayer.PlayerImage != null)
                userPhotoTexture.mainTexture = inPlayer.PlayerImage;
        }

        if (popup_contestPreview.singleton.currentContest.ContestTypeID == (int)ContestType.Team)
        {
            if (inContestant.TeamID == 0)
            {
                foreach (UISprite s in colorSprites)
                    s.color = redCol;
            }
            else
            {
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
    public void button_onSelectContestant()
    {

    }
}
