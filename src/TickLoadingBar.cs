/*
 * Shows loading progress as a row of tick objects. Start clones tick0 into evenly spaced hidden
 * ticks, and updateLoadPercent sets how many should show. FixedUpdate reveals one more tick per
 * fixed step until that count is reached, so the bar fills gradually.
 */
using UnityEngine;

public class TickLoadingBar : MonoBehaviour {
    public GameObject tick0;
    public GameObject tick99;

    public int tickCount = 50;
    
    private GameObject[]    loadingTicks;
    private bool            loadTicksCreated;
    private int             currTickValue;
    private int             lastDisplayedTick;

    void Start () {
        if (!loadTicksCreated) {            
            loadingTicks = new GameObject[tickCount];
            loadingTicks[0] = tick0;
            loadingTicks[tickCount - 1] = tick99;
            tick99.SetActive(false);
            
            // Spacing is the tick0-to-tick99 distance divided by tickCount. A distance of 100
            // units with 50 ticks gives 2, so the clones sit at 2, 4, ... 98 from tick0.
            float tickDist = (tick99.transform.position.x - tick0.transform.position.x) / tickCount;
            
            Vector3 nextTickPos = tick0.transform.position;
            nextTickPos.x += tickDist;
            for (int i = 1; i < tickCount; i++) {
                GameObject nextTick = Instantiate(tick0);
                nextTick.transform.position = nextTickPos;
                nextTick.transform.parent = tick0.transform.parent;
                nextTick.transform.localScale = Vector3.one;
                
                loadingTicks[i] = nextTick;
                nextTick.SetActive(false);
                nextTickPos.x += tickDist;
            }

            lastDisplayedTick = 0;
            currTickValue = 0;
            loadTicksCreated = true;
        }
    }
    
    public void updateLoadPercent(float inPercent)
    {
        // The input is a fraction (0 to 1) of the bar; values above 1 are capped at tickCount.
        currTickValue = Mathf.CeilToInt(tickCount * inPercent);
        if (currTickValue > tickCount) 
            currTickValue = tickCount;
    }

    void FixedUpdate()
    {
        if (lastDisplayedTick < currTickValue) {
            lastDisplayedTick++; 
            try {
                loadingTicks[lastDisplayedTick].SetActive(true);
            }
            catch
            {
                // catching first time, or too fast tick updates
            }
        }
    }
}
