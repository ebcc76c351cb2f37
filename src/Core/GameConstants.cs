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
		return (int)Math.Round(GetNumber(key));
	}

	public static float GetFloat(string key)
	{
		return (float)GetNumber(key);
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
		value = key != null && s_values.TryGetValue(key, out token) && token is JValue && token.Type != JTokenType.Null
			? Convert.ToString(((JValue)token).Value, CultureInfo.InvariantCulture)
			: null;
		return value != null;
	}

	/// <summary>
	/// Reads a range written "min-max".
	/// </summary>
	public static bool TryGetIntRange(string key, out IntRange range)
	{
		range = default(IntRange);
		string text;
		if (!TryGetString(key, out text))
		{
			return false;
		}

		text = text.Trim();
		// The dash after the first character splits, so a negative minimum still reads.
		int dash = text.Length < 2 ? -1 : text.IndexOf('-', 1);
		int low, high;
		if (dash > 0
			&& int.TryParse(text.Substring(0, dash), NumberStyles.Integer, CultureInfo.InvariantCulture, out low)
			&& int.TryParse(text.Substring(dash + 1), NumberStyles.Integer, CultureInfo.InvariantCulture, out high))
		{
			range = new IntRange(low, high);
			return true;
		}
		LogIt.Warn("GameConstants", key + " is not a range: " + text);
		return false;
	}

	/// <summary>
	/// A number written as a JSON number or as text; 0, with a warning, when missing or not a number.
	/// </summary>
	private static double GetNumber(string key)
	{
		string text;
		double value;
		if (!TryGetString(key, out text))
		{
			LogIt.Warn("GameConstants", "Missing constant " + key);
		}
		else if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value))
		{
			return value;
		}
		else
		{
			LogIt.Warn("GameConstants", key + " is not a number: " + text);
		}
		return 0;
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
