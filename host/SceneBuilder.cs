// The start's scene: what the game's Unity scene file held, built generically by reflection over the game's
// classes. Each root is built inactive, its fields are set, then it is activated, so Awake sees the fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mivevik.SpawnSystem;
using UnityEngine;

public static class SceneBuilder
{
    const int MaxDepth = 4;
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    public static readonly Assembly Game = typeof(UIDialog).Assembly;

    // Pool id -> one row: a game class or an NGUI widget; "/UILabel" puts the widget on a child of the row.
    static readonly string[,] PoolRows =
    {
        { "ContestListEntries", "ContestListEntry" }, { "LeaderboardEntries", "LeaderboardEntry" },
        { "NotificationsListEntries", "NotificationsListEntry" }, { "FriendEntry", "FriendEntry" },
        { "InviteFriendToContestEntry", "InviteFriendToContestEntry" }, { "PortfolioBookEntry", "PortfolioBookEntry" },
        { "ContestContestantsEntry", "ContestContestantsEntry" }, { "ContestRuleLabel", "UILabel" },
        { "ContestRuleBoldLabel", "UILabel" }, { "ChartLabelPrefab", "/UILabel" }, { "ChartLinePrefab", "UISprite" },
        { "MarketboardStockEntry", "MarketboardStockEntry" }, { "DraftPortfolioBlockEntry", "DraftPortfolioBlockEntry" },
        { "DraftPortfolioStockEntry", "DraftPortfolioStockEntry" }, { "ContestPortfolioBlockEntry", "ContestPortfolioBlockEntry" },
        { "ContestPortfolioStockEntry", "ContestPortfolioStockEntry" }, { "TradingTypeEntries", "TradingTypeEntry" },
        { "IAPEntries", "IAPPurchaseEntry" }, { "ContestUserListEntries", "ContestUserListEntry" },
        { "ChatListEntry", "ChatListEntry" }, { "ContestRoomRecordsEntry", "ContestRoomRecordsEntry" },
        { "ContestRoomSummaryEntry", "ContestRoomSummaryEntry" }, { "ResultsEntry", "ResultsEntry" },
    };

    // "Owner.field" of an InfiniteScroller or MarketboardPanel -> the pool its cells come from.
    static readonly Dictionary<string, string> ScrollerPools = new Dictionary<string, string>
    {
        { "popup_Friends.myInfScroller", "FriendEntry" },
        { "popup_Marketboard.myInfScroller", "MarketboardStockEntry" },
        { "popup_draftPortfolio.myInfScroller", "MarketboardStockEntry" },
        { "popup_contestPortfolio.myInfScroller", "MarketboardStockEntry" },
        { "popup_contestChat.myInfScroller", "InviteFriendToContestEntry" },
    };

    // "Owner.field" -> the owner's GameObject field that holds it in the scene, so it shows and hides with it.
    static readonly Dictionary<string, string> Containers = new Dictionary<string, string>
    {
        { "popup_contestChat.myInfScroller", "inviteFriendsContainer" }, { "popup_contestChat.chatEntryScrollView", "chatContainer" },
        { "popup_contestChat.chatEntryTable", "chatContainer" }, { "popup_contestChat.chatInput", "chatContainer" },
        { "popup_contestChat.sendChatMessageButton", "chatContainer" },
    };

    // Label and input fields whose code switches their collider (buttons always get one).
    static readonly string[] ColliderFields = { "popup_stockProfile.bodyLabel", "popup_contestChat.chatInput" };

    // Two dialogs claim HUDGameTip; BFWUIManager keeps the last registration, and TipsController drives popup_Tips.
    static readonly string[] RegisterLast = { "popup_Tips" };

    // Row size: InfiniteScroller measures a cell by its BoxCollider.
    static readonly Vector3 RowSize = new Vector3(400f, 60f, 1f);

    // The scene's one instance of each of these; a field of such a type points at it instead of a new child.
    static readonly List<Component> _shared = new List<Component>();
    static readonly List<Component> _toFill = new List<Component>();

    public static void Build(string apiBase)
    {
        _shared.Clear();
        _toFill.Clear();
        List<GameObject> roots = new List<GameObject> { BuildPools() };
        GameObject data = BuildDataSource(apiBase);
        if (data != null)
            roots.Add(data);
        roots.Add(Root("SocialFacebookManager", typeof(SocialFacebookManager)));
        // The map scene (touch input, map camera, buildings) joins here with issue 9.
        roots.Add(BuildUI());

        foreach (Component c in _toFill.ToArray())
            Fill(c, 0);
        foreach (GameObject root in roots)
            root.SetActive(true);
    }

    public static Type FindType(string name)
    {
        return Game.GetType(name) ?? typeof(UILabel).Assembly.GetType(name) ?? typeof(SocialFacebookManager).Assembly.GetType(name)
            ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name);
    }

    static GameObject BuildUI()
    {
        GameObject ui = Root("UI Root", typeof(BFWUIManager));
        GameObject camera = Child(ui.transform, "Camera");
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<UICamera>();

        IEnumerable<Type> dialogs = Game.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(UIDialog)) && !t.IsAbstract && !t.IsGenericTypeDefinition)
            .OrderBy(t => Array.IndexOf(RegisterLast, t.Name)).ThenBy(t => t.Name, StringComparer.Ordinal);
        foreach (Type type in dialogs)
        {
            GameObject go = Child(ui.transform, type.Name);
            Type transition = Game.GetType(type.Name + "_Transition");
            if (transition == null || !transition.IsSubclassOf(typeof(UIDialogTransition)))
                transition = typeof(UIDialogTransition);
            _shared.Add(Add(go, type));
            Add(go, transition);
        }
        return ui;
    }

    static GameObject BuildPools()
    {
        GameObject overlord = Root("SpawnPoolOverlord", typeof(SpawnPoolOverlord));
        for (int i = 0; i < PoolRows.GetLength(0); i++)
        {
            GameObject prefab = BuildRow(PoolRows[i, 1]);
            if (prefab == null)
                continue; // the row class is not in the build yet
            SpawnPool pool = Child(overlord.transform, PoolRows[i, 0]).AddComponent<SpawnPool>();
            pool.poolId = PoolRows[i, 0];
            pool.poolSize = 5;
            pool.myPrefabs = new[] { prefab };
        }
        return overlord;
    }

    static GameObject BuildRow(string spec)
    {
        bool onChild = spec.StartsWith("/");
        Type type = FindType(spec.TrimStart('/'));
        if (type == null)
            return null;
        GameObject row = new GameObject(type.Name);
        row.isPrefabAsset = true;
        row.AddComponent<BoxCollider>().size = RowSize;
        Component c = Add(onChild ? Child(row.transform, type.Name) : row, type);
        if (c is UIButton)
            c.gameObject.AddComponent<BoxCollider>();
        return row;
    }

    static GameObject BuildDataSource(string apiBase)
    {
        Type source = FindType("GameDataSource"), proxy = FindType("TelleDex.Server.ServerProxy");
        if (source == null || proxy == null)
            return null;
        GameObject go = Root("GameDataSource", source, proxy);
        if (string.IsNullOrEmpty(apiBase))
            return go;
        apiBase = apiBase.TrimEnd('/');
        proxy.GetField("API_BASE", BindingFlags.Public | BindingFlags.Static).SetValue(null, apiBase);
        Dictionary<string, string> settings = (Dictionary<string, string>)proxy.GetField("Settings").GetValue(go.GetComponent(proxy));
        settings["stock_profile_urleqt"] = settings["stock_profile_urletf"] = apiBase + "/profile?s=%%";
        settings["stock_chart_url"] = apiBase + "/chart?symbol=%s%&frequency=%t%";
        return go;
    }

    static GameObject Root(string name, params Type[] types)
    {
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in types)
            _shared.Add(Add(go, t));
        return go;
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    // Adds a component; game classes get their fields filled once every root exists.
    static Component Add(GameObject go, Type type)
    {
        Component c = go.AddComponent(type);
        if (type.Assembly == Game)
            _toFill.Add(c);
        return c;
    }

    static void Fill(Component owner, int depth)
    {
        _toFill.Remove(owner);
        foreach (FieldInfo f in SceneFields(owner.GetType()))
        {
            Type t = f.FieldType;
            if (t.IsArray && t.GetArrayRank() == 1 && Buildable(t.GetElementType()))
            {
                Array a = (Array)f.GetValue(owner) ?? Array.CreateInstance(t.GetElementType(), 1);
                for (int i = 0; i < a.Length; i++)
                {
                    if (IsNull(a.GetValue(i)))
                        a.SetValue(Make(t.GetElementType(), a.Length == 1 ? f.Name : f.Name + i, owner, depth), i);
                }
                f.SetValue(owner, a);
            }
            else if (Buildable(t) && IsNull(f.GetValue(owner)))
            {
                f.SetValue(owner, Make(t, f.Name, owner, depth));
            }
        }
        foreach (KeyValuePair<string, string> p in Containers.Where(p => p.Key.StartsWith(owner.GetType().Name + ".")))
        {
            object item = owner.GetType().GetField(p.Key.Substring(p.Key.IndexOf('.') + 1)).GetValue(owner);
            Transform box = ((GameObject)owner.GetType().GetField(p.Value).GetValue(owner)).transform;
            (item is GameObject go ? go.transform : ((Component)item).transform).SetParent(box, false);
        }
    }

    // Public or [SerializeField] instance fields declared in the game's classes, as the scene file would set them.
    static IEnumerable<FieldInfo> SceneFields(Type type)
    {
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            if (t.Assembly != Game)
                continue;
            foreach (FieldInfo f in t.GetFields(Declared))
            {
                if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    && !f.IsDefined(typeof(HideInInspector), false) && !f.IsDefined(typeof(NonSerializedAttribute), false))
                    yield return f;
            }
        }
    }

    static bool Buildable(Type t)
    {
        return t == typeof(GameObject) || typeof(Texture).IsAssignableFrom(t)
            || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
    }

    static bool IsNull(object value)
    {
        return value == null || (value is UnityEngine.Object o && o == null);
    }

    static Component InParents(Transform t, Type type)
    {
        for (; t != null; t = t.parent)
        {
            Component c = t.GetComponent(type);
            if (c != null)
                return c;
        }
        return null;
    }

    static object Make(Type type, string name, Component owner, int depth)
    {
        if (typeof(Texture).IsAssignableFrom(type))
            return new Texture2D(1, 1);
        if (type.Assembly == Game)
        {
            // The scene's single instances, and the owner's own ancestors, are referenced rather than built again.
            Component existing = _shared.FirstOrDefault(type.IsInstanceOfType) ?? InParents(owner.transform, type);
            if (existing != null)
                return existing;
        }
        if (depth >= MaxDepth)
            return null;

        GameObject go = Child(owner.transform, name);
        if (type == typeof(GameObject))
            return go;
        if (type == typeof(Transform))
            return go.transform;
        Component c = go.AddComponent(type == typeof(Collider) ? typeof(BoxCollider) : type);
        string key = owner.GetType().Name + "." + name;
        if (c is UIButton || ColliderFields.Contains(key))
            go.AddComponent<BoxCollider>();
        // As the scene set them: password inputs mask what is typed.
        if (c is UIInput input && name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
            input.inputType = UIInput.InputType.Password;
        if (ScrollerPools.TryGetValue(key, out string pool))
        {
            type.GetField("spawnPoolName")?.SetValue(c, pool);
            FieldInfo columns = type.GetField("columnCount");
            if (columns != null && (int)columns.GetValue(c) == 0)
                columns.SetValue(c, 1);
        }
        if (type.Assembly == Game)
            Fill(c, depth + 1);
        return c;
    }
}
