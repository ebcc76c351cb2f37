// Stand-in for the Full Inspector serialization library: not the library; its base asset class and its JSON serializer, which hands on to Newtonsoft.Json.
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace FullInspector
{
	/// <summary>An asset whose data is kept by Full Inspector's serializers; here a plain ScriptableObject.</summary>
	public class BaseScriptableObject : ScriptableObject
	{
	}

	public abstract class BaseSerializer
	{
		public abstract string Serialize(Type storageType, object value);

		public abstract object Deserialize(Type storageType, string content);
	}

	public class JsonNetSerializer : BaseSerializer
	{
		public override string Serialize(Type storageType, object value)
		{
			return JsonConvert.SerializeObject(value, storageType, Formatting.None, null);
		}

		public override object Deserialize(Type storageType, string content)
		{
			return JsonConvert.DeserializeObject(content, storageType);
		}
	}

	public static class SerializationHelpers
	{
		public static string SerializeToContent<T, TSerializer>(T value) where TSerializer : BaseSerializer, new()
		{
			return new TSerializer().Serialize(typeof(T), value);
		}

		public static T DeserializeFromContent<T, TSerializer>(string content) where TSerializer : BaseSerializer, new()
		{
			return (T)new TSerializer().Deserialize(typeof(T), content);
		}
	}
}
