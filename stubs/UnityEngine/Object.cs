// Stand-in for the Unity engine (not Unity's code): the scene of GameObjects, their components and
// transforms, as far as UV Paint's scripts and a host that builds a scene use them. Renders nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; } = "";
		private bool destroyed;

		// As in Unity, a destroyed object tests false.
		public static implicit operator bool (Object o) => o is not null && !o.destroyed;

		/// <summary>
		/// Unity waits until the end of the frame to destroy an object and takes a GameObject's
		/// children and components with it; this stub acts at once and removes only the object
		/// itself.
		/// </summary>
		public static void Destroy (Object obj)
		{
			if (obj is not null)
				obj.destroyed = true;
			if (obj is Component c)
				c.gameObject.components.Remove (c);
			else if (obj is GameObject g)
				GameObject.scene.Remove (g);
		}

		/// <summary>
		/// Unity keeps the target across scene loads; this stub does nothing, as it has no scene
		/// loading.
		/// </summary>
		public static void DontDestroyOnLoad (Object target)
		{
		}

		public static Object[] FindObjectsOfType (Type type)
		{
			Component[] found = GameObject.scene.Where (g => g.activeInHierarchy).SelectMany (g => g.components).Where (type.IsInstanceOfType).ToArray ();
			Array result = Array.CreateInstance (type, found.Length);
			Array.Copy (found, result, found.Length);
			return (Object[])result;
		}
	}

	public enum PrimitiveType
	{
		Cube, Quad
	}

	public class GameObject : Object
	{
		internal static readonly List<GameObject> scene = new List<GameObject> ();
		internal readonly List<Component> components = new List<Component> ();
		private bool active = true;

		public int layer;
		public Transform transform { get; }

		public GameObject (string name) : this (name, true)
		{
		}

		internal GameObject (string name, bool inScene)
		{
			this.name = name;
			transform = AddComponent<Transform> ();
			if (inScene)
				scene.Add (this);
		}

		/// <summary>
		/// Here SetActive changes only this flag; unlike Unity, no OnEnable or OnDisable message is
		/// sent.
		/// </summary>
		public bool activeInHierarchy => active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

		public void SetActive (bool value)
		{
			active = value;
		}

		public static GameObject CreatePrimitive (PrimitiveType type)
		{
			GameObject go = new GameObject (type.ToString ());
			Renderer renderer = go.AddComponent<Renderer> ();
			renderer.sharedMaterials = new[] { Material.defaultMaterial };
			renderer.mesh = new Bounds (Vector3.zero, type == PrimitiveType.Quad ? new Vector3 (1, 1, 0) : Vector3.one);
			go.AddComponent<Collider> ();
			return go;
		}

		public T AddComponent<T> () where T : Component => (T)AddComponent (typeof (T));

		/// <summary>
		/// Unlike Unity, this stub calls no Awake or OnEnable on the new component.
		/// </summary>
		public Component AddComponent (Type type)
		{
			Component c = (Component)Activator.CreateInstance (type);
			c.gameObject = this;
			components.Add (c);
			return c;
		}

		public T GetComponent<T> () => components.OfType<T> ().FirstOrDefault ();

		/// <summary>
		/// Unlike Unity, whose default leaves out inactive children, this stub also returns
		/// components of inactive ones.
		/// </summary>
		public T[] GetComponentsInChildren<T> ()
		{
			IEnumerable<GameObject> children = scene.Where (g => g.transform.parent == transform);
			return GetComponents<T> ().Concat (children.SelectMany (g => g.GetComponentsInChildren<T> ())).ToArray ();
		}

		public T[] GetComponents<T> () => components.OfType<T> ().ToArray ();

		// The host's way to deliver a message such as OnApplicationPause to the scripts.
		public void SendMessage (string methodName)
		{
			// Only parameterless methods are found, and a missing receiver is skipped silently,
			// where Unity by default logs an error.
			foreach (MonoBehaviour behaviour in GetComponents<MonoBehaviour> ())
				behaviour.GetType ().GetMethod (methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke (behaviour, null);
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public Transform transform => gameObject.transform;

		public override string name
		{
			get => gameObject.name;
			set => gameObject.name = value;
		}

		public T GetComponent<T> () => gameObject.GetComponent<T> ();
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
	}

	public class MonoBehaviour : Behaviour
	{
	}

	public class Collider : Component
	{
	}

	public enum Space
	{
		World, Self
	}

	public class Transform : Component
	{
		private Transform parentTransform;

		public Vector3 localPosition;
		public Quaternion localRotation = Quaternion.identity;
		public Vector3 localScale = Vector3.one;

		// As in Unity, a new parent keeps the world position and rotation.
		public Transform parent
		{
			get => parentTransform;
			set
			{
				Vector3 p = position;
				Quaternion r = rotation;
				parentTransform = value;
				position = p;
				rotation = r;
			}
		}

		public Vector3 position
		{
			get => parent == null ? localPosition : parent.TransformPoint (localPosition);
			set => localPosition = parent == null ? value : parent.InverseTransformPoint (value);
		}

		public Quaternion rotation
		{
			get => parent == null ? localRotation : parent.rotation * localRotation;
			set => localRotation = parent == null ? value : Quaternion.Inverse (parent.rotation) * value;
		}

		public Vector3 forward
		{
			get => rotation * Vector3.forward;
			set => rotation = Quaternion.LookRotation (value);
		}

		public Vector3 TransformPoint (Vector3 point)
		{
			Vector3 p = localPosition + localRotation * Vector3.Scale (localScale, point);
			return parent == null ? p : parent.TransformPoint (p);
		}

		public Vector3 InverseTransformPoint (Vector3 point)
		{
			Vector3 p = Quaternion.Inverse (localRotation) * ((parent == null ? point : parent.InverseTransformPoint (point)) - localPosition);
			return new Vector3 (p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
		}

		public void Translate (Vector3 translation, Space relativeTo = Space.Self)
		{
			position += relativeTo == Space.World ? translation : rotation * translation;
		}

		public void Rotate (Vector3 eulers)
		{
			localRotation *= Quaternion.Euler (eulers);
		}
	}
}
