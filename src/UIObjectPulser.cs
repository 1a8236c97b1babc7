/*
 * Scales the attached object up and down in an endless loop, between its starting scale and 125%
 * of it. The pulse starts in Start. removePulser stops it and puts the starting scale back. The
 * coroutine is started and stopped by its string name, so both calls must use the same name.
 */
using UnityEngine;
using System.Collections;

public class UIObjectPulser : MonoBehaviour
{
    #region Variables
    private Vector3 baseScale;
    private Vector3 largePulseScale;
    private bool isPulsing;
    #endregion

    #region Functions
    void Start()
    {
        baseScale = transform.localScale;
        // Adds a quarter of the base to itself, so a base of (2,2,2) gives a large scale of
        // (2.5,2.5,2.5).
        largePulseScale = baseScale + baseScale * 0.25f;
        isPulsing = true;
        StartCoroutine("pulseObj");
    }

    public void removePulser()
    {
        isPulsing = false;
        StopCoroutine("pulseObj");
        transform.localScale = baseScale;
    }

    IEnumerator pulseObj()
    {
        while (isPulsing)
        {
            float progress = 0f;
            //Grow towards the large scale.
            while (progress < 1f)
            {
                // Each step runs once per fixed update, so one half of a pulse takes about 20
                // steps. Float sums may end just past 1 or below 0, but Vector3.Lerp clamps t to
                // 0..1, so the scale stays in range.
                progress += 0.05f;
                transform.localScale = Vector3.Lerp(baseScale, largePulseScale, progress);
                yield return new WaitForFixedUpdate();
            }
            //Shrink back to the base scale.
            while (progress > 0f)
            {
                progress -= 0.05f;
                transform.localScale = Vector3.Lerp(baseScale, largePulseScale, progress);
                yield return new WaitForFixedUpdate();
            }
        }
    }
    #endregion
}
