using TelleDex.DataModel;
using TelleDex.DataModel.InstrumentData;
using TelleDex.DataModel.PortfolioData;
using TelleDex.Common;

using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// A single row in the portfolio book; it is greyed out when its long/short type does not fit the
/// contest currently selected.
/// </summary>
public class PortfolioBookEntry : MonoBehaviour {

	/// <summary>
	/// The name label for this portfolio
	/// </summary>
	public UILabel portfolioNameLabel;

	/// <summary>
	/// How many stocks this portfolio has 
	/// </summary>
	public UILabel stocksLabel;
	
	/// <summary>
	/// The approximate value of this portfolio in cash
	/// </summary>
	public UILabel approxValueLabel;
	
	/// <summary>
	/// How many contests this portfolio is registered with
	/// </summary>
	public UILabel contestsLabel;

	/// <summary>
	/// The icon to show if this is a long
	/// </summary>
	public GameObject longIcon;
	
	/// <summary>
	/// The icon to show if this is a short
	/// </summary>
	public GameObject shortIcon;

	/// <summary>
	/// Shown for portfolios of the All (long/short) type.
	/// </summary>
	public GameObject shortLongIcon;

	/// <summary>
	/// The background color / gradient, we need this because unity does not yet support gradients as textures
	/// and because they look nicer than boring flat colors
	/// </summary>
	public GameObject greyBackSprite;

	public IDraftPortfolio myPortfolio;

	public GameObject greyOutSprite;

	private float baseAlpha;
	
	/// <summary>
	/// Initializes the entry based on the draft portfolio it represents, along with some other information
	/// such as whether it should be greyed out, and the number of entries
	/// this is so we can do the whole zebra striping behaviour
	/// </summary>
	public void initEntry(int nameNum, bool greyBack, IDraftPortfolio portfolio){

		myPortfolio = portfolio;
		// The inspector alpha is captured the first time only, so reusing an entry never stacks
		// the reduced alpha; a zero alpha is taken as not yet captured.
		if(baseAlpha == 0.0f){
			baseAlpha = greyBackSprite.GetComponent<UISprite>().alpha;
		}

		gameObject.name = nameNum.ToString();
		// 0.001 instead of 0, which presumably keeps the sprite nearly invisible while still
		// alive.
		greyBackSprite.GetComponent<UISprite>().alpha = greyBack ? baseAlpha : 0.001f;
		portfolioNameLabel.text = myPortfolio.DraftPortfolioName;
		stocksLabel.text = myPortfolio.DraftPortfolioInstruments.Count.ToString();
		
		List<IDraftPortfolioInstrument> localDraftArray  = myPortfolio.DraftPortfolioInstruments;

		IInstrument tempInstrument = null;
		
		decimal calculatedMoneyAmount = new decimal(0);

		foreach(IDraftPortfolioInstrument draftInstrument in localDraftArray){
			// Each symbol must be known to the instrument list, or this row throws on the price
			// lookup.
			tempInstrument = GameDataSource._instruments.GetInstrument(draftInstrument.Symbol);
			// Estimated value is the sum of current price times shares derived from the starting
			// cash, for example 10 shares at 25 plus 4 at 50 gives 450.
			calculatedMoneyAmount += tempInstrument.Price * (decimal)draftInstrument.GetCalculatedShares(myPortfolio.StartingCash);
		}
		
		approxValueLabel.text = EquationHelper.formatCashValue(calculatedMoneyAmount);
		contestsLabel.text = myPortfolio.UsageCount.ToString();

		longIcon.SetActive(portfolio.DraftType == DraftPortfolioType.Long);
		shortIcon.SetActive(portfolio.DraftType == DraftPortfolioType.Short);
		shortLongIcon.SetActive(portfolio.DraftType == DraftPortfolioType.All);

		//need to check for greyout behaviour here
		if(BFWUIManager.singleton.isDialogOpen(BFWUIManager.uiDialogs.HUDPortfolioBookPopup)){
			//nothing special, this is the portfolio book popup
			greyOutSprite.SetActive(false);
		}else if(popup_portfolioBook.singleton.selectedContest.ContestPortfolioType == DraftPortfolioType.All){
			//you are able to select it if contest is allowing it
			greyOutSprite.SetActive(false);
		}else if(popup_portfolioBook.singleton.selectedContest.ContestPortfolioType == DraftPortfolioType.Short){
			//if contest wants short and portfolio has short, do not grey out
			greyOutSprite.SetActive(!(portfolio.DraftType == DraftPortfolioType.Short));
		}else if(popup_portfolioBook.singleton.selectedContest.ContestPortfolioType == DraftPortfolioType.Long){
			//if contest wants long and portfolio has long, do not grey out
			greyOutSprite.SetActive(!(portfolio.DraftType == DraftPortfolioType.Long));
		}
	}

	/// <summary>
	/// Button function for when the entry is selected, will bring up the draft portfolio dialog to edit the portfolio
	/// </summary>
	public void button_SelectEntry() {
		// The greyed-out overlay doubles as the lock for selecting and deleting.
		if(greyOutSprite.activeSelf){
			//do nothing 
		}else{
			// The draft dialog's state is set before the dialog opens, so it has data when it
			// shows.
			popup_draftPortfolio.singleton.currentScreenType = popup_draftPortfolio.screenType.Drafting;
			popup_draftPortfolio.singleton.currentContest = popup_portfolioBook.singleton.selectedContest;
			popup_draftPortfolio.singleton.openedPortfolio = myPortfolio;
			BFWUIManager.singleton.closeDialogThenOpenDialog(BFWUIManager.uiDialogs.HUDPortfolioBookPopup, BFWUIManager.uiDialogs.HUDDraftPortfolio, false);
		}
	}

	public void button_deleteEntry() {
		if(greyOutSprite.activeSelf){
			//do nothing 
		}else{
			popup_portfolioBook.singleton.tryDeletePortfolio(this);
		}
	}
}
