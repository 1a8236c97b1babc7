/*
 * Turns Unity's pause callback into two static events, one raised on suspend and one on resume,
 * from an object kept across scene loads.
 */
using UnityEngine;

public class ApplicationSuspendWatcher : MonoBehaviour
{
	public delegate void suspendEvent();

	public static event suspendEvent applicationDidSuspend;
	public static event suspendEvent applicationResumedFromSuspend;

	private void Start()
	{
		DontDestroyOnLoad(gameObject);
	}

	private void OnApplicationPause(bool pauseState)
	{
		if (pauseState && applicationDidSuspend != null)
			applicationDidSuspend();
		else if (!pauseState && applicationResumedFromSuspend != null)
			applicationResumedFromSuspend();
	}
}
