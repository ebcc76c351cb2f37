using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Lannodex.Collection
{
	/// <summary>
	/// The collection's themes and locations, from the "CollectionLocationDatabase" resource.
	/// </summary>
	public class CollectionLocationDatabase : ScriptableObject
	{
		public CollectionThemeData[] themes = new CollectionThemeData[0];
		public CollectionLocationData[] locations = new CollectionLocationData[0];

		private static CollectionLocationDatabase s_instance;

		public static CollectionLocationDatabase Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = Resources.Load<CollectionLocationDatabase>("CollectionLocationDatabase");
				}
				return s_instance;
			}
		}

		/// <summary>
		/// A location is open once the player has completed its unlock level (level numbers start at 1).
		/// </summary>
		public static bool IsUnlocked(CollectionLocationData locationData, SmurfsPlayerData playerData)
		{
			return locationData.UnlockLevel <= playerData.highestLevelCompletedIndex + 1;
		}

		public CollectionLocationData[] GetAllLocations()
		{
			return (CollectionLocationData[])locations.Clone();
		}

		public CollectionLocationData? GetLocationData(string locationId)
		{
			foreach (CollectionLocationData location in locations)
			{
				if (location.Id == locationId)
				{
					return location;
				}
			}
			return null;
		}

		public CollectionThemeData? GetThemeData(string themeId)
		{
			foreach (CollectionThemeData theme in themes)
			{
				if (theme.Id == themeId)
				{
					return theme;
				}
			}
			return null;
		}

		/// <summary>
		/// The theme of the location, or an empty string for an unknown location.
		/// </summary>
		public string GetThemeByLocationId(string locationId)
		{
			CollectionLocationData? location = GetLocationData(locationId);
			return location.HasValue && location.Value.ThemeId != null ? location.Value.ThemeId : string.Empty;
		}

		/// <summary>
		/// The ids of the theme's locations, in database order.
		/// </summary>
		public List<string> GetLocationInTheme(string themeId)
		{
			List<string> ids = new List<string>();
			foreach (CollectionLocationData location in locations)
			{
				if (location.ThemeId == themeId)
				{
					ids.Add(location.Id);
				}
			}
			return ids;
		}

		public List<string> GetAllUnlockedLocationIds(SmurfsPlayerData playerData)
		{
			List<string> ids = new List<string>();
			foreach (CollectionLocationData location in locations)
			{
				if (IsUnlocked(location, playerData))
				{
					ids.Add(location.Id);
				}
			}
			return ids;
		}
	}
}
