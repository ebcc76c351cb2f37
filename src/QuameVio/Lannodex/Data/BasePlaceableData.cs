using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QuameVio.Lannodex
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum NpcType
	{
		NONE,
		FREE,
		SMURF,
		DECORATION,
		MIVILIN_PREMIUM
	}

	/// <summary>
	/// What every NPC that can stand on the placemat has: its id, its localized name and the name
	/// of its model.
	/// </summary>
	[Serializable]
	public class BasePlaceableData
	{
		public string id;
		public string nameLocalizationId;
		public string modelData;
	}

	[Serializable]
	public class SmurfData : BasePlaceableData
	{
		public NpcType npcType = NpcType.FREE;
	}

	[Serializable]
	public class DecorationData : BasePlaceableData
	{
		/// <summary>Price in smurfberries.</summary>
		public int price;
		/// <summary>Coins paid when the decoration fulfils a smurf's request.</summary>
		public int coinBonus;
		/// <summary>The store offers it from this level on.</summary>
		public int levelUnlock;
		/// <summary>The location it belongs to; empty means the village (the engine's serializer gives "" for an absent string, never null).</summary>
		public string npcUnlockLocation = string.Empty;
		/// <summary>The theme it belongs to; empty fits every theme.</summary>
		public string npcThemeType;
		public bool isPurchaseable;
		public bool isRainbowChestable;
		public bool isRequestable;
		public bool isMysteryItem;
		/// <summary>False while it is still "coming soon".</summary>
		public bool isAvailable = true;
	}
}
