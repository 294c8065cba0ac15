// Part of the UnityEngine stand-in: Instantiate. Copies a GameObject tree (or the tree of a component's
// object) into the scene: new GameObjects, each component a fresh instance whose serialized fields (public or
// [SerializeField], not [NonSerialized]) are copied from the original, as Unity does; engine components
// (this assembly) have every field copied. Arrays, List<T> and [Serializable] plain classes are copied, not
// shared, and references to objects inside the copied tree are remapped to the copies. Awake/OnEnable then run.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Cloner
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<Type, FieldInfo[]> fieldCache = new Dictionary<Type, FieldInfo[]>();

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				Object copy = original.CloneAsset();
				copy.name = original.name + "(Clone)";
				copy.AfterClone(original);
				return copy;
			}
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject root = CopyTree(srcGo.transform, null, map);
			root.name = srcGo.name + "(Clone)";
			root.transform.localPosition = position ?? srcGo.transform.position;
			root.transform.localRotation = rotation ?? srcGo.transform.rotation;
			foreach (KeyValuePair<object, object> kv in map)
				if (kv.Key is Component sc && !(sc is Transform))
				{
					var dc = (Component)kv.Value;
					CopyFields(sc, dc, map);
					dc.AfterClone(sc);
				}
			foreach (object o in map.Values) if (o is GameObject g) EngineHost.Register(g);
			EngineHost.Refresh(root, true);
			return original is GameObject ? root : (Object)map[original];
		}

		static GameObject CopyTree(Transform src, Transform parent, Dictionary<object, object> map)
		{
			GameObject s = src.gameObject;
			var d = new GameObject(s.name, false) { isAsset = false, layer = s.layer, tag = s.tag, activeSelfFlag = s.activeSelfFlag };
			map[s] = d;
			Transform t = d.transform;
			map[src] = t;
			t.localPosition = src.localPosition;
			t.localRotation = src.localRotation;
			t.localScale = src.localScale;
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			foreach (Component c in s.components)
			{
				if (c is Transform || c.IsDestroyed) continue;
				var n = (Component)Activator.CreateInstance(c.GetType(), true);
				n.go = d;
				d.components.Add(n);
				map[c] = n;
				if (c is Behaviour b) ((Behaviour)n).SetEnabledQuiet(b.enabled);
			}
			foreach (Transform ch in src.children) CopyTree(ch, t, map);
			return d;
		}

		static FieldInfo[] Fields(Type type)
		{
			if (fieldCache.TryGetValue(type, out FieldInfo[] f)) return f;
			var list = new List<FieldInfo>();
			Assembly engine = typeof(Object).Assembly;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo fi in t.GetFields(Flags))
				{
					if (fi.IsLiteral || typeof(Delegate).IsAssignableFrom(fi.FieldType) || fi.IsDefined(typeof(CompilerGeneratedAttribute)) && t.Assembly != engine) continue;
					bool serialized = t.Assembly == engine
						|| (fi.IsPublic || fi.IsDefined(typeof(SerializeField), false)) && !fi.IsNotSerialized && !fi.IsInitOnly && Storable(fi.FieldType);
					if (serialized) list.Add(fi);
				}
			return fieldCache[type] = list.ToArray();
		}

		// Field types Unity serializes: primitives, enums, strings, engine objects and values, arrays and lists of
		// those, and [Serializable] classes or structs of the game; others keep what the fresh instance has.
		static bool Storable(Type t)
		{
			if (t.IsArray) return t.GetArrayRank() == 1 && Storable(t.GetElementType());
			if (t.IsGenericType) return t.GetGenericTypeDefinition() == typeof(List<>) && Storable(t.GetGenericArguments()[0]);
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (t.Assembly == typeof(Object).Assembly) return t.IsValueType;
			return t.IsSerializable && t.Namespace?.StartsWith("System") != true && !typeof(Delegate).IsAssignableFrom(t);
		}

		static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			bool engineType = src.GetType().Assembly == typeof(Object).Assembly;
			foreach (FieldInfo fi in Fields(src.GetType()))
				fi.SetValue(dst, engineType ? Shallow(fi.GetValue(src), map) : Copy(fi.GetValue(src), map, 0));
		}

		// Engine component fields: collections get their own copy, references into the tree are remapped.
		static object Shallow(object v, Dictionary<object, object> map)
		{
			if (v == null) return null;
			if (map.TryGetValue(v, out object m)) return m;
			if (v is Array a) { var n = (Array)a.Clone(); for (int i = 0; i < n.Length; i++) n.SetValue(Remap(n.GetValue(i), map), i); return n; }
			if (v is IList l && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(v.GetType());
				foreach (object e in l) n.Add(Remap(e, map));
				return n;
			}
			return v;
		}
		static object Remap(object v, Dictionary<object, object> map) { return v != null && map.TryGetValue(v, out object m) ? m : v; }

		// Game fields: as Unity serializes them (by value for arrays, lists and [Serializable] classes).
		static object Copy(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null) return null;
			if (map.TryGetValue(v, out object m)) return m;
			Type t = v.GetType();
			if (v is Object || t.IsValueType || v is string || depth > 8) return v;
			if (v is Array a)
			{
				var n = Array.CreateInstance(t.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++) n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
				return n;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var n = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) n.Add(Copy(e, map, depth + 1));
				return n;
			}
			if (Storable(t))
			{
				object n = RuntimeHelpers.GetUninitializedObject(t);
				for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
					foreach (FieldInfo fi in bt.GetFields(Flags))
						if (!fi.IsLiteral) fi.SetValue(n, fi.IsNotSerialized ? fi.GetValue(v) : Copy(fi.GetValue(v), map, depth + 1));
				return n;
			}
			return v;
		}
	}
}
