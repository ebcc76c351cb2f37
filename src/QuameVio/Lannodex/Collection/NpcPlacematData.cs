using System;

namespace QuameVio.Lannodex.Collection
{
	/// <summary>
	/// A tile of the placemat grid.
	/// </summary>
	[Serializable]
	public struct int2
	{
		public int x;
		public int y;

		public int2(int value)
		{
			x = value;
			y = value;
		}

		public int2(int x, int y)
		{
			this.x = x;
			this.y = y;
		}
	}

	/// <summary>
	/// One NPC the player owns: where it stands (a location id, or "INVENTORY" when stored) and on
	/// which tile. Each copy of a decoration has its own uniqueNpcId.
	/// </summary>
	[Serializable]
	public struct NpcPlacematData
	{
		public string uniqueNpcId;
		public string npcId;
		public string location;
		public int2 tilePosition;
		public bool wasPurchased;

		public NpcPlacematData(string uniqueNpcId, string npcId, string location, int2 tilePosition, bool wasPurchased)
		{
			this.uniqueNpcId = uniqueNpcId;
			this.npcId = npcId;
			this.location = location;
			this.tilePosition = tilePosition;
			this.wasPurchased = wasPurchased;
		}
	}
}
