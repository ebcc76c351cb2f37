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

		public event Action NpcsChanged;

		/// <summary>
		/// Assign a new array to tell the listeners; changing the array in place tells nobody.
		/// </summary>
		[JsonIgnore]
		public NpcPlacematData[] Npcs
		{
			get { return npcs; }
			set
			{
				npcs = value;
				if (NpcsChanged != null)
				{
					NpcsChanged();
				}
			}
		}
	}
}
