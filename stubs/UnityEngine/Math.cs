// Stand-in for the Unity engine (not Unity's code): the value types that UV Paint's scripts use,
// with Unity's left-handed conventions. Part of a host that renders nothing.
using System;

namespace UnityEngine
{
	public struct Vector3
	{
		public float x, y, z;

		public Vector3 (float x, float y, float z)
		{
			this.x = x; this.y = y; this.z = z;
		}

		public static Vector3 zero => new Vector3 (0, 0, 0);
		public static Vector3 one => new Vector3 (1, 1, 1);
		public static Vector3 right => new Vector3 (1, 0, 0);
		public static Vector3 up => new Vector3 (0, 1, 0);
		public static Vector3 forward => new Vector3 (0, 0, 1);

		public float magnitude => MathF.Sqrt (Dot (this, this));
		/// <summary>
		/// A zero vector gives NaN components here, where Unity returns the zero vector for any
		/// magnitude below a small epsilon.
		/// </summary>
		public Vector3 normalized => this * (1 / magnitude);

		public static float Dot (Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross (Vector3 a, Vector3 b) => new Vector3 (a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Scale (Vector3 a, Vector3 b) => new Vector3 (a.x * b.x, a.y * b.y, a.z * b.z);
		public static Vector3 Min (Vector3 a, Vector3 b) => new Vector3 (MathF.Min (a.x, b.x), MathF.Min (a.y, b.y), MathF.Min (a.z, b.z));
		public static Vector3 Max (Vector3 a, Vector3 b) => new Vector3 (MathF.Max (a.x, b.x), MathF.Max (a.y, b.y), MathF.Max (a.z, b.z));

		public static Vector3 operator + (Vector3 a, Vector3 b) => new Vector3 (a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator - (Vector3 a, Vector3 b) => new Vector3 (a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator - (Vector3 a) => new Vector3 (-a.x, -a.y, -a.z);
		public static Vector3 operator * (Vector3 a, float d) => new Vector3 (a.x * d, a.y * d, a.z * d);
	}

	public struct Vector4
	{
		public float x, y, z, w;

		public Vector4 (float x, float y, float z, float w)
		{
			this.x = x; this.y = y; this.z = z; this.w = w;
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color (float r, float g, float b, float a = 1)
		{
			this.r = r; this.g = g; this.b = b; this.a = a;
		}

		public static Color white => new Color (1, 1, 1, 1);
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect (float x, float y, float width, float height)
		{
			this.x = x; this.y = y; this.width = width; this.height = height;
		}
	}

	public struct Quaternion
	{
		public float x, y, z, w;

		public Quaternion (float x, float y, float z, float w)
		{
			this.x = x; this.y = y; this.z = z; this.w = w;
		}

		public static Quaternion identity => new Quaternion (0, 0, 0, 1);

		public static Quaternion operator * (Quaternion a, Quaternion b) => new Quaternion (
			a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
			a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
			a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

		public static Vector3 operator * (Quaternion q, Vector3 v)
		{
			Vector3 u = new Vector3 (q.x, q.y, q.z);
			Vector3 t = Vector3.Cross (u, v) * 2;
			return v + t * q.w + Vector3.Cross (u, t);
		}

		public static Quaternion Inverse (Quaternion q) => new Quaternion (-q.x, -q.y, -q.z, q.w);

		public static Quaternion AngleAxis (float angle, Vector3 axis)
		{
			float half = angle * MathF.PI / 360;
			Vector3 a = axis.normalized * MathF.Sin (half);
			return new Quaternion (a.x, a.y, a.z, MathF.Cos (half));
		}

		// Unity's order: around z, then x, then y.
		public static Quaternion Euler (Vector3 e) => AngleAxis (e.y, Vector3.up) * AngleAxis (e.x, Vector3.right) * AngleAxis (e.z, Vector3.forward);

		public static Quaternion LookRotation (Vector3 forward)
		{
			Vector3 z = forward.normalized;
			Vector3 x = Vector3.Cross (Vector3.up, z);
			x = x.magnitude < 1e-6f ? Vector3.right : x.normalized;
			Vector3 y = Vector3.Cross (z, x);
			float t = x.x + y.y + z.z;
			if (t > 0)
			{
				float s = MathF.Sqrt (t + 1) * 2;
				return new Quaternion ((y.z - z.y) / s, (z.x - x.z) / s, (x.y - y.x) / s, s / 4);
			}
			if (x.x > y.y && x.x > z.z)
			{
				float s = MathF.Sqrt (1 + x.x - y.y - z.z) * 2;
				return new Quaternion (s / 4, (y.x + x.y) / s, (z.x + x.z) / s, (y.z - z.y) / s);
			}
			if (y.y > z.z)
			{
				float s = MathF.Sqrt (1 + y.y - x.x - z.z) * 2;
				return new Quaternion ((y.x + x.y) / s, s / 4, (z.y + y.z) / s, (z.x - x.z) / s);
			}
			float r = MathF.Sqrt (1 + z.z - x.x - y.y) * 2;
			return new Quaternion ((z.x + x.z) / r, (z.y + y.z) / r, r / 4, (x.y - y.x) / r);
		}
	}

	public struct Matrix4x4
	{
		/// <summary>
		/// The default struct has a null array, so indexing it throws, while Unity's default is the
		/// zero matrix; copies also share one array, so setting an element of a copy changes the
		/// original too, unlike Unity's sixteen float fields.
		/// </summary>
		private float[] m;

		public static Matrix4x4 identity
		{
			get
			{
				Matrix4x4 r = new Matrix4x4 { m = new float[16] };
				r.m[0] = r.m[5] = r.m[10] = r.m[15] = 1;
				return r;
			}
		}

		public float this [int row, int column]
		{
			get => m[row * 4 + column];
			set => m[row * 4 + column] = value;
		}

		public static Matrix4x4 operator * (Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4 { m = new float[16] };
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
					for (int k = 0; k < 4; k++)
						r[i, j] += a[i, k] * b[k, j];
			return r;
		}
	}

	public struct Plane
	{
		public Vector3 normal;
		public float distance;

		public Plane (Vector3 inNormal, float d)
		{
			// The normal is kept as given, where Unity's constructor normalizes it, so
			// GetDistanceToPoint here scales with the normal's length.
			normal = inNormal; distance = d;
		}

		public float GetDistanceToPoint (Vector3 point) => Vector3.Dot (normal, point) + distance;
	}

	public struct Bounds
	{
		public Vector3 center, extents;

		public Bounds (Vector3 center, Vector3 size)
		{
			this.center = center; extents = size * .5f;
		}

		public Vector3 min => center - extents;
		public Vector3 max => center + extents;

		public void Encapsulate (Vector3 point)
		{
			Vector3 lo = Vector3.Min (min, point), hi = Vector3.Max (max, point);
			center = (lo + hi) * .5f; extents = (hi - lo) * .5f;
		}
	}
}
