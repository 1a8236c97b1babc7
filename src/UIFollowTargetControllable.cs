/*
 * Lets code change the followed target at run time and picks each camera from the layer of its
 * object.
 */
using UnityEngine;

public class UIFollowTargetControllable : UIFollowTarget
{
	public void Start()
	{
	}

	public void setTarget(Transform inTarget)
	{
		target = inTarget;
		gameCamera = NGUITools.FindCameraForLayer(target.gameObject.layer);
		uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
	}
}
