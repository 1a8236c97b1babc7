/*
 * Tests the bank popup, driven by Play commands after sign-up: the store catalog, where
 * GoogleStore.ConfirmReceipt decides whether a purchase is credited, the card deposit form used
 * when PELNELORGameSettings.gameUsesIAP is off, and tester flags whose IAP save survives
 * ResetEngine. IAPControllerTests call IAPController directly to check the save string kept in
 * SaveGameController's IAPSaveData entry and what loading that string resets.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class BankTests : ServerTest
{
    /// <summary>
    /// Closes the bank with Back and returns the dump, so callers can read the hub's cash label.
    /// </summary>
    string Hub()
    {
        return Play("click popup_Bank button_Back", "show");
    }

    [Fact]
    public void Buying_coins_credits_a_store_confirmed_receipt_once()
    {
        SignUp("ann");
        string bank = Play("click popup_mapHud button_Bank", "show");
        Assert.Contains("iapTable [3 rows]", bank);
        Assert.Contains("titleLabel: Bag of Coins", bank);
        Assert.Contains("priceLabel: $4.99", bank);
        // While the game uses IAP, the bank lists three store rows and has no deposit amount
        // field.
        Assert.DoesNotContain("amountInput", bank);

        Play("click IAPPurchaseEntry#2 button_selectEntry");
        // Without a confirmed store receipt the purchase credits nothing, and cash stays at 100.
        Assert.Contains("userCashAmountLabel: 100", Hub());

        GoogleStore.ConfirmReceipt = "order-1";
        // With receipt order-1 confirmed, entry #2 is clicked twice; 650 is 100 plus one credit of
        // 550, whereas two credits would give 1200.
        Play("click popup_mapHud button_Bank", "click IAPPurchaseEntry#2 button_selectEntry", "click IAPPurchaseEntry#2 button_selectEntry");
        Assert.Contains("userCashAmountLabel: 650", Hub());
    }

    [Fact]
    public void Card_deposit_keeps_the_amount_valid_and_raises_the_balance()
    {
        SignUp("cara");
        PELNELORGameSettings.gameUsesIAP = false;
        string bank = Play("click popup_mapHud button_Bank", "click popup_Bank button_Next", "show");
        Assert.Contains("nextButton [button disabled]", bank);
        Assert.DoesNotContain("IAPPurchaseEntry", bank);

        Play("type popup_Bank amountInput 2", "click popup_Bank input_bankAmount",
            "click popup_Bank button_bank_reduceAmount", "click popup_Bank button_bank_reduceAmount",
            "type popup_Bank amountInput 1x", "click popup_Bank input_bankAmount",
            "click popup_Bank button_bank_addAmount", "click popup_Bank button_bank_addAmount");
        // The expected value is built with EquationHelper.formatCashValue so that it matches the
        // field's display; 3 is what the steps above leave in the field.
        Assert.Contains("amountInput [input]: " + EquationHelper.formatCashValue(3), Host.Show());

        string done = Play("type popup_Bank creditCardNumberInput 4111111111111111", "click popup_Bank button_Next",
            "click popup_yesNoDialog button_yes", "show");
        Assert.Contains("okTitleLabel: Deposit Finished", done);
        // 103 is the starting 100 plus the deposit of 3 confirmed in the yes/no dialog.
        Assert.Contains("userCashAmountLabel: 103", Play("click popup_okDialog button_ok", "show"));
    }

    [Fact]
    public void Tester_flags_change_the_local_catalog_and_the_save_is_loaded_after_a_restart()
    {
        StartAtWelcome();
        Assert.True(IAPController.IAPSystemInitialized);
        // Each set command writes a field of the IAPSystemTester object; the stock of 3 and the
        // SLOT_GOLD unlock are what the reload below checks.
        Play("set IAPSystemTester IAPServerIDToAdjust PORTFOLIO_SLOT", "set IAPSystemTester setIDStockToThis 3",
            "set IAPSystemTester serverUpgradeIDToUnlock SLOT_GOLD", "set IAPSystemTester doTest true", "set IAPSystemTester saveIAPDataNow true");

        // A second start: a fresh engine and statics, the same PlayerPrefs file.
        ResetEngine();
        StartAtWelcome();
        IAPEntry slot = IAPController.getIapEntryByServerId("PORTFOLIO_SLOT");
        Assert.Equal(3, slot.currentStock);
        // SLOT_GOLD is the second of the slot's two upgrades (the load test maps a saved SLOT_GOLD
        // to false, true), so only the second reads as bought.
        Assert.Equal(new[] { false, true }, slot.IAPUpgradeList.Select(u => u.upgradePurchased));
    }
}

// IAPController on its own: the library prefab and the save entry in PlayerPrefs.
public class IAPControllerTests : GameTest
{
    [Fact]
    public void Save_string_lists_stocked_or_upgraded_entries_and_load_resets_the_rest()
    {
        IAPController.initIAPLibraryController();
        IAPEntry slot = IAPController.getIapEntryByServerId("PORTFOLIO_SLOT");
        IAPEntry insight = IAPController.getIapEntryByServerId("MARKET_INSIGHT");
        IAPEntry ticket = IAPController.getIapEntryByServerId("CONTEST_TICKET");
        slot.currentStock = 3;
        slot.IAPUpgradeList.ForEach(u => u.upgradePurchased = true);
        insight.IAPUpgradeList[0].upgradePurchased = true;
        IAPController.saveIAPData();
        // Entries are joined by '|', and each one is id=stock followed by its bought upgrades;
        // CONTEST_TICKET, neither stocked nor upgraded here, is left out.
        Assert.Equal("PORTFOLIO_SLOT=3=SLOT_SIZE=SLOT_GOLD|MARKET_INSIGHT=0=INSIGHT_LIVE",
            SaveGameController.getSaveGameDataStringValue("IAPSaveData"));

        ticket.currentStock = 5;
        // The ticket's stock of 5 is set only in memory; loading a save that names just
        // PORTFOLIO_SLOT resets it to 0, and MARKET_INSIGHT as well.
        SaveGameController.updateSaveGameEntry("IAPSaveData", "PORTFOLIO_SLOT=2=SLOT_GOLD");
        IAPController.loadIAPData();
        Assert.Equal(new[] { 2, 0, 0 }, new[] { slot, insight, ticket }.Select(e => e.currentStock));
        // Concat gives the slot's two upgrades and then insight's one, so false, true, false means
        // SLOT_GOLD is kept while SLOT_SIZE and INSIGHT_LIVE are cleared.
        Assert.Equal(new[] { false, true, false }, slot.IAPUpgradeList.Concat(insight.IAPUpgradeList).Select(u => u.upgradePurchased));
    }

    [Fact]
    public void Init_without_the_library_fails_and_retries_and_unknown_ids_stop_the_load()
    {
        // A new, nonexistent temp folder holds no library prefab, so this init fails; setting
        // RootPath to null brings back the default folder and empties the Resources prefab cache.
        Resources.RootPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        IAPController.initIAPLibraryController();
        Resources.RootPath = null;
        Assert.False(IAPController.IAPSystemInitialized);
        IAPController.initIAPLibraryController();
        Assert.True(IAPController.IAPSystemInitialized);

        Assert.Null(IAPController.getIapEntryByServerId("GEMS"));
        // An unknown entry id and an unknown upgrade id each make the load throw, as the test
        // expects.
        foreach (string save in new[] { "GEMS=1", "PORTFOLIO_SLOT=1=SLOT_SILVER" })
        {
            SaveGameController.updateSaveGameEntry("IAPSaveData", save);
            Assert.Throws<NullReferenceException>(() => IAPController.loadIAPData());
        }
    }
}
