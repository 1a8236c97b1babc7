/*
 * Replaces the touch pass with a mouse pass over 2D colliders, found by a Physics2D cast with zero
 * direction at the cursor's world point. Releasing button 0 lifts every touched agent. The press
 * frame presses the agents under the cursor. Other frames track hover with enter, moved and exit
 * callbacks, and press a hovered agent while the button is held. This override does not read
 * inputAllowedThisFrame.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchInputController2D : TouchInputController
{
	public override void touchUpdateCheck()
    {
  		// On release, every touched agent gets OnMouseUp and the touched list empties; the hover
  		// list is left as it is.
  		if (Input.GetMouseButtonUp(0))
        {
            mouseButton0Down = false;
            foreach (TouchInputAgent t in objectsBeingTouched)
            {
                t.OnMouseUp_Detailed();
            }
			objectsBeingTouched.Clear();
        }
        else if (Input.GetMouseButtonDown(0))
        {
            mouseButton0Down = true;
			Vector3 touchPosition = touchSourceCamera.ScreenToWorldPoint(Input.mousePosition);
            RaycastHit2D[] hits = Physics2D.RaycastAll(touchPosition, Vector2.zero);
            lastWorldCursorPoint = touchPosition;
			objectsExpectingTouchThisPass.Clear();
			
			foreach (TouchInputAgent t in objectsBeingTouched)
			{
				objectsExpectingTouchThisPass.Add(t);
			}
			for (int i=0; i <hits.Length; i++)
			{
				TouchInputAgent agent = hits[i].collider.gameObject.GetComponent<TouchInputAgent>();	
				if (agent != null)
				{
					// An agent that is already touched only reports movement, while a new
					// touchable agent is pressed at once. A modal agent ends the walk over the
					// hits.
					if (objectsBeingTouched.Contains(agent))
					{
						agent.OnMouseMoved_Detailed(hits[i].point, touchPosition, Vector2.zero);
						objectsExpectingTouchThisPass.Remove(agent);
                        if (agent.objectIsModal)
                            break;
					}
					else if (objectsTouchableInScene.Contains(agent))
					{
						agent.isDebugging = isDebugging;
						agent.setInputCamera(touchSourceCamera);
						objectsBeingTouched.Add(agent);
						agent.OnMouseDown_Detailed(hits[i].point,touchPosition,Vector2.zero);
                        if (agent.objectIsModal)
                            break;
					}
				}
			}
			// Touched agents that are not under the cursor on the press frame get OnMouseUp, not
			// an exit, and also lose their hover.
			foreach (TouchInputAgent t in objectsExpectingTouchThisPass)
			{
				
				t.OnMouseUp_Detailed();
				objectsMouseIsOver.Remove(t);
				objectsBeingTouched.Remove(t);
			}
		}
		else
		{
			objectsExpectingMouseOverThisPass.Clear();
			foreach (TouchInputAgent t in objectsMouseIsOver)
			{
				objectsExpectingMouseOverThisPass.Add(t);
			}
			
			Vector3 touchPosition = touchSourceCamera.ScreenToWorldPoint(Input.mousePosition);
            RaycastHit2D[] hits = Physics2D.RaycastAll(touchPosition, Vector2.zero);
            lastWorldCursorPoint = touchPosition;
			for (int i=0; i <hits.Length; i++)
			{
				TouchInputAgent agent = hits[i].collider.gameObject.GetComponent<TouchInputAgent>();	
				if (agent != null)
				{
					// A hovered agent gets moved and, while the button is held, is pressed if it
					// is not already touched. A new agent only gets OnMouseEnter this frame, so
					// pressing it waits for a later frame.
					if (objectsMouseIsOver.Contains(agent))
					{
						agent.OnMouseMoved_Detailed(hits[i].point, touchPosition, Vector2.zero);
						objectsExpectingMouseOverThisPass.Remove(agent);
						if (mouseButton0Down)
						{
							if (!objectsBeingTouched.Contains(agent))
							{
								objectsBeingTouched.Add(agent);
								agent.OnMouseDown_Detailed(hits[i].point, touchPosition, Vector2.zero);
							}
						}
                        if (agent.objectIsModal)
                            break;
					}
					else if (objectsTouchableInScene.Contains(agent))
					{
						agent.isDebugging = isDebugging;
						agent.setInputCamera(touchSourceCamera);
						objectsMouseIsOver.Add(agent);
						agent.OnMouseEnter_Detailed(hits[i].point,touchPosition,Vector2.zero);
                        if (agent.objectIsModal)
                            break;
					}
				}
			}
			// Agents no longer under the cursor lose both hover and touch, then get OnMouseExit.
			foreach (TouchInputAgent t in objectsExpectingMouseOverThisPass)
			{
				objectsMouseIsOver.Remove(t);
				objectsBeingTouched.Remove(t);
				t.OnMouseExit_Detailed();
			}	
		}	
	}	
}
