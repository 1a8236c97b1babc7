// Small working replacement of NGUI's UICamera (mouse/touch events sent as NGUI messages), NGUITools and
// the HUD add-on's UIFollowTarget.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class UICamera : MonoBehaviour
{
    static readonly List<UICamera> _list = new List<UICamera>();
    // Receives the events that hit no collider.
    public static GameObject fallThrough;
    public static RaycastHit lastHit;

    static GameObject _pressed;
    static bool _dragging;
    static Vector3 _lastPos;

    protected virtual void OnEnable()
    {
        _list.Add(this);
    }

    protected virtual void OnDisable()
    {
        _list.Remove(this);
    }

    // The first enabled UICamera handles button 0 for all of them.
    protected virtual void Update()
    {
        _list.RemoveAll(c => c == null);
        if (_list.Count == 0 || _list[0] != this)
            return;
        Vector3 pos = Input.mousePosition;
        if (Input.GetMouseButtonDown(0))
        {
            _pressed = Raycast(pos);
            _dragging = false;
            _lastPos = pos;
            Send(_pressed, "OnPress", true);
        }
        else if (Input.GetMouseButton(0) && pos != _lastPos)
        {
            if (!_dragging)
            {
                _dragging = true;
                Send(_pressed, "OnDragStart", null);
            }
            Send(_pressed, "OnDrag", new Vector2(pos.x - _lastPos.x, pos.y - _lastPos.y));
            _lastPos = pos;
        }
        if (Input.GetMouseButtonUp(0))
        {
            GameObject target = _pressed;
            _pressed = null;
            Send(target, "OnPress", false);
            Send(target, _dragging ? "OnDragEnd" : "OnClick", null);
            _dragging = false;
        }
    }

    // Nearest collider hit on a layer the camera renders, trying cameras from the highest depth down;
    // fallThrough when nothing is hit.
    static GameObject Raycast(Vector3 screenPos)
    {
        lastHit = default(RaycastHit);
        IEnumerable<Camera> cams = _list.Select(c => c.GetComponent<Camera>()).Where(c => c != null && c.enabled);
        foreach (Camera cam in cams.OrderByDescending(c => c.depth))
        {
            foreach (RaycastHit hit in Physics.RaycastAll(cam.ScreenPointToRay(screenPos)))
            {
                if ((cam.cullingMask & (1 << hit.collider.gameObject.layer)) == 0)
                    continue;
                if (lastHit.collider == null || hit.distance < lastHit.distance)
                    lastHit = hit;
            }
            if (lastHit.collider != null)
                return lastHit.collider.gameObject;
        }
        return fallThrough;
    }

    static void Send(GameObject target, string message, object arg)
    {
        if (target == null)
            return;
        if (arg == null)
            target.SendMessage(message, SendMessageOptions.DontRequireReceiver);
        else
            target.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
    }
}

public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
    public Camera gameCamera;
    public Camera uiCamera;
    bool? _visible;

    // Keeps this object over the target's screen point; its children are hidden while the target is
    // outside the game camera's view.
    protected virtual void LateUpdate()
    {
        if (target == null || gameCamera == null || uiCamera == null)
            return;
        Vector3 pos = gameCamera.WorldToViewportPoint(target.position);
        bool visible = (gameCamera.orthographic || pos.z > 0f) && pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f;
        if (_visible != visible)
        {
            _visible = visible;
            for (int i = 0; i < transform.childCount; i++)
                NGUITools.SetActive(transform.GetChild(i).gameObject, visible);
        }
        if (!visible)
            return;
        transform.position = uiCamera.ViewportToWorldPoint(pos);
        Vector3 local = transform.localPosition;
        transform.localPosition = new Vector3(Mathf.Round(local.x), Mathf.Round(local.y), 0f);
    }
}

public static class NGUITools
{
    // The first enabled camera that renders the layer.
    public static Camera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        foreach (Camera cam in Camera.allCameras)
        {
            if (cam.enabled && cam.gameObject.activeInHierarchy && (cam.cullingMask & mask) != 0)
                return cam;
        }
        return null;
    }

    public static T FindInParents<T>(GameObject go) where T : Component
    {
        for (Transform t = go != null ? go.transform : null; t != null; t = t.parent)
        {
            T comp = t.GetComponent<T>();
            if (comp != null)
                return comp;
        }
        return null;
    }

    // NGUI rebuilds its draw calls here; there are none.
    public static void MarkParentAsChanged(GameObject go)
    {
    }

    public static void SetActive(GameObject go, bool state)
    {
        if (go != null)
            go.SetActive(state);
    }
}
