// Stand-in for the Unity engine (UnityEngine): the player loop (stand-in-own public class EngineLoop).
// Keeps the scene registry, calls MonoBehaviour messages by name, runs coroutines, invokes and deferred destroys.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
    public static class EngineLoop
    {
        const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        static readonly List<GameObject> _objects = new List<GameObject>();
        static readonly List<MonoBehaviour> _behaviours = new List<MonoBehaviour>();
        static readonly List<Coroutine> _routines = new List<Coroutine>();
        static readonly List<Invocation> _invokes = new List<Invocation>();
        static readonly List<KeyValuePair<Object, double>> _destroys = new List<KeyValuePair<Object, double>>();
        internal static readonly List<AsyncOperation> _loads = new List<AsyncOperation>();
        static readonly Dictionary<(Type, string, int), MethodInfo> _methods = new Dictionary<(Type, string, int), MethodInfo>();
        static readonly Dictionary<(Type, string), MethodInfo[]> _receivers = new Dictionary<(Type, string), MethodInfo[]>();

        static Stopwatch _clock = Stopwatch.StartNew();
        static double _frameStart = -1, _fixedTime;
        static int _inFlight, _finished, _generation;
        internal static int _suspend;
        internal static double _time, _delta;
        internal static int _frameCount;
        internal static bool _inFixed;

        sealed class Invocation { public MonoBehaviour owner; public string name; public double due; public float rate; }

        public static float TargetFrameRate { get; set; }
        public static int WebRequestsInFlight { get { return Volatile.Read(ref _inFlight); } }
        public static IEnumerable<GameObject> SceneRoots
        {
            get { return _objects.Where(g => !g._destroyed && g.transform.parent == null && !g.isPrefabAsset).ToArray(); }
        }
        internal static double RealTime { get { return _clock.Elapsed.TotalSeconds; } }

        // ---- loop ----

        public static void Step()
        {
            double now = RealTime;
            _delta = _frameStart < 0 ? Time.fixedDeltaTime : Math.Min(0.333, now - _frameStart);
            _frameStart = now;
            _time = now;
            _frameCount++;
            // A request counts as in flight until the frame that resumes its waiting coroutine.
            int delivered = Interlocked.Exchange(ref _finished, 0);
            Input.BeginFrame();

            foreach (MonoBehaviour b in _behaviours.ToArray())
                if (b._on && !b._started && !b._destroyed) { b._started = true; Call(b, "Start"); }

            for (int steps = 0; _fixedTime + Time.fixedDeltaTime <= _time; steps++)
            {
                // After five fixed steps in one frame, the fixed clock jumps to the present and
                // the steps still owed are dropped; Unity bounds this catch-up with
                // Time.maximumDeltaTime, not with a count of steps.
                if (steps == 5) { _fixedTime = _time; break; }
                _fixedTime += Time.fixedDeltaTime;
                _inFixed = true;
                RunMessage("FixedUpdate");
                Resume(c => c._wait is WaitForFixedUpdate);
                _inFixed = false;
            }
            RunMessage("Update");
            foreach (AsyncOperation op in _loads.ToArray()) op.Advance();
            Resume(Ready);
            Interlocked.Add(ref _inFlight, -delivered);
            RunInvokes();
            RunMessage("LateUpdate");
            Resume(c => c._wait is WaitForEndOfFrame);
            var due = _destroys.Where(d => d.Value <= _time).ToList();
            _destroys.RemoveAll(d => d.Value <= _time);
            foreach (var d in due) if (Object.Alive(d.Key)) DestroyNow(d.Key);

            if (TargetFrameRate > 0)
            {
                double left = 1.0 / TargetFrameRate - (RealTime - now);
                if (left > 0) Thread.Sleep(TimeSpan.FromSeconds(left));
            }
        }

        public static bool RunUntil(Func<bool> done, float timeoutSeconds)
        {
            double end = RealTime + timeoutSeconds;
            while (!done() && RealTime < end) Step();
            return done();
        }

        public static void RunFor(float seconds)
        {
            double end = RealTime + seconds;
            do Step(); while (RealTime < end);
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (!b._on || b._destroyed) continue;
                MethodInfo m = FindMethod(b.GetType(), "OnApplicationPause", 1);
                if (m != null) Invoke(b, m, new object[] { paused });
            }
        }

        public static void Reset()
        {
            foreach (GameObject go in _objects)
            {
                go._destroyed = true;
                foreach (Component c in go._components) c._destroyed = true;
            }
            _objects.Clear();
            _behaviours.Clear();
            _routines.Clear();
            _invokes.Clear();
            _destroys.Clear();
            _loads.Clear();
            Interlocked.Increment(ref _generation);
            Volatile.Write(ref _inFlight, 0);
            Volatile.Write(ref _finished, 0);
            Resources.ClearCache();
            Input.Reset();
            _suspend = 0;
            _clock = Stopwatch.StartNew();
            _frameStart = -1;
            _fixedTime = _time = _delta = 0;
            _frameCount = 0;
        }

        // ---- registry and messages ----

        internal static void Register(GameObject go) { _objects.Add(go); }

        internal static IEnumerable<GameObject> LiveObjects()
        {
            return _objects.Where(g => !g._destroyed && !g.isPrefabAsset).ToArray();
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
                throw new ArgumentException("AddComponent: " + type + " is not a component type");
            Component c;
            GameObject saved = Component.s_owner;
            Component.s_owner = go;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { throw e.InnerException ?? e; }
            finally { Component.s_owner = saved; }
            c._gameObject = go;
            go._components.Add(c);
            if (c is MonoBehaviour mb) _behaviours.Add(mb);
            return c;
        }

        internal static void RefreshTree(GameObject go)
        {
            if (_suspend > 0) return;
            foreach (Component c in go._components.ToArray())
                if (c is MonoBehaviour mb) Refresh(mb);
            foreach (Transform child in go.transform._children.ToArray()) RefreshTree(child.gameObject);
        }

        // Brings a behaviour's Awake/OnEnable/OnDisable state in line with its object's state.
        internal static void Refresh(MonoBehaviour b)
        {
            if (_suspend > 0 || b._destroyed) return;
            GameObject go = b.gameObject;
            bool live = !go._destroyed && go.activeInHierarchy && !go.isPrefabAsset;
            if (!live)
            {
                if (b._on) { b._on = false; Call(b, "OnDisable"); }
                StopCoroutines(b, null);
                return;
            }
            if (!b._awoken)
            {
                b._awoken = true;
                Call(b, "Awake");
                Refresh(b);
                return;
            }
            if (b.enabled && !b._on) { b._on = true; Call(b, "OnEnable"); }
            else if (!b.enabled && b._on) { b._on = false; Call(b, "OnDisable"); }
        }

        static void RunMessage(string message)
        {
            foreach (MonoBehaviour b in _behaviours.ToArray())
            {
                if (!b._on || !b._started || b._destroyed) continue;
                MethodInfo m = FindMethod(b.GetType(), message, 0);
                if (m != null) Invoke(b, m, null);
            }
        }

        internal static MethodInfo FindMethod(Type type, string name, int paramCount)
        {
            var key = (type, name, paramCount);
            if (_methods.TryGetValue(key, out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethods(AnyInstance).FirstOrDefault(m => m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition);
            return _methods[key] = found;
        }

        static object Invoke(MonoBehaviour b, MethodInfo m, object[] args)
        {
            try { return m.Invoke(b, args); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            catch (Exception e) { Debug.LogException(e); }
            return null;
        }

        // Calls a parameterless message; an IEnumerator result (e.g. "IEnumerator Start") runs as a coroutine.
        static void Call(MonoBehaviour b, string message)
        {
            MethodInfo m = FindMethod(b.GetType(), message, 0);
            if (m == null) return;
            if (Invoke(b, m, null) is IEnumerator routine && !b._destroyed) StartCoroutine(b, routine, message);
        }

        internal static void SendMessage(GameObject go, string name, object value, SendMessageOptions options)
        {
            bool received = false;
            foreach (Component c in go._components.ToArray())
            {
                if (!(c is MonoBehaviour b) || b._destroyed) continue;
                MethodInfo[] ms = Receivers(b.GetType(), name);
                if (ms.Length == 0) continue;
                MethodInfo m = null;
                if (value != null) m = ms.FirstOrDefault(x => x.GetParameters().Length == 1 && x.GetParameters()[0].ParameterType.IsInstanceOfType(value));
                m = m ?? ms.FirstOrDefault(x => x.GetParameters().Length == 0) ?? ms.FirstOrDefault(x => value == null);
                if (m == null) continue;
                received = true;
                object[] args = null;
                if (m.GetParameters().Length == 1)
                {
                    Type pt = m.GetParameters()[0].ParameterType;
                    args = new object[] { value ?? (pt.IsValueType ? Activator.CreateInstance(pt) : null) };
                }
                Invoke(b, m, args);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver!");
        }

        static MethodInfo[] Receivers(Type type, string name)
        {
            if (_receivers.TryGetValue((type, name), out MethodInfo[] ms)) return ms;
            var list = new List<MethodInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                // the most derived declaration wins for each parameter count
                int before = list.Count;
                foreach (MethodInfo m in t.GetMethods(AnyInstance))
                {
                    int n = m.GetParameters().Length;
                    if (m.Name != name || n > 1 || m.IsGenericMethodDefinition) continue;
                    if (list.Take(before).Any(o => o.GetParameters().Length == n)) continue;
                    list.Add(m);
                }
            }
            return _receivers[(type, name)] = list.ToArray();
        }

        // ---- coroutines ----

        internal static IEnumerator CallForRoutine(MonoBehaviour b, string name, object value)
        {
            MethodInfo m = FindMethod(b.GetType(), name, value == null ? 0 : 1) ?? FindMethod(b.GetType(), name, 0) ?? FindMethod(b.GetType(), name, 1);
            if (m == null || !typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
            {
                Debug.LogError("Coroutine '" + name + "' couldn't be started!");
                return null;
            }
            return Invoke(b, m, m.GetParameters().Length == 1 ? new[] { value } : null) as IEnumerator;
        }

        internal static Coroutine StartCoroutine(MonoBehaviour b, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            if (b._destroyed || !b.gameObject.activeInHierarchy || b.gameObject.isPrefabAsset)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + b.name + "' is inactive!");
                return null;
            }
            Coroutine c = new Coroutine { _owner = b, _routine = routine, _name = name };
            _routines.Add(c);
            Advance(c);
            return c;
        }

        static void Advance(Coroutine c)
        {
            bool more;
            try { more = c._routine.MoveNext(); }
            catch (Exception e) { Debug.LogException(e); more = false; }
            if (c._done) return;
            if (!more) { Finish(c); return; }
            object y = c._routine.Current;
            c._wait = y;
            c._frame = _frameCount;
            if (y is WaitForSeconds w) c._until = _time + w._seconds;
        }

        static void Finish(Coroutine c)
        {
            c._done = true;
            _routines.Remove(c);
            foreach (Coroutine w in _routines.ToArray())
                if (w._wait == (object)c && !w._done && !w._owner._destroyed && w._owner.gameObject.activeInHierarchy) Advance(w);
        }

        static bool Ready(Coroutine c)
        {
            switch (c._wait)
            {
                case WaitForEndOfFrame _:
                case WaitForFixedUpdate _:
                    return false;
                case WaitForSeconds _:
                    return c._frame < _frameCount && _time >= c._until;
                case WWW www:
                    return www.isDone;
                case AsyncOperation op:
                    return op.isDone;
                case Coroutine inner:
                    return inner._done;
                default:
                    return c._frame < _frameCount;
            }
        }

        static void Resume(Func<Coroutine, bool> ready)
        {
            foreach (Coroutine c in _routines.ToArray())
            {
                if (c._done) continue;
                if (c._owner._destroyed || !c._owner.gameObject.activeInHierarchy) { c._done = true; _routines.Remove(c); continue; }
                if (ready(c)) Advance(c);
            }
        }

        internal static void StopCoroutines(MonoBehaviour b, Func<Coroutine, bool> match)
        {
            foreach (Coroutine c in _routines.ToArray())
                if (c._owner == (object)b && (match == null || match(c))) { c._done = true; _routines.Remove(c); }
        }

        // ---- invokes ----

        internal static void AddInvoke(MonoBehaviour b, string name, float time, float rate)
        {
            _invokes.Add(new Invocation { owner = b, name = name, due = _time + time, rate = rate });
        }

        internal static void CancelInvokes(MonoBehaviour b, string name)
        {
            _invokes.RemoveAll(i => i.owner == (object)b && (name == null || i.name == name));
        }

        internal static bool IsInvoking(MonoBehaviour b, string name)
        {
            return _invokes.Any(i => i.owner == (object)b && i.name == name);
        }

        static void RunInvokes()
        {
            foreach (Invocation i in _invokes.ToArray())
            {
                if (i.owner._destroyed) { _invokes.Remove(i); continue; }
                if (i.due > _time || !_invokes.Contains(i)) continue;
                if (i.rate > 0) i.due += i.rate; else _invokes.Remove(i);
                MethodInfo m = FindMethod(i.owner.GetType(), i.name, 0);
                if (m == null) Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.name + " couldn't be called.");
                else Invoke(i.owner, m, null);
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            _destroys.Add(new KeyValuePair<Object, double>(obj, _time + Math.Max(0f, delay)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
            List<MonoBehaviour> dying = new List<MonoBehaviour>();
            List<GameObject> gos = new List<GameObject>();
            if (obj is GameObject go) CollectTree(go, gos);
            else if (obj is MonoBehaviour mb) dying.Add(mb);
            foreach (GameObject g in gos) dying.AddRange(g._components.OfType<MonoBehaviour>());
            foreach (MonoBehaviour b in dying) if (b._on) { b._on = false; Call(b, "OnDisable"); }
            foreach (MonoBehaviour b in dying) if (b._awoken && !b._destroyed) Call(b, "OnDestroy");
            foreach (MonoBehaviour b in dying)
            {
                StopCoroutines(b, null);
                CancelInvokes(b, null);
                _behaviours.Remove(b);
            }
            if (obj is Component comp)
            {
                comp._destroyed = true;
                comp.gameObject?._components.Remove(comp);
                return;
            }
            foreach (GameObject g in gos)
            {
                g._destroyed = true;
                foreach (Component c in g._components) c._destroyed = true;
                _objects.Remove(g);
            }
            if (gos.Count > 0) gos[0].transform._parent?._children.Remove(gos[0].transform);
            obj._destroyed = true;
        }

        static void CollectTree(GameObject go, List<GameObject> into)
        {
            into.Add(go);
            foreach (Transform child in go.transform._children) CollectTree(child.gameObject, into);
        }

        // ---- web requests ----

        internal static int RequestStarted()
        {
            Interlocked.Increment(ref _inFlight);
            return Volatile.Read(ref _generation);
        }

        internal static void RequestFinished(int generation)
        {
            if (generation == Volatile.Read(ref _generation)) Interlocked.Increment(ref _finished);
        }
    }
}
