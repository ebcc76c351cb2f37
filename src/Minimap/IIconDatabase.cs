using UnityEngine;

/// <summary>
/// Icons by id (an NPC id, a reward id).
/// </summary>
public interface IIconDatabase
{
	Sprite GetSprite(string id);
}
