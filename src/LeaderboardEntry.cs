/*
 * Shows one leaderboard place and stores it both in leaderboardSortEntry and as the object's name;
 * the first-place extras are turned on only for place 1.
 */
using UnityEngine;

public class LeaderboardEntry : MonoBehaviour
{

    public UILabel placeLabel;
    public UILabel usernameLabel;
    public UILabel topFinishesLabel;
    public UITexture userImageTexture;

    public int leaderboardSortEntry;

    public GameObject firstEntryExtras;

    public void initEntry(int placeNum)
    {
        leaderboardSortEntry = placeNum;
        placeLabel.text = placeNum.ToString();
        gameObject.name = placeNum.ToString();
        firstEntryExtras.SetActive(placeNum == 1);
    }

    public void button_PressEntry()
    {

    }
}
