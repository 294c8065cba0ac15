// Stand-in for UnityEngine's GameObject: name, tag, layer, active state (own and in the hierarchy),
// its components (add, look up, by type or name), Find by name or tag among active scene objects, and messages.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfFlag = true;
		internal bool isAsset;	// a prefab loaded by Resources: never in the scene, never gets lifecycle calls
		internal bool dontDestroy;
		Transform tr;
		string goTag = "Untagged";
		public int layer;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, true) { }
		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool inScene)
		{
			this.name = name;
			tr = new Transform();
			tr.go = this;
			components.Add(tr);
			if (inScene) EngineHost.Register(this); else isAsset = true;
		}

		public Transform transform { get { return tr; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted here, and null becomes "Untagged"; Unity throws when the tag is
		/// not defined in the project's tag list.
		/// </summary>
		public string tag { get { return goTag; } set { goTag = value ?? "Untagged"; } }
		/// <summary>
		/// This is a plain string comparison, so an undefined tag simply gives false; Unity logs an
		/// error for a tag that is not defined.
		/// </summary>
		public bool CompareTag(string t) { return goTag == t; }

		public bool activeSelf { get { return activeSelfFlag; } }
		public bool activeInHierarchy
		{
			get { for (Transform t = tr; t != null; t = t.parentT) if (!t.go.activeSelfFlag) return false; return true; }
		}
		public bool active { get { return activeInHierarchy; } set { SetActive(value); } }
		public void SetActive(bool value)
		{
			if (activeSelfFlag == value) return;
			activeSelfFlag = value;
			EngineHost.Refresh(this, true);
		}
		public void SetActiveRecursively(bool state)
		{
			SetFlags(tr, state);
			EngineHost.Refresh(this, true);
		}
		static void SetFlags(Transform t, bool state)
		{
			t.go.activeSelfFlag = state;
			foreach (Transform c in t.children) SetFlags(c, state);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Collider collider { get { return GetComponent<Collider>(); } }
		public AudioSource audio { get { return GetComponent<AudioSource>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public Light light { get { return GetComponent<Light>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }
		public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(string className)
		{
			Type t = EngineHost.FindType(className);
			if (t == null) { Debug.LogError("AddComponent: no component type named " + className); return null; }
			return AddComponent(t);
		}
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return tr;
			var c = (Component)Activator.CreateInstance(type, true);
			AttachNew(c);
			return c;
		}
		internal void AttachNew(Component c)
		{
			c.go = this;
			components.Add(c);
			EngineHost.Refresh(this, false);
		}

		public T GetComponent<T>() where T : Component { return (T)GetComponent(typeof(T)); }
		public Component GetComponent(Type type)
		{
			foreach (Component c in components) if (!c.IsDestroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public Component GetComponent(string type)
		{
			foreach (Component c in components)
				if (!c.IsDestroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}
		public T[] GetComponents<T>() where T : Component { return Convert<T>(GetComponents(typeof(T))); }
		public Component[] GetComponents(Type type)
		{
			var r = new List<Component>();
			foreach (Component c in components) if (!c.IsDestroyed && type.IsInstanceOfType(c)) r.Add(c);
			return r.ToArray();
		}
		public T GetComponentInChildren<T>() where T : Component { return (T)GetComponentInChildren(typeof(T)); }
		public Component GetComponentInChildren(Type type)
		{
			Component[] all = Collect(type, false, true);
			return all.Length > 0 ? all[0] : null;
		}
		public T[] GetComponentsInChildren<T>() where T : Component { return Convert<T>(Collect(typeof(T), false, false)); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) where T : Component { return Convert<T>(Collect(typeof(T), includeInactive, false)); }
		public Component[] GetComponentsInChildren(Type type) { return Collect(type, false, false); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return Collect(type, includeInactive, false); }
		public T GetComponentInParent<T>() where T : Component
		{
			for (Transform t = tr; t != null; t = t.parentT)
				if (t.go.activeInHierarchy && t.go.GetComponent<T>() is T c) return c;
			return null;
		}

		Component[] Collect(Type type, bool includeInactive, bool first)
		{
			var r = new List<Component>();
			Walk(tr, type, includeInactive, first, r);
			return r.ToArray();
		}
		static void Walk(Transform t, Type type, bool includeInactive, bool first, List<Component> r)
		{
			if (!includeInactive && !t.go.activeInHierarchy) return;
			foreach (Component c in t.go.components)
				if (!c.IsDestroyed && type.IsInstanceOfType(c)) { r.Add(c); if (first) return; }
			foreach (Transform ch in t.children.ToArray())
			{
				Walk(ch, type, includeInactive, first, r);
				if (first && r.Count > 0) return;
			}
		}
		static T[] Convert<T>(Component[] a) { var r = new T[a.Length]; for (int i = 0; i < a.Length; i++) r[i] = (T)(object)a[i]; return r; }

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool got = activeInHierarchy && Messages.Send(this, methodName, value);
			Messages.CheckReceiver(got, this, methodName, options);
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, object value) { BroadcastMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object value, SendMessageOptions options)
		{
			bool got = false;
			foreach (Component c in GetComponentsInChildren(typeof(Transform)))
				got |= Messages.Send(c.go, methodName, value);
			Messages.CheckReceiver(got, this, methodName, options);
		}
		public void SendMessageUpwards(string methodName) { SendMessageUpwards(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, object value) { SendMessageUpwards(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessageUpwards(string methodName, SendMessageOptions options) { SendMessageUpwards(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value, SendMessageOptions options)
		{
			bool got = false;
			if (activeInHierarchy)
				for (Transform t = tr; t != null; t = t.parentT) got |= Messages.Send(t.go, methodName, value);
			Messages.CheckReceiver(got, this, methodName, options);
		}

		public static GameObject Find(string name) { return EngineHost.FindActive(name); }
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		/// <summary>
		/// A tag nobody uses gives null here, and FindGameObjectsWithTag gives an empty array;
		/// Unity throws for a tag not defined in the project.
		/// </summary>
		public static GameObject FindGameObjectWithTag(string tag)
		{
			foreach (GameObject g in EngineHost.LiveObjects()) if (g.goTag == tag && g.activeInHierarchy) return g;
			return null;
		}
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			var r = new List<GameObject>();
			foreach (GameObject g in EngineHost.LiveObjects()) if (g.goTag == tag && g.activeInHierarchy) r.Add(g);
			return r.ToArray();
		}
	}
}
