using UnityEngine;

public class TouchInputBlockAssist : MonoBehaviour {

	public delegate void touchInputBlockEvent();
	public static event touchInputBlockEvent enableInputBlocking;
	public static event touchInputBlockEvent disableInputBlocking;
	/// <summary>
	/// Re-evaluated every frame. Either event is raised every frame, not only when the state
	/// changes.
	/// </summary>
	void LateUpdate () {
		if (UICamera.lastHit.collider != null) {
			// NGUI is hitting something opaque on this frame, block the game
			if (enableInputBlocking != null) {
				enableInputBlocking();
			}
		}
		else {
			if (disableInputBlocking != null) {
				disableInputBlocking();
			}
		}
	}
}
