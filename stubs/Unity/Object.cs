// Stand-in for the Unity engine (not the engine): Object, GameObject, Component, Transform, ScriptableObject.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Mimics Unity's object model in memory. Object equality treats a destroyed object as null.
	/// Each GameObject registers itself in World and keeps its components in a list, with its
	/// transform first. A Component reaches its object through go. A Transform keeps a parent link
	/// and a child list, from which world position and scale are worked out. Creation, cloning and
	/// destruction are handed to World and Builder.
	/// </summary>
	public class Object
	{
		private string m_name;
		internal bool destroyed;
		internal bool destroyPending;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return m_name; }
		internal virtual void SetName(string value) { m_name = value; }

		/// <summary>A destroyed object counts as null, as in Unity.</summary>
		private static bool IsNull(Object o)
		{
			return ReferenceEquals(o, null) || o.destroyed;
		}

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a);
			bool bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b)
		{
			return !(a == b);
		}

		public static implicit operator bool(Object o)
		{
			return !IsNull(o);
		}

		public override bool Equals(object other)
		{
			if (other != null && !(other is Object))
			{
				return false;
			}
			return this == (Object)other;
		}

		public override int GetHashCode()
		{
			return RuntimeHelpers.GetHashCode(this);
		}

		public override string ToString()
		{
			return destroyed ? "null" : name + " (" + GetType().FullName + ")";
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)World.Clone(original, null, false, Vector3.zero);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			return (T)World.Clone(original, parent, true, position);
		}

		/// <summary>Deferred to the end of the frame inside RunFrame, at once outside it.</summary>
		public static void Destroy(Object obj)
		{
			World.Destroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if (go == null && target is Component)
			{
				go = ((Component)target).go;
			}
			if (go == null)
			{
				return;
			}
			// Any object is marked here, whether it is a root or a child; Unity honours
			// DontDestroyOnLoad only for root objects and logs a warning otherwise.
			go.kept = true;
		}

		/// <summary>The first live object of type T among the active scene objects.</summary>
		public static T FindObjectOfType<T>() where T : Object
		{
			foreach (GameObject go in World.gameObjects.ToArray())
			{
				if (go.destroyed || !go.inScene || !go.activeInHierarchy)
				{
					continue;
				}
				if (go is T)
				{
					return (T)(Object)go;
				}
				foreach (Component c in go.components)
				{
					if (c is T)
					{
						return (T)(Object)c;
					}
				}
			}
			return null;
		}

		internal void Check()
		{
			if (destroyed)
			{
				throw new MissingReferenceException("The object of type '" + GetType().Name + "' has been destroyed but you are still trying to access it.");
			}
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal readonly RectTransform rect;
		internal bool activeFlag = true;
		internal bool inScene;
		internal bool kept;
		/// <summary>While above zero, the object is being put together and gets no messages.</summary>
		internal int building;
		/// <summary>How the object was built: component types in order, with the JSON each came from.</summary>
		internal readonly List<KeyValuePair<Type, JObject>> recipe = new List<KeyValuePair<Type, JObject>>();

		public int layer { get; set; }

		public GameObject(string name) : this(name, true, null)
		{
		}

		internal GameObject(string name, bool inScene, Transform parent)
		{
			this.name = name;
			this.inScene = inScene;
			// Every GameObject gets a RectTransform in this stub, whereas Unity gives a plain
			// Transform to an object that is not part of a UI.
			rect = new RectTransform();
			rect.go = this;
			components.Add(rect);
			World.gameObjects.Add(this);
			if (parent != null)
			{
				rect.SetParent(parent, false);
			}
		}

		public Transform transform
		{
			get { Check(); return rect; }
		}

		public bool activeSelf
		{
			get { return activeFlag; }
		}

		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = rect; t != null; t = t.parentTransform)
				{
					if (!t.go.activeFlag)
					{
						return false;
					}
				}
				return inScene;
			}
		}

		public void SetActive(bool value)
		{
			Check();
			if (activeFlag == value)
			{
				return;
			}
			activeFlag = value;
			World.Refresh(this);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			Check();
			if (typeof(Transform).IsAssignableFrom(type))
			{
				return rect;
			}
			Component c = Builder.Attach(this, type, null);
			Builder.Fill(c, null);
			World.RefreshComponent(c);
			return c;
		}

		public T GetComponent<T>()
		{
			Check();
			foreach (Component c in components)
			{
				if (c is T)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		/// <summary>Depth first, this object included; inactive objects are skipped.</summary>
		public T GetComponentInChildren<T>()
		{
			Check();
			if (!activeInHierarchy)
			{
				return default(T);
			}
			T found = GetComponent<T>();
			if (found != null)
			{
				return found;
			}
			foreach (Transform child in rect.children)
			{
				found = child.go.GetComponentInChildren<T>();
				if (found != null)
				{
					return found;
				}
			}
			return default(T);
		}
	}

	public class Component : Object
	{
		internal GameObject go;
		/// <summary>Position of this component in its object's recipe (-1 for the transform).</summary>
		internal int recipeIndex = -1;
		/// <summary>True while its fields are being filled; it gets no messages yet.</summary>
		internal bool constructing;

		public GameObject gameObject
		{
			get { Check(); return go; }
		}

		public Transform transform
		{
			get { Check(); return go.rect; }
		}

		internal override string GetName() { return go.name; }
		internal override void SetName(string value) { go.name = value; }

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T GetComponentInChildren<T>()
		{
			return gameObject.GetComponentInChildren<T>();
		}
	}

	/// <summary>Translation and scale only; rotation is ignored.</summary>
	public class Transform : Component
	{
		internal Transform parentTransform;
		internal readonly List<Transform> children = new List<Transform>();

		public Vector3 localPosition { get; set; }
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return parentTransform; }
		}

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.TransformPoint(localPosition); }
			set { localPosition = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
		}

		internal Vector3 lossyScale
		{
			get { return parentTransform == null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		public Transform GetChild(int index)
		{
			return children[index];
		}

		public void SetParent(Transform parent)
		{
			SetParent(parent, true);
		}

		/// <summary>A parent that is this transform or one of its children is refused with an error, as in Unity.</summary>
		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			for (Transform t = newParent; t != null; t = t.parentTransform)
			{
				if (ReferenceEquals(t, this))
				{
					Debug.LogError("Can't make '" + name + "' a child of '" + newParent.name + "', which is itself or one of its children.");
					return;
				}
			}
			Vector3 worldPos = position;
			Vector3 worldScale = lossyScale;
			if (parentTransform != null)
			{
				parentTransform.RemoveChild(this);
			}
			parentTransform = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}
			if (worldPositionStays)
			{
				position = worldPos;
				localScale = newParent == null ? worldScale : Vector3.Divide(worldScale, newParent.lossyScale);
			}
			World.Refresh(go);
		}

		internal void RemoveChild(Transform child)
		{
			World.RemoveRef(children, child);
		}

		public void SetAsLastSibling()
		{
			// A root transform keeps its place in this stub; Unity moves it to the end of the
			// scene's list of root objects.
			if (parentTransform != null)
			{
				parentTransform.RemoveChild(this);
				parentTransform.children.Add(this);
			}
		}

		public Vector3 TransformPoint(Vector3 point)
		{
			return position + Vector3.Scale(lossyScale, point);
		}

		public Vector3 InverseTransformPoint(Vector3 point)
		{
			return Vector3.Divide(point - position, lossyScale);
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 inv = Vector3.Divide(Vector3.one, lossyScale);
				return new Matrix4x4(inv, -Vector3.Scale(inv, position));
			}
		}
	}

	/// <summary>Anchors and pivot sit at the centre, so anchoredPosition is the local x/y and the rect is centred.</summary>
	public class RectTransform : Transform
	{
		/// <summary>
		/// Fixed at 100 x 100 with no setter in this stub, whereas Unity's sizeDelta can be set.
		/// </summary>
		public Vector2 sizeDelta { get; } = new Vector2(100f, 100f);

		public Vector2 anchoredPosition
		{
			get { return localPosition; }
			set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
		}

		public Rect rect
		{
			get { return new Rect(-sizeDelta.x * 0.5f, -sizeDelta.y * 0.5f, sizeDelta.x, sizeDelta.y); }
		}

		/// <summary>Bottom-left, top-left, top-right, bottom-right, in world space.</summary>
		public void GetWorldCorners(Vector3[] fourCornersArray)
		{
			// An array that is null or has fewer than four elements throws here; Unity logs an
			// error and returns instead.
			Rect r = rect;
			fourCornersArray[0] = TransformPoint(new Vector3(r.x, r.y, 0f));
			fourCornersArray[1] = TransformPoint(new Vector3(r.x, r.y + r.height, 0f));
			fourCornersArray[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height, 0f));
			fourCornersArray[3] = TransformPoint(new Vector3(r.x + r.width, r.y, 0f));
		}
	}

	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject
		{
			// The asset is named after its type in this stub; Unity's CreateInstance leaves the
			// name empty.
			return (T)Builder.NewAsset(typeof(T), typeof(T).Name);
		}
	}

	public class MissingReferenceException : Exception
	{
		public MissingReferenceException(string message) : base(message)
		{
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}
}

namespace UnityEngine.Serialization
{
	[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
	public sealed class FormerlySerializedAs : Attribute
	{
		public FormerlySerializedAs(string oldName)
		{
			this.oldName = oldName;
		}

		public string oldName { get; private set; }
	}
}
