using System.Collections.Generic;
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>
/// An icon database kept as an asset. The art is blank: each id gets its own placeholder sprite,
/// made once and kept.
/// </summary>
public class ScriptableObjectIconDatabase : ScriptableObject, IIconDatabase
{
	private readonly Dictionary<string, Sprite> m_sprites = new Dictionary<string, Sprite>();

	public Sprite GetSprite(string id)
	{
		if (string.IsNullOrEmpty(id))
		{
			return null;
		}

		Sprite sprite;
		if (!m_sprites.TryGetValue(id, out sprite) || sprite == null)
		{
			sprite = PlaceholderArt.CreateSprite(id);
			m_sprites[id] = sprite;
		}
		return sprite;
	}
}
