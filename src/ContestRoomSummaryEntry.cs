/*
 * Fills one holding summary row with the instrument icon if there is one, the symbol, the share
 * count, the profit and the percent profit. Both profit figures are coloured by sign, and isShort
 * picks the long or short marker.
 */
using UnityEngine;
using TelleDex.DataModel.TransactionClasses;

public class ContestRoomSummaryEntry : MonoBehaviour
{

    public GameObject recordsContainer;
    public GameObject summaryContainer;

    public UITexture summaryIconTexture;
    public UILabel summarySymbolLabel;
    public UILabel summarySharesLabel;
    public UILabel summaryPLLabel;
    public UILabel summaryPLPercentLabel;

    public GameObject longIconSprite;
    public GameObject shortIconSprite;

    public void initEntry(IHolding inHolding, bool isShort)
    {
		// The symbol must match a known instrument, since its image is read straight away.
		var _inst = GameDataSource._instruments.GetInstrument(inHolding.Symbol);

        if (_inst.InstrumentImage == null)
        {
            summaryIconTexture.gameObject.SetActive(false);
        }
        else
        {
            summaryIconTexture.gameObject.SetActive(true);
            summaryIconTexture.mainTexture = _inst.InstrumentImage;
        }

        summarySymbolLabel.text = inHolding.Symbol;
        summarySharesLabel.text = inHolding.Shares.ToString();

        decimal pAndL = inHolding.GetPnL();
        summaryPLLabel.color = GameDataSource.singleton.getPNLColor(pAndL);
        // The raw decimal is shown here, while the percentage below is fixed to two places.
        summaryPLLabel.text = pAndL.ToString();

        decimal pAndLPercent = inHolding.GetPercentPnL();
        summaryPLPercentLabel.color = GameDataSource.singleton.getPNLColor(pAndLPercent);
        summaryPLPercentLabel.text = pAndLPercent.ToString("0.00") + "%";

        // Exactly one of the two markers is visible.
        longIconSprite.SetActive(!isShort);
        shortIconSprite.SetActive(isShort);
    }
}
