// The city map scene and the objects no screen holds (UI helpers, services), as the scene file held them:
// small tables of objects, the fields the scene points at its own objects, and plain values. The map is also
// the level "Map" that dialog_loading loads additively; loading it replaces the map in place.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class SceneBuilder
{
    public const string MapLevel = "Map";
    public const int UILayer = 0, MapLayer = 8, LightsLayer = 9;

    // Path (the first name is a root; "UI Root" is the UI's) -> components.
    static readonly string[,] SceneObjects =
    {
        { "Map/MapCamera", "Camera CC_HueSaturationValue TouchInputController MapCameraDrag MapDayNightCycle TouchInputBlockAssist" },
        { "Map/Lights", "Camera" },
        { "Map/Sky", "SpriteRenderer" },
        { "UI Root/Building marker", "UIFollowTargetControllable PosAndSizePerDevice" },
        { "UI Root/Building marker/Pulse", "UISprite UIObjectPulser" },
        { "UI Root/Device layouts", "PosAndSizePerDeviceTester" },
        { "UI Root/Loading ticks", "TickLoadingBar" },
        { "UI Root/dialog_loading/Stock ticker", "MarketboardPanel" },
        { "Services", "ApplicationSuspendWatcher HelpshiftManager IAPSystemTester" },
    };

    // Buildings on the ground (y -2): name, x, the popup_mapHud overlay over it, the dialog a tap opens
    // (none: the overlay's contest room).
    static readonly object[,] Buildings =
    {
        { "Leaderboard hall", -4f, "contestInteraction1", BFWUIManager.uiDialogs.HUDLeaderboard },
        { "Contest hall", 2f, "contestInteraction2", BFWUIManager.uiDialogs.HUDMyContests },
        { "Arena", 12f, "contestInteraction3", BFWUIManager.uiDialogs.none },
    };
    const string BuildingParts = "BoxCollider SpriteRenderer TouchInputAgent TouchInputDemo BuildingTap";
    static readonly Vector3 BuildingSize = new Vector3(2f, 3f, 1f);

    // "Owner.field" (class or object name) -> the scene object the field points at.
    static readonly Dictionary<string, string> SceneRefs = new Dictionary<string, string>
    {
        { "MapCameraDrag.targetTransform", "Map/MapCamera" }, { "TouchInputController.touchSourceCamera", "Map/MapCamera" },
        { "MapDayNightCycle.lightsCamera", "Map/Lights" }, { "MapDayNightCycle.skySprite", "Map/Sky" },
        { "MapDayNightCycle.hueSaturation", "Map/MapCamera" },
        { "BuildingInteraction.gameCamera", "Map/MapCamera" }, { "BuildingInteraction.uiCamera", "UI Root/Camera" },
    };

    // Sky keyframes: time (0 noon, 12.45 midnight, 24.9 noon again) and colour.
    static readonly float[,] SkyKeys =
    {
        { 0f, .45f, .70f, .95f }, { 6f, .95f, .55f, .30f }, { 12.45f, .05f, .07f, .20f }, { 18.5f, .90f, .60f, .70f }, { 24.9f, .45f, .70f, .95f },
    };

    // "Owner.member" (class or object name) -> value.
    static readonly Dictionary<string, object> SceneValues = new Dictionary<string, object>
    {
        { "MapCamera.position", new Vector3(0f, 0f, -10f) }, { "MapCamera.orthographic", true },
        { "MapCamera.cullingMask", 1 << MapLayer }, { "Lights.cullingMask", 1 << LightsLayer },
        { "MapCameraDrag.camFarLeftX", -10f }, { "MapCameraDrag.camFarRightX", 10f },
        { "MapDayNightCycle.timeTransitionSpeed", 0.1f }, { "MapDayNightCycle.lightsOnTime", 6f }, { "MapDayNightCycle.lightsOffTime", 18.5f },
        { "MapDayNightCycle.midnightHue", -20f }, { "MapDayNightCycle.midnightSaturation", -30f }, { "MapDayNightCycle.midnightValue", -50f },
        { "MapDayNightCycle.skyColorList", Enumerable.Range(0, SkyKeys.GetLength(0)).Select(i => new MapDayNightCycle.skyColor
            { time = SkyKeys[i, 0], color = new Color(SkyKeys[i, 1], SkyKeys[i, 2], SkyKeys[i, 3]) }).ToArray() },
        { "BuildingInteraction.positionOffset", new Vector2(0f, 2f) },
        { "Building marker.tag", "NGUIAutoPosition" }, { "Pulse.spriteName", "marker" },
        { "PosAndSizePerDevice.iPhone4Size", new Vector3(0.8f, 0.8f, 1f) }, { "PosAndSizePerDevice.iPhone5Size", new Vector3(0.9f, 0.9f, 1f) },
        { "PosAndSizePerDevice.iPadSize", new Vector3(1.2f, 1.2f, 1f) }, { "PosAndSizePerDevice.iPadPosition", new Vector3(0f, 1f, 0f) },
        { "PosAndSizePerDevice.StandAloneSize", Vector3.one },
        { "MarketboardPanel.spawnPoolName", "MarketboardStockEntry" },
        { "localPlayerResultsObject.isLocalUserEntry", true }, { "IAPSystemTester.initSystem", true },
    };

    static SceneBuilder()
    {
        for (int i = 0; i < Buildings.GetLength(0); i++)
        {
            SceneRefs[Buildings[i, 2] + ".target"] = "Map/" + Buildings[i, 0];
            SceneValues[Buildings[i, 2] + ".openDialogOnTap"] = Buildings[i, 3];
            SceneValues[Buildings[i, 0] + ".position"] = new Vector3((float)Buildings[i, 1], -2f, 0f);
            SceneValues[Buildings[i, 0] + ".size"] = BuildingSize;
        }
    }

    // At the start: the map and the helpers, built inactive into roots.
    static void BuildMapScene(GameObject ui, List<GameObject> roots)
    {
        ui.transform.Find("Camera").GetComponent<Camera>().cullingMask = 1 << UILayer;
        Application.RegisterLevel(MapLevel, LoadMap);
        Place(roots, "");
    }

    // The level: a fresh map replaces the one in the scene, and the overlays are pointed at it.
    static void LoadMap()
    {
        GameObject old = EngineLoop.SceneRoots.FirstOrDefault(r => r.name == MapLevel);
        if (old != null)
            UnityEngine.Object.DestroyImmediate(old);
        List<GameObject> roots = new List<GameObject>();
        Place(roots, MapLevel + "/");
        foreach (GameObject root in EngineLoop.SceneRoots)
            _toFill.AddRange(root.GetComponentsInChildren<BuildingInteraction>(true));
        foreach (Component c in _toFill.ToArray())
            Fill(c, 0);
        foreach (GameObject root in roots)
            root.SetActive(true);
    }

    static void Place(List<GameObject> roots, string prefix)
    {
        List<string[]> rows = new List<string[]>();
        for (int i = 0; i < SceneObjects.GetLength(0); i++)
            rows.Add(new[] { SceneObjects[i, 0], SceneObjects[i, 1] });
        for (int i = 0; i < Buildings.GetLength(0); i++)
            rows.Add(new[] { MapLevel + "/" + Buildings[i, 0], BuildingParts });
        foreach (string[] row in rows.Where(r => r[0].StartsWith(prefix)))
        {
            string[] names = row[0].Split('/');
            GameObject root = EngineLoop.SceneRoots.FirstOrDefault(r => r.name == names[0]);
            if (root == null)
            {
                roots.Add(root = new GameObject(names[0]));
                root.SetActive(false);
            }
            Transform t = root.transform;
            foreach (string name in names.Skip(1))
                t = t.Find(name) ?? Child(t, name).transform;
            GameObject go = t.gameObject;
            go.layer = names[0] == MapLevel ? (go.name == "Lights" ? LightsLayer : MapLayer) : UILayer;
            SetValues(go);
            SetValues(go.transform);
            foreach (string type in row[1].Split(' '))
                SetValues(Add(go, FindType(type) ?? typeof(SceneBuilder).Assembly.GetType(type)));
        }
    }

    // A field the scene points at one of its own objects; null when it does not.
    static object SceneObject(Component owner, string field, Type type)
    {
        if (!SceneRefs.TryGetValue(owner.GetType().Name + "." + field, out string path) && !SceneRefs.TryGetValue(owner.name + "." + field, out path))
            return null;
        string[] names = path.Split('/');
        GameObject root = EngineLoop.SceneRoots.FirstOrDefault(r => r.name == names[0]);
        Transform t = names.Length == 1 ? root?.transform : root?.transform.Find(path.Substring(names[0].Length + 1));
        if (t == null)
            return null;
        return type == typeof(GameObject) ? t.gameObject : type == typeof(Transform) ? t : (object)t.GetComponent(type);
    }

    static void SetValues(UnityEngine.Object target)
    {
        string objectName = target is Component c ? c.gameObject.name : target.name;
        foreach (KeyValuePair<string, object> kv in SceneValues)
        {
            int dot = kv.Key.LastIndexOf('.');
            string owner = kv.Key.Substring(0, dot), member = kv.Key.Substring(dot + 1);
            if (owner != objectName && owner != target.GetType().Name)
                continue;
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            FieldInfo f = target.GetType().GetField(member, Any);
            PropertyInfo p = f == null ? target.GetType().GetProperty(member, Any) : null;
            if (f != null)
                f.SetValue(target, kv.Value);
            else if (p != null && p.CanWrite)
                p.SetValue(target, kv.Value);
        }
    }
}

// The scene's link from a building's touch agent to the popup_mapHud overlay over it: a tap (down and up
// without moving) does what the overlay's button does. Overlays are there only while the hub is open.
public class BuildingTap : MonoBehaviour
{
    bool _tap;

    void TouchAgentMouseDown() { _tap = true; }
    void TouchAgentMouseMoved() { _tap = false; }
    void TouchAgentMouseExit() { _tap = false; }

    void TouchAgentMouseUp()
    {
        if (!_tap)
            return;
        _tap = false;
        foreach (BuildingInteraction overlay in GameHost.ActiveInstances("BuildingInteraction").Cast<BuildingInteraction>().Where(b => b.target == transform))
        {
            if (overlay.openDialogOnTap != BFWUIManager.uiDialogs.none)
                overlay.button_selectBuilding();
            else
                overlay.openContest();
        }
    }
}
