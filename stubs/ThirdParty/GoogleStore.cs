// Stand-in for the Google Play store's in-app billing: the store's product listing (GoogleSkuInfo) and the
// purchase call. No money moves here: a purchase answers unpaid, unless a test's own code has set
// ConfirmReceipt (no start argument, setting or environment variable does).
using System;
using System.Collections.Generic;
using System.Linq;

public class GoogleSkuInfo
{
    public string productId;
    public string title;
    public string price;
}

public static class GoogleStore
{
    // The listing as the store's console holds it.
    static readonly GoogleSkuInfo[] _listing =
    {
        new GoogleSkuInfo { productId = "coins_small", title = "Pile of Coins", price = "$0.99" },
        new GoogleSkuInfo { productId = "coins_medium", title = "Bag of Coins", price = "$4.99" },
        new GoogleSkuInfo { productId = "coins_large", title = "Chest of Coins", price = "$9.99" },
    };

    // Test-only: when set, a purchase is paid and the store answers with this receipt.
    public static string ConfirmReceipt;

    // The listed products among the ids asked for; unknown ids are left out.
    public static List<GoogleSkuInfo> queryProducts(IEnumerable<string> productIds)
    {
        return _listing.Where(p => productIds.Contains(p.productId)).ToList();
    }

    public static void purchaseProduct(string productId, Action<string> paid, Action<string> failed)
    {
        if (!_listing.Any(p => p.productId == productId))
            failed("unknown product " + productId);
        else if (ConfirmReceipt == null)
            failed("unpaid");
        else
            paid(ConfirmReceipt);
    }
}
