// Stand-in for UnityEngine's Camera and Light: their settings kept; WorldToScreenPoint done with a plain perspective
// (or orthographic) projection over Screen's size (or the target texture's); nothing is drawn.
namespace UnityEngine
{
	public class Camera : Behaviour
	{
		public float fieldOfView = 60f;
		public bool orthographic;
		public float orthographicSize = 5f;
		public Rect rect = new Rect(0f, 0f, 1f, 1f);
		public RenderTexture targetTexture;
		public float[] layerCullDistances = new float[32];

		// The first enabled camera tagged MainCamera on an active object.
		public static Camera main
		{
			get
			{
				foreach (Camera c in EngineHost.FindObjects<Camera>())
					if (c.enabled && c.CompareTag("MainCamera")) return c;
				return null;
			}
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 l = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			float w = targetTexture != null ? targetTexture.width : Screen.width, h = targetTexture != null ? targetTexture.height : Screen.height;
			float pw = rect.width * w, ph = rect.height * h;
			float hh = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad), hw = ph > 0f ? hh * pw / ph : hh;
			float d = orthographic || l.z == 0f ? 1f : l.z;
			return new Vector3(rect.x * w + (0.5f + 0.5f * l.x / (d * hw)) * pw, rect.y * h + (0.5f + 0.5f * l.y / (d * hh)) * ph, l.z);
		}
	}

	public class Light : Behaviour
	{
		public Color color = Color.white;
		public float intensity = 1f;
	}
}
