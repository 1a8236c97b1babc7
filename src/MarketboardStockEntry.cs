using TelleDex.DataModel;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.PortfolioData;
using TelleDex.DataModel.TransactionClasses;
using TelleDex.Common;

using System;
using System.Collections.Generic;

using UnityEngine;


/// <summary>
/// One of the stock entries in the pull down stock selection (marketboard)
/// </summary>
public class MarketboardStockEntry : MonoBehaviour {

	/// <summary>
	/// Text for positive PNL values
	/// </summary>
	public Color positiveTextColor;

	/// <summary>
	/// Text for zero PNL values 
	/// </summary>
	public Color neutralTextColor;

	/// <summary>
	/// Text for negative PNL values 
	/// </summary>
	public Color negativeTextColor;
	/// <summary>
	/// The unselected background color
	/// </summary>
	public Color notActiveStockColor;

	/// <summary>
	/// The selected background color
	/// </summary>
	public Color activeStockColor;

	/// <summary>
	/// The stock symbol, such as MSFT for Microsoft
	/// </summary>
	public UILabel stockSymbolLabel;

	/// <summary>
	/// Some kind of market statistic
	/// </summary>
	public UILabel	topValueLabel;

	/// <summary>
	/// Some kind of market statistic
	/// </summary>
	public UILabel	bottomValueLabel;

	/// <summary>
	/// The icon image for this particular stock
	/// </summary>
	public UITexture stockIconTexture;

	/// <summary>
	/// The stock instrument that this entry applies to, used to access stock information
	/// </summary>
	public IInstrument myInstrument;

	/// <summary>
	/// The entry background sprite object
	/// </summary>
	public UISprite	backgroundSprite;

	/// <summary>
	/// The master instrument list, used to generate all other lists
	/// </summary>
	public List<IInstrument> instrumentList;
		
	/// <summary>
	/// Set by initEntry on every call, so a pooled entry always drags the scroller it currently
	/// sits under.
	/// </summary>
	private InfiniteScroller myInfScroller;

	/// <summary>
	/// False when the stock is already in the opened draft portfolio or contest holdings;
	/// button_selectStockEntry ignores presses while it is false.
	/// </summary>
	private bool isSelectable;

		
	/// <summary>
	/// Initializes the entry from a stock instrument
	/// </summary>
	public void initEntry(IInstrument instrument) {
	
		//find the infinite scroller this entry belongs to
		myInfScroller = NGUITools.FindInParents<InfiniteScroller>(gameObject);

		//assign stock image or stock symbol
		if(instrument.InstrumentImage == null) {
			// Exactly one of the icon and the symbol label is active, so a stock without an image
			// still shows something.
			stockIconTexture.gameObject.SetActive(false);
			stockSymbolLabel.gameObject.SetActive(true);
			stockSymbolLabel.text = instrument.InstrumentSymbol;
		}
		else{
			stockSymbolLabel.gameObject.SetActive(false);
			stockIconTexture.gameObject.SetActive(true);
			stockIconTexture.mainTexture = instrument.InstrumentImage;
		}

		//price and change since closing
		bottomValueLabel.text = EquationHelper.formatCashValue(instrument.Price);
		// Pads whole-number prices so the column reads uniformly, for example "12" becomes
		// "12.00".
		if(!bottomValueLabel.text.Contains(".")){
			bottomValueLabel.text += ".00";
		}
		topValueLabel.color = GameDataSource.singleton.getPNLColor(instrument.PriceChangeSinceClosing);
		topValueLabel.text = EquationHelper.formatCashValue(instrument.PriceChangeSinceClosing);

        // Entries are reused across the marketboard, draft and contest dialogs, so selectability
        // is worked out again for whichever dialog is open now.
        if (BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDDraftPortfolio))
        {
			IDraftPortfolio myDraftPortfolio = popup_draftPortfolio.singleton.openedPortfolio;
			// A stock already in the draft is dimmed to 0.35 alpha and locked, so it cannot be
			// added twice.
			if(myDraftPortfolio.DraftPortfolioInstruments.Find(s => s.Symbol == instrument.InstrumentSymbol) != null){
				isSelectable = false;
				setElementAlpha(0.35f);
			} else {
				isSelectable = true;
				setElementAlpha(1.0f);
			}
        }
        else if (BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDContestPortfolio))
        {
			IHoldingsCalculator myHoldingsCalc = popup_contestPortfolio.singleton.openedHoldingsCalculator;
			if(myHoldingsCalc.AllHoldings.Find(s => s.Symbol == instrument.InstrumentSymbol) != null){
				isSelectable = false;
				setElementAlpha(0.35f);
			} else {
				isSelectable = true;
				setElementAlpha(1.0f);
			}
        } else {
			// With neither portfolio dialog open, every entry is selectable and fully shown.
			isSelectable = true;	
			setElementAlpha(1.0f);
		}

		// Stored last, so the instrument the buttons read always matches the row just drawn.
		myInstrument = instrument;
	}
	
	/// <summary>
	/// Sets all the displayable elements under this dialog by passing in an alpha
	/// </summary>
	void setElementAlpha(float inAlpha){
		// Only direct children are visited; widgets nested deeper keep their alpha.
		foreach (Transform child in transform){
			if(child.gameObject.GetComponent<UILabel>() != null){
				child.gameObject.GetComponent<UILabel>().alpha = inAlpha;	
			}
			if(child.gameObject.GetComponent<UITexture>() != null){
				child.gameObject.GetComponent<UITexture>().alpha = inAlpha;
			}
			if(child.gameObject.GetComponent<UISprite>() != null){
				child.gameObject.GetComponent<UISprite>().alpha = inAlpha;
			}
		}
	}
	
	/// <summary>
	/// Just calls initEntry from an index instead of a specific instrument
	/// </summary>
	public void infScrollerUpdateIdx(int inIndex)
    {
		// The index points into whichever list belongs to the open dialog; if none of the three is
		// open, the entry is not refreshed.
		if(BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDMarketboard))
        {
            initEntry(popup_Marketboard.singleton.indexedInstruments[inIndex]);
        }
        else if(BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDDraftPortfolio))
        {
            initEntry(popup_draftPortfolio.singleton.indexedInstruments[inIndex]);
        }
        else if(BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDContestPortfolio))
        {
        	initEntry(popup_contestPortfolio.singleton.indexedInstruments[inIndex]);	
        }
			
	}

	/// <summary>
	/// Button function for when a stock entry is pressed
	/// </summary>
	public void button_selectStockEntry()
    {
        // Locked entries ignore presses entirely, with no feedback.
        if(isSelectable == false)
        {
            return;
        }

        // Inside a portfolio dialog a press hands the stock to that dialog instead of highlighting
        // the row.
        if(BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDDraftPortfolio))
        {
            popup_draftPortfolio.singleton.hideMiniMarketboard(myInstrument);
        }
        else if(BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDContestPortfolio))
        {
            popup_contestPortfolio.singleton.hideMiniMarketboard(myInstrument);
        }
        else
        {
            setActive();
        }
    }
	

	/// <summary>
	/// Marking this stock entry as active, and letting the manager know that it is
	/// </summary>
	public void setActive()
    {
		// The marketboard owns the highlight state and is expected to call back into setNotActive
		// on the others.
		popup_Marketboard.singleton.updateStockEntryDisplay(this);
	}

	/// <summary>
	/// Setting the background sprite color so it looks un-clicked
	/// </summary>
	public void setNotActive()
    {
		backgroundSprite.color = notActiveStockColor;
	}



	/// <summary>
	/// Scrolling the stock window up or down, but nothing else
	/// </summary>
	public void OnDrag(Vector2 data) {
		// Horizontal movement is dropped so a drag can only scroll the list vertically.
		data.x = 0.0f;
		myInfScroller.updateScroll(data);
	}

	/// <summary>
	/// Button function for when the stock information button is pressed
	/// </summary>
	public void button_stockInfo() 
	{
		popup_stockProfile.openDialog(myInstrument.InstrumentSymbol, myInstrument.AssetClassType, myInstrument.InstrumentName);
	}



}
