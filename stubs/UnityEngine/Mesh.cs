// Stand-in for UnityEngine's Mesh and CombineInstance. Meshes are art, so a mesh is only its box (a unit box unless
// given); CombineMeshes makes the box holding the others' boxes moved by their matrices.
namespace UnityEngine
{
	public class Mesh : Object
	{
		public Mesh() { name = ""; }
		public Bounds bounds { get; set; } = new Bounds(Vector3.zero, Vector3.one);

		public void CombineMeshes(CombineInstance[] combine)
		{
			bool any = false;
			var b = new Bounds();
			foreach (CombineInstance ci in combine)
			{
				if (ci.mesh == null) continue;
				Vector3 lo = ci.mesh.bounds.min, hi = ci.mesh.bounds.max;
				for (int i = 0; i < 8; i++)
				{
					Vector3 p = ci.transform.MultiplyPoint3x4(new Vector3((i & 1) == 0 ? lo.x : hi.x, (i & 2) == 0 ? lo.y : hi.y, (i & 4) == 0 ? lo.z : hi.z));
					if (any) b.Encapsulate(p); else b = new Bounds(p, Vector3.zero);
					any = true;
				}
			}
			bounds = b;
		}
	}

	public struct CombineInstance
	{
		public Mesh mesh { get; set; }
		public Matrix4x4 transform { get; set; }
	}
}
