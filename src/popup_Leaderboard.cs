/*
 * Leaderboard popup that, on each open, returns the previous entries to a spawn pool and takes 20
 * new ones. It numbers them 1 to 20 and lays them out in a grid sorted by each entry's
 * leaderboardSortEntry. The pool is fetched in Start and fetched again on open if it is still
 * null.
 */
using Mivevik.SpawnSystem;
using System.Collections.Generic;
using UnityEngine;


public class popup_Leaderboard : UIDialog 
{
    #region Variables
    public UILabel traderLabel;
    public UILabel positionLabel;
    public UIGrid leaderboardGrid;
    public UIScrollView scrollView;

    SpawnPool mySpawnPool;
    /// <summary>
    /// Only holds the entry spawned most recently, while addPoolEntry sets it up.
    /// </summary>
    GameObject newPoolEntry;
    List<GameObject> activeLeaderboardEntries = new List<GameObject>();
    #endregion


  /// <summary>
  /// Used as the grid's custom comparison and sorts in ascending order: an entry with 3 comes
  /// before one with 7.
  /// </summary>
  public static int LeaderboardSort( Transform a, Transform b )
    {
        return a.GetComponent<LeaderboardEntry>().leaderboardSortEntry.CompareTo( b.GetComponent<LeaderboardEntry>().leaderboardSortEntry );
    } //End LeaderboardSort
	
	#region Functions
    public override void initDialog()
    {
        myDialogType = BFWUIManager.uiDialogs.HUDLeaderboard;

        //Called when initialized, if we have any constant/unique behavior.
        base.initDialog();     
    }
    
    void Start()
    {
        mySpawnPool = SpawnPoolOverlord.singleton.getSpawnPool("LeaderboardEntries");
    }

    public override void transitionInPrepare()
    {
        if (mySpawnPool == null)
        {
            mySpawnPool = SpawnPoolOverlord.singleton.getSpawnPool("LeaderboardEntries");
        }
        // Each earlier entry is removed from the front and returned to the pool, so entries do not
        // pile up across opens.
        while (activeLeaderboardEntries.Count > 0)
        {
            GameObject obj = activeLeaderboardEntries[0];
            activeLeaderboardEntries.RemoveAt(0);
            mySpawnPool.returnObjToPool(obj);
        }

        populateLeaderboard();
        base.transitionInPrepare();
    }
    
    void populateLeaderboard()
    {
        //Show a fixed number of leaderboard entries.
        for (int i = 0; i < 20; i++)
        {
            // Entry numbers start at 1: i = 0 gives 1 and i = 19 gives 20.
            addPoolEntry(i + 1);
        }
        // The custom sort is set before Reposition so the layout uses it.
        leaderboardGrid.sorting = UIGrid.Sorting.Custom;
        leaderboardGrid.onCustomSort = LeaderboardSort;
        leaderboardGrid.Reposition();
        scrollView.ResetPosition();
    } //End populateLeaderboard
    
    void addPoolEntry(int entryNum)
    {
        newPoolEntry = mySpawnPool.getObjFromPool();
        leaderboardGrid.AddChild(newPoolEntry.transform);
        activeLeaderboardEntries.Add(newPoolEntry);
        newPoolEntry.GetComponent<LeaderboardEntry>().initEntry(entryNum);
    } //End addPoolEntry

    public void button_Back()
    {
        BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD);
    }
    #endregion
}
