using System;

namespace QuameVio.Lannodex.Collection
{
	/// <summary>
	/// A place of the collection: its decorations are listed under it, and it opens once the player
	/// has completed its unlock level.
	/// </summary>
	[Serializable]
	public struct CollectionLocationData
	{
		public string Id;
		public string NameLocalizationId;
		public string ThemeId;
		public int UnlockLevel;
	}

	/// <summary>
	/// A group of locations shown as one page of the decorations store.
	/// </summary>
	[Serializable]
	public struct CollectionThemeData
	{
		public string Id;
		public string NameLocalizationId;
	}
}
