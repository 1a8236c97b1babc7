/*
 * Shows one in-app purchase product and, when pressed, buys it by its stored identifier.
 */
using UnityEngine;

public class IAPPurchaseEntry : MonoBehaviour
{

    public UILabel titleLabel;
    public UILabel priceLabel;
    public UISprite coinSprite;

    private string identifier;

    public void initEntry(string productTitle, string productPrice, string productIdentifier)
    {
        titleLabel.text = productTitle;
        priceLabel.text = productPrice;
        identifier = productIdentifier;
        
        // The identifier must be a key of coinPurchaseIcons, and the icon is then resized to its
        // sprite.
        coinSprite.spriteName = IAPManager.coinPurchaseIcons[productIdentifier];
        coinSprite.MakePixelPerfect();
    }

    public void button_selectEntry()
    {
        IAPManager.purchaseProduct(identifier);
    }
}
