// The player: builds the scene, runs the loop and carries out the typed commands of the start
// (click, type, set, mouse, wait, show, quit), each followed by running the game until it is idle.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Settings that Program fills from the command line and GameHost.Start applies. FrameRate goes to
/// EngineLoop.TargetFrameRate. IdleTimeout, in seconds, bounds every RunUntilIdle.
/// </summary>
public class HostOptions
{
    /// <summary>
    /// Base URL passed to SceneBuilder.Build. When it is null or empty, the data source's proxy
    /// keeps its own API_BASE and settings.
    /// </summary>
    public string Api;
    /// <summary>
    /// When this is non-null, PlayerPrefs.FilePath is pointed at it before the scene is built.
    /// </summary>
    public string PrefsFile;
    public bool NoIap;
    public float FrameRate = 60f;
    public float IdleTimeout = 30f;
}

/// <summary>
/// Drives the game from text commands. Every command that changes state ends in Settle, which steps
/// the engine until IsIdle holds or IdleTimeout passes, so each command starts on a quiet screen.
/// </summary>
public class GameHost
{
    /// <summary>
    /// Reflection flags for members of any visibility. Callers add DeclaredOnly when they walk base
    /// types, so each class level is searched on its own.
    /// </summary>
    const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

    /// <summary>
    /// These defaults give RunUntilIdle a 30 s timeout even before Start replaces them.
    /// </summary>
    HostOptions _options = new HostOptions();

    /// <summary>
    /// Only the quit command sets this. Program's read loop checks it before reading each line.
    /// </summary>
    public bool QuitRequested { get; private set; }

    public void Start(HostOptions options)
    {
        // Options, culture, prefs path and the IAP switch are all set before SceneBuilder.Build,
        // because Build activates the roots and the game's code then starts running.
        _options = options;
        // The phone's locale: the game formats money with the current culture and writes "$" in its own texts.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = new CultureInfo("en-US");
        EngineLoop.TargetFrameRate = options.FrameRate;
        if (options.PrefsFile != null)
            PlayerPrefs.FilePath = options.PrefsFile;
        PELNELORGameSettings.gameUsesIAP = !options.NoIap;
        SceneBuilder.Build(options.Api);
        // Settles start-up work so the first command finds the game idle.
        RunUntilIdle();
    }

    public string Show()
    {
        return ScreenPrinter.Print();
    }

    // Idle: no web request in flight and no dialog transition running; at least one frame runs.
    public bool RunUntilIdle()
    {
        // The unconditional Step runs one frame even when IsIdle already holds, so whatever a
        // command queued for the next frame happens before the check.
        EngineLoop.Step();
        // Returns false when IdleTimeout seconds pass without reaching idle. Settle turns that
        // into the "still busy" note.
        return EngineLoop.RunUntil(IsIdle, _options.IdleTimeout);
    }

    public static bool IsIdle()
    {
        // Before a BFWUIManager exists, only the count of web requests decides.
        BFWUIManager ui = BFWUIManager.singleton;
        return EngineLoop.WebRequestsInFlight == 0 && (ui == null || !ui.dialogTransitionActive);
    }

    /// <summary>
    /// A button counts as disabled when its colour state is Disabled or its BoxCollider is switched
    /// off. A button without a BoxCollider is judged by its state alone.
    /// </summary>
    public static bool IsDisabled(UIButton button)
    {
        BoxCollider box = button.GetComponent<BoxCollider>();
        return button.state == UIButtonColor.State.Disabled || (box != null && !box.enabled);
    }

    public string Execute(string commandLine)
    {
        // At most four words, so the last argument keeps its spaces: "type Login userNameInput
        // John Smith" gives TEXT "John Smith". Blank lines and "#" lines return "" without running
        // a frame.
        string[] w = Split(commandLine, 4);
        if (w.Length == 0 || w[0].StartsWith("#"))
            return "";
        try
        {
            // Command names are case-insensitive. A CommandError thrown by any helper becomes one
            // "error: " line; other exceptions leave Execute.
            switch (w[0].ToLowerInvariant())
            {
                case "click":
                    // Three words mean the method must take no parameters; four mean it must take
                    // exactly one.
                    return w.Length < 3 ? "error: usage: click TARGET METHOD [ARG]" : Click(w[1], w[2], w.Length > 3 ? w[3] : null);
                case "type":
                    // With no TEXT the input is set to "", which clears it.
                    return w.Length < 3 ? "error: usage: type TARGET FIELD TEXT" : TypeText(w[1], w[2], w.Length > 3 ? w[3] : "");
                case "set":
                    return w.Length < 4 ? "error: usage: set TARGET FIELD VALUE" : Set(w[1], w[2], w[3]);
                case "mouse":
                    // The line is split again with room for five words. Extra text after Y then
                    // becomes a fifth word and fails the length check instead of being joined to
                    // Y.
                    return Mouse(Split(commandLine, 5));
                case "wait":
                    // Parsed with the invariant culture, so "0.5" works. Negative values are
                    // rejected.
                    if (w.Length != 2 || !float.TryParse(w[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0)
                        return "error: usage: wait SECONDS";
                    EngineLoop.RunFor(seconds);
                    return Settle("");
                case "show":
                    // Trailing newlines are dropped because Program adds its own.
                    return Show().TrimEnd('\n');
                case "quit":
                    QuitRequested = true;
                    return "";
            }
            return "error: unknown command " + w[0] + " (click, type, set, mouse, wait, show, quit)";
        }
        catch (CommandError e)
        {
            return "error: " + e.Message;
        }
    }

    string Click(string target, string method, string arg)
    {
        // The first method found walking from the concrete type up through its base types is used,
        // so a declaration in a derived class wins over one in a base class.
        MonoBehaviour mb = FindTarget(target);
        int count = arg == null ? 0 : 1;
        MethodInfo m = null;
        for (Type t = mb.GetType(); m == null && t != null; t = t.BaseType)
            m = t.GetMethods(AnyInstance | BindingFlags.DeclaredOnly).FirstOrDefault(x => x.Name == method && x.GetParameters().Length == count);
        if (m == null)
            throw new CommandError(mb.GetType().Name + " has no method " + method + (count == 0 ? " without arguments" : " with one argument"));
        // Converting the argument first means a bad value raises CommandError before anything
        // runs.
        object[] args = count == 0 ? null : new[] { Convert(arg, m.GetParameters()[0].ParameterType) };

        // This copies a real tap's guards. When the object wired to the method is hidden or its
        // button is disabled, the method is not invoked. A field that is neither a GameObject nor
        // a Component leaves wired null, and the call goes ahead.
        FieldInfo wiredField = WiredField(mb.GetType(), method);
        object value = wiredField?.GetValue(mb);
        GameObject wired = value as GameObject ?? (value as Component)?.gameObject;
        if (wired != null && !wired.activeInHierarchy)
            return "tap ignored: " + target + "." + wiredField.Name + " is hidden";
        UIButton button = wired?.GetComponent<UIButton>();
        if (button != null && IsDisabled(button))
            return "tap ignored: " + target + "." + wiredField.Name + " is disabled";

        string result = "";
        try
        {
            // Invoking an IEnumerator method only creates the iterator. Starting it as a coroutine
            // on the target is what runs its body over the coming frames.
            if (m.Invoke(mb, args) is IEnumerator routine)
                mb.StartCoroutine(routine);
        }
        catch (TargetInvocationException e)
        {
            // Reflection wraps the method's own exception, so the inner one is reported. The host
            // still settles, so work started before the throw can finish.
            Exception inner = e.InnerException ?? e;
            Debug.LogException(inner);
            result = "exception in " + method + ": " + inner.GetType().Name + ": " + inner.Message;
        }
        return Settle(result);
    }

    // The field whose object is wired to METHOD: the scene's row for it, else the UIButton field of the same name
    // (button_accountSecurity_Done <-> accountSecurityDoneButton).
    static FieldInfo WiredField(Type type, string method)
    {
        // The method name is normalised and a leading "button" dropped:
        // "button_accountSecurity_Done" becomes "accountsecuritydone". The field
        // "accountSecurityDoneButton" becomes "accountsecuritydonebutton", loses its trailing
        // "button" and matches.
        string key = Key(method);
        if (key.StartsWith("button"))
            key = key.Substring(6);
        for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
        {
            // At each class level the scene's table is checked before the name match. The walk
            // stops at MonoBehaviour.
            if (SceneBuilder.WiredFields.TryGetValue(t.Name + "." + method, out string wired))
                return t.GetField(wired, AnyInstance | BindingFlags.DeclaredOnly);
            foreach (FieldInfo f in t.GetFields(AnyInstance | BindingFlags.DeclaredOnly))
            {
                string name = Key(f.Name);
                if (name.EndsWith("button"))
                    name = name.Substring(0, name.Length - 6);
                // Only fields declared as UIButton take part in the name match.
                if (f.FieldType == typeof(UIButton) && name == key)
                    return f;
            }
        }
        return null;
    }

    /// <summary>
    /// Removing underscores and lowercasing lets snake_case and camelCase names compare equal.
    /// </summary>
    static string Key(string name)
    {
        return name.Replace("_", "").ToLowerInvariant();
    }

    string TypeText(string target, string field, string text)
    {
        // The whole text is assigned to UIInput.value at once. Widget rejects a hidden input with
        // a CommandError.
        UIInput input = Widget<UIInput>(target, field);
        input.value = text;
        return Settle("");
    }

    string Set(string target, string field, string value)
    {
        // A plain public field (bool, number, text), as the inspector sets it.
        MonoBehaviour mb = FindTarget(target);
        // Only public fields are tried here, found through inheritance. Other field types fall
        // through to the widget lookup, which accepts any visibility.
        FieldInfo plain = mb.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public);
        if (plain != null && (plain.FieldType.IsPrimitive || plain.FieldType == typeof(string)))
        {
            plain.SetValue(mb, Convert(value, plain.FieldType));
            return Settle("");
        }
        Component widget = Widget<Component>(target, field);
        // A disabled widget gets a note rather than an error, and the host does not settle.
        if (widget is Behaviour b && !b.enabled)
            return "ignored: " + target + "." + field + " is disabled";
        switch (widget)
        {
            case UIToggle toggle:
                // Convert returns a boxed bool for this type, so the unboxing cast matches.
                toggle.value = (bool)Convert(value, typeof(bool));
                break;
            case UIProgressBar bar:
                bar.value = (float)Convert(value, typeof(float));
                break;
            case UIPopupList list:
                // Items are matched exactly, case included, and the message lists the valid items.
                if (!list.items.Contains(value))
                    throw new CommandError(target + "." + field + " has no item \"" + value + "\" (" + string.Join(", ", list.items) + ")");
                list.value = value;
                break;
            default:
                throw new CommandError(target + "." + field + " is a " + widget.GetType().Name + ", not a toggle, slider, progress bar or popup list");
        }
        return Settle("");
    }

    string Mouse(string[] w)
    {
        if (w.Length != 4 || (w[1] != "down" && w[1] != "move" && w[1] != "up")
            || !float.TryParse(w[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float x)
            || !float.TryParse(w[3], NumberStyles.Float, CultureInfo.InvariantCulture, out float y))
            return "error: usage: mouse down|move|up X Y";
        // The position is set before the button changes, so a press or release happens at the new
        // point. "move" leaves button 0 as it was.
        Input.SetMouse(new Vector3(x, y, 0f));
        if (w[1] != "move")
            Input.SetMouseButton(0, w[1] == "down");
        return Settle("");
    }

    string Settle(string result)
    {
        // The command's own result is kept. The busy note goes on a line of its own: with a 30 s
        // timeout it reads "(still busy after 30 s)".
        if (RunUntilIdle())
            return result;
        string busy = "(still busy after " + _options.IdleTimeout + " s)";
        return result.Length == 0 ? busy : result + "\n" + busy;
    }

    // TARGET = class name with an optional #N: the N-th active instance in scene order.
    static MonoBehaviour FindTarget(string target)
    {
        // "ContestListEntry#2" gives name "ContestListEntry" and n 2, which picks the second
        // active instance; a bare name picks the first. "#0" or "#x" is rejected.
        string name = target;
        int n = 1;
        int hash = target.IndexOf('#');
        if (hash >= 0)
        {
            name = target.Substring(0, hash);
            if (!int.TryParse(target.Substring(hash + 1), out n) || n < 1)
                throw new CommandError("bad target " + target + " (use CLASS or CLASS#N, N from 1)");
        }
        List<MonoBehaviour> found = ActiveInstances(name);
        if (found.Count == 0)
            throw new CommandError("no active " + name + " on screen");
        if (n > found.Count)
            throw new CommandError(target + ": only " + found.Count + " active " + name);
        return found[n - 1];
    }

    // The active instances of a class (or of a class derived from it), in scene order.
    public static List<MonoBehaviour> ActiveInstances(string className)
    {
        // Depth-first, one scene root after another, so "scene order" means the order of roots and
        // then of children.
        List<MonoBehaviour> found = new List<MonoBehaviour>();
        foreach (GameObject root in EngineLoop.SceneRoots)
            Collect(root.transform, className, found);
        return found;
    }

    static void Collect(Transform t, string name, List<MonoBehaviour> found)
    {
        // Pruning at each inactive node means every instance found is active in the hierarchy. The
        // enabled state of the components is not checked.
        if (!t.gameObject.activeSelf)
            return;
        foreach (MonoBehaviour mb in t.GetComponents<MonoBehaviour>())
        {
            // Matches by simple type name anywhere in the base chain below MonoBehaviour. The
            // break adds a component once even if two levels share the name.
            for (Type type = mb.GetType(); type != null && type != typeof(MonoBehaviour); type = type.BaseType)
            {
                if (type.Name == name)
                {
                    found.Add(mb);
                    break;
                }
            }
        }
        foreach (Transform child in t)
            Collect(child, name, found);
    }

    /// <summary>
    /// Looks the field up at any visibility through the base types. Its value must be a live T
    /// (Unity's == catches destroyed objects), and the widget must be active in the hierarchy.
    /// </summary>
    static T Widget<T>(string target, string field) where T : Component
    {
        MonoBehaviour mb = FindTarget(target);
        FieldInfo f = null;
        for (Type t = mb.GetType(); f == null && t != null; t = t.BaseType)
            f = t.GetField(field, AnyInstance | BindingFlags.DeclaredOnly);
        if (f == null)
            throw new CommandError(mb.GetType().Name + " has no field " + field);
        if (!(f.GetValue(mb) is T widget) || widget == null)
            throw new CommandError(target + "." + field + " is not a " + (typeof(T) == typeof(Component) ? "widget" : typeof(T).Name));
        if (!widget.gameObject.activeInHierarchy)
            throw new CommandError(target + "." + field + " is hidden");
        return widget;
    }

    /// <summary>
    /// Enums are parsed case-insensitively by name or number. Other types go through ChangeType
    /// with the invariant culture, so "1.5" becomes a float and "True" a bool. A failure reads like
    /// "\"abc\" is not a Single".
    /// </summary>
    static object Convert(string text, Type type)
    {
        try
        {
            if (type == typeof(string))
                return text;
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            return System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
        catch (Exception e) when (e is FormatException || e is ArgumentException || e is InvalidCastException || e is OverflowException)
        {
            throw new CommandError("\"" + text + "\" is not a " + type.Name);
        }
    }

    // Splits off up to max words; the last keeps the rest of the line, spaces included.
    static string[] Split(string line, int max)
    {
        // With max 4, "click Foo bar some  text" gives ["click", "Foo", "bar", "some  text"]. Tabs
        // also separate words and runs of blanks collapse; an empty line gives an empty array.
        List<string> words = new List<string>();
        string rest = line.Trim();
        while (rest.Length > 0 && words.Count < max - 1)
        {
            int space = rest.IndexOfAny(new[] { ' ', '\t' });
            if (space < 0)
                break;
            words.Add(rest.Substring(0, space));
            rest = rest.Substring(space + 1).TrimStart();
        }
        if (rest.Length > 0)
            words.Add(rest);
        return words.ToArray();
    }

    /// <summary>
    /// Marks user-facing command errors. Execute turns them into output instead of letting them
    /// escape.
    /// </summary>
    sealed class CommandError : Exception
    {
        public CommandError(string message) : base(message) { }
    }
}
