// Part of the UnityEngine stand-in: reads a prefab file (Resources/<path>.prefab), JSON in this form
// (comments and trailing commas allowed; every key optional):
//   {"name": "Tile1", "tag": "Untagged", "layer": 0 (or a layer name), "active": true,
//    "position": [x,y,z], "rotation": [x,y,z] (euler degrees), "scale": [x,y,z],     (local values)
//    "components": [{"type": "TypeName", "<field or property>": value, ...}],
//    "children": [ {same form}, ... ]}
// Component types are found by name in every loaded assembly (the game's classes: plain class name).
// Values are set by name on fields (public or private, inherited too) or else on settable properties (as
// Unity, Instantiate copies only public or [SerializeField] fields of the game's components: a warning says so):
//   numbers, strings, bools; enums by name ("A" or "A, B") or number; Vector2/3/4, Color, Color32, Rect,
//   Quaternion (4 numbers, or 3 = euler) as arrays of numbers; arrays and List<T> as JSON arrays;
//   plain [Serializable] classes or structs as JSON objects; references as
//     {"ref": "Child/Path"}                        a GameObject of this prefab ("." is the root), or its
//                                                 Transform / component of the field's type
//     {"ref": "Child/Path", "component": "Type"}   that component on it
//     {"asset": "Resources/path"}                 another resource (prefab or its component, TextAsset, art)
//     {"type": "AnimationClip", "name": "run", "length": 1.2}   a new engine object made in place
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text.Json;

namespace UnityEngine
{
	internal static class PrefabReader
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly JsonDocumentOptions Options = new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };

		internal static GameObject Read(string file, Action<GameObject> early)
		{
			using (JsonDocument doc = JsonDocument.Parse(File.ReadAllText(file), Options))
			{
				var pending = new List<KeyValuePair<Component, JsonElement>>();
				GameObject root = Build(doc.RootElement, null, pending, Path.GetFileNameWithoutExtension(file));
				early(root);
				foreach (var p in pending) SetMembers(p.Key, p.Value, root);
				foreach (var p in pending) p.Key.AfterLoad();
				return root;
			}
		}

		static GameObject Build(JsonElement e, Transform parent, List<KeyValuePair<Component, JsonElement>> pending, string defaultName)
		{
			var go = new GameObject(Str(e, "name") ?? defaultName, false);
			if (Str(e, "tag") != null) go.tag = Str(e, "tag");
			if (e.TryGetProperty("layer", out JsonElement l)) go.layer = l.ValueKind == JsonValueKind.String ? LayerMask.NameToLayer(l.GetString()) : l.GetInt32();
			if (e.TryGetProperty("active", out JsonElement a)) go.activeSelfFlag = a.GetBoolean();
			Transform t = go.transform;
			if (e.TryGetProperty("position", out JsonElement p)) t.localPosition = (Vector3)Convert(p, typeof(Vector3), null);
			if (e.TryGetProperty("rotation", out JsonElement r)) t.localRotation = Quaternion.Euler((Vector3)Convert(r, typeof(Vector3), null));
			if (e.TryGetProperty("scale", out JsonElement s)) t.localScale = (Vector3)Convert(s, typeof(Vector3), null);
			if (parent != null) { t.parentT = parent; parent.children.Add(t); }
			if (e.TryGetProperty("components", out JsonElement comps))
				foreach (JsonElement c in comps.EnumerateArray())
				{
					string tn = Str(c, "type");
					Type type = tn == null ? null : EngineHost.FindType(tn);
					if (type == null || !typeof(Component).IsAssignableFrom(type)) { Debug.LogError("Prefab " + defaultName + ": no component type " + tn); continue; }
					Component comp = type == typeof(Transform) ? t : (Component)Activator.CreateInstance(type, true);
					if (comp.go == null) { comp.go = go; go.components.Add(comp); }
					pending.Add(new KeyValuePair<Component, JsonElement>(comp, c));
				}
			if (e.TryGetProperty("children", out JsonElement children))
				foreach (JsonElement c in children.EnumerateArray()) Build(c, t, pending, "GameObject");
			return go;
		}

		static string Str(JsonElement e, string key)
		{
			return e.ValueKind == JsonValueKind.Object && e.TryGetProperty(key, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : null;
		}

		internal static void SetMembers(object target, JsonElement e, GameObject root)
		{
			foreach (JsonProperty p in e.EnumerateObject())
			{
				if (p.Name == "type") continue;
				if (!SetMember(target, p.Name, p.Value, root))
					Debug.LogWarning("Prefab: " + target.GetType().Name + " has no field or property " + p.Name);
			}
		}

		static bool SetMember(object target, string name, JsonElement v, GameObject root)
		{
			for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Flags);
				if (f == null || f.IsLiteral) continue;
				if (target is Component && t.Assembly != typeof(Object).Assembly && !f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
					Debug.LogWarning("Prefab: " + t.Name + "." + name + " is private without [SerializeField]: Instantiate does not copy it (Unity's rule)");
				f.SetValue(target, Convert(v, f.FieldType, root));
				return true;
			}
			for (Type t = target.GetType(); t != null && t != typeof(object); t = t.BaseType)
			{
				PropertyInfo pi = t.GetProperty(name, Flags);
				if (pi != null && pi.GetIndexParameters().Length == 0 && pi.SetMethod != null) { pi.SetValue(target, Convert(v, pi.PropertyType, root)); return true; }
			}
			return false;
		}

		internal static object Convert(JsonElement v, Type t, GameObject root)
		{
			if (Nullable.GetUnderlyingType(t) is Type under) t = under;
			if (v.ValueKind == JsonValueKind.Null) return t.IsValueType ? Activator.CreateInstance(t) : null;
			if (t == typeof(string)) return v.ValueKind == JsonValueKind.String ? v.GetString() : v.GetRawText();
			if (t == typeof(bool)) return v.ValueKind == JsonValueKind.Number ? v.GetDouble() != 0 : v.GetBoolean();
			if (t.IsEnum) return v.ValueKind == JsonValueKind.Number ? Enum.ToObject(t, v.GetInt64()) : Enum.Parse(t, v.GetString(), true);
			if (t.IsPrimitive || t == typeof(decimal))
				return v.ValueKind == JsonValueKind.String ? System.Convert.ChangeType(v.GetString(), t, CultureInfo.InvariantCulture)
					: System.Convert.ChangeType(v.GetDouble(), t, CultureInfo.InvariantCulture);
			if (t == typeof(object))
				return v.ValueKind == JsonValueKind.String ? v.GetString() : v.ValueKind == JsonValueKind.Number ? v.GetDouble() : v.ValueKind == JsonValueKind.True ? true : v.ValueKind == JsonValueKind.False ? false : (object)v.GetRawText();
			if (t.IsArray)
			{
				Type et = t.GetElementType();
				var items = new List<object>();
				foreach (JsonElement x in v.EnumerateArray()) items.Add(Convert(x, et, root));
				Array arr = Array.CreateInstance(et, items.Count);
				for (int i = 0; i < items.Count; i++) arr.SetValue(items[i], i);
				return arr;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(t);
				foreach (JsonElement x in v.EnumerateArray()) list.Add(Convert(x, t.GetGenericArguments()[0], root));
				return list;
			}
			if (typeof(Object).IsAssignableFrom(t)) return ObjectValue(v, t, root);
			if (t == typeof(Quaternion) && v.ValueKind == JsonValueKind.Array && v.GetArrayLength() == 3)
				return Quaternion.Euler((Vector3)Convert(v, typeof(Vector3), root));
			if (v.ValueKind == JsonValueKind.Array && t.IsValueType)
			{
				int n = v.GetArrayLength();
				foreach (ConstructorInfo ci in t.GetConstructors())
				{
					ParameterInfo[] ps = ci.GetParameters();
					if (ps.Length != n || !Array.TrueForAll(ps, q => q.ParameterType.IsPrimitive)) continue;
					var args = new object[n];
					int i = 0;
					foreach (JsonElement x in v.EnumerateArray()) { args[i] = Convert(x, ps[i].ParameterType, root); i++; }
					return ci.Invoke(args);
				}
				throw new FormatException("no constructor of " + t.Name + " takes " + n + " numbers");
			}
			if (v.ValueKind == JsonValueKind.Object)
			{
				Type made = Str(v, "type") is string tn ? (EngineHost.FindType(tn) ?? FindPlain(tn) ?? t) : t;
				object o = made.IsValueType ? Activator.CreateInstance(made) : Activator.CreateInstance(made, true);
				SetMembers(o, v, root);
				return o;
			}
			throw new FormatException("cannot read " + v.GetRawText() + " as " + t.Name);
		}

		static Type FindPlain(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name, false);
				if (t != null) return t;
			}
			return null;
		}

		static Object ObjectValue(JsonElement v, Type t, GameObject root)
		{
			if (v.ValueKind != JsonValueKind.Object) throw new FormatException("a reference must be {\"ref\"...} or {\"asset\"...}: " + v.GetRawText());
			if (Str(v, "asset") is string path)
			{
				Object a = Resources.Load(path, t);
				if (a == null) Debug.LogWarning("Prefab: no resource " + path + " of type " + t.Name);
				return a;
			}
			if (Str(v, "ref") is string rp)
			{
				if (root == null) throw new FormatException("a reference outside a prefab: " + rp);
				Transform tr = rp == "." || rp == "" ? root.transform : root.transform.Find(rp);
				if (tr == null) { Debug.LogWarning("Prefab " + root.name + ": no child " + rp); return null; }
				if (Str(v, "component") is string cn) return tr.gameObject.GetComponent(cn);
				if (t == typeof(GameObject) || t == typeof(Object)) return tr.gameObject;
				return tr.gameObject.GetComponent(t);
			}
			Type made = Str(v, "type") is string tn ? EngineHost.FindType(tn) ?? t : t;
			if (typeof(Component).IsAssignableFrom(made) || made == typeof(GameObject) || made.IsAbstract)
				throw new FormatException("cannot make a " + made.Name + " in place: " + v.GetRawText());
			var o = (Object)Activator.CreateInstance(made, true);
			SetMembers(o, v, root);
			o.AfterLoad();
			return o;
		}
	}
}
