// Stand-in for the TexturePacker atlas loader (TPackManager): not the plugin; it reads a TexturePacker JSON-hash atlas and keeps one sprite per frame.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using UnityEngine;

public static class TPackManager
{
	static readonly Dictionary<string, Sprite> sprites = new Dictionary<string, Sprite>();
	static readonly Dictionary<string, List<string>> framesByAtlas = new Dictionary<string, List<string>>();

	/// <summary>
	/// Reads the atlas text ({"frames": {"a.png": {"frame": {"x","y","w","h"}, ...}, ...}, "meta": {...}})
	/// and makes a sprite for each frame on the texture (a blank texture of the atlas size when it is not
	/// a Texture2D). Loading an atlas again replaces its sprites. Frame rectangles count y from the top,
	/// as TexturePacker writes them.
	/// </summary>
	public static void load(string atlasText, Texture texture, string name)
	{
		JObject atlas;
		try
		{
			atlas = JObject.Parse(atlasText);
		}
		catch (Exception e)
		{
			Debug.LogError("TPackManager stand-in: atlas " + name + " is not valid JSON: " + e.Message);
			return;
		}
		var frames = atlas["frames"] as JObject;
		if (frames == null)
		{
			Debug.LogError("TPackManager stand-in: atlas " + name + " has no \"frames\" object");
			return;
		}

		var size = atlas["meta"] == null ? null : atlas["meta"]["size"];
		var texture2D = texture as Texture2D;
		if (texture2D == null)
		{
			int w = size == null ? 0 : (int)size["w"];
			int h = size == null ? 0 : (int)size["h"];
			Debug.LogWarning("TPackManager stand-in: atlas " + name + " has no Texture2D; its sprites use a blank " + w + "x" + h + " one");
			texture2D = new Texture2D(w, h);
		}
		float textureHeight = texture2D.height > 0 ? texture2D.height : (size == null ? 0f : (float)size["h"]);

		List<string> previous;
		if (framesByAtlas.TryGetValue(name, out previous))
		{
			foreach (var frameName in previous)
			{
				sprites.Remove(frameName);
			}
		}
		var loaded = new List<string>();
		foreach (var frame in frames.Properties())
		{
			var rect = frame.Value["frame"];
			if (rect == null)
			{
				Debug.LogWarning("TPackManager stand-in: frame " + frame.Name + " in " + name + " has no \"frame\" rectangle");
				continue;
			}
			float x = (float)rect["x"];
			float y = (float)rect["y"];
			float width = (float)rect["w"];
			float height = (float)rect["h"];
			// A rotated frame lies on its side in the texture.
			if (frame.Value["rotated"] != null && (bool)frame.Value["rotated"])
			{
				float swap = width;
				width = height;
				height = swap;
			}
			var sprite = Sprite.Create(texture2D, new Rect(x, textureHeight - y - height, width, height), new Vector2(0.5f, 0.5f));
			sprite.name = frame.Name;
			sprites[frame.Name] = sprite;
			loaded.Add(frame.Name);
		}
		framesByAtlas[name] = loaded;
		Debug.Log("TPackManager stand-in: " + loaded.Count + " sprites from atlas " + name);
	}

	/// <summary>The sprite of a loaded frame (named as in the atlas, e.g. "coin.png"), or null.</summary>
	public static Sprite GetSprite(string frameName)
	{
		Sprite sprite;
		return frameName != null && sprites.TryGetValue(frameName, out sprite) ? sprite : null;
	}
}
