// Stand-in for UnityEngine's Material, Shader, Texture, Texture2D, RenderTexture and Graphics: a material's colour,
// textures and texture offsets/scales, and the shaders' global values, kept in memory; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
		Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
		Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

		public Shader shader;
		/// <summary>
		/// A plain field in this stub; in Unity, color reads and writes the shader's "_Color"
		/// property.
		/// </summary>
		public Color color = Color.white;

		public Material() { name = ""; }
		public Material(Shader shader) : this() { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			color = source.color;
			textures = new Dictionary<string, Texture>(source.textures);
			offsets = new Dictionary<string, Vector2>(source.offsets);
			scales = new Dictionary<string, Vector2>(source.scales);
		}

		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return offsets.TryGetValue("_MainTex", out Vector2 v) ? v : Vector2.zero; } set { SetTextureOffset("_MainTex", value); } }

		public Texture GetTexture(string propertyName) { return textures.TryGetValue(propertyName, out Texture t) ? t : null; }
		public void SetTexture(string propertyName, Texture texture) { textures[propertyName] = texture; }
		public void SetTextureOffset(string propertyName, Vector2 offset) { offsets[propertyName] = offset; }
		public void SetTextureScale(string propertyName, Vector2 scale) { scales[propertyName] = scale; }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
		internal static readonly Dictionary<string, object> globals = new Dictionary<string, object>();

		// No shader files here: Find answers one Shader per name asked.
		public static Shader Find(string name)
		{
			if (name == null) return null;
			// Unity's Shader.Find gives null for a name with no shader; here every name other than
			// null gets a Shader, created on first request and cached.
			if (!found.TryGetValue(name, out Shader s)) { s = new Shader(); s.name = name; found[name] = s; }
			return s;
		}
		public static void SetGlobalFloat(string propertyName, float value) { globals[propertyName] = value; }
		public static void SetGlobalVector(string propertyName, Vector4 vec) { globals[propertyName] = vec; }
		internal static void ResetAll() { found.Clear(); globals.Clear(); }
	}

	public class Texture : Object
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public class Texture2D : Texture
	{
		Texture2D() : this(1, 1) { }	// a blank placeholder made by Resources
		public Texture2D(int width, int height) { name = ""; this.width = width; this.height = height; }

		// A texture made from downloaded bytes: sized from a PNG or JPEG header (Unity's 8x8 "?" texture otherwise).
		internal static Texture2D FromBytes(byte[] d, string name)
		{
			var t = new Texture2D(8, 8);
			t.name = name ?? "";
			if (d != null && d.Length >= 24 && d[0] == 0x89 && d[1] == 'P' && d[2] == 'N' && d[3] == 'G')
			{
				t.width = d[16] << 24 | d[17] << 16 | d[18] << 8 | d[19];
				t.height = d[20] << 24 | d[21] << 16 | d[22] << 8 | d[23];
			}
			else if (d != null && d.Length >= 4 && d[0] == 0xFF && d[1] == 0xD8)
				for (int i = 2; i + 9 < d.Length;)
				{
					if (d[i] != 0xFF) { i++; continue; }
					byte mk = d[i + 1];
					if (mk >= 0xC0 && mk <= 0xCF && mk != 0xC4 && mk != 0xC8 && mk != 0xCC)
					{
						t.height = d[i + 5] << 8 | d[i + 6];
						t.width = d[i + 7] << 8 | d[i + 8];
						break;
					}
					i += 2 + (d[i + 2] << 8 | d[i + 3]);
				}
			return t;
		}
	}

	public class RenderTexture : Texture
	{
		RenderTexture() : this(256, 256, 24) { }
		public RenderTexture(int width, int height, int depth) { name = ""; this.width = width; this.height = height; this.depth = depth; }
		public int depth { get; set; }
	}

	public static class Graphics
	{
		internal static int blits;	// nothing is drawn: a blit only counts
		/// <summary>
		/// Unity copies source into dest through the material; here dest is left untouched.
		/// </summary>
		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) { blits++; }
	}
}
