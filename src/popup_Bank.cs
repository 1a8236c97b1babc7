/*
 * Bank popup that picks one of two modes each time it opens, based on a game setting. IAP mode
 * shows a list of purchase entries. The other mode shows a deposit or withdrawal form with an
 * amount stepper. In form mode, the stepper buttons and typed input change currAmount and
 * redisplay it. Next asks for confirmation, and confirming builds a credit-card payment form and
 * sends a DepositCC request through the banking data manager. Its DataReady event is subscribed
 * just before the request and unsubscribed by the handler. The IAP list is built from pooled
 * entries the first time only; later opens just reset its scroll.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


public class popup_Bank : UIDialog 
{
    #region Variables
    public GameObject containerMoney;
    public GameObject containerIap;

    public static popup_Bank singleton;

    public UILabel transactionAmountLabel;
    public UILabel currentBalanceLabel;
    public UILabel transactionTypeLabel;

    public UIToggle depostToggle;
    public UIToggle withdrawlToggle;
    public GameObject containerCreditCard;
    public GameObject containerWithdrawal;

    public UIToggle creditCardToggle;
    public UIToggle payPalToggle;
    public UIToggle chinaUnionPayToggle;
    public UIPopupList creditCardMonthList;
    public UIPopupList creditCardYearList;
    public UIInput creditCardZipcodeInput;
    public UIInput creditCardSecurityInput;
    public UIInput creditCardNumberInput;
    
    public UIInput firstNameInput;
    public UIInput lastNameInput;
    
    public UIInput withdrawalEmail;
    public UIInput withdrawalConfirmEmail;
    
    public UIInput amountInput;
    public UIButton nextButton;

    /// <summary>
    /// Amount in whole currency units. It is reset to 10 each time the form mode opens.
    /// </summary>
    int currAmount = 0;

    #endregion

    #region Variables - IAP
    public List<GameObject> iapListEntries = new List<GameObject>();
    public UITable iapTable;
    public UIScrollView iapScroller;
    /// <summary>
    /// Set after the first full build and never cleared, so later opens only reset the scroll
    /// position.
    /// </summary>
    bool iapWasPopulated = false;
    #endregion
    
    #region Functions
    public override void initDialog()
    {
        singleton = this;

        myDialogType = BFWUIManager.uiDialogs.HUDBankPopup;
       
        base.initDialog();
    }

    public override void transitionInPrepare()
    {
        // Runs before every open, so the form always starts with deposit, credit card and an
        // amount of 10.
        if (PELNELORGameSettings.gameUsesIAP) {
            containerMoney.SetActive(false);
            containerIap.SetActive(true);

            iap_populateList();
        }
        else {
            containerMoney.SetActive(true);
            containerIap.SetActive(false);

            depostToggle.value = true;
            creditCardToggle.value = true;
            currAmount = 10;
            updateDisplayedAmount();
            // Next must be disabled after updateDisplayedAmount, because that call re-enables it.
            // The result is that Next stays off until the player changes the amount.
            nextButton.state = UIButtonColor.State.Disabled;
            // The collider is turned off as well as the visual state so the button takes no
            // clicks. The null check covers a button without a BoxCollider.
            if (nextButton.GetComponent<BoxCollider>() != null) {
                nextButton.GetComponent<BoxCollider>().enabled = false;
            }
        }
        base.transitionInPrepare();
    }
    
    public void checkbox_TransactionValueChange()
    {
        // Deposit shows the card section and its source options. Withdrawal hides the card options
        // and switches the source to PayPal, so the selected source is never one that is hidden.
        if (depostToggle.value) {
            transactionTypeLabel.text = "Deposit Funds";
            containerWithdrawal.SetActive(false);
            containerCreditCard.SetActive(true);
            creditCardToggle.gameObject.SetActive(true);
            chinaUnionPayToggle.gameObject.SetActive(true);
            creditCardToggle.Set(true);
        }
        else {
            transactionTypeLabel.text = "Funds Withdrawal";
            containerCreditCard.SetActive(false);
            containerWithdrawal.SetActive(true);
            payPalToggle.Set(true);
            creditCardToggle.gameObject.SetActive(false);
            chinaUnionPayToggle.gameObject.SetActive(false);
        }
    }
    
    void updateDisplayedAmount()
    {
        // Every amount change passes through here, so any stepper press or typed entry enables
        // Next.
        amountInput.value = EquationHelper.formatCashValue(currAmount).ToString();
        // Next is disabled on open; a chosen amount enables it.
        nextButton.state = UIButtonColor.State.Normal;
        if (nextButton.GetComponent<BoxCollider>() != null) {
            nextButton.GetComponent<BoxCollider>().enabled = true;
        }
    }
    
    public void checkbox_CashSourceValueChange()
    {
        
    }

    public void button_bank_addAmount()
    {
        // There is no upper limit on the amount.
        currAmount++;
        updateDisplayedAmount();
    } //End button_bank_addAmount

    public void button_bank_reduceAmount()
    {
        // The lower limit is 1: at 1, pressing reduce does nothing and the display is not
        // refreshed.
        if (currAmount > 1) {
            currAmount--;
            updateDisplayedAmount();
        }
    } //End button_bank_reduceAmount
    
    public void input_bankAmount()
    {
        #region Amount Validation
        int amountToSet = 0;
        // Convert.ToInt32 throws on text that is not a number or is out of range, and the catch
        // then keeps the current amount. For example, "abc" leaves 10 and "25" sets 25. Zero and
        // negative values that parse are accepted as typed.
        try {
            amountToSet = System.Convert.ToInt32(amountInput.value);
        } catch {
            amountToSet = currAmount;
        }
        currAmount = amountToSet;
        updateDisplayedAmount();
        //End Amount Validation
        #endregion
    } //End input_bankAmount
    
    public void button_Next()
    {
        // transactionConfirmed is passed by name as the yes action, with this gameObject as its
        // target. No action is given for the no button.
        BFWUIManager.singleton.showYesNoDialog( 
                                               "Confirm Transactions",
                                               "Add $" + Convert.ToDecimal(currAmount) + ".00 to your account via PayPal?",
                                               "transactionConfirmed",
                                               string.Empty,
                                               gameObject,
                                               true);
        
    } //End button_Next

    public void transactionConfirmed()
    {
        BFWUIManager.singleton.showWaitDialog("Processing Transaction...", false);
        // The handler is subscribed before the request is sent, so the response cannot arrive
        // unheard. It unsubscribes itself once it sees the DepositCC result.
        GameDataSource._bankingDataManager.DataReady += HandleDataReady;
        TelleDex.ApiModels.PaymentFormCC payment = new TelleDex.ApiModels.PaymentFormCC();
        payment.Amount = Convert.ToDecimal(currAmount);
        payment.ccCVV = creditCardSecurityInput.value;
        // Expiry is the month number, a slash, then the year list value. "March" with a year value
        // of "27" gives "3/27". The month is not zero-padded, and an unmatched month gives -1.
        payment.ccExpires = monthToInt().ToString() + "/" + creditCardYearList.value;
        payment.ccNumber = creditCardNumberInput.value;
        payment.ccZip = creditCardZipcodeInput.value;
        payment.FirstName = firstNameInput.value;
        payment.LastName = lastNameInput.value;

        Dictionary<string, object> operationParams = new Dictionary<string, object>();
        operationParams.Add("bankDeposit", payment);
        GameDataSource._bankingDataManager.RequestOperationAction(TelleDex.Common.OperationName.DepositCC, operationParams);
    } //End transactionConfirmed
    
    
    public void button_Info()
    {
    } //End button_Info
    
    public void button_Back()
    {
        BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD, false);
    }
    
    /// <summary>
    /// Maps full English month names to 1 to 12. Any other list value returns -1.
    /// </summary>
    int monthToInt()
    {
        switch (creditCardMonthList.value) {
        case "January":     return 1;
        case "February":    return 2;
        case "March":       return 3;
        case "April":       return 4;
        case "May":         return 5;
        case "June":        return 6;
        case "July":        return 7;
        case "August":      return 8;
        case "September":   return 9;
        case "October":     return 10;
        case "November":    return 11;
        case "December":    return 12;
        default:            return -1;
        } //End switch
    }

    private void HandleDataReady(TelleDex.Common.OperationResponsePackage responsePackage)
    {
        TelleDex.Common.OperationName operation = responsePackage.CurrentOperationName;
        // DataReady also fires for other banking operations. Those are ignored, and the
        // subscription stays in place for the deposit reply.
        if (operation != TelleDex.Common.OperationName.DepositCC)
            return;
        // Removing the handler here stops a later confirmation, which subscribes again, from
        // running it twice for one response.
        GameDataSource._bankingDataManager.DataReady -= HandleDataReady;
        BFWUIManager.singleton.closeOpenDialog(BFWUIManager.uiDialogs.commonWaitPopup, false);

        // A null or empty Errors string counts as success. Both outcomes name finishedWithBanking
        // as the OK action, which returns to the map HUD.
        if (string.IsNullOrEmpty(responsePackage.Errors))
            BFWUIManager.singleton.showOkDialog("Deposit Finished", "Success! $" + currAmount + ".00 has been deposited into your account.", "finishedWithBanking", base.gameObject, false);
        else
            BFWUIManager.singleton.showOkDialog("Deposit Failed", "Unable to deposit funds. Error: " + responsePackage.Errors, "finishedWithBanking", base.gameObject, false);
    }

    public void finishedWithBanking()
    {
        BFWUIManager.singleton.closeDialogThenOpenDialog(myDialogType, BFWUIManager.uiDialogs.HUDMapHUD, false);
    }

    public void iap_populateList() {
       
        // When payments are unavailable, the list is left as it is and iapWasPopulated stays
        // false, so the next open tries again.
        if ( !IAPManager.canMakePayments() ) {
            return;
        }
        
        if (iapWasPopulated) {
            iapScroller.ResetPosition();
            return;
        }
        //Clear the old entries so the list rebuilds from the pool.
        for (int i = 0; i < iapListEntries.Count; i++) {
            // On the first build this removes any entries already held in the list before the
            // pooled ones are added.
            Destroy(iapListEntries[i]);
        }
        iapListEntries.Clear();

        foreach(KeyValuePair<string, int> thisPair in IAPManager.coinPurchaseValues) {
            // Each key in coinPurchaseValues needs a product with the same productId. Find returns
            // null when there is none, and the next lines read fields from the result.
            GoogleSkuInfo info = IAPManager.products.Find( (s) => s.productId == thisPair.Key );
            GameObject tmpObj = Mivevik.SpawnSystem.SpawnPoolOverlord.singleton.getObjectFromPool("IAPEntries");
            tmpObj.GetComponent<IAPPurchaseEntry>().initEntry(info.title, info.price, info.productId);
            // Setting transform.parent keeps the world scale, which changes the local scale, so
            // the line after resets it to one.
            tmpObj.transform.parent = iapTable.transform;
            tmpObj.transform.localScale = Vector3.one;
            iapListEntries.Add(tmpObj);
        }
        // Reposition lays out the new rows in the table before the scroll view is reset to the
        // top.
        iapTable.Reposition();
        iapScroller.ResetPosition();    
        iapWasPopulated = true;
    }
    #endregion
}
