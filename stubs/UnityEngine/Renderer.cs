// Stand-in for UnityEngine's Renderer, MeshRenderer, SkinnedMeshRenderer, MeshFilter and TextMesh: an enabled flag,
// the materials (reading `material(s)` gives this renderer its own copies, as Unity does), the mesh and the text; nothing is drawn.
namespace UnityEngine
{
	public class Renderer : Component
	{
		bool on = true;
		Material[] mats = new Material[0];
		bool ownMats;	// `material`/`materials` already copied for this renderer, or set through them

		public bool enabled { get { return on; } set { on = value; } }
		internal override bool IsEnabledForEngine { get { return on; } }
		// Nothing draws, so "visible" is: enabled on an active object.
		public bool isVisible { get { return on && gameObject != null && gameObject.activeInHierarchy; } }

		public Material material
		{
			get { Own(); return mats.Length > 0 ? mats[0] : null; }
			set { mats = mats.Length == 0 ? new Material[1] : (Material[])mats.Clone(); mats[0] = value; ownMats = true; }
		}
		public Material[] materials
		{
			get { Own(); return (Material[])mats.Clone(); }
			set { mats = value == null ? new Material[0] : (Material[])value.Clone(); ownMats = true; }
		}

		void Own()
		{
			if (ownMats) return;
			ownMats = true;
			mats = (Material[])mats.Clone();
			for (int i = 0; i < mats.Length; i++)
				if (mats[i] != null) { var m = new Material(mats[i]); m.name = mats[i].name + " (Instance)"; mats[i] = m; }
		}

		// A copy made by Instantiate shares the original's materials until it reads `material`.
		internal override void AfterClone(Object original) { ownMats = false; }
	}

	public class MeshRenderer : Renderer { }

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class MeshFilter : Component
	{
		Mesh shared;
		bool own;

		public Mesh sharedMesh { get { return shared; } set { shared = value; own = false; } }
		// Reading `mesh` gives this filter its own copy of the shared mesh, as Unity does.
		public Mesh mesh
		{
			get
			{
				if (!own && shared != null) { var m = new Mesh { bounds = shared.bounds }; m.name = shared.name + " Instance"; shared = m; }
				own = true;
				return shared;
			}
			set { shared = value; own = true; }
		}
		internal override void AfterClone(Object original) { own = false; }
	}

	public class TextMesh : Component
	{
		public string text;
	}
}
