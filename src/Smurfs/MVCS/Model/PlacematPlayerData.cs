using System;
using Newtonsoft.Json;
using QuameVio.Lannodex.Collection;

namespace Smurfs.MVCS.Model
{
	/// <summary>
	/// The NPCs the player owns, placed or in the inventory; part of the save.
	/// </summary>
	[Serializable]
	public class PlacematPlayerData
	{
		public NpcPlacematData[] npcs = new NpcPlacematData[0];

		[JsonIgnore]
		public NpcPlacematData[] Npcs
		{
			get { return npcs; }
			set { npcs = value; }
		}
	}
}
