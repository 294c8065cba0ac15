// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider, Rigidbody, Collision,
// ContactPoint and Physics. No physics engine: at each fixed step the axis-aligned boxes of the enabled colliders of
// active objects are tested for overlap; a pair counts when at least one side has a Rigidbody (on its object or a
// parent; kinematic or not). New pairs get OnTriggerEnter (if either is a trigger) or OnCollisionEnter, lasting ones
// Stay, separated ones Exit, sent to both objects. A pair that vanishes (disabled, deactivated, destroyed) gets no
// Exit, as in Unity 4. Rigidbodies keep their velocity (AddForce changes it) but nothing moves on its own.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Collider : Component
	{
		bool on = true;
		public bool enabled { get { return on; } set { on = value; } }
		internal override bool IsEnabledForEngine { get { return on; } }
		public bool isTrigger;

		internal Bounds bounds { get { return Physics.WorldBox(transform, LocalBox()); } }
		internal Rigidbody attachedRigidbody
		{
			get
			{
				for (Transform t = transform; t != null; t = t.parent) { Rigidbody r = t.GetComponent<Rigidbody>(); if (r != null) return r; }
				return null;
			}
		}
		internal virtual Bounds LocalBox() { return new Bounds(Vector3.zero, Vector3.one); }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size = Vector3.one;
		internal override Bounds LocalBox() { return new Bounds(center, size); }
	}

	public class SphereCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		internal override Bounds LocalBox() { return new Bounds(center, Vector3.one * (2f * radius)); }
	}

	public class CapsuleCollider : Collider
	{
		public Vector3 center;
		public float radius = 0.5f;
		public float height = 2f;
		public int direction = 1;	// 0 x, 1 y, 2 z
		internal override Bounds LocalBox()
		{
			float d = 2f * radius, l = Mathf.Max(height, d);
			return new Bounds(center, new Vector3(direction == 0 ? l : d, direction == 1 ? l : d, direction == 2 ? l : d));
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh;
		public bool convex;
		internal override Bounds LocalBox() { return sharedMesh != null ? sharedMesh.bounds : base.LocalBox(); }
	}

	public class Rigidbody : Component
	{
		public Vector3 velocity;
		public bool useGravity = true;
		public bool isKinematic;

		// A force over one fixed step changes the velocity of a unit mass (a kinematic body ignores it).
		public void AddForce(Vector3 force) { if (!isKinematic) velocity += force * Time.fixedDeltaTime; }
		public void AddForce(float x, float y, float z) { AddForce(new Vector3(x, y, z)); }
	}

	public struct ContactPoint
	{
		public Vector3 point { get; internal set; }
		public Vector3 normal { get; internal set; }
	}

	// What a collision message tells one side about the other.
	public class Collision
	{
		public Collider collider { get; internal set; }
		public Rigidbody rigidbody { get; internal set; }
		public Vector3 relativeVelocity { get; internal set; }
		public ContactPoint[] contacts { get; internal set; }
		public GameObject gameObject { get { return collider != null ? collider.gameObject : null; } }
		public Transform transform { get { return collider != null ? collider.transform : null; } }
	}

	public static class Physics
	{
		static readonly Dictionary<(Collider, Collider), bool> touching = new Dictionary<(Collider, Collider), bool>();	// value: a trigger pair

		// A ray against the collider boxes (triggers included, as Unity 4 does); a box holding the origin is not hit.
		public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance)
		{
			hitInfo = new RaycastHit();
			var ray = new Ray(origin, direction);
			bool found = false;
			foreach (Collider c in Live())
			{
				Bounds b = c.bounds;
				float d;
				if (b.Contains(origin) || !b.IntersectRay(ray, out d) || d > distance || found && d >= hitInfo.distance) continue;
				found = true;
				Vector3 p = ray.GetPoint(d);
				hitInfo = new RaycastHit { point = p, distance = d, normal = FaceNormal(b, p), collider = c };
			}
			return found;
		}

		internal static Bounds WorldBox(Transform t, Bounds local)
		{
			if (t == null) return local;
			Vector3 lo = local.min, hi = local.max, pos = t.position, scale = t.lossyScale;
			Quaternion rot = t.rotation;
			var b = new Bounds(pos + rot * Vector3.Scale(scale, lo), Vector3.zero);
			for (int i = 1; i < 8; i++)
				b.Encapsulate(pos + rot * Vector3.Scale(scale, new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z)));
			return b;
		}

		static Vector3 FaceNormal(Bounds b, Vector3 p)
		{
			Vector3 d = p - b.center, e = b.extents;
			float x = e.x > 0 ? Mathf.Abs(d.x) / e.x : 0f, y = e.y > 0 ? Mathf.Abs(d.y) / e.y : 0f, z = e.z > 0 ? Mathf.Abs(d.z) / e.z : 0f;
			if (x >= y && x >= z) return new Vector3(Mathf.Sign(d.x), 0f, 0f);
			return y >= z ? new Vector3(0f, Mathf.Sign(d.y), 0f) : new Vector3(0f, 0f, Mathf.Sign(d.z));
		}

		static bool Alive(Collider c) { return c != null && c.enabled && c.gameObject != null && c.gameObject.activeInHierarchy; }

		static List<Collider> Live()
		{
			var r = new List<Collider>();
			foreach (Collider c in EngineHost.FindObjects<Collider>()) if (c.enabled) r.Add(c);
			return r;
		}

		internal static void Reset() { touching.Clear(); }

		internal static void Step()
		{
			List<Collider> all = Live();
			var boxes = new Bounds[all.Count];
			var bodies = new Rigidbody[all.Count];
			for (int i = 0; i < all.Count; i++) { boxes[i] = all[i].bounds; bodies[i] = all[i].attachedRigidbody; }
			var now = new Dictionary<(Collider, Collider), bool>();
			for (int i = 0; i < all.Count; i++)
				for (int j = i + 1; j < all.Count; j++)
				{
					if (bodies[i] == null && bodies[j] == null || bodies[i] != null && bodies[i] == bodies[j]) continue;
					if (!boxes[i].Intersects(boxes[j])) continue;
					now[(all[i], all[j])] = all[i].isTrigger || all[j].isTrigger;
				}
			var gone = new List<(Collider, Collider)>();
			foreach (var kv in touching) if (!now.ContainsKey(kv.Key) && !now.ContainsKey((kv.Key.Item2, kv.Key.Item1))) gone.Add(kv.Key);
			foreach (var kv in now)
			{
				(Collider a, Collider b) = kv.Key;
				bool was = touching.TryGetValue((a, b), out bool wasTrigger) || touching.TryGetValue((b, a), out wasTrigger);
				if (was && wasTrigger != kv.Value) { Send(a, b, wasTrigger, "Exit"); was = false; }
				Send(a, b, kv.Value, was ? "Stay" : "Enter");
			}
			foreach (var p in gone) if (Alive(p.Item1) && Alive(p.Item2)) Send(p.Item1, p.Item2, touching[p], "Exit");
			touching.Clear();
			foreach (var kv in now) touching[kv.Key] = kv.Value;
		}

		static void Send(Collider a, Collider b, bool trigger, string phase)
		{
			if (trigger)
			{
				To(a, "OnTrigger" + phase, b);
				if (Alive(a) && Alive(b)) To(b, "OnTrigger" + phase, a);
			}
			else
			{
				To(a, "OnCollision" + phase, MakeCollision(a, b));
				if (Alive(a) && Alive(b)) To(b, "OnCollision" + phase, MakeCollision(b, a));
			}
		}

		// To the collider's object, and to its Rigidbody's object when that is another one.
		static void To(Collider self, string message, object arg)
		{
			if (self == null || self.gameObject == null || self.IsDestroyed) return;
			GameObject go = self.gameObject;
			go.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
			Rigidbody r = self.attachedRigidbody;
			if (r != null && r.gameObject != go && !r.IsDestroyed) r.gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}

		// For `self`: the other side, one contact at the middle of the overlap, its normal pointing from the other toward self.
		static Collision MakeCollision(Collider self, Collider other)
		{
			Bounds a = self.bounds, b = other.bounds;
			Vector3 lo = Vector3.Max(a.min, b.min), hi = Vector3.Min(a.max, b.max), pen = hi - lo, d = a.center - b.center;
			Vector3 n = pen.x <= pen.y && pen.x <= pen.z ? new Vector3(d.x < 0 ? -1f : 1f, 0f, 0f)
				: pen.y <= pen.z ? new Vector3(0f, d.y < 0 ? -1f : 1f, 0f) : new Vector3(0f, 0f, d.z < 0 ? -1f : 1f);
			Rigidbody ra = self.attachedRigidbody, rb = other.attachedRigidbody;
			Vector3 va = ra != null ? ra.velocity : Vector3.zero, vb = rb != null ? rb.velocity : Vector3.zero;
			return new Collision
			{
				collider = other,
				rigidbody = rb,
				relativeVelocity = va - vb,
				contacts = new[] { new ContactPoint { point = (lo + hi) * 0.5f, normal = n} }
			};
		}
	}
}
