using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// The tuning values downloaded from the CDN (GameConstants.json: one JSON object of key -> value).
/// Missing keys read as 0 or an empty string, with a warning.
/// </summary>
public static class GameConstants
{
	private static Dictionary<string, JToken> s_values = new Dictionary<string, JToken>();

	public static bool ConstantsLoaded { get; private set; }

	public static event Action ConstantsLoadedEvent;

	/// <summary>
	/// Replaces the constants with the file's and raises ConstantsLoadedEvent; false (and nothing
	/// changed) on a missing or bad file.
	/// </summary>
	public static bool LoadFromFile(string path)
	{
		if (string.IsNullOrEmpty(path) || !File.Exists(path))
		{
			LogIt.Error("GameConstants", "No constants file at '" + path + "'");
			return false;
		}

		JObject root;
		try
		{
			root = JObject.Parse(File.ReadAllText(path));
		}
		catch (Exception e) when (e is JsonException || e is IOException)
		{
			LogIt.Error("GameConstants", "Cannot read " + path + ": " + e.Message);
			return false;
		}

		var values = new Dictionary<string, JToken>();
		foreach (var property in root.Properties())
		{
			values[property.Name] = property.Value;
		}
		s_values = values;
		ConstantsLoaded = true;
		UnityEngine.Debug.Log("GameConstants: " + values.Count + " constants read from " + path);

		if (ConstantsLoadedEvent != null)
		{
			ConstantsLoadedEvent();
		}
		return true;
	}

	public static int GetInt(string key)
	{
		JToken token;
		if (TryGetScalar(key, out token))
		{
			if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
			{
				return (int)Math.Round(token.Value<double>());
			}
			int value;
			if (int.TryParse(token.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			LogIt.Warn("GameConstants", key + " is not a whole number: " + token);
		}
		return 0;
	}

	public static float GetFloat(string key)
	{
		JToken token;
		if (TryGetScalar(key, out token))
		{
			if (token.Type == JTokenType.Integer || token.Type == JTokenType.Float)
			{
				return token.Value<float>();
			}
			float value;
			if (float.TryParse(token.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
			{
				return value;
			}
			LogIt.Warn("GameConstants", key + " is not a number: " + token);
		}
		return 0f;
	}

	public static string GetString(string key)
	{
		string value;
		if (TryGetString(key, out value))
		{
			return value;
		}
		LogIt.Warn("GameConstants", "Missing constant " + key);
		return string.Empty;
	}

	/// <summary>
	/// Quiet lookup: false when the key is absent or not a plain value.
	/// </summary>
	public static bool TryGetString(string key, out string value)
	{
		JToken token;
		if (key != null && s_values.TryGetValue(key, out token) && token is JValue && token.Type != JTokenType.Null)
		{
			value = Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture);
			return true;
		}
		value = null;
		return false;
	}

	/// <summary>
	/// Reads a range written "min-max" or {"min": .., "max": ..}.
	/// </summary>
	public static bool TryGetIntRange(string key, out IntRange range)
	{
		range = default(IntRange);
		JToken token;
		if (key == null || !s_values.TryGetValue(key, out token))
		{
			return false;
		}

		JObject obj = token as JObject;
		if (obj != null)
		{
			JToken min = obj["min"];
			JToken max = obj["max"];
			if (min == null || max == null || min.Type != JTokenType.Integer || max.Type != JTokenType.Integer)
			{
				return false;
			}
			range = new IntRange(min.Value<int>(), max.Value<int>());
			return true;
		}

		string text = token.Type == JTokenType.String ? token.Value<string>().Trim() : null;
		// The dash after the first character splits, so a negative minimum still reads.
		int dash = text == null || text.Length < 2 ? -1 : text.IndexOf('-', 1);
		int low, high;
		if (dash > 0
			&& int.TryParse(text.Substring(0, dash), NumberStyles.Integer, CultureInfo.InvariantCulture, out low)
			&& int.TryParse(text.Substring(dash + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out high))
		{
			range = new IntRange(low, high);
			return true;
		}
		LogIt.Warn("GameConstants", key + " is not a range: " + token);
		return false;
	}

	private static bool TryGetScalar(string key, out JToken token)
	{
		if (key != null && s_values.TryGetValue(key, out token) && token is JValue && token.Type != JTokenType.Null)
		{
			return true;
		}
		LogIt.Warn("GameConstants", "Missing constant " + key);
		token = null;
		return false;
	}
}

/// <summary>
/// A range of whole numbers, both ends included.
/// </summary>
public struct IntRange
{
	public int min;
	public int max;

	public IntRange(int min, int max)
	{
		this.min = min;
		this.max = max;
	}

	public bool Contains(int value)
	{
		return value >= min && value <= max;
	}
}
