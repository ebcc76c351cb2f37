/*
 * Holds every value kept about the player in public fields. SmurfsSaveService writes and reads
 * these fields as JSON, and code such as SmurfInventory and DecorationDetailView changes them
 * directly before calling Save. CreateNewPlayer builds the data for a first start. Otherwise the
 * field initializers supply empty collections, and a loaded file replaces any of them it holds,
 * since the serializer uses ObjectCreationHandling.Replace. BoosterInventory keeps booster counts
 * by type.
 */
using System;
using System.Collections.Generic;
using QuameVio.ExampleProject;
using QuameVio.Lannodex.Collection;
using Smurfs.MVCS.Model;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Everything kept about the player, saved as JSON by SmurfsSaveService.
	/// </summary>
	public class SmurfsPlayerData
	{
		/// <summary>
		/// These opening amounts are applied only by CreateNewPlayer; a data object made with plain
		/// new starts at 0 coins and 0 smurfberries.
		/// </summary>
		private const int StartingCoins = 200;
		private const int StartingSmurfberries = 50;
		private const string StartingLocationId = "villageLocation";

		// Wallet, hearts and boosters
		public int coins;
		public int smurfberries;
		public DateTimeOffset unlimitedHeartsEndTime;
		public int extraHearts;
		public BoosterInventory boosterInventory = new BoosterInventory();

		// Progress
		public DateTimeOffset timeOfInstall;
		public int highestLevelCompletedIndex;
		public int lastLevelCompleted;

		// Collection
		public string CurrentCollectionLocationId = StartingLocationId;
		/// <summary>
		/// Starts with an empty npcs array rather than null, so a data object not built by
		/// CreateNewPlayer still has an array to read.
		/// </summary>
		public PlacematPlayerData placematPositions = new PlacematPlayerData { npcs = new NpcPlacematData[0] };
		public List<string> unlockedNPCs = new List<string>();
		public List<string> decorationsSeenInventory = new List<string>();
		public bool smurfberryDecorationsFTUEShown;

		// Smurf decoration requests, by smurf id
		public Dictionary<string, SmurfDecorRequest> smurfDecorRequests = new Dictionary<string, SmurfDecorRequest>();
		public DateTimeOffset smurfLastRequestTime;
		public bool smurfRequestFTUEShown;

		// Minimap events
		public List<string> minimapEventsPlayed = new List<string>();
		public string activeMinimapEventId;
		public int activeMinimapEventProgress;
		public DateTimeOffset activeMinimapEventStartTime;
		public string activeMinimapEventLastLevelOutcome;
		public DateTimeOffset activeMinimapLastLevelOutcomeDate;
		public bool activeMinimapEventFTUEPopupShown;
		public bool activeMinimapEventTimeOutPopupShown;
		public bool activeMinimapEventIntroAnimShown;
		public bool activeMinimapEventRewardsGiven;

		// Facebook
		public string facebookId;
		public bool earnedFacebookIncent;

		// Ads and purchases
		public bool hasOptedInForTargetedAds;
		public List<IapPurchase> iapPurchaseHistory = new List<IapPurchase>();
		public int rvViewsToday;
		public DateTimeOffset rvLastViewTime;
		public int rvCollectionViews;
		public DateTimeOffset rvLastViewTimeCollection;
		public int interstitialViewsToday;
		public int interstitialPlaysSinceView;
		public DateTimeOffset interstitialLastViewTime;
		public DateTimeOffset interstitialGracePeriodEndDate;

		/// <summary>
		/// The data a first start begins with.
		/// </summary>
		public static SmurfsPlayerData CreateNewPlayer()
		{
			// Used by SmurfsSaveService.Load when there is no file or it cannot be read. Its three
			// placemat NPCs replace the empty array, and Clumsy starts at a different location
			// from the other two.
			return new SmurfsPlayerData
			{
				coins = StartingCoins,
				smurfberries = StartingSmurfberries,
				timeOfInstall = DateTimeOffset.Now,
				placematPositions = new PlacematPlayerData { npcs = new[]
				{
					new NpcPlacematData("PapaSmurf", "PapaSmurf", StartingLocationId, new int2(12, 10), false),
					new NpcPlacematData("Brainy", "Brainy", StartingLocationId, new int2(8, 14), false),
					new NpcPlacematData("Clumsy", "Clumsy", "mushroomLocation", new int2(10, 6), false)
				} }
			};
		}

		/// <summary>
		/// Returns the field as it stands; DecorationDetailView compares it with a price before
		/// subtracting that price from the field.
		/// </summary>
		public int GetSmurfBerries()
		{
			return smurfberries;
		}
	}

	/// <summary>
	/// How many of each booster the player holds.
	/// </summary>
	public class BoosterInventory
	{
		public Dictionary<BoosterType, int> counts = new Dictionary<BoosterType, int>();

		public int this[BoosterType type]
		{
			get
			{
				int count;
				// TryGetValue lets a type never added read as 0, and the getter never adds an
				// entry.
				return counts.TryGetValue(type, out count) ? count : 0;
			}
		}

		public void Add(BoosterType type, int amount)
		{
			// Reads through the indexer so the first Add of a type starts from 0; for example,
			// adding 3 and then -1 leaves 2.
			counts[type] = this[type] + amount;
		}
	}

	/// <summary>
	/// One in-app purchase the player made.
	/// </summary>
	public class IapPurchase
	{
		public DateTime date;
	}
}
