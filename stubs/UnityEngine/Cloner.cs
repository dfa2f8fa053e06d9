// Instantiate's copy: the whole hierarchy with every component, fields copied by reflection (see Object.cs header),
// references into the copied hierarchy remapped to their clones. Awake/OnEnable run on the clone before it returns.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    internal static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        internal static Object Clone(Object original, Transform parent, bool worldStays, Vector3? pos, Quaternion? rot)
        {
            if (!Object.Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (!(original is GameObject) && !(original is Component))
            {
                var a = original.CloneAsset(); a.NewId(); a.destroyPending = false; a.name = original.name + "(Clone)"; return a;
            }
            var srcRoot = original is Component oc ? oc.gameObject : (GameObject)original;
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            var pairs = new List<(Component, Component)>();
            var root = CloneGO(srcRoot, map, pairs);
            root.isAsset = true; // no messages while building
            foreach (var (s, d) in pairs) CopyFields(s, d, s.GetType(), map, 0);
            root.name = srcRoot.name + "(Clone)";
            var rt = root.transform;
            if (parent != null && !pos.HasValue && worldStays) { rt.position = srcRoot.transform.position; rt.rotation = srcRoot.transform.rotation; }
            if (parent != null) rt.SetParent(parent, worldStays && !pos.HasValue);
            if (pos.HasValue) { rt.position = pos.Value; rt.rotation = rot ?? Quaternion.identity; }
            else if (parent == null) { rt.position = srcRoot.transform.position; rt.rotation = srcRoot.transform.rotation; }
            root.isAsset = false;
            if (parent == null) Engine.AddRoot(root);
            Engine.OnHierarchyActiveChanged(root, false);
            return (Object)map[original];
        }

        static GameObject CloneGO(GameObject src, Dictionary<object, object> map, List<(Component, Component)> pairs)
        {
            var dst = new GameObject(src.name, true) { layer = src.layer, tag = src.tag };
            dst.m_ActiveSelf = src.m_ActiveSelf;
            dst.isAsset = true;
            var st = src.transform;
            if (st is RectTransform srt)
            {
                Engine.MakeRect(dst);
                var drt = (RectTransform)dst.transform;
                drt.m_AnchorMin = srt.m_AnchorMin; drt.m_AnchorMax = srt.m_AnchorMax; drt.m_Pivot = srt.m_Pivot;
                drt.m_SizeDelta = srt.m_SizeDelta; drt.m_Anchored = srt.m_Anchored;
            }
            var dt = dst.transform;
            dt.m_LocalPosition = st.m_LocalPosition; dt.m_LocalRotation = st.m_LocalRotation; dt.m_LocalScale = st.m_LocalScale;
            map[src] = dst; map[st] = dt;
            for (int i = 1; i < src.components.Count; i++)
            {
                var sc = src.components[i];
                if (sc.destroyed) continue;
                var dc = (Component)Activator.CreateInstance(sc.GetType(), true);
                dc.gameObject = dst;
                if (sc is Behaviour sb) ((Behaviour)dc).m_Enabled = sb.m_Enabled;
                dst.components.Add(dc);
                Engine.OnComponentAdded(dc);
                map[sc] = dc;
                pairs.Add((sc, dc));
            }
            foreach (var ch in st.children)
            {
                if (ch.destroyed) continue;
                var cd = CloneGO(ch.gameObject, map, pairs);
                cd.isAsset = false;
                Engine.RemoveRoot(cd);
                cd.transform.parentInternal = dt;
                dt.children.Add(cd.transform);
            }
            return dst;
        }

        static bool IsStub(Type t) => t.Assembly == typeof(Object).Assembly;

        static void CopyFields(object src, object dst, Type type, Dictionary<object, object> map, int depth)
        {
            for (var t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component)
                 && t != typeof(Object) && t != typeof(object) && t != typeof(Transform); t = t.BaseType)
            {
                bool all = IsStub(t);
                foreach (var f in t.GetFields(Fields))
                {
                    if (f.IsLiteral || f.IsNotSerialized) continue;
                    if (!all && (f.IsInitOnly || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false)))) continue;
                    if (Copy(f.GetValue(src), f.FieldType, map, depth, out var v)) f.SetValue(dst, v);
                }
            }
        }

        static bool Copy(object v, Type declared, Dictionary<object, object> map, int depth, out object result)
        {
            result = v;
            // A null field stays null in the clone here. Unity's serializer instead gives a cloned
            // object an empty array or list, or a new instance in place of a null field of a
            // serializable class type.
            if (v == null) return true;
            if (v is Object o) { if (map.TryGetValue(o, out var m)) result = m; return true; }
            var t = v.GetType();
            // Delegate fields are copied here, and a single-target delegate whose target lies
            // inside the cloned hierarchy is rebound to that target's clone. Unity does not
            // serialize delegates, so there the clone keeps whatever its own field initializers
            // set.
            if (v is Delegate dl && dl.Target is Object tg && map.TryGetValue(tg, out var nt) && dl.GetInvocationList().Length == 1)
            {
                result = Delegate.CreateDelegate(t, nt, dl.Method); return true;
            }
            if (t.IsValueType || v is string || v is Delegate || v is Type) return true;
            // An object reached twice keeps one shared identity in the clone through the map.
            // Unity serializes plain serializable classes by value, so there each reference
            // becomes a separate copy unless the field uses SerializeReference.
            if (map.TryGetValue(v, out var seen)) { result = seen; return true; }
            if (depth > 10) return true;
            if (v is Array arr && arr.Rank == 1)
            {
                var na = Array.CreateInstance(t.GetElementType(), arr.Length);
                map[v] = na;
                for (int i = 0; i < arr.Length; i++) { Copy(arr.GetValue(i), t.GetElementType(), map, depth + 1, out var e); na.SetValue(e, i); }
                result = na; return true;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var nl = (IList)Activator.CreateInstance(t);
                map[v] = nl;
                foreach (var e in (IList)v) { Copy(e, t.GetGenericArguments()[0], map, depth + 1, out var ne); nl.Add(ne); }
                result = nl; return true;
            }
            if (t.IsDefined(typeof(SerializableAttribute), false) && !(v is IEnumerable))
            {
                object n;
                try { n = Activator.CreateInstance(t, true); } catch { n = RuntimeHelpers.GetUninitializedObject(t); }
                map[v] = n;
                CopyFields(v, n, t, map, depth + 1);
                result = n; return true;
            }
            return false;
        }
    }
}
