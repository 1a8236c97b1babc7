/*
 * Fills one row of the contest list and routes its button. initEntry reads the list popup's user
 * type and contest state once into flags. Those flags choose between open-contest data (entries,
 * duration, fee, top prize) and finished-contest data (the player's rank, PnL, entries and
 * winnings). They also steer UpdateTime, which can be called again later to refresh the countdown
 * text. button_enterContest reads the popup's page and state at the moment it is pressed instead.
 */
using UnityEngine;
using Mivevik.SpawnSystem;
using TelleDex.DataModel.ContestData;
using TelleDex.Common;

public class ContestListEntry : MonoBehaviour
{

    public UILabel contestNameLabel;
    public UILabel contestEntriesLabel;
    public UILabel contestDurationLabel;
    public UILabel contestEntryFeeLabel;
    public UILabel contestTopPrizeLabel;
    public UILabel contestLiveInLabel;

    public GameObject longIcon;
    public GameObject longShortIcon;
    public GameObject shortIcon;
    public GameObject greyBackSprite;
    public GameObject whiteBackSprite;
    public GameObject contestActiveBack;

    public GameObject enterContestButton;
    public GameObject contestFilledLabel;

    private IContest myContest;
    private bool isContestLobby = false;
    private bool isUpcoming = false;
    private bool isLive = false;


    public void initEntry(IContest inContest, bool isGrey, int localPlayerId)
    {
        myContest = inContest;

        // Only the All user type counts as the lobby, and that alone decides whether the enter
        // button shows.
        isContestLobby = popup_contests.singleton.currentUserType == ContestUserType.All;
        isUpcoming = popup_contests.singleton.currentContestState == ContestState.NotStarted;
        isLive = popup_contests.singleton.currentContestState == ContestState.InProgress;

        contestActiveBack.SetActive(false);

        greyBackSprite.SetActive(isGrey);

        contestNameLabel.text = myContest.Name;

        if(isLive || isUpcoming)
        {
            // Capacity is teams times players per team, so 7 entries in 2 teams of 5 reads "7 /
            // 10".
            contestEntriesLabel.text = myContest.EntryCount.ToString() + " / " + (myContest.NumberTeams * myContest.PlayersPerTeam).ToString();
            contestDurationLabel.color = GameDataSource.singleton.textColorStandard;
            contestDurationLabel.text = myContest.GetContestDuration();

            contestEntryFeeLabel.text = EquationHelper.formatNumberValue(myContest.EntryFee) + "%RC";
            contestTopPrizeLabel.text = EquationHelper.formatCashValue(myContest.TopPrize);
        }
        else
        {
            contestEntriesLabel.text = myContest.MyLastTopRank.ToString();
            // The duration label doubles as the PnL column for finished contests, so both branches
            // set its colour; otherwise a reused row could keep the other branch's colour.
            contestDurationLabel.color = GameDataSource.singleton.getPNLColor(myContest.MyLastTopPNL);
            contestDurationLabel.text = EquationHelper.formatCashValue(myContest.MyLastTopPNL);

			contestEntryFeeLabel.text = myContest.MyTotalEntries + " x " + EquationHelper.formatNumberValue(myContest.EntryFee) + "%RC";
            contestTopPrizeLabel.text = EquationHelper.formatCashValue(myContest.MyTotalWinnings);
        }
        UpdateTime();

        longIcon.SetActive(myContest.ContestPortfolioType == DraftPortfolioType.Long);
        longShortIcon.SetActive(myContest.ContestPortfolioType == DraftPortfolioType.All);
        shortIcon.SetActive(myContest.ContestPortfolioType == DraftPortfolioType.Short);

        enterContestButton.SetActive(isContestLobby);

        contestFilledLabel.SetActive(false);
    }
    /// <summary>
    /// Returns whether the contest asked for a refresh while its time text was being built.
    /// </summary>
    public bool UpdateTime()
    {
		// The flag is cleared first, so the value returned reflects only what the time calls below
		// set.
		myContest.NeedRefresh = false;
        // An upcoming contest shows time till start, a live one shows time till end, and any other
        // shows its local start time.
        contestLiveInLabel.text = (isUpcoming) ? myContest.GetTimeTillStart() : (isLive) ? myContest.GetTimeTillEnd(): myContest.GetLocalStartTime();

		return myContest.NeedRefresh;
    }
    public void ReturnedToObjectPool()
    {
    }

    public void button_enterContest()
    {
        // On My Contests, a finished contest opens its results after the contests dialog closes,
        // and any other state enters the contest. In the Lobby, only contests that are neither
        // complete nor in progress can be entered. Other page types do nothing.
        if(popup_contests.singleton.currentPageType == popup_contests.contestPageTypes.MyContests)
        {
            if (popup_contests.singleton.currentContestState == ContestState.Complete)
            {
                popup_Results.singleton.currentContest = myContest;
                popup_Results.singleton.openedFromSource = popup_Results.openedFromSources.ContestDialog;
                BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDMyContests, BFWUIManager.uiDialogs.HUDContestResults);
            }
            else
            {
                popup_contests.singleton.enterContest(myContest);          
            }
        }
        else if(popup_contests.singleton.currentPageType == popup_contests.contestPageTypes.Lobby)
        {
            if (popup_contests.singleton.currentContestState != ContestState.Complete && popup_contests.singleton.currentContestState != ContestState.InProgress)
            {
                popup_contests.singleton.enterContest(myContest);
            }
        }

    }
}
