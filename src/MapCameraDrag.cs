/*
 * A drag sets a target x, clamped between camFarLeftX and camFarRightX, and FixedUpdate moves
 * targetTransform toward it. The speed comes from the size of the last drag delta. OnDragStart
 * must run first, because OnDrag does nothing until mDragging is set.
 */
using UnityEngine;

public class MapCameraDrag : MonoBehaviour
{
	public float camFarLeftX;
	public float camFarRightX;
	public Transform targetTransform;

	private bool isTouching;
	private float targetX;
	private bool mDragging;
	private float baseDragSpeed;
	private float dragSpeedMultiplier;
	private float windDownSpeed;
	private float windDownSpeedStart;

	protected void OnDragStart()
	{
		mDragging = true;
		targetX = targetTransform.position.x;
	}

	protected void OnDrag(Vector2 delta)
	{
		if (!mDragging)
			return;

		Vector3 position = targetTransform.position;
		// Drag delta is negated so the map moves with the finger; 100 pixels of drag moves its
		// target 1 world unit, however far the map still lags behind.
		position.x = targetX + -(delta.x * 0.01f);
		// A 20-pixel delta gives a speed of 2 units per second.
		dragSpeedMultiplier = Mathf.Abs(delta.x) * 0.1f;

		if (position.x > camFarRightX)
			position.x = camFarRightX;
		else if (position.x < camFarLeftX)
			position.x = camFarLeftX;

		targetX = position.x;
	}

	private void FixedUpdate()
	{
		// MoveTowards lands exactly on its target, so this exact comparison does stop the motion.
		if (targetTransform.position.x == targetX)
			return;

		float speed = dragSpeedMultiplier;
		if (!mDragging)
		{
			// dragSpeedMultiplier itself is never lowered, so with a fixed deltaTime of 0.02 the
			// speed stays at 90% of the drag speed on every step.
			windDownSpeed = Mathf.Lerp(dragSpeedMultiplier, 0f, Time.deltaTime * 5f);
			speed = windDownSpeed;
		}

		Vector3 position = targetTransform.position;
		position.x = Mathf.MoveTowards(position.x, targetX, Time.deltaTime * speed);
		targetTransform.position = position;
	}

	protected void OnDragEnd()
	{
		mDragging = false;
		windDownSpeed = dragSpeedMultiplier;
	}
}
