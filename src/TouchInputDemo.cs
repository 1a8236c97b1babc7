/*
 * Shows agent feedback on its own object. The four TouchAgent methods set flags, and LateUpdate
 * paints the material green while hovered and grey otherwise. It also scales the object by 1.5
 * while down, so a scale of (1,1,1) becomes (1.5,1.5,1.5).
 */
using UnityEngine;

public class TouchInputDemo : MonoBehaviour
{
	private bool mouseIsOver = false;
	private bool mouseIsDown = false;
	private Vector3 baseScale;
	private Vector3 mouseDownScale;
	private Color mouseOverColor = Color.green;
	private Color mouseNotOverColor = Color.grey;
	
	void Start () {
		baseScale = transform.localScale;
		mouseDownScale = baseScale*1.5f;
	}
	
	public void TouchAgentMouseEnter()
	{
		mouseIsOver = true;
	}
	
	public void TouchAgentMouseExit()
	{
		mouseIsOver = false;
	}
	
	public void TouchAgentMouseDown()
	{
		mouseIsDown = true;
	}
	
	public void TouchAgentMouseUp()
	{
		mouseIsDown = false;
	}

	void LateUpdate () {

		if (mouseIsOver)
			GetComponent<Renderer>().material.color = mouseOverColor;
		else
			GetComponent<Renderer>().material.color = mouseNotOverColor;

		if (mouseIsDown)
			transform.localScale = mouseDownScale;
		else
			transform.localScale = baseScale;
 	}
}
