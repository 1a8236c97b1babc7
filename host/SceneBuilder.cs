// The start's scene: what the game's Unity scene file held, built generically by reflection over the game's
// classes. Each root is built inactive, its fields are set, then it is activated, so Awake sees the fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Mivevik.SpawnSystem;
using UnityEngine;

public static partial class SceneBuilder
{
    /// <summary>
    /// Make returns null at this depth. That bounds the recursion Make → Fill → Make when game
    /// classes hold each other by field, and leaves such deep fields unset.
    /// </summary>
    const int MaxDepth = 4;
    /// <summary>
    /// Used in the field walk, so each class level returns only the fields it declares itself.
    /// </summary>
    const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Only components from this assembly are queued for Fill, and SceneFields reads fields
    /// declared in this assembly only.
    /// </summary>
    public static readonly Assembly Game = typeof(UIDialog).Assembly;

    // Pool id -> one row: a game class or an NGUI widget; "/UILabel" puts the widget on a child of the row,
    // "+Class" adds a component on a child (a second collider's script).
    static readonly string[,] PoolRows =
    {
        { "ContestListEntries", "ContestListEntry" }, { "LeaderboardEntries", "LeaderboardEntry" },
        { "NotificationsListEntries", "NotificationsListEntry" }, { "FriendEntry", "FriendEntry" },
        { "InviteFriendToContestEntry", "InviteFriendToContestEntry" }, { "PortfolioBookEntry", "PortfolioBookEntry" },
        { "ContestContestantsEntry", "ContestContestantsEntry" }, { "ContestRuleLabel", "UILabel" },
        { "ContestRuleBoldLabel", "UILabel" }, { "ChartLabelPrefab", "/UILabel" }, { "ChartLinePrefab", "UISprite" },
        { "MarketboardStockEntry", "MarketboardStockEntry+ExtraDragEntry" }, { "DraftPortfolioBlockEntry", "DraftPortfolioBlockEntry" },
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

    // "Owner.field" of a GameObject -> the sprite its object shows in the scene ("" for a plain background).
    static readonly Dictionary<string, string> SpriteObjects = new Dictionary<string, string>
    {
        { "PortfolioBookEntry.greyBackSprite", "" }, { "PortfolioBookEntry.longIcon", "longIcon" },
        { "PortfolioBookEntry.shortIcon", "shortIcon" }, { "PortfolioBookEntry.shortLongIcon", "shortLongIcon" },
        { "popup_draftPortfolio.contestTypeLongSprite", "long" }, { "popup_draftPortfolio.contestTypeShortSprite", "short" },
        { "popup_draftPortfolio.contestTypeLongShortSprite", "longShort" },
        { "popup_draftPortfolio.joinButton", "joinButton" }, { "popup_draftPortfolio.saveButton", "saveButton" },
        { "ResultsEntry.diamondMedalObject", "medal_diamond" }, { "ResultsEntry.goldMedalObject", "medal_gold" },
        { "ResultsEntry.silverMedalObject", "medal_silver" }, { "ResultsEntry.bronzeMedalObject", "medal_bronze" },
        { "popup_contestChat.contestNotStartedContainer", "contest_not_started" },
    };

    // "Owner.field" pointing at a prefab asset -> the pool whose prefab it is.
    static readonly Dictionary<string, string> PrefabFields = new Dictionary<string, string>
    {
        { "popup_stockProfile.labelPrefab", "ChartLabelPrefab" }, { "popup_stockProfile.linePrefab", "ChartLinePrefab" },
    };

    // Label and input fields whose code switches their collider (buttons always get one).
    static readonly string[] ColliderFields = { "popup_stockProfile.bodyLabel", "popup_contestChat.chatInput" };

    // "Owner.field" of a toggle -> its radio group.
    static readonly Dictionary<string, int> ToggleGroups = new Dictionary<string, int>
    {
        { "popup_Bank.depostToggle", 1 }, { "popup_Bank.withdrawlToggle", 1 },
        { "popup_Bank.creditCardToggle", 2 }, { "popup_Bank.payPalToggle", 2 }, { "popup_Bank.chinaUnionPayToggle", 2 },
        { "popup_contests.liveToggle", 3 }, { "popup_contests.upcomingToggle", 3 }, { "popup_contests.historyToggle", 3 },
    };

    // "Owner.field" of a popup list -> its items; the first is selected.
    static readonly Dictionary<string, string> ListItems = new Dictionary<string, string>
    {
        { "popup_Bank.creditCardMonthList", "January February March April May June July August September October November December" },
        { "popup_Bank.creditCardYearList", "2026 2027 2028 2029 2030 2031 2032" },
    };

    // "Owner.method" -> the owner's field whose object is wired to the method, where it is no UIButton of the method's
    // name: a tap on that button runs the method, a popup list runs it when its value changes.
    public static readonly Dictionary<string, string> WiredFields = new Dictionary<string, string>
    {
        { "popup_contestPreview.button_enterContest", "joinContestButton" }, { "popup_draftPortfolio.button_Join", "joinButton" },
        { "popup_contestChat.button_InviteFriends", "inviteFriendsButton" },
        { "popup_draftPortfolio.popup_AssetClassUpdated", "assetClassPopup" }, { "popup_contestPortfolio.popup_AssetClassUpdated", "assetClassPopup" },
        { "popup_Marketboard.popup_AssetClassUpdated", "assetClassPopup" }, { "popup_Marketboard.popup_SectorClassUpdated", "sectorClassPopup" },
        { "popup_contests.popup_ContestTypeChanged", "contestTypePopup" }, { "popup_contests.popup_TradingTypeChanged", "tradingTypesPopup" },
    };

    // "Owner.panel" -> the owner's fields whose objects sit inside that panel, so hiding the panel hides them
    // ("x*" = the fields whose names start with x).
    static readonly Dictionary<string, string> Panels = new Dictionary<string, string>
    {
        { "popup_Bank.containerMoney", "transactionAmountLabel currentBalanceLabel transactionTypeLabel depostToggle withdrawlToggle"
            + " containerCreditCard containerWithdrawal creditCardToggle payPalToggle chinaUnionPayToggle amountInput nextButton" },
        { "popup_Bank.containerCreditCard", "creditCardMonthList creditCardYearList creditCardZipcodeInput creditCardSecurityInput"
            + " creditCardNumberInput firstNameInput lastNameInput" },
        { "popup_Bank.containerWithdrawal", "withdrawalEmail withdrawalConfirmEmail" },
        { "popup_Bank.containerIap", "iapTable iapScroller" },
        { "popup_signUp.accountInformationContainer", "userNameInput userEmailInput" },
        { "popup_signUp.accountSecurityContainer", "accountSecurityPasswordInput accountSecurityPasswordConfirmInput readTOSToggle accountSecurityDoneButton" },
        { "popup_mapHud.notificationsAvailableButton", "notificationsCountLabel" },
        { "popup_portfolioBook.portBookContainer", "portfolioBookScrollView portfolioBookTable" },
        { "popup_draftPortfolio.draftPortfolioContainer", "blockEntryScrollView blockEntryTable" },
        { "popup_draftPortfolio.miniMarketboardContainer", "myInfScroller assetClassPopup sectorClassLabel sectorClassContainer searchInput searchButton" },
        { "popup_draftPortfolio.sectorClassContainer", "sectorClassTable sectorClassScroller" },
        { "popup_contestPortfolio.sectorClassContainer", "sectorClassTable sectorClassScroller" },
        { "popup_contestPortfolio.miniMarketboardContainer", "myInfScroller assetClassPopup sectorClass* searchInput searchButton" },
        { "popup_contestPortfolio.stockInfo_container", "stockInfo_*" },
        { "popup_contestPortfolio.contestPortfolio_container", "blockEntry*" },
        { "popup_contestChat.inviteFriendsContainer", "myInfScroller" },
        { "popup_contestChat.chatContainer", "chatEntryScrollView chatEntryTable chatInput sendChatMessageButton" },
        { "popup_contestChat.recordsContainer", "recordsContainer_*" },
        { "popup_contestChat.recordsContainer_Records", "recordsEntryTable recordsEntryScrollView" },
        { "popup_contestChat.recordsContainer_Summary", "summaryEntryTable summaryEntryScrollView" },
        { "NotificationsListEntry.styleContest", "contest_*" }, { "NotificationsListEntry.styleUser", "user_label_info" },
        { "NotificationsListEntry.styleNews", "news_label_info" }, { "NotificationsListEntry.styleChat", "chat_label_info" },
        { "popup_contests.footerLobby", "winningLabel contestsLabel entriesLabel portfoliosLabel winningValueLabel contestsValueLabel"
            + " entriesValueLabel portfoliosValueLabel" },
    };

    // Objects the scene file holds hidden until the code shows them.
    static readonly string[] HiddenFields = { "popup_Bank.containerWithdrawal", "ResultsEntry.diamondMedalObject", "ResultsEntry.goldMedalObject",
        "ResultsEntry.silverMedalObject", "ResultsEntry.bronzeMedalObject", "popup_contestChat.contestNotStartedContainer" };

    // Two dialogs claim HUDGameTip; BFWUIManager keeps the last registration, and TipsController drives popup_Tips.
    static readonly string[] RegisterLast = { "popup_Tips" };

    // Row size: InfiniteScroller measures a cell by its BoxCollider.
    static readonly Vector3 RowSize = new Vector3(400f, 60f, 1f);

    // The scene's one instance of each of these; a field of such a type points at it instead of a new child.
    static readonly List<Component> _shared = new List<Component>();
    /// <summary>
    /// Components added but not yet filled. Fill removes its owner from the list. Build and LoadMap
    /// loop over a snapshot, because Make adds entries and Fill removes them while the loop runs.
    /// </summary>
    static readonly List<Component> _toFill = new List<Component>();
    /// <summary>
    /// Pool id → the row template built for it. Make hands these out for the fields listed in
    /// PrefabFields.
    /// </summary>
    static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

    public static void Build(string apiBase)
    {
        // The static tables are cleared so that a second Build starts from nothing.
        _shared.Clear();
        _prefabs.Clear();
        _toFill.Clear();
        // Pools come first, so _prefabs is ready before any field asks for a prefab.
        List<GameObject> roots = new List<GameObject> { BuildPools() };
        GameObject data = BuildDataSource(apiBase);
        if (data != null)
            roots.Add(data);
        // Components on roots go into _shared, so later fields of these types point at these
        // single instances.
        roots.Add(Root("SocialFacebookManager", typeof(SocialFacebookManager)));
        GameObject ui = BuildUI();
        roots.Add(ui);
        // The map scene (touch input, map camera, buildings) and the objects no screen holds.
        BuildMapScene(ui, roots);

        // Filling waits until every root exists. Only then can SceneObject paths and _shared
        // lookups find objects from any root.
        foreach (Component c in _toFill.ToArray())
            Fill(c, 0);
        foreach (GameObject root in roots)
            root.SetActive(true);
    }

    public static Type FindType(string name)
    {
        // Search order: the game's assembly, NGUI's (UILabel's), the social manager's, then
        // UnityEngine. The first three need the full name ("TelleDex.Server.ServerProxy"); the
        // last adds the "UnityEngine." prefix, so "Camera" resolves there.
        return Game.GetType(name) ?? typeof(UILabel).Assembly.GetType(name) ?? typeof(SocialFacebookManager).Assembly.GetType(name)
            ?? typeof(GameObject).Assembly.GetType("UnityEngine." + name);
    }

    static GameObject BuildUI()
    {
        GameObject ui = Root("UI Root", typeof(BFWUIManager));
        GameObject camera = Child(ui.transform, "Camera");
        camera.AddComponent<Camera>().orthographic = true;
        camera.AddComponent<UICamera>();

        // Names not in RegisterLast get index -1 and sort first, so popup_Tips comes after every
        // other dialog. Ties sort by ordinal name, which keeps the order stable.
        IEnumerable<Type> dialogs = Game.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(UIDialog)) && !t.IsAbstract && !t.IsGenericTypeDefinition)
            .OrderBy(t => Array.IndexOf(RegisterLast, t.Name)).ThenBy(t => t.Name, StringComparer.Ordinal);
        foreach (Type type in dialogs)
        {
            GameObject go = Child(ui.transform, type.Name);
            // A dialog gets the class named after it plus "_Transition" when that class derives
            // from UIDialogTransition, else the base UIDialogTransition.
            Type transition = Game.GetType(type.Name + "_Transition");
            if (transition == null || !transition.IsSubclassOf(typeof(UIDialogTransition)))
                transition = typeof(UIDialogTransition);
            // Each dialog is shared, so any other field of its type points at this instance.
            _shared.Add(Add(go, type));
            Add(go, transition);
        }
        return ui;
    }

    static GameObject BuildPools()
    {
        // Each row becomes a template in a SpawnPool of size 5 under the overlord, recorded under
        // its pool id.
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
            _prefabs[PoolRows[i, 0]] = prefab;
        }
        return overlord;
    }

    static GameObject BuildRow(string spec)
    {
        // "/UILabel" puts the UILabel on a child named "UILabel".
        // "MarketboardStockEntry+ExtraDragEntry" puts the entry on the row and an ExtraDragEntry,
        // with its own RowSize collider, on a child.
        string[] parts = spec.Split('+');
        bool onChild = spec.StartsWith("/");
        Type type = FindType(parts[0].TrimStart('/'));
        if (type == null)
            return null;
        GameObject row = new GameObject(type.Name);
        row.isPrefabAsset = true;
        // Every row root gets a RowSize collider, whatever component the row carries.
        row.AddComponent<BoxCollider>().size = RowSize;
        Component c = Add(onChild ? Child(row.transform, type.Name) : row, type);
        // A button widget needs its own collider, on the object that holds it.
        if (c is UIButton)
            c.gameObject.AddComponent<BoxCollider>();
        foreach (string extra in parts.Skip(1))
        {
            GameObject child = Child(row.transform, extra);
            child.AddComponent<BoxCollider>().size = RowSize;
            Add(child, FindType(extra));
        }
        return row;
    }

    static GameObject BuildDataSource(string apiBase)
    {
        // When either type is missing, null is returned and Build adds no data-source root.
        Type source = FindType("GameDataSource"), proxy = FindType("TelleDex.Server.ServerProxy");
        if (source == null || proxy == null)
            return null;
        GameObject go = Root("GameDataSource", source, proxy);
        if (string.IsNullOrEmpty(apiBase))
            return go;
        apiBase = apiBase.TrimEnd('/');
        proxy.GetField("API_BASE", BindingFlags.Public | BindingFlags.Static).SetValue(null, apiBase);
        // Settings is read from the component instance, not statically, so the proxy must already
        // be added.
        Dictionary<string, string> settings = (Dictionary<string, string>)proxy.GetField("Settings").GetValue(go.GetComponent(proxy));
        // The %-placeholders are written literally into the URL templates.
        settings["stock_profile_urleqt"] = settings["stock_profile_urletf"] = apiBase + "/profile?s=%%";
        settings["stock_chart_url"] = apiBase + "/chart?symbol=%s%&frequency=%t%";
        return go;
    }

    static GameObject Root(string name, params Type[] types)
    {
        // The root is inactive from creation, so nothing added to it wakes until Build activates
        // it. Every component added to it joins _shared.
        GameObject go = new GameObject(name);
        go.SetActive(false);
        foreach (Type t in types)
            _shared.Add(Add(go, t));
        return go;
    }

    static GameObject Child(Transform parent, string name)
    {
        GameObject go = new GameObject(name);
        // With worldPositionStays false the new child keeps its default local transform under the
        // parent.
        go.transform.SetParent(parent, false);
        return go;
    }

    // Adds a component; game classes get their fields filled once every root exists.
    static Component Add(GameObject go, Type type)
    {
        // Only components from the game's assembly are queued for Fill; engine and NGUI components
        // are left as added.
        Component c = go.AddComponent(type);
        if (type.Assembly == Game)
            _toFill.Add(c);
        return c;
    }

    static void Fill(Component owner, int depth)
    {
        _toFill.Remove(owner);
        // Fields that already hold a value are kept. Only null or destroyed fields and array slots
        // are built.
        foreach (FieldInfo f in SceneFields(owner.GetType()))
        {
            Type t = f.FieldType;
            if (t.IsArray && t.GetArrayRank() == 1 && Buildable(t.GetElementType()))
            {
                // A null array becomes a one-slot array. Slot names follow the array length: one
                // slot uses the field name, longer arrays use "icons0", "icons1" and so on.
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
        // Widgets inside a panel go under it once every field is built, so hiding the panel hides them.
        string prefix = owner.GetType().Name + ".";
        foreach (KeyValuePair<string, string> p in Panels.Where(p => p.Key.StartsWith(prefix)))
        {
            string panelField = p.Key.Substring(prefix.Length);
            // The panel is looked up as a public field. Its value must be a GameObject or a
            // Component, because ObjectOf casts anything else.
            Transform panel = ObjectOf(owner.GetType().GetField(panelField).GetValue(owner)).transform;
            string[] names = p.Value.Split(' ');
            foreach (FieldInfo f in SceneFields(owner.GetType()))
            {
                Transform widget = (f.GetValue(owner) as Component)?.transform ?? (f.GetValue(owner) as GameObject)?.transform;
                // Only widgets still directly under the owner are moved, so shared objects and
                // prefabs built elsewhere stay put. "stockInfo_*" matches every field whose name
                // starts with "stockInfo_". The panel itself is never moved.
                if (f.Name != panelField && widget != null && widget.parent == owner.transform
                    && names.Any(n => n.EndsWith("*") ? f.Name.StartsWith(n.TrimEnd('*')) : f.Name == n))
                    widget.SetParent(panel, false);
            }
        }
    }

    static GameObject ObjectOf(object value)
    {
        return value as GameObject ?? ((Component)value).gameObject;
    }

    // Public or [SerializeField] instance fields declared in the game's classes, as the scene file would set them.
    static IEnumerable<FieldInfo> SceneFields(Type type)
    {
        // The walk skips base classes from other assemblies but continues past them, up to
        // MonoBehaviour.
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            if (t.Assembly != Game)
                continue;
            foreach (FieldInfo f in t.GetFields(Declared))
            {
                // Readonly, [HideInInspector] and [NonSerialized] fields are left alone, just as
                // the scene file would leave them.
                if (!f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))
                    && !f.IsDefined(typeof(HideInInspector), false) && !f.IsDefined(typeof(NonSerializedAttribute), false))
                    yield return f;
            }
        }
    }

    static bool Buildable(Type t)
    {
        // Buildable types are GameObject, any Texture, and concrete, non-generic Component types.
        return t == typeof(GameObject) || typeof(Texture).IsAssignableFrom(t)
            || (typeof(Component).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition);
    }

    static bool IsNull(object value)
    {
        // Unity's overloaded == treats a destroyed object as null, which a plain reference check
        // would miss.
        return value == null || (value is UnityEngine.Object o && o == null);
    }

    static Component InParents(Transform t, Type type)
    {
        // The component's own object is checked first, then each ancestor up to the root.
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
        // A field that takes a texture gets a 1x1 texture.
        if (typeof(Texture).IsAssignableFrom(type))
            return new Texture2D(1, 1);
        // Order of preference: an object the scene points at, a shared or ancestor instance, a
        // pool template, and only then a new child.
        object placed = SceneObject(owner, name, type);
        if (placed != null)
            return placed;
        if (type.Assembly == Game)
        {
            // The scene's single instances, and the owner's own ancestors, are referenced rather than built again.
            Component existing = _shared.FirstOrDefault(type.IsInstanceOfType) ?? InParents(owner.transform, type);
            if (existing != null)
                return existing;
        }
        // The field gets the pool's template itself, not a copy of it.
        if (PrefabFields.TryGetValue(owner.GetType().Name + "." + name, out string prefabPool) && _prefabs.TryGetValue(prefabPool, out GameObject prefab))
            return prefab;
        if (depth >= MaxDepth)
            return null;

        // The child is named after the field. The tables are keyed by "OwnerClass.field", e.g.
        // "popup_Bank.depostToggle".
        GameObject go = Child(owner.transform, name);
        string key = owner.GetType().Name + "." + name;
        // Objects the scene keeps hidden start inactive; all others start active.
        go.SetActive(!HiddenFields.Contains(key));
        if (type == typeof(GameObject))
        {
            if (SpriteObjects.TryGetValue(key, out string sprite))
                go.AddComponent<UISprite>().spriteName = sprite;
            return go;
        }
        if (type == typeof(Transform))
            return go.transform;
        // A field typed Collider gets a BoxCollider.
        Component c = go.AddComponent(type == typeof(Collider) ? typeof(BoxCollider) : type);
        // SceneValues entries are matched against the component's type name and the child's name,
        // which is the field name.
        SetValues(c);
        if (c is UIToggle toggle && ToggleGroups.TryGetValue(key, out int group))
            toggle.group = group;
        if (c is UIPopupList list && ListItems.TryGetValue(key, out string items))
        {
            list.items.AddRange(items.Split(' '));
            // The first item starts selected: "January" for the month list.
            list.value = list.items[0];
        }
        // Finds the WiredFields row whose owner class and field give this key. For
        // "popup_contests.contestTypePopup" that is "popup_contests.popup_ContestTypeChanged".
        string handler = WiredFields.FirstOrDefault(w => w.Key.Split('.')[0] + "." + w.Value == key).Key;
        if (c is UIPopupList popup && handler != null)
            popup.onChange = (Action)Delegate.CreateDelegate(typeof(Action), owner, handler.Split('.')[1]);
        // Buttons always get a collider; a label or input only when it is listed in
        // ColliderFields.
        if (c is UIButton || ColliderFields.Contains(key))
            go.AddComponent<BoxCollider>();
        if (c is UIProgressBar bar)
            bar.thumb = Child(go.transform, "thumb").transform;
        // As the scene set them: password inputs mask what is typed.
        if (c is UIInput input && name.IndexOf("password", StringComparison.OrdinalIgnoreCase) >= 0)
            input.inputType = UIInput.InputType.Password;
        // A scroller gets the pool it draws cells from. A columnCount of 0 is raised to 1, and any
        // other value is kept.
        if (ScrollerPools.TryGetValue(key, out string pool))
        {
            type.GetField("spawnPoolName")?.SetValue(c, pool);
            FieldInfo columns = type.GetField("columnCount");
            if (columns != null && (int)columns.GetValue(c) == 0)
                columns.SetValue(c, 1);
        }
        // A newly built game component is filled straight away, one level deeper.
        if (type.Assembly == Game)
            Fill(c, depth + 1);
        return c;
    }
}
