/*
 * Fills the panel with 30 pooled items at start and lets the UITable lay them out once before
 * disabling it. It then hands the items to UIWrapContent with an index range of 0 to 1000 and an
 * item size of 10. The scroll view is reset before and after this setup.
 */
using UnityEngine;
using Mivevik.SpawnSystem;

public class MarketboardPanel : MonoBehaviour {
    public UIWrapContent contentWrapper;
    public string spawnPoolName;
    public UIScrollView scrollView;
    public UITable table;

    void Start() {
        scrollView.ResetPosition();
        for (int i = 0; i < 30; i++)
            populateDisplay();
        table.Reposition();
        table.enabled = false;

        contentWrapper.minIndex = 0;
        contentWrapper.maxIndex = 1000;
        contentWrapper.itemSize = 10;
        contentWrapper.WrapContent();

        scrollView.ResetPosition();
    }

    private void populateDisplay () { 
        GameObject tempObj = SpawnPoolOverlord.singleton.getObjectFromPool(spawnPoolName);
        Vector3 myPos = transform.position;
        tempObj.transform.parent = transform;
        tempObj.transform.localScale = Vector3.one;
    }
}
