/*
 * Holds one Long or Short block of a contest portfolio as a table of pooled stock rows plus an add
 * button. initEntry sets the type and fetches the row pool once. addBlockEntry takes a row from
 * the pool, names it for ordering, binds it to a holding and repositions this table and the outer
 * one. deInitEntry hands every row back to the pool.
 */
using UnityEngine;
using Mivevik.SpawnSystem;
using System.Collections.Generic;
using TelleDex.DataModel.TransactionClasses;
using TelleDex.Common;

public class ContestPortfolioBlockEntry : MonoBehaviour
{

    public UILabel portfolioBlockTitleLabel;
    public UITable table;
    public GameObject addEntryButton;
    public DraftPortfolioType portfolioType;

    public GameObject longIcon;
    public GameObject shortIcon;

    private int entryCount = 0;

    private SpawnPool draftStockEntryPool;

    private UITable resetTableOnNewEntry;
    private GameObject newPoolEntry;

    public List<GameObject> activeStockEntries = new List<GameObject>();



    public void initEntry(UITable inTable, DraftPortfolioType inType)
    {

        // Starts at 1 so the first added row is named "00002"; names only serve table ordering.
        entryCount = 1;

        resetTableOnNewEntry = inTable;
        portfolioType = inType;

        // Any type other than Long is titled "Short".
        if (inType == DraftPortfolioType.Long)
        {
            portfolioBlockTitleLabel.text = "Long";
        }
        else
        {
            portfolioBlockTitleLabel.text = "Short";
        }

        shortIcon.SetActive(inType == DraftPortfolioType.Short);
        longIcon.SetActive(inType == DraftPortfolioType.Long);

        if(draftStockEntryPool == null)
        {
            // The pool is looked up only on the first init and kept when the block is initialised
            // again.
            draftStockEntryPool = SpawnPoolOverlord.singleton.getSpawnPool("ContestPortfolioStockEntry");
        }
    }

    public void deInitEntry()
    {
        // Each row is taken off the list before it goes back to the pool, so the list ends empty
        // for the next init.
        while (activeStockEntries.Count > 0)
        {
            GameObject o = activeStockEntries[0];

            activeStockEntries.RemoveAt(0);

            draftStockEntryPool.returnObjToPool(o);
        }
    }
    public void button_addEntry()
    {
        popup_contestPortfolio.singleton.showMiniMarketboard(this);
    }

    public void addBlockEntry(IHolding inHolding)
    {
        entryCount ++;
        // Rows come from the pool, so each one is reparented and has its scale and position reset
        // before use.
        newPoolEntry = draftStockEntryPool.getObjFromPool();
        newPoolEntry.transform.parent = table.transform;
        newPoolEntry.transform.localScale = Vector3.one;
        newPoolEntry.transform.localPosition = Vector3.zero;
        newPoolEntry.name = entryCount.ToString("D5");

        activeStockEntries.Add(newPoolEntry);
        
        newPoolEntry.GetComponent<ContestPortfolioStockEntry>().initEntry(inHolding, this);

        // Row names are zero-padded so the alphabetic sort keeps them in the order added; the add
        // button is renamed "999999" so it stays after them.
        table.sorting = UITable.Sorting.Custom;
        addEntryButton.name = "999999";
        table.sorting = UITable.Sorting.Alphabetic;
        table.Reposition();
		// The outer table is repositioned as well, because this block has grown.
		resetTableOnNewEntry.Reposition();
    }
}
