/*
 * Represents a touchable object for a touch controller. It announces itself through static events
 * when enabled or disabled, keyed by its controller id, and repeats that announcement when the
 * controller raises requestInitialAgentList with a matching id. The controller calls the _Detailed
 * handlers, which record the latest world point, screen point and texture coordinate, keep deltas
 * as previous minus current, and forward a SendMessage to other components on the same GameObject.
 * A LineRenderer added in Start draws a debug line from the touch camera to the last world point.
 */
using UnityEngine;

public class TouchInputAgent : MonoBehaviour {
	
	public delegate void touchInputAgentObjectEvent(TouchInputAgent targetObject, int controllerId);
	// these are connected to a controller to gather touch agents
	public static event touchInputAgentObjectEvent	addObjectToTouchableList;
	public static event touchInputAgentObjectEvent	removeObjectFromTouchableList;

	public bool objectIsModal = false;  // an object that is modal will not allow for a player to touch objects beyond this one until it is released
	public int myControllerId;
	
	[HideInInspector]
	public Vector3 lastWorldTouchPoint = Vector3.zero;
	[HideInInspector]
	public Vector3 lastScreenTouchPoint = Vector3.zero;
	[HideInInspector]
	public Vector2 lastTextureCoord = Vector2.zero;
	
	[HideInInspector]
	public bool isDebugging = false;
	public bool isBeingTouched = false;
	public bool mouseIsOver = false;
	
	[HideInInspector]
	public Camera touchCamera = null;
	
	private LineRenderer debugLine;
	
	private TouchInputAgent myTouchAgent = null;
	private TouchInputController myTouchController = null;
	
	#region unity methods

	void OnEnable(){
		// Every _Detailed handler returns early while this is null, so touches reaching the agent
		// before its first OnEnable are dropped.
		myTouchAgent = GetComponent<TouchInputAgent>();
		if (addObjectToTouchableList != null) {
			addObjectToTouchableList(myTouchAgent, myControllerId);
		}
		TouchInputController.requestInitialAgentList += returnInitialAgent;
	}
	
	void OnDisable(){
		if (removeObjectFromTouchableList != null) {
			removeObjectFromTouchableList(myTouchAgent, myControllerId);
		}
		TouchInputController.requestInitialAgentList -= returnInitialAgent;
	}
	
	// Use this for initialization
	void Start () {
		debugLine = gameObject.AddComponent<LineRenderer>();
		debugLine.SetWidth(0.1f, 0.1f);
	}

	
	// Update is called once per frame
	void LateUpdate () {
		// While touched but not debugging, the line keeps whatever vertices it last had; only a
		// non-touched frame clears it.
		if (isBeingTouched) {
			if (isDebugging) {
				debugLine.SetVertexCount(2);
				debugLine.SetPosition(0, touchCamera.transform.position);
				debugLine.SetPosition(1, lastWorldTouchPoint);
			}
		}
		else {
			debugLine.SetVertexCount(0);
		}
	}
	
	#endregion

	// These are some simple helper methods used to manage dynamic addition/removal/update of touchable objects
	// These are mostly used by moving objects or non-Awake() objects
	private void returnInitialAgent(int controllerId) {
		if (controllerId == myControllerId) {
			addObjectToTouchableList(myTouchAgent, myControllerId);
		}
	}
	
	public void setInputCamera(Camera inCam) {
		touchCamera = inCam;
	}
	
	public void setInputController(TouchInputController inController) {
		myTouchController = inController;
	}
	
	// for any class that needs the screen touch vector for any reason
	public Vector2 screenTouchDelta = Vector2.zero;
	public Vector2 getScreenMovementDelta() {
		return screenTouchDelta;
	}
	
	public Vector3 worldTouchDelta = Vector3.zero;
	public Vector3 getWorldMovementDelta() {
		return worldTouchDelta;
	}
	
	private void updateDeltas(Vector3 worldTouchPoint, Vector3 camTouchPoint) {
		// Deltas are previous minus new, so a touch moving from screen x=100 to x=130 gives
		// screenTouchDelta.x = -30. The screen delta ignores z.
		screenTouchDelta.x = lastScreenTouchPoint.x - camTouchPoint.x;
		screenTouchDelta.y = lastScreenTouchPoint.y - camTouchPoint.y;
		
		worldTouchDelta.x = lastWorldTouchPoint.x - worldTouchPoint.x;
		worldTouchDelta.y = lastWorldTouchPoint.y - worldTouchPoint.y;
		worldTouchDelta.z = lastWorldTouchPoint.z - worldTouchPoint.z;
	}
	
	public void OnMouseDown_Detailed(Vector3 worldTouchPoint, Vector3 camTouchPoint, Vector2 textureCoord) {		
		if (myTouchAgent == null) {
			Debug.Log("myTouchAgent is NULL!");
			return;
		}
		
		isBeingTouched = true;
		// Must run before the last points are overwritten below, or every delta would come out
		// zero.
		updateDeltas(worldTouchPoint, camTouchPoint);
		
		lastWorldTouchPoint = worldTouchPoint;
		lastScreenTouchPoint = camTouchPoint;
		lastTextureCoord = textureCoord;
		
		gameObject.SendMessage("TouchAgentMouseDown", SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnMouseUp_Detailed() {
		if (myTouchAgent == null) {
			return;
		}
		
		isBeingTouched = false;
		
		gameObject.SendMessage("TouchAgentMouseUp", SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnMouseMoved_Detailed(Vector3 worldTouchPoint, Vector3 camTouchPoint, Vector2 textureCoord) {
		if (myTouchAgent == null) {
			return;
		}
		
		// if nothing has changed, do nothing
		Vector3 tVec3 = camTouchPoint - lastScreenTouchPoint;
		// Only the screen point is compared, so a change in world point or texture coordinate
		// alone sends no move message and leaves the deltas unchanged.
		if (tVec3 == Vector3.zero) {return;}
		
		updateDeltas(worldTouchPoint, camTouchPoint);
		
		lastWorldTouchPoint = worldTouchPoint;
		lastScreenTouchPoint = camTouchPoint;
		lastTextureCoord = textureCoord;
		
		gameObject.SendMessage("TouchAgentMouseMoved", SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnMouseEnter_Detailed(Vector3 worldTouchPoint, Vector3 camTouchPoint, Vector2 textureCoord) {
		if (myTouchAgent == null) {
			return;
		}
		mouseIsOver = true;
		
		// Enter stores the points without updating deltas, so the next move measures its delta
		// from this entry point.
		lastWorldTouchPoint = worldTouchPoint;
		lastScreenTouchPoint = camTouchPoint;
		lastTextureCoord = textureCoord;
		
		gameObject.SendMessage("TouchAgentMouseEnter", SendMessageOptions.DontRequireReceiver);
	}
	
	public void OnMouseExit_Detailed() {
		if (myTouchAgent == null) {
			return;
		}
		
		mouseIsOver = false;
		// Clearing the touch flag here also makes LateUpdate drop the debug line on the next
		// frame.
		isBeingTouched = false;
		
		gameObject.SendMessage("TouchAgentMouseExit", SendMessageOptions.DontRequireReceiver);
	}
	
	#region public methods
	
	public Vector3 getMyWorldCursorPoint() {
		// Requires setInputController to have been called first.
		return myTouchController.lastWorldCursorPoint;
	}
	
	public Camera getMyCamera() {
		return myTouchController.touchSourceCamera;
	}
	
	#endregion
}
