// Stand-in for the Swrve remote settings and analytics SDK: not the SDK; resources come from a local JSON file named by a setting, and analytics events are recorded and logged instead of sent.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>The object that holds the SDK, kept across scene loads.</summary>
public class SwrveComponent : MonoBehaviour
{
	public static SwrveComponent Instance { get; private set; }

	public SwrveSDK SDK { get; private set; }

	/// <summary>Makes the kept object with the SDK (or returns the one that is already there).</summary>
	public static SwrveComponent Create()
	{
		if (Instance != null)
		{
			return Instance;
		}
		var go = new GameObject("SwrveComponent");
		DontDestroyOnLoad(go);
		return go.AddComponent<SwrveComponent>();
	}

	void Awake()
	{
		Instance = this;
		SDK = new SwrveSDK();
	}
}

public class SwrveSDK
{
	/// <summary>Setting: the resources file (env SWRVE_RESOURCES; default SwrveResources.json beside the program).</summary>
	public static string ResourcesFile { get; set; } =
		Environment.GetEnvironmentVariable("SWRVE_RESOURCES") ?? Path.Combine(AppContext.BaseDirectory, "SwrveResources.json");

	public SwrveResourceManager ResourceManager { get; private set; }

	/// <summary>Every analytics event handed to NamedEvent, in order.</summary>
	public List<(string name, Dictionary<string, string> payload)> SentEvents { get; private set; }

	internal SwrveSDK()
	{
		ResourceManager = new SwrveResourceManager();
		SentEvents = new List<(string name, Dictionary<string, string> payload)>();
	}

	/// <summary>
	/// Reads the resources file, then tells the listener. When the file is missing or not valid the
	/// error is logged, the resources stay as they were and the listener is not called.
	/// </summary>
	public void Start(Action onResourcesUpdated)
	{
		string path = ResourcesFile;
		try
		{
			ResourceManager.SetResources(File.ReadAllText(path));
		}
		catch (Exception e)
		{
			Debug.LogError("Swrve stand-in: cannot read resources from " + path + ": " + e.Message);
			return;
		}
		Debug.Log("Swrve stand-in: " + ResourceManager.Count + " resources loaded from " + path);
		if (onResourcesUpdated != null)
		{
			onResourcesUpdated();
		}
	}

	public void NamedEvent(string name, Dictionary<string, string> payload = null)
	{
		var copy = payload == null ? new Dictionary<string, string>() : new Dictionary<string, string>(payload);
		SentEvents.Add((name, copy));
		var fields = new List<string>();
		foreach (var pair in copy)
		{
			fields.Add(pair.Key + "=" + pair.Value);
		}
		Debug.Log("Swrve stand-in: event " + name + " {" + string.Join(", ", fields) + "}");
	}
}

/// <summary>Resources by name, each a set of string attributes.</summary>
public class SwrveResourceManager
{
	Dictionary<string, Dictionary<string, string>> resources = new Dictionary<string, Dictionary<string, string>>();

	internal int Count
	{
		get { return resources.Count; }
	}

	/// <summary>Replaces the resources with those of a JSON object { "RESOURCE": { "attr": "value", ... }, ... }.</summary>
	internal void SetResources(string json)
	{
		var parsed = new Dictionary<string, Dictionary<string, string>>();
		foreach (var resource in JObject.Parse(json).Properties())
		{
			var attributes = new Dictionary<string, string>();
			foreach (var attribute in ((JObject)resource.Value).Properties())
			{
				var value = attribute.Value;
				attributes[attribute.Name] = value.Type == JTokenType.String ? (string)value : value.ToString(Newtonsoft.Json.Formatting.None);
			}
			parsed[resource.Name] = attributes;
		}
		resources = parsed;
	}

	public string GetResourceAttribute(string resourceId, string attributeName, string defaultValue)
	{
		Dictionary<string, string> attributes;
		string value;
		if (resourceId != null && attributeName != null && resources.TryGetValue(resourceId, out attributes)
			&& attributes.TryGetValue(attributeName, out value))
		{
			return value;
		}
		return defaultValue;
	}

	/// <summary>The attribute converted to T; the default when it is missing or does not convert.</summary>
	public T GetResourceAttribute<T>(string resourceId, string attributeName, T defaultValue)
	{
		string value = GetResourceAttribute(resourceId, attributeName, (string)null);
		if (value == null)
		{
			return defaultValue;
		}
		try
		{
			return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
		}
		catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
		{
			Debug.LogWarning("Swrve stand-in: " + resourceId + "." + attributeName + " = \"" + value + "\" is not a " + typeof(T).Name);
			return defaultValue;
		}
	}
}
