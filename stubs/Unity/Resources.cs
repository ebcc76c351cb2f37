// Stand-in for the Unity engine (not the engine): Resources.Load from JSON files, serialized fields and blank placeholders.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.Serialization;

namespace UnityEngine
{
	/// <summary>
	/// Loads resources from JSON files rather than from built assets. Resources.Load caches each
	/// object by path, makes a GameObject, a component or an asset, and hands it to Builder.
	/// Builder creates the instance and copies JSON properties onto serialized fields, also
	/// matching FormerlySerializedAs names. It resolves engine-object references by loading other
	/// resources by name, and fills any engine-object field still null with a placeholder. Each
	/// object is cached before it is filled, so a resource that refers back to one still being
	/// built gets that same object.
	/// </summary>
	public static class Resources
	{
		internal static readonly Dictionary<string, Object> cache = new Dictionary<string, Object>();

		/// <summary>
		/// Builds Resources/&lt;path&gt;.json beside the program once (null when there is no such file).
		/// A component comes back as a prefab: a GameObject out of the scene that gets no messages.
		/// </summary>
		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		internal static Object Load(string path, Type type)
		{
			Object found;
			if (cache.TryGetValue(path, out found) && !found.destroyed)
			{
				return Convert(found, type);
			}
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
			if (!File.Exists(file))
			{
				return null;
			}
			JObject json;
			try
			{
				json = JObject.Parse(File.ReadAllText(file));
			}
			catch (Exception e)
			{
				Debug.LogError("Resources.Load(\"" + path + "\"): " + e.Message);
				return null;
			}
			// Loading as Object, as Component or as an abstract type fails here with an error,
			// while Unity returns the matching asset at that path.
			if (type.IsAbstract || type == typeof(Object) || type == typeof(Component))
			{
				Debug.LogError("Resources.Load(\"" + path + "\"): can't build an object of type " + type.Name);
				return null;
			}
			string name = Path.GetFileName(path);
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				GameObject go = new GameObject(name, false, null);
				if (type == typeof(GameObject) || typeof(Transform).IsAssignableFrom(type))
				{
					cache[path] = go;
					return Convert(go, type);
				}
				Component c = Builder.Attach(go, type, json);
				cache[path] = c;
				Builder.Fill(c, json, path);
				return c;
			}
			Object asset = Builder.CreateBare(type, name);
			cache[path] = asset;
			Builder.FillAsset(asset, json, path);
			return asset;
		}

		private static Object Convert(Object o, Type type)
		{
			if (type.IsInstanceOfType(o))
			{
				return o;
			}
			GameObject go = o is Component ? ((Component)o).go : o as GameObject;
			if (go != null)
			{
				if (type == typeof(GameObject))
				{
					return go;
				}
				foreach (Component c in go.components)
				{
					if (type.IsInstanceOfType(c))
					{
						return c;
					}
				}
			}
			return null;
		}
	}

	/// <summary>Puts objects together: serialized fields from JSON, then placeholders for engine-object fields still empty.</summary>
	internal static class Builder
	{
		private static readonly List<Type> s_chain = new List<Type>();
		private static readonly Dictionary<Type, List<FieldInfo>> s_fields = new Dictionary<Type, List<FieldInfo>>();
		private static readonly JsonSerializer s_json = JsonSerializer.Create(new JsonSerializerSettings { Converters = { new ReferenceConverter() } });

		/// <summary>A new component on the object, recorded in its recipe; Fill must follow.</summary>
		internal static Component Attach(GameObject go, Type type, JObject json)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract)
			{
				throw new ArgumentException("Can't add a component of type " + type.Name);
			}
			Component c = (Component)Activator.CreateInstance(type, true);
			c.go = go;
			c.constructing = true;
			c.recipeIndex = go.recipe.Count;
			go.recipe.Add(new KeyValuePair<Type, JObject>(type, json));
			go.components.Add(c);
			if (c is MonoBehaviour)
			{
				World.behaviours.Add((MonoBehaviour)c);
			}
			return c;
		}

		internal static void Fill(Component c, JObject json, string context = null)
		{
			s_chain.Add(c.GetType());
			try
			{
				Populate(c, json, c.go, context);
				Placeholders(c, c.go);
			}
			finally
			{
				s_chain.RemoveAt(s_chain.Count - 1);
				c.constructing = false;
			}
		}

		internal static Object CreateBare(Type type, string name)
		{
			Object o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return o;
		}

		/// <summary>Fills an asset (ScriptableObject, Sprite, ...); a ScriptableObject then gets Awake and OnEnable.</summary>
		internal static void FillAsset(Object asset, JObject json, string context)
		{
			s_chain.Add(asset.GetType());
			try
			{
				Populate(asset, json, null, context);
				Placeholders(asset, null);
			}
			finally
			{
				s_chain.RemoveAt(s_chain.Count - 1);
			}
			if (asset is ScriptableObject)
			{
				World.Send(asset, "Awake", null);
				World.Send(asset, "OnEnable", null);
			}
		}

		/// <summary>An empty ScriptableObject (CreateInstance, placeholders).</summary>
		internal static ScriptableObject NewAsset(Type type, string name)
		{
			ScriptableObject asset = (ScriptableObject)CreateBare(type, name);
			FillAsset(asset, null, null);
			return asset;
		}

		/// <summary>Public or [SerializeField] instance fields, not [NonSerialized], readonly or delegates, base classes included.</summary>
		private static List<FieldInfo> SerializedFields(Type type)
		{
			List<FieldInfo> fields;
			if (s_fields.TryGetValue(type, out fields))
			{
				return fields;
			}
			fields = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if ((f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && !f.IsDefined(typeof(NonSerializedAttribute), false) && !f.IsInitOnly
						&& !typeof(Delegate).IsAssignableFrom(f.FieldType))
					{
						fields.Add(f);
					}
				}
			}
			s_fields[type] = fields;
			return fields;
		}

		/// <summary>context is the resource path when read from a file (unknown names are then warned about), else null.</summary>
		private static void Populate(Object target, JObject json, GameObject owner, string context)
		{
			if (json == null)
			{
				return;
			}
			bool warn = context != null;
			context = context ?? target.name;
			Dictionary<string, FieldInfo> byName = new Dictionary<string, FieldInfo>();
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				byName[f.Name] = f;
				foreach (FormerlySerializedAs old in f.GetCustomAttributes(typeof(FormerlySerializedAs), true))
				{
					byName[old.oldName] = f;
				}
			}
			foreach (JProperty p in json.Properties())
			{
				FieldInfo f;
				if (!byName.TryGetValue(p.Name, out f))
				{
					if (warn)
					{
						Debug.LogWarning(context + ": " + target.GetType().Name + " has no serialized field '" + p.Name + "'");
					}
					continue;
				}
				try
				{
					f.SetValue(target, Read(f.FieldType, p.Value, owner, f.Name, context));
				}
				catch (Exception e)
				{
					Debug.LogError(context + ": can't read field '" + p.Name + "': " + e.Message);
				}
			}
		}

		private static object Read(Type type, JToken token, GameObject owner, string fieldName, string context)
		{
			Type element = type.IsArray ? type.GetElementType()
				: type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) ? type.GetGenericArguments()[0] : null;
			JArray items = token as JArray;
			if (element != null && items != null && typeof(Object).IsAssignableFrom(element))
			{
				IList list = type.IsArray ? (IList)Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(type);
				for (int i = 0; i < items.Count; i++)
				{
					Object item = items[i].Type == JTokenType.Null
						? Placeholder(element, owner, fieldName + "[" + i + "]")
						: Reference(element, items[i], context);
					if (type.IsArray)
					{
						list[i] = item;
					}
					else
					{
						list.Add(item);
					}
				}
				return list;
			}
			if (typeof(Object).IsAssignableFrom(type))
			{
				return Reference(type, token, context);
			}
			return token.ToObject(type, s_json);
		}

		/// <summary>A string names another resource; null stays null.</summary>
		internal static Object Reference(Type type, JToken token, string context)
		{
			if (token.Type == JTokenType.Null)
			{
				return null;
			}
			if (token.Type != JTokenType.String)
			{
				throw new JsonSerializationException("a " + type.Name + " must be given as the name of a resource");
			}
			string path = (string)token;
			Object found = Resources.Load(path, type);
			if (ReferenceEquals(found, null))
			{
				Debug.LogWarning(context + ": resource '" + path + "' (" + type.Name + ") not found");
			}
			return found;
		}

		private static void Placeholders(Object target, GameObject owner)
		{
			foreach (FieldInfo f in SerializedFields(target.GetType()))
			{
				// In Unity an unassigned reference field stays null; here it gets a placeholder
				// wherever Placeholder can make one.
				if (typeof(Object).IsAssignableFrom(f.FieldType) && ReferenceEquals(f.GetValue(target), null))
				{
					Object value = Placeholder(f.FieldType, owner, f.Name);
					if (!ReferenceEquals(value, null))
					{
						f.SetValue(target, value);
					}
				}
			}
		}

		/// <summary>
		/// Stands in for what the editor would have wired: a child object carrying the component, a child
		/// object, an empty ScriptableObject, or blank art. Nothing for a type already being built up the chain.
		/// </summary>
		private static Object Placeholder(Type type, GameObject owner, string name)
		{
			if (type.IsAbstract || type == typeof(Object) || type == typeof(Component) || type == typeof(Behaviour)
				|| type == typeof(MonoBehaviour) || s_chain.Contains(type))
			{
				return null;
			}
			bool inScene = owner != null && owner.inScene;
			Transform parent = owner != null ? owner.rect : null;
			if (type == typeof(GameObject))
			{
				return new GameObject(name, inScene, parent);
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				GameObject child = new GameObject(name, inScene, parent);
				return typeof(Transform).IsAssignableFrom(type) ? child.rect : child.AddComponent(type);
			}
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				return NewAsset(type, name);
			}
			if (type == typeof(Sprite) || type == typeof(AudioClip) || typeof(Texture).IsAssignableFrom(type))
			{
				return CreateBare(type, name);
			}
			return null;
		}

		/// <summary>Lets Newtonsoft read engine-object references nested in plain data.</summary>
		private sealed class ReferenceConverter : JsonConverter
		{
			public override bool CanWrite
			{
				get { return false; }
			}

			public override bool CanConvert(Type objectType)
			{
				return typeof(Object).IsAssignableFrom(objectType);
			}

			public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
			{
				return Reference(objectType, JToken.Load(reader), "JSON");
			}

			public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
			{
				throw new NotSupportedException();
			}
		}
	}
}
