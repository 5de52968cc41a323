// Stand-in for the Unity engine (not Unity's code): renderers, materials, shaders, textures, the
// camera and the projector keep what the scripts give them, and the camera's matrices and frustum
// are real math; but nothing is drawn, so a render texture or a read back texture holds no pixels.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BigGustave;

namespace UnityEngine
{
	public enum TextureFormat
	{
		ARGB32
	}

	public enum RenderTextureFormat
	{
		Default, Depth
	}

	public enum TextureWrapMode
	{
		Repeat
	}

	public enum CameraClearFlags
	{
		Color
	}

	public class Renderer : Component
	{
		private Material[] shared = new Material[0];
		private bool instanced;
		internal Bounds mesh;

		public Material[] sharedMaterials
		{
			get => shared;
			set
			{
				shared = value;
				instanced = false;
			}
		}

		// As in Unity, the first read gives the renderer its own copies of its materials.
		public Material[] materials
		{
			get
			{
				if (!instanced)
					shared = shared.Select (m => new Material (m)).ToArray ();
				instanced = true;
				return shared;
			}
		}

		public Material material
		{
			get => materials[0];
			set
			{
				shared = new[] { value };
				instanced = true;
			}
		}

		// The world box of its mesh under its transform.
		public Bounds bounds
		{
			get
			{
				Bounds b = new Bounds (transform.TransformPoint (mesh.min), Vector3.zero);
				for (int i = 1; i < 8; i++)
					b.Encapsulate (transform.TransformPoint (mesh.center + Vector3.Scale (mesh.extents, new Vector3 ((i & 1) * 2 - 1, (i & 2) - 1, (i & 4) / 2 - 1))));
				return b;
			}
		}
	}

	public class Shader : Object
	{
		internal readonly string[] properties;

		internal Shader (string name, string[] properties)
		{
			this.name = name;
			this.properties = properties;
		}

		// There is no renderer to hand globals to.
		public static void SetGlobalTexture (string name, Texture value)
		{
		}

		public static void SetGlobalMatrix (string name, Matrix4x4 value)
		{
		}
	}

	public class Material : Object
	{
		internal static readonly Material defaultMaterial = new Material (new Shader ("Standard", new[] { "_Color", "_MainTex" })) { name = "Default-Material" };
		private readonly Dictionary<string, object> values = new Dictionary<string, object> ();

		public Shader shader;

		public Material (Shader shader)
		{
			this.shader = shader;
		}

		public Material (Material source)
		{
			name = source.name;
			shader = source.shader;
			values = new Dictionary<string, object> (source.values);
		}

		public Color color
		{
			get => (Color)(values.GetValueOrDefault ("_Color") ?? Color.white);
			set => values["_Color"] = value;
		}

		public Texture mainTexture
		{
			get => GetTexture ("_MainTex");
			set => SetTexture ("_MainTex", value);
		}

		public bool HasProperty (string name) => shader.properties.Contains (name);

		public Texture GetTexture (string name) => values.GetValueOrDefault (name) as Texture;

		public void SetTexture (string name, Texture value) => values[name] = value;

		public void SetFloat (string name, float value) => values[name] = value;

		public void SetVector (string name, Vector4 value) => values[name] = value;
	}

	public class Texture : Object
	{
		public int width { get; protected set; }
		public int height { get; protected set; }
		public TextureWrapMode wrapMode;
	}

	public class Texture2D : Texture
	{
		public Texture2D (int width, int height)
		{
			this.width = width;
			this.height = height;
		}

		public Texture2D (int width, int height, TextureFormat textureFormat, bool mipChain) : this (width, height)
		{
		}

		// Nothing was drawn, so there are no pixels to read back or to upload.
		public void ReadPixels (Rect source, int destX, int destY)
		{
		}

		public void Apply ()
		{
		}

		public byte[] EncodeToPNG ()
		{
			MemoryStream stream = new MemoryStream ();
			PngBuilder.Create (width, height, true).Save (stream);
			return stream.ToArray ();
		}
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture active;

		public RenderTexture (int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Camera : Behaviour
	{
		public float aspect = 1, orthographicSize = 5, nearClipPlane = .3f, farClipPlane = 1000;
		public bool orthographic;
		public CameraClearFlags clearFlags;
		public int cullingMask = -1;
		public RenderTexture targetTexture;

		// Orthographic, the only projection that UV Paint's camera uses.
		public Matrix4x4 projectionMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.identity;
				m[0, 0] = 1 / (orthographicSize * aspect);
				m[1, 1] = 1 / orthographicSize;
				m[2, 2] = -2 / (farClipPlane - nearClipPlane);
				m[2, 3] = -(farClipPlane + nearClipPlane) / (farClipPlane - nearClipPlane);
				return m;
			}
		}

		// Camera space looks down -z, as in Unity.
		public Matrix4x4 worldToCameraMatrix
		{
			get
			{
				Matrix4x4 m = Matrix4x4.identity;
				Quaternion q = transform.rotation;
				Vector3[] axes = { q * Vector3.right, q * Vector3.up, -(q * Vector3.forward) };
				for (int i = 0; i < 3; i++)
				{
					m[i, 0] = axes[i].x;
					m[i, 1] = axes[i].y;
					m[i, 2] = axes[i].z;
					m[i, 3] = -Vector3.Dot (axes[i], transform.position);
				}
				return m;
			}
		}

		// The stand-in has no renderer: nothing is drawn into the target texture.
		public void Render ()
		{
		}
	}

	public class Projector : Behaviour
	{
		public bool orthographic;
		public float orthographicSize = 10, farClipPlane = 100;
		public int ignoreLayers;
		public Material material;
	}

	public static class GeometryUtility
	{
		// Left, right, bottom, top, near and far, normals pointing inwards.
		public static Plane[] CalculateFrustumPlanes (Camera camera)
		{
			Matrix4x4 m = camera.projectionMatrix * camera.worldToCameraMatrix;
			Plane[] planes = new Plane[6];
			for (int i = 0; i < 6; i++)
			{
				int row = i / 2, sign = i % 2 == 0 ? 1 : -1;
				Vector3 normal = new Vector3 (m[3, 0] + sign * m[row, 0], m[3, 1] + sign * m[row, 1], m[3, 2] + sign * m[row, 2]);
				planes[i] = new Plane (normal.normalized, (m[3, 3] + sign * m[row, 3]) / normal.magnitude);
			}
			return planes;
		}

		public static bool TestPlanesAABB (Plane[] planes, Bounds bounds) => planes.All (p => p.GetDistanceToPoint (bounds.center + Vector3.Scale (bounds.extents, new Vector3 (MathF.Sign (p.normal.x), MathF.Sign (p.normal.y), MathF.Sign (p.normal.z)))) >= 0);
	}

	public static class Debug
	{
		public static void LogError (object message) => Console.Error.WriteLine (message);
	}

	public static class Time
	{
		// There is no frame loop: the scene stays at its first frame.
		public static int frameCount => 1;
	}
}
