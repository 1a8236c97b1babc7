using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The coin purchases: the catalog (product id to coins and icon sprite) from the text resource
/// _Libraries/IAPCoinCatalog, the store's products, and the purchase, which the server credits
/// with the store's receipt.
/// </summary>
public static class IAPManager
{
    public static Dictionary<string, int> coinPurchaseValues = new Dictionary<string, int>();
    public static Dictionary<string, string> coinPurchaseIcons = new Dictionary<string, string>();
    public static List<GoogleSkuInfo> products = new List<GoogleSkuInfo>();

    // Loads the catalog and asks the store for its products until the store lists some.
    public static bool canMakePayments()
    {
        if (products.Count == 0)
        {
            loadCatalog();
            products = GoogleStore.queryProducts(coinPurchaseValues.Keys);
        }
        return products.Count > 0;
    }

    // One product a line: "id,coins,sprite"; blank lines and lines starting with # are skipped.
    static void loadCatalog()
    {
        coinPurchaseValues.Clear();
        coinPurchaseIcons.Clear();
        TextAsset catalog = Resources.Load("_Libraries/IAPCoinCatalog") as TextAsset;
        if (catalog == null)
        {
            Debug.LogError("Error: IAPManager was unable to find the coin catalog, IAPCoinCatalog.");
            return;
        }
        foreach (string line in catalog.text.Split('\n'))
        {
            string[] fields = line.Trim().Split(',');
            if (fields.Length < 3 || fields[0].StartsWith("#"))
                continue;
            coinPurchaseValues[fields[0].Trim()] = System.Convert.ToInt32(fields[1].Trim());
            coinPurchaseIcons[fields[0].Trim()] = fields[2].Trim();
        }
    }

    public static void purchaseProduct(string productId)
    {
        GoogleStore.purchaseProduct(productId,
            (receipt) => purchaseSucceeded(productId, receipt),
            (error) => Debug.Log("IAPManager: the purchase of " + productId + " failed: " + error));
    }

    // The store has been paid: the server credits the coins once per receipt.
    static void purchaseSucceeded(string productId, string receipt)
    {
        GameDataSource._serverProxy.DepositInApp(coinPurchaseValues[productId], receipt, (response) =>
        {
            if (!response.isSuccess)
                Debug.LogError("IAPManager: the deposit for " + productId + " failed: " + response.errors);
        });
    }
}
