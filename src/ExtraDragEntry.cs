/*
 * Passes drags on this extra area through to its marketboard stock row.
 */
using UnityEngine;

public class ExtraDragEntry : MonoBehaviour
{

    public MarketboardStockEntry stockEntry;

    public void OnDrag(Vector2 data)
    {
        stockEntry.OnDrag(data);
    }
}
