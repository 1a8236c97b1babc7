// Stand-in for the Unity engine (UnityEngine): Instantiate. Copies what Unity would serialize and points
// references inside the cloned hierarchy at the clones.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Declared = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        static readonly Dictionary<Type, FieldInfo[]> _componentFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> _plainFields = new Dictionary<Type, FieldInfo[]>();

        internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) return original.CloneShallow();

            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject root;
            EngineLoop._suspend++;
            try
            {
                root = CopyTree(source, null, map);
                foreach (var pair in map.ToArray())
                    if (pair.Key is Component from && !(from is Transform)) CopyFields(from, (Component)pair.Value, map);
                root.name = source.name + "(Clone)";
                root.transform.position = position ?? source.transform.position;
                root.transform.eulerAngles = rotation?.eulerAngles ?? source.transform.eulerAngles;
            }
            finally { EngineLoop._suspend--; }
            EngineLoop.RefreshTree(root);
            return map[original];
        }

        static GameObject CopyTree(GameObject from, Transform parent, Dictionary<Object, Object> map)
        {
            GameObject to = new GameObject(from.name);
            map[from] = to;
            map[from.transform] = to.transform;
            if (parent != null) to.transform.SetParent(parent, false);
            to.transform.CopyLocal(from.transform);
            to._activeSelf = from._activeSelf;
            to.tag = from.tag;
            to.layer = from.layer;
            foreach (Component c in from._components)
                if (!(c is Transform) && !c._destroyed) map[c] = EngineLoop.CreateComponent(to, c.GetType());
            foreach (Transform child in from.transform._children) CopyTree(child.gameObject, to.transform, map);
            return to;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            if (from is Behaviour bf) ((Behaviour)to).enabled = bf.enabled;
            foreach (FieldInfo f in SerializedFields(from.GetType()))
                f.SetValue(to, CopyValue(f.GetValue(from), map, 0));
        }

        static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null) return null;
            if (v is Object o) return map.TryGetValue(o, out Object m) ? m : o;
            Type t = v.GetType();
            // A struct comes back as it stands, so a reference held inside a serialized struct to
            // an object in the cloned hierarchy still points at the original, and an array or list
            // held in that struct is shared with the original; Unity's Instantiate points such
            // references at the clones and gives the clone its own collections.
            if (t.IsValueType || v is string) return v;
            if (depth > 7) return null;
            if (v is Array a)
            {
                Array copy = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++) copy.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)v) list.Add(CopyValue(item, map, depth + 1));
                return list;
            }
            object plain;
            try { plain = Activator.CreateInstance(t, true); }
            catch (MissingMethodException) { plain = RuntimeHelpers.GetUninitializedObject(t); }
            foreach (FieldInfo f in SerializableFields(t)) f.SetValue(plain, CopyValue(f.GetValue(v), map, depth + 1));
            return plain;
        }

        // Fields Instantiate copies on a component: the serializable fields of game classes, and every field of the
        // engine's own data holders (BoxCollider, Camera...), stopping at the stand-in's base classes.
        internal static FieldInfo[] SerializedFields(Type type)
        {
            if (_componentFields.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                if (t.Assembly == typeof(Object).Assembly) list.AddRange(t.GetFields(Declared).Where(f => !f.IsInitOnly));
                else list.AddRange(t.GetFields(Declared).Where(IsSerialized));
            }
            return _componentFields[type] = list.ToArray();
        }

        // Fields Unity serializes on a plain [Serializable] class or struct.
        internal static FieldInfo[] SerializableFields(Type type)
        {
            if (_plainFields.TryGetValue(type, out FieldInfo[] found)) return found;
            var list = new List<FieldInfo>();
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
                list.InsertRange(0, t.GetFields(Declared).Where(IsSerialized));
            return _plainFields[type] = list.ToArray();
        }

        static bool IsSerialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly && IsSerializableType(f.FieldType, true);
        }

        static bool IsSerializableType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (t.IsArray) return allowCollection && t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), false);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
                return allowCollection && IsSerializableType(t.GetGenericArguments()[0], false);
            if (t.Assembly == typeof(Object).Assembly) return t.IsValueType;
            if (t.Assembly == typeof(object).Assembly || t.IsInterface || t.IsAbstract || typeof(Delegate).IsAssignableFrom(t)) return false;
            return t.IsDefined(typeof(SerializableAttribute), false);
        }
    }
}
