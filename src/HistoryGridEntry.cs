/*
 * Fills one history grid row from preformatted strings. It shows the type "Day" as "Daily" and,
 * when highlight is set, whitens the row's own sprite if it has one.
 */
using UnityEngine;

public class HistoryGridEntry : MonoBehaviour
{
    public UILabel timeLabel;
    public UILabel typeLabel;
    public UILabel longLabel;
    public UILabel shortLabel;
    public UILabel nameLabel;
    public UILabel priceLabel;

    public void initEntry(string inTime, string type, string inLong, string inShort, string name, string price, bool highlight)
    {
        timeLabel.text = inTime;
        typeLabel.text = type == "Day" ? "Daily" : type;
        nameLabel.text = name;
        priceLabel.text = price;
        
        if (highlight)
        {
            UISprite back = this.GetComponent<UISprite>();
            // A row with no sprite on this object is left uncoloured.
            if (back != null)
            {
                back.color = Color.white;
            }
        }
    }
}
