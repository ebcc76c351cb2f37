using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Every smurf and decoration of the collection, from the "SmurfDatabase" resource.
	/// </summary>
	public class SmurfDatabase : ScriptableObject
	{
		public List<SmurfData> smurfs = new List<SmurfData>();
		public List<DecorationData> decorations = new List<DecorationData>();

		private static SmurfDatabase s_instance;

		public static SmurfDatabase Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = Resources.Load<SmurfDatabase>("SmurfDatabase");
				}
				return s_instance;
			}
		}

		public NpcType GetNpcType(string npcId)
		{
			SmurfData smurf = FindSmurf(npcId);
			if (smurf != null)
			{
				return smurf.npcType;
			}
			return FindDecoration(npcId) != null ? NpcType.DECORATION : NpcType.NONE;
		}

		public bool HasDecorationData(string npcId)
		{
			return FindDecoration(npcId) != null;
		}

		public bool HasSmurfData(string npcId)
		{
			return FindSmurf(npcId) != null;
		}

		public bool TryGetDecorationData(string npcId, out DecorationData data)
		{
			data = FindDecoration(npcId);
			return data != null;
		}

		public bool TryGetBasePlaceableData(string npcId, out BasePlaceableData data)
		{
			data = FindSmurf(npcId);
			if (data == null)
			{
				data = FindDecoration(npcId);
			}
			return data != null;
		}

		public List<DecorationData> GetAllDecorations()
		{
			return new List<DecorationData>(decorations);
		}

		/// <summary>
		/// The purchasable decorations unlocked at or below the given level.
		/// </summary>
		public List<DecorationData> GetBuyableDecorationData(int level)
		{
			return decorations.FindAll(d => d.isPurchaseable && d.levelUnlock <= level);
		}

		/// <summary>
		/// The ids of the buyable decorations (as GetBuyableDecorationData) that belong to one of the
		/// given locations or to none; "coming soon" ones only when includeUnavailable is set.
		/// </summary>
		public List<string> GetBuyableDecorationIds(IEnumerable<string> locationIds, int level, bool includeUnavailable)
		{
			HashSet<string> locations = new HashSet<string>(locationIds);
			List<string> ids = new List<string>();
			foreach (DecorationData decoration in GetBuyableDecorationData(level))
			{
				if (!includeUnavailable && !decoration.isAvailable)
				{
					continue;
				}
				if (!string.IsNullOrEmpty(decoration.npcUnlockLocation) && !locations.Contains(decoration.npcUnlockLocation))
				{
					continue;
				}
				ids.Add(decoration.id);
			}
			return ids;
		}

		private SmurfData FindSmurf(string npcId)
		{
			return string.IsNullOrEmpty(npcId) ? null : smurfs.Find(s => s != null && s.id == npcId);
		}

		private DecorationData FindDecoration(string npcId)
		{
			return string.IsNullOrEmpty(npcId) ? null : decorations.Find(d => d != null && d.id == npcId);
		}
	}
}
