/*
 * Fills one trade record row. It shows the instrument's icon when there is one and its symbol as
 * text otherwise, then the price, shares, traded value, date, time and a Buy, Sell or Sell Short
 * label.
 */
using UnityEngine;
using TelleDex.Common;
using TelleDex.DataModel.TransactionClasses;

public class ContestRoomRecordsEntry : MonoBehaviour
{

    public UILabel dateLabel;
    public UILabel timeStampLabel;
    public UILabel symbolLabel;
    public UILabel transactionLabel;
    public UILabel priceLabel;
    public UILabel sharesLabel;
    public UILabel tradedValueLabel;
    public UITexture iconTexture;

    public void initEntry(ITransaction inTransaction)
    {
        // The symbol must match a known instrument, since its image is read straight away.
        var _inst = GameDataSource._instruments.GetInstrument(inTransaction.Symbol);
		
        if (_inst.InstrumentImage == null)
        {
            iconTexture.gameObject.SetActive(false);
            symbolLabel.gameObject.SetActive(true);
            symbolLabel.text = inTransaction.Symbol;
        }
        else
        {
            iconTexture.gameObject.SetActive(true);
            symbolLabel.gameObject.SetActive(false);
            iconTexture.mainTexture = _inst.InstrumentImage;
        }

        priceLabel.text = EquationHelper.formatCashValue(inTransaction.Price);

        // Pads whole prices, so a price formatted as "12" becomes "12.00".
        if (!priceLabel.text.Contains("."))
        {
            priceLabel.text += ".00";
        }
        // The current culture's short date and long time, the two halves of its default string.
        string[] formattedTime = { inTransaction.TimePosted.Value.ToString("d"), inTransaction.TimePosted.Value.ToString("T") };
        sharesLabel.text = inTransaction.Shares.ToString();
        tradedValueLabel.text = EquationHelper.formatCashValue(inTransaction.Amount);
        dateLabel.text = formattedTime[0];
        timeStampLabel.text = formattedTime[1];
		// The symbol text is set in both branches, including when the label is hidden behind the
		// icon.
		symbolLabel.text = inTransaction.Symbol;

        // Any other transaction type leaves the label text as it was.
        switch(inTransaction.CurrentTransactionType)
        {
            case (int)TransactionTypes.Buy:
                transactionLabel.text = "Buy";
                break;
            case (int)TransactionTypes.Sell:
                transactionLabel.text = "Sell";
                break;
            case (int)TransactionTypes.SellShort:
                transactionLabel.text = "Sell Short";
                break;
        }
    }
}
