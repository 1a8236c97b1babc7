/*
 * Shows one stock row in a draft portfolio block. Its slider sets the share of starting cash given
 * to the instrument, in whole percents up to 25%. initEntry looks up the live instrument by
 * symbol, fills the fixed labels and places the slider without firing its callback. Each slider
 * move writes the new percentage into the portfolio instrument and is undone if the portfolio
 * would then need more than the contest's starting cash. Deleting asks for confirmation first and
 * then hands the row to its block.
 */
using UnityEngine;
using TelleDex.DataModel.PortfolioData;
using TelleDex.DataModel.InstrumentData;


public class DraftPortfolioStockEntry : MonoBehaviour
{

    public UISlider cashPercentSlider;

    public UITexture symbolTexture;
    public UILabel stockNameLabel;
    public UILabel stockSymbolLabel;
    public UILabel moneyPercentLabel;
    public UILabel sharesLabel;
    public UILabel priceLabel;
    public UILabel marketValueLabel;

    public UILabel percentChangeLabel;
    public UILabel priceChangeLabel;
    public UILabel PnLLabel;



    private DraftPortfolioBlockEntry myBlockEntry;
    private IDraftPortfolioInstrument portfolioInstrument;
    public IInstrument instrument;

    private string PercentChangeSinceClosing
    {
        get
        {
            // "0.##" keeps the zero before the point, so no change reads "0%".
            return instrument.PercentChangeSinceClosing.ToString("0.##") + "%";
        }
    }

    /// <summary>
    /// The last accepted slider value, which is restored when a move would overspend.
    /// </summary>
    private float lastSliderVal;

    public void initEntry(IDraftPortfolioInstrument inInstrument, DraftPortfolioBlockEntry inBlockEntry)
    {
        if (inInstrument == null)
        {
            Debug.LogError("--- ERROR: Stock entry received no instrument!");
            return;
        }

        myBlockEntry = inBlockEntry;

        portfolioInstrument = inInstrument;

        instrument = GameDataSource._instruments.GetInstrument(inInstrument.Symbol);

        if (instrument.InstrumentImage == null)
        {
            symbolTexture.gameObject.SetActive(false);
        }
        else
        {
            symbolTexture.gameObject.SetActive(true);
            symbolTexture.mainTexture = instrument.InstrumentImage;
        }


        stockNameLabel.text = instrument.InstrumentName;
        stockSymbolLabel.text = instrument.InstrumentSymbol;
        priceLabel.text = EquationHelper.formatCashValue(instrument.Price);

        // A slider at 1 stands for 25%, so 10% places it at 0.4. The no-callback call keeps this
        // from running slider_DistributionValueChange.
        cashPercentSlider.changeValueNoCallback((float)portfolioInstrument.PercentDistribution / 25f);

        lastSliderVal = cashPercentSlider.value;
        updateDisplay();

        popup_draftPortfolio.singleton.updateAvailableToSpend();
    }

    private void updateDisplay()
    {
        marketValueLabel.text = EquationHelper.formatCashValue(portfolioInstrument.GetCashAllottedForTransaction(popup_draftPortfolio.singleton.contestStartingCash));
        sharesLabel.text = portfolioInstrument.GetCalculatedShares(popup_draftPortfolio.singleton.contestStartingCash).ToString();
        decimal moneyPercent = portfolioInstrument.PercentDistribution;
        // "#.##" prints nothing for zero, so zero is written out by hand; 12.5 shows "12.5%".
        if (moneyPercent == 0)
        {
            moneyPercentLabel.text = "0%";
        }
        else
        {
            moneyPercentLabel.text = moneyPercent.ToString("#.##") + "%";
        }

        percentChangeLabel.color = GameDataSource.singleton.getPNLColor(instrument.PercentChangeSinceClosing);
        percentChangeLabel.text = PercentChangeSinceClosing;

        priceChangeLabel.color = GameDataSource.singleton.getPNLColor(instrument.PriceChangeSinceClosing);
        priceChangeLabel.text = EquationHelper.formatCashValue(instrument.PriceChangeSinceClosing);
    }

    //------------- SLIDER UPDATES -----------------//
    public void slider_DistributionValueChange()
    {
        // Rounds up to a whole percent, so a slider at 0.41 gives ceil(10.25) = 11.
        int val = Mathf.CeilToInt(25 * cashPercentSlider.value);

        portfolioInstrument.PercentDistribution = System.Convert.ToDecimal(val);

        // The new percentage is applied first, so the portfolio's total allocation includes it; a
        // negative remainder means the move overspent.
        if (popup_draftPortfolio.singleton.contestStartingCash - popup_draftPortfolio.singleton.openedPortfolio.CashAllocatedForTransactions() < 0 ) // Out of cash
        {
            cashPercentSlider.changeValueNoCallback(lastSliderVal);
            Debug.Log("Distribution RESET to: " + portfolioInstrument.Symbol + ": " + lastSliderVal + "/" + cashPercentSlider.value);
            // The stored percentage is rebuilt from the restored slider value in the same way it
            // was first derived.
            portfolioInstrument.PercentDistribution = System.Convert.ToDecimal(Mathf.CeilToInt(25 * lastSliderVal));
            popup_draftPortfolio.singleton.showAlmostOutOfCash();
        }
        else
        {
            Debug.Log("Distribution changed: " + portfolioInstrument.Symbol + ": " + portfolioInstrument.PercentDistribution + "/" + val + " / " + cashPercentSlider.value);
            lastSliderVal = cashPercentSlider.value;
            updateDisplay();
            popup_draftPortfolio.singleton.updateAvailableToSpend();

            popup_draftPortfolio.singleton.isDirty = true;
        }
    }


    public void button_deleteStock()
    {
        // The dialog is given this object and the name "confirmDeleteStock", so that string must
        // match the name of the confirm method.
        BFWUIManager.singleton.showYesNoDialog("Delete Stock?", "Really remove " + instrument.InstrumentName + " from the portfolio " + popup_draftPortfolio.singleton.openedPortfolio.DraftPortfolioName + "?", "confirmDeleteStock", string.Empty, gameObject);
    }

    public void confirmDeleteStock()
    {
        // The block removes the portfolio entry and returns this row to its pool.
        myBlockEntry.deleteInstrument(this);
    }

}
