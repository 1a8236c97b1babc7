/*
 * Routes screen touches to TouchInputAgent components registered with this controller's id. Agents
 * join through a static event and leave through a deferred removal queue. Each LateUpdate first
 * applies queued removals, then runs touchUpdateCheck, then clears inputAllowedThisFrame, which
 * the UI-style handlers set during the frame. touchUpdateCheck casts one ray per touch and walks
 * the hits nearest first. It moves each agent on or off the touched list with down, moved, exit
 * and up callbacks. The static singleton and the fetch event let other objects find a controller
 * by id.
 */
using UnityEngine;
using System.Collections.Generic;

public class TouchInputController : MonoBehaviour
{
    /// <summary>
    /// Raised through getControllerById; every enabled controller hears it, and only the one whose
    /// touchControllerId matches replies.
    /// </summary>
    public delegate void inputControllerDelegate(int controllerIdNum, GameObject objToGiveController);
    public static event inputControllerDelegate fetchInputController;

    public delegate void touchInputControllerEvent(int id);
    public static event touchInputControllerEvent requestInitialAgentList;

	public int touchControllerId = 0;
	public bool isDebugging;
	public int activeTouches = 0;
    public Camera touchSourceCamera;
    public float distanceToTouch = 10f;
    public Vector3 lastWorldCursorPoint;
	/// <summary>
	/// Agents currently pressed; emptied whenever touchUpdateCheck takes its release branch.
	/// </summary>
	public List<TouchInputAgent> objectsBeingTouched = new List<TouchInputAgent>();

	/// <summary>
	/// Agents registered for this controller's id; only these can start a touch.
	/// </summary>
	public List<TouchInputAgent> objectsTouchableInScene = new List<TouchInputAgent>();
		
	public List<TouchInputAgent> objectsMouseIsOver = new List<TouchInputAgent>();
	
	[HideInInspector]
	public List<TouchInputAgent> objectsExpectingTouchThisPass = new List<TouchInputAgent>();
	
	[HideInInspector]
	public List<TouchInputAgent> objectsExpectingMouseOverThisPass = new List<TouchInputAgent>();
	
	[HideInInspector]
	public List<TouchInputAgent> objectsToRemoveFromBeingTouchable = new List<TouchInputAgent>();
	
	[HideInInspector]
	public bool mouseButton0Down = false;

    public static TouchInputController singleton;
    public GameObject touchPointDebugObj;
    public bool inputAllowedThisFrame = false;
    /// <summary>
    /// Last value passed to OnPress; false makes touchUpdateCheck release every touched agent even
    /// while fingers stay on screen.
    /// </summary>
    private bool lastInputWasDown = false;
    /// <summary>
    /// Returns every hit along the ray, ordered by distance from touchWorldPosition with the
    /// nearest first; with no hits the list is empty. Callers pass the ray origin, so the distance
    /// is how far along the ray each hit lies.
    /// </summary>
    public static List<RaycastResult> SortDistances(Ray inRay, Vector3 touchWorldPosition)
    {
        List<RaycastResult> results = new List<RaycastResult>();

        RaycastHit[] hits;
        hits = Physics.RaycastAll(inRay);
        foreach (RaycastHit hit in hits)
        {
            results.Add(new RaycastResult(hit, touchWorldPosition));
        }
        results.Sort();
        return results;
    }
    /// <summary>
    /// Copies the needed fields of a RaycastHit and compares by the distance computed at
    /// construction, so List.Sort puts the closest hit first.
    /// </summary>
    public class RaycastResult : System.IComparable<RaycastResult>
    {
        public float distance;
        public Collider collider;
        public Vector2 textureCoord;
        public Vector3 point;

        public RaycastResult(RaycastHit hit, Vector3 touchWorldPosition)
        {
            distance = Vector3.Distance(hit.point, touchWorldPosition);
            collider = hit.collider;
            textureCoord = hit.textureCoord;
            point = hit.point;
        }

        public int CompareTo(RaycastResult other)
        {
            return distance.CompareTo(other.distance);
        }
    }

    #region eventListeners
    /// <summary>
    /// Becomes the singleton and subscribes to the registration and fetch events; OnDisable undoes
    /// each step, so a disabled controller stops receiving agents and fetch requests.
    /// </summary>
    void OnEnable()
    {
        UICamera.fallThrough = gameObject;
        singleton = this;
        TouchInputAgent.addObjectToTouchableList += addObjectToTouchableList;
        fetchInputController += fetchInputControllerListener;
    }
    void OnDisable()
    {
        UICamera.fallThrough = null;
        singleton = null;
        TouchInputAgent.addObjectToTouchableList -= addObjectToTouchableList;
        fetchInputController -= fetchInputControllerListener;
    }
    
    /// <summary>
    /// Each of these handlers only marks input as allowed. LateUpdate clears the flag after
    /// touchUpdateCheck, so it covers just the frame in which an event arrived.
    /// </summary>
    public void OnClick()
    {
        inputAllowedThisFrame = true;
    }
    public void OnDragStart()
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnDrag(Vector2 delta)
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnDragOver(GameObject inObject)
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnDragOut(GameObject inObject)
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnDragEnd()
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnTooltip(bool show)
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnScroll(float delta)
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnKey(KeyCode key)
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnDoubleClick()
    {
        inputAllowedThisFrame = true;
    }
    
    public void OnSelect(bool selected)
    {
        inputAllowedThisFrame = true;
    }
    
    /// <summary>
    /// Also records whether the press is down, which chooses between the release branch and the
    /// tracking branch in touchUpdateCheck.
    /// </summary>
    public void OnPress(bool isDown)
    {
        lastInputWasDown = isDown;
        inputAllowedThisFrame = true;
    }
    
    public void OnHover()
    {
        inputAllowedThisFrame = true;
    }
    
    void fetchInputControllerListener(int inIdnum, GameObject objToGiveController)
    {
        // Requests with a different id are ignored; on a match, this controller is handed to the
        // object by message.
        if (inIdnum == touchControllerId)
            objToGiveController.SendMessage("receiveTouchInputController", this);
    }
    /// <summary>
    /// With no controller subscribed, this only logs and the target receives nothing.
    /// </summary>
    public static void getControllerById(int idNum, GameObject targetObjectForController)
    {
        Debug.LogWarning("======= Fetching controllers by id...");
        if (fetchInputController != null)
            fetchInputController(idNum, targetObjectForController);
        else
            Debug.Log("=== NO LISTENERS!");
    }
    #endregion
	#region defaultUpdateLoop
	void Start ()
    {
        if (requestInitialAgentList != null)
            requestInitialAgentList(touchControllerId);
	}
	
    void LateUpdate()
    {
        // Removals run first so that queued agents get no callbacks this frame. The flag is reset
        // last, so each frame's events start from false.
        updateRemovedObjects();
        touchUpdateCheck();
        inputAllowedThisFrame = false;
        if (IsDebugging && touchPointDebugObj != null)
        {
            // The debug marker follows the cursor point but keeps its own depth.
            float tmpZ = touchPointDebugObj.transform.position.z;
            Vector3 newPos = lastWorldCursorPoint;
            newPos.z = tmpZ;
            touchPointDebugObj.transform.position = newPos;
        }
    }
    public bool IsDebugging
    {
        get { return isDebugging; }
        // Setting the property pushes the flag to every registered agent; writing the field
        // directly skips that step.
        set
        {
            isDebugging = value;
            foreach (TouchInputAgent t in objectsTouchableInScene)
            {
                t.isDebugging = isDebugging;
            }
        }
    }
    void updateRemovedObjects()
    {
        foreach (TouchInputAgent t in objectsToRemoveFromBeingTouchable)
        {
            objectsTouchableInScene.Remove(t);
            objectsBeingTouched.Remove(t);
        }
        objectsToRemoveFromBeingTouchable.Clear();
    }
    void addObjectToTouchableList(TouchInputAgent targetObject, int targetControllerId)
    {
        // Requests for another id and repeat registrations are ignored, so setInputController runs
        // once per added agent.
        if (targetControllerId == touchControllerId)
        {
            if (!objectsTouchableInScene.Contains(targetObject))
            {
                objectsTouchableInScene.Add(targetObject);
                targetObject.setInputController(this);
            }
        }
    }
    void removeObjectFromTouchableList(TouchInputAgent targetObject, int targetControllerId)
    {
        //Doing delay here against errors...
        if (targetControllerId == touchControllerId)
        {
            // Duplicates are dropped; the agent stays touchable until updateRemovedObjects runs.
            if (!objectsToRemoveFromBeingTouchable.Contains(targetObject))
            {
                objectsToRemoveFromBeingTouchable.Add(targetObject);
            }
        }
    }
	
	public virtual void touchUpdateCheck ()
    {
		activeTouches = Input.touches.Length;
		
		// Release branch: with no touches, or with the last press up, touched agents get OnMouseUp
		// only when input was allowed this frame, but the list is cleared either way.
		if (activeTouches ==0 || lastInputWasDown == false)
		{
			if (inputAllowedThisFrame)
			{
				foreach (TouchInputAgent t in objectsBeingTouched)
				{
					t.OnMouseUp_Detailed();
				}
			}
			objectsBeingTouched.Clear();
			
			
		}
		else
		{
			// Tracking branch: start from everything touched and strike off each agent found again
			// under a touch.
			objectsExpectingTouchThisPass.Clear();
			foreach (TouchInputAgent t in objectsBeingTouched)
			{
				objectsExpectingTouchThisPass.Add(t);
			}
			
			foreach (Touch touch in Input.touches)
			{	
				Vector2 touchPosition = touch.position;
                // The touch's screen point: the ray is cast through it and agents get it as the
                // touch position.
                Vector3 pointForTouchRaycasting = new Vector3(touchPosition.x, touchPosition.y, touchSourceCamera.transform.position.z);
                // Set for every touch, so after the loop it holds the last touch's point.
                lastWorldCursorPoint = touchSourceCamera. ScreenToWorldPoint(new Vector3(touchPosition.x, touchPosition.y, touchSourceCamera.transform.position.z));

				Ray rayForTouches = touchSourceCamera.ScreenPointToRay(pointForTouchRaycasting);

                foreach (RaycastResult result in SortDistances(rayForTouches, rayForTouches.origin).ToArray())
                {
                    // Only hits within distanceToTouch along the ray count; hits come nearest
                    // first.
                    if (result.distance <= distanceToTouch)
                    {
                        // Example: with distanceToTouch 10, a hit 12 units along the ray is
                        // skipped, while one at 8 is handled.
                        TouchInputAgent agent = result.collider.gameObject.GetComponent<TouchInputAgent>();
                        if (agent != null)
                        {
                            // An agent that is already touched reports movement and stays touched.
                            // A modal agent stops the search for this touch, so nothing behind it
                            // is handled.
                            if (objectsBeingTouched.Contains(agent))
                            {
                                if (inputAllowedThisFrame)
                                    agent.OnMouseMoved_Detailed(result.point, pointForTouchRaycasting, result.textureCoord);
                                objectsExpectingTouchThisPass.Remove(agent);
                                if (agent.objectIsModal)
                                    break;
                            }
                            else if (objectsTouchableInScene.Contains(agent))
                            {
                                // A new agent gets the camera and debug flag even when input is
                                // not allowed. It joins the touched list and gets OnMouseDown only
                                // when input is allowed, and a modal one blocks the hits behind it
                                // either way.
                                agent.isDebugging = isDebugging;
                                agent.touchCamera = touchSourceCamera;
                                if (inputAllowedThisFrame)
                                {
                                    objectsBeingTouched.Add(agent);
                                    agent.OnMouseDown_Detailed(result.point, pointForTouchRaycasting, result.textureCoord);
                                }
                                if (agent.objectIsModal)
                                    break;
                            }
                        }
                    }
                }
			}
			// Runs after every touch was checked, so an agent still held by any finger keeps its touch.
			foreach (TouchInputAgent t in objectsExpectingTouchThisPass)
			{
				t.OnMouseExit_Detailed();
				objectsBeingTouched.Remove(t);
				objectsMouseIsOver.Remove(t);
			}
		}	
	}
	#endregion
    /// <summary>
    /// While debugging, draws the touch reach from the camera through the mouse position,
    /// distanceToTouch units long.
    /// </summary>
    void OnDrawGizmos()
    {
        if (isDebugging)
        {
            Gizmos.color = Color.red;
            Ray ray = touchSourceCamera.ScreenPointToRay(Input.mousePosition);
            Gizmos.DrawLine(ray.GetPoint(0), ray.GetPoint(distanceToTouch));
        }
    }
}
