/*
 * Holds one Long or Short block of a draft portfolio as a table of pooled stock rows plus an add
 * button, which is hidden while the draft popup is only displaying. addBlockEntry looks the symbol
 * up in the popup's opened portfolio and binds a new row to it. deleteInstrument removes that
 * instrument from the portfolio, returns its row and repositions both tables. Pressing the add
 * button and deleting both mark the popup dirty.
 */
using UnityEngine;
using Mivevik.SpawnSystem;
using TelleDex.DataModel.PortfolioData;
using System.Collections.Generic;
using TelleDex.Common;

public class DraftPortfolioBlockEntry : MonoBehaviour
{

    public UILabel portfolioBlockTitleLabel;
    public UITable table;
    public GameObject addEntryButton;
    public DraftPortfolioType portfolioType;

    private int entryCount = 0;

    private SpawnPool draftStockEntryPool;

    private UITable resetTableOnNewEntry;
    private GameObject newPoolEntry;

    public List<GameObject> activeStockEntries = new List<GameObject>();



    public void initEntry(UITable inTable, DraftPortfolioType inType)
    {

        // Starts at 1 so row names begin at "00002" and the add button follows them.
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

        if(draftStockEntryPool == null)
        {
            // The pool is fetched only on the first init and kept when the block is initialised
            // again.
            draftStockEntryPool = SpawnPoolOverlord.singleton.getSpawnPool("DraftPortfolioStockEntry");
        }


        if(popup_draftPortfolio.singleton.currentScreenType == popup_draftPortfolio.screenType.Displaying)
        {
            addEntryButton.SetActive(false);
        }
        else
        {
            addEntryButton.SetActive(true);
        }
    }

    public void deInitEntry()
    {
        // Each row is taken off the list before it goes back to the pool, leaving the list empty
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
        popup_draftPortfolio.singleton.showMiniMarketboard(this);
        popup_draftPortfolio.singleton.isDirty = true;
    }

    public void addBlockEntry(string inSymbol)
    {
        // The symbol must already be in the opened portfolio, because Find returns null otherwise
        // and the log line below reads its fields.
        IDraftPortfolioInstrument inInstrument = popup_draftPortfolio.singleton.openedPortfolio.DraftPortfolioInstruments.Find(s => s.Symbol == inSymbol);

        Debug.Log("inInstrument: " + inInstrument.Symbol + ", " + inInstrument.PercentDistribution);
        entryCount ++;
        newPoolEntry = draftStockEntryPool.getObjFromPool();
        newPoolEntry.transform.parent = table.transform;
        newPoolEntry.transform.localScale = Vector3.one;
        newPoolEntry.transform.localPosition = Vector3.zero;
        // entryCount only grows, so after two adds the rows are "00002" and "00003" and the button
        // is "00004". Deleting a row never frees its name for reuse.
        newPoolEntry.name = entryCount.ToString("D5");

        activeStockEntries.Add(newPoolEntry);
        
        newPoolEntry.GetComponent<DraftPortfolioStockEntry>().initEntry(inInstrument, this);

        table.sorting = UITable.Sorting.Custom;
        // The add button is named one past the last row so the table places it last; the names are
        // zero-padded because Custom with no comparison sorts them as text.
        addEntryButton.name = (entryCount + 1).ToString("D5");
        table.Reposition();
		resetTableOnNewEntry.Reposition();
    }


    public void deleteInstrument(DraftPortfolioStockEntry inEntry)
    {
        // The portfolio entry is identified by its symbol together with this block's type.
        popup_draftPortfolio.singleton.openedPortfolio.DeleteDraftPortfolioInstrument( inEntry.instrument.InstrumentSymbol, portfolioType);

        // The row leaves activeStockEntries too, so the four-stock rule and deInitEntry no longer see it.
        activeStockEntries.Remove(inEntry.gameObject);
        draftStockEntryPool.returnObjToPool(inEntry.gameObject);

        table.Reposition();
        resetTableOnNewEntry.Reposition();
        // Spendable cash is recomputed once the row is gone, and then the popup is marked as
        // changed.
        popup_draftPortfolio.singleton.updateAvailableToSpend();
        
        popup_draftPortfolio.singleton.isDirty = true; 
    }
}
