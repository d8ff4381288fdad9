// Stand-in for Unity's Instantiate: clones a hierarchy with its components' serialized fields and remaps references inside it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine.Events;

namespace UnityEngine
{
    internal static class Cloner
    {
        internal static Object Clone(Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (original == null)
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            if (source == null)
            {
                var copy = (Object)NewInstance(original.GetType());
                map[original] = copy;
                CopyFields(original, copy, map);
                copy.name = original.name + "(Clone)";
                return copy;
            }
            GameObject root = CloneTree(source, map);
            root.name = source.name + "(Clone)";
            foreach (KeyValuePair<object, object> pair in new List<KeyValuePair<object, object>>(map))
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopyFields(from, pair.Value, map);
                }
            }
            Transform t = root.transform;
            if (parent != null)
            {
                t.parent_ = parent;
                parent.children.Add(t);
                if (worldPositionStays)
                {
                    t.position = source.transform.position;
                    t.rotation = source.transform.rotation;
                }
            }
            else
            {
                root.sceneHandle = SceneManagement.SceneManager.GetActiveScene().handle;
                FrameRunner.AddRoot(root);
                if (source.transform.parent != null)
                {
                    t.localPosition_ = source.transform.position;
                    t.localRotation_ = source.transform.rotation;
                }
            }
            if (position.HasValue)
            {
                t.position = position.Value;
                t.rotation = rotation.Value;
            }
            foreach (object clone in map.Values)
            {
                if (clone is Component c)
                {
                    FrameRunner.Register(c);
                }
            }
            if (root.activeInHierarchy)
            {
                FrameRunner.PropagateActive(root, true);
            }
            return (Object)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<object, object> map)
        {
            var copy = new GameObject(source.name, false) { tag = source.tag, layer = source.layer };
            copy.SetActiveRaw(source.activeSelf);
            map[source] = copy;
            Transform from = source.transform;
            Transform to = from is RectTransform ? copy.transform.ToRectTransform() : copy.transform;
            to.localPosition_ = from.localPosition_;
            to.localRotation_ = from.localRotation_;
            to.localScale_ = from.localScale_;
            if (from is RectTransform fromRect && to is RectTransform toRect)
            {
                toRect.anchorMin_ = fromRect.anchorMin_;
                toRect.anchorMax_ = fromRect.anchorMax_;
                toRect.pivot_ = fromRect.pivot_;
                toRect.sizeDelta_ = fromRect.sizeDelta_;
            }
            map[from] = to;
            foreach (Component c in source.components)
            {
                if (!(c is Transform) && !c.destroyed)
                {
                    var component = (Component)Activator.CreateInstance(c.GetType(), true);
                    component.gameObject = copy;
                    copy.components.Add(component);
                    map[c] = component;
                }
            }
            foreach (Transform child in from.children)
            {
                if (!child.destroyed)
                {
                    Transform childCopy = CloneTree(child.gameObject, map).transform;
                    childCopy.parent_ = to;
                    to.children.Add(childCopy);
                }
            }
            return copy;
        }

        /// <summary>Copies the fields Unity serializes: in scripts, public or [SerializeField] fields that are not readonly or [NonSerialized];
        /// in the engine's own types, all their state but what is marked [NonSerialized].</summary>
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type t = from.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                bool engine = (t.Namespace ?? "").StartsWith("UnityEngine") || t.Namespace == "TMPro";
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    bool serialized = engine || (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsInitOnly && IsSerializable(f.FieldType);
                    if (serialized && !f.IsNotSerialized)
                    {
                        f.SetValue(to, CopyValue(f.GetValue(from), map));
                    }
                }
            }
        }

        /// <summary>Gives a new script's empty serialized fields the values Unity's serializer gives them: "" for strings, empty arrays
        /// and lists, new UnityEvents and new instances of [Serializable] classes (their own fields likewise).</summary>
        internal static void SetDefaults(object target, int depth = 0)
        {
            for (Type t = target.GetType(); t != null && t != typeof(object) && depth < 8; t = t.BaseType)
            {
                if ((t.Namespace ?? "").StartsWith("UnityEngine") || t.Namespace == "TMPro")
                {
                    break;
                }
                foreach (FieldInfo f in t.GetFields(BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    Type type = f.FieldType;
                    if ((!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)) || f.IsInitOnly || f.IsNotSerialized || f.GetValue(target) != null
                        || typeof(Object).IsAssignableFrom(type) || type.IsValueType || type.IsAbstract || type.IsInterface || !IsSerializable(type))
                    {
                        continue;
                    }
                    object value = type == typeof(string) ? "" : type.IsArray ? Array.CreateInstance(type.GetElementType(), 0) : NewInstance(type);
                    f.SetValue(target, value);
                    if (!(value is string) && !(value is IList) && !(value is UnityEventBase) && type != target.GetType())
                    {
                        SetDefaults(value, depth + 1);
                    }
                }
            }
        }

        static bool IsSerializable(Type type)
        {
            if (type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type))
            {
                return true;
            }
            if (type.IsArray)
            {
                // Nested collections pass this check, so an int[][] counts as serializable here,
                // though Unity's serializer does not store arrays or lists whose elements are
                // themselves arrays or lists.
                return type.GetArrayRank() == 1 && IsSerializable(type.GetElementType());
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                // A List<List<int>> passes in the same way, since only its element type List<int>
                // is checked, and List<int> is accepted.
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsSerializable && !typeof(Delegate).IsAssignableFrom(type) && !(type.Namespace ?? "").StartsWith("System");
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null || value is string || value.GetType().IsValueType)
            {
                return value;
            }
            if (map.TryGetValue(value, out object mapped))
            {
                return mapped;
            }
            if (value is Object || value is Delegate || (value.GetType().Namespace ?? "").StartsWith("System") && !(value is IList))
            {
                return value;
            }
            if (value is Array array)
            {
                var copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (value is IList list)
            {
                var copy = (IList)Activator.CreateInstance(value.GetType());
                map[value] = copy;
                foreach (object item in list)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (value is UnityEventBase unityEvent)
            {
                return unityEvent.CloneWith(map);
            }
            object result = NewInstance(value.GetType());
            // The copy goes into the map before its fields are copied, so a cycle ends at this
            // copy instead of recursing, and two fields that hold one plain object share one copy;
            // Unity stores such objects inline, so its clones get separate copies.
            map[value] = result;
            CopyFields(value, result, map);
            return result;
        }

        static object NewInstance(Type type)
        {
            try
            {
                return Activator.CreateInstance(type, true);
            }
            catch (MissingMethodException)
            {
                return RuntimeHelpers.GetUninitializedObject(type);
            }
        }
    }
}
