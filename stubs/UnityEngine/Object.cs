// Stand-in for UnityEngine's Object: name, Unity's null rule (a destroyed object equals null and is
// false as a bool), deferred Destroy, DestroyImmediate, Instantiate (copies the object tree), DontDestroyOnLoad, FindObjectOfType(s).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int nextId;
		readonly int instanceId = ++nextId;
		string objName;
		internal bool IsDestroyed;

		public virtual string name { get { return objName; } set { objName = value; } }

		public int GetInstanceID() { return instanceId; }
		public override string ToString() { return (name ?? "") + " (" + GetType().Name + ")"; }
		public override bool Equals(object o) { return o is Object ob ? this == ob : o == null && IsDestroyed; }
		public override int GetHashCode() { return instanceId; }

		static bool IsNull(Object o) { return (object)o == null || o.IsDestroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }

		// Called on a copy made by Instantiate after its fields were copied from the original: engine
		// components override it to give the copy its own inner state (lists, dictionaries...).
		internal virtual void AfterClone(Object original) { }
		// Called on an asset after Resources set its fields from a prefab or placeholder file.
		internal virtual void AfterLoad() { }
		// Called when the object is destroyed, after OnDestroy.
		internal virtual void OnEngineDestroy() { }
		internal Object CloneAsset() { var c = (Object)MemberwiseClone(); c.IsDestroyed = false; return c; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (!IsNull(obj)) EngineHost.ScheduleDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { if (!IsNull(obj)) EngineHost.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.dontDestroy = true;
		}

		public static Object Instantiate(Object original) { return Cloner.Instantiate(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Cloner.Instantiate(original, position, rotation); }

		public static Object FindObjectOfType(Type type)
		{
			foreach (Object o in EngineHost.FindObjects(type)) return o;
			return null;
		}
		public static Object[] FindObjectsOfType(Type type) { return new List<Object>(EngineHost.FindObjects(type)).ToArray(); }
	}
}
