using GameTypeEnum;

using TelleDex.DataModel;
using TelleDex.DataModel.PlayerData;
using TelleDex.DataModel.ContestData;

using System;

using UnityEngine;

/// <summary>
/// A single result row; medals are shown only on the local user's own row.
/// </summary>
public class ResultsEntry : MonoBehaviour {
	
	/// <summary>
	/// The rank of this entry in the results dialog
	/// </summary>
	public UILabel rankLabel;
	
	/// <summary>
	/// The user name of the opponent
	/// </summary>
	public UILabel userNameLabel;
	
	/// <summary>
	/// How much an opponent won
	/// </summary>
	public UILabel winningsLabel;

	/// <summary>
	/// The amount of PNL that the opponent had, in cash
	/// </summary>
	public UILabel PnLLabel;

	/// <summary>
	/// The percent gain or loss that the opponent had
	/// </summary>
	public UILabel PnLPercentLabel;
	
	/// <summary>
	/// The indicator sprite for when the opponent had participated more than once on this contest
	/// </summary>
	public GameObject multiEntrySprite;

	/// <summary>
	/// Whether this entry is this users entry or not, we need to know this so we can change the color of the entry
	/// </summary>
	public bool isLocalUserEntry;

	/// <summary>
	/// The bronze medal object.
	/// </summary>
	public GameObject bronzeMedalObject;
	
	/// <summary>
	/// The silver medal object.
	/// </summary>
	public GameObject silverMedalObject;
	
	/// <summary>
	/// The gold medal object.
	/// </summary>
	public GameObject goldMedalObject;

	/// <summary>
	/// The diamond medal object (for tie for first)
	/// </summary>
	public GameObject diamondMedalObject;

	private ClientContestantBase myContestant;
	
	private IPlayer myPlayer;
	
	/// <summary>
	/// Initializes the entry from a contestant, which can be used to get info from the opponent
	/// </summary>
	public void initEntry(OpponentContestant inContestant, IPlayer inPlayer, int medalVal){

		myContestant = inContestant;

		myPlayer = inPlayer;

		// Other users' rows never change medal visibility here, so prefab defaults remain.
		if(isLocalUserEntry){
			diamondMedalObject.SetActive(false);
			goldMedalObject.SetActive(false);
			silverMedalObject.SetActive(false);
			bronzeMedalObject.SetActive(false);

			// Rank 1 takes the diamond medal whatever medalVal says; otherwise medalVal values 1
			// to 3 pick gold, silver or bronze.
			if(myContestant.LastRank == 1){
				diamondMedalObject.SetActive(true);
			}else if(medalVal == 1){
				goldMedalObject.SetActive(true);
			}else if(medalVal == 2){
				silverMedalObject.SetActive(true);
			}else if(medalVal == 3){
				bronzeMedalObject.SetActive(true);
			}
		}

		// The GameObject is named after the rank, which may be what keeps rows ordered in a sorted
		// grid.
		gameObject.name = myContestant.LastRank.ToString();
		rankLabel.text = myContestant.LastRank.ToString();
		userNameLabel.text = (inPlayer == null) ? "N/A" : inPlayer.PlayerUserName;
		winningsLabel.text = EquationHelper.formatCashValue(myContestant.Winnings);
	
		PnLLabel.color = GameDataSource.singleton.getPNLColor(myContestant.LastPNL);
		PnLLabel.text = EquationHelper.formatCashValue(myContestant.LastPNL);

		// Guards against division by zero: a startup cash of zero or less shows 0%. For example, a
		// PNL of 250 on 1000 gives 25%.
		decimal PnLPercent = (myContestant.StartupCash <= (decimal)0) ? (decimal)0 : (myContestant.LastPNL / myContestant.StartupCash * (decimal)100);

		PnLPercentLabel.color = GameDataSource.singleton.getPNLColor(PnLPercent);
		string PnLPercentStr = String.Empty;

		// "0.##" drops trailing zeros, so 12.50 reads as 12.5% and 3.00 as 3%.
		PnLPercentStr = PnLPercent.ToString("0.##") + "%";

		PnLPercentLabel.text = PnLPercentStr;
	
		// Marked as multi-entry only when the contestant has more than one entry.
		multiEntrySprite.SetActive((myContestant.NumberOfEntries > 1));
	}
}
