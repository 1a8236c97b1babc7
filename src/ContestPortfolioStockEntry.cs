/*
 * Shows one holding in a contest portfolio block. The icon, symbol, average price and share count
 * are set once in initEntry. UpdateMarketData refreshes percent change, last sale and profit
 * figures and can be called again as prices move. Binding a row also asks the portfolio popup to
 * recompute its spendable cash.
 */
using UnityEngine;
using TelleDex.DataModel.TransactionClasses;
using TelleDex.Common;
using TelleDex.DataModel.InstrumentData;

public class ContestPortfolioStockEntry : MonoBehaviour
{

    public UITexture iconTexture;
    public UILabel symbolLabel;
    public UILabel sharesLabel;
    public UILabel priceLabel;
    public UILabel lastSaleLabel;
    public UILabel percentChangeLabel;
    public UILabel pAndLLabel;
    public UILabel pAndLPercentLabel;


    private ContestPortfolioBlockEntry myBlockEntry;
    private IHolding myHolding;
    public IInstrument instrument;

    public void initEntry(IHolding inHolding, ContestPortfolioBlockEntry inBlockEntry)
    {
        if (inHolding == null)
        {
            Debug.LogError("--- ERROR: Stock entry received no instrument!");
            return;
        }

        myBlockEntry = inBlockEntry;
        myHolding = inHolding;
        instrument = inHolding.Instrument;

        


        if (instrument.InstrumentImage == null)
        {
            iconTexture.gameObject.SetActive(false);
        }
        else
        {
            iconTexture.gameObject.SetActive(true);
            iconTexture.mainTexture = instrument.InstrumentImage;
        }

        symbolLabel.text = instrument.InstrumentSymbol;
        priceLabel.text = EquationHelper.formatCashValue(myHolding.GetAveragePrice());
        sharesLabel.text = myHolding.Shares.ToString();

        UpdateMarketData();

        // This runs last in initEntry, so the popup recomputes its spendable cash only after this
        // row is bound.
        popup_contestPortfolio.singleton.updateAvailableToSpend();
    }

    public void UpdateMarketData()
    {

        percentChangeLabel.text = instrument.PercentChangeSinceClosing.ToString("0.00") + "%";

        lastSaleLabel.text = EquationHelper.formatCashValue(instrument.Price);

        decimal pAndL = myHolding.GetPnL(); 
        pAndLLabel.color = GameDataSource.singleton.getPNLColor(pAndL);
        pAndLLabel.text = EquationHelper.formatCashValue(pAndL);

        // The percentage is PnL over the absolute traded value, so a traded value of -2,000 with a
        // PnL of 100 shows 5.00%. A zero traded value shows 0 instead of dividing by zero.
        decimal pAndLPercent = (myHolding.TradedValue == 0) ? 0 : (pAndL/System.Math.Abs(myHolding.TradedValue)) * 100;
        pAndLPercentLabel.color = GameDataSource.singleton.getPNLColor(pAndLPercent);
        pAndLPercentLabel.text = pAndLPercent.ToString("0.00") + "%";

    }

    public void button_AddStock()
    {
        // The block's type tells the stock-info view whether this holding sits in the long or the
        // short block.
        popup_contestPortfolio.singleton.showStockInfoForInstrument(myHolding, myBlockEntry.portfolioType);
    }


}
