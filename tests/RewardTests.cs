/*
 * Tests the reward and smurf-request services on a simulated game world. Rewards cover chest rows
 * drawn from the downloaded reward database or from defaults, tooltip bounds, the chest chosen for
 * a streak day or a hefty rank, and granting rewards into the saved player data. Requests are
 * followed from creation to their payout on the placemat. Constants are changed by merging JSON
 * over the downloaded file and reloading it, and Ready gives a player who passes the request level
 * check with every request chance at 1. Both services are singletons reached through shortcuts, so
 * each test starts the world first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.ServerService;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static QuameVio.ExampleProject.BoosterType;

public class RewardTests
{
	/// <summary>
	/// The shortcuts read Instance on every use, so a service rebuilt with CreateInstance is picked
	/// up.
	/// </summary>
	static RewardSystemService Rewards => RewardSystemService.Instance;
	static SmurfsRequestService Requests => SmurfsRequestService.Instance;

	/// <summary>
	/// Adds up the rolled quantity of every entry of that type, so it gives 0 when the reward has
	/// none.
	/// </summary>
	static int Quantity(RewardData r, BoosterType type) => r.boosters.Where(b => b.booster == type).Sum(b => b.GetRolledQuantity());
	/// <summary>
	/// Counts everything except unlimited hearts, which lets a hefty reward be split into boosters
	/// and heart hours.
	/// </summary>
	static int NotHearts(RewardData r) => r.boosters.Where(b => b.booster != UnlimitedHearts).Sum(b => b.GetRolledQuantity());

	// the downloaded constants with some values changed
	static void SetConstants(string changes)
	{
		// Starts from the downloaded constants so that only the keys named in changes differ.
		JObject all = JObject.Parse(File.ReadAllText(PriorityDownloadManager.Instance.GetLocalPath("GameConstants.json")));
		// JObject.Merge overwrites matching keys and adds new ones. JObject.Parse accepts the
		// unquoted keys the callers pass.
		all.Merge(JObject.Parse(changes));
		string path = Path.Combine(Application.persistentDataPath, "constants.json");
		File.WriteAllText(path, all.ToString());
		// LoadFromFile must succeed, so a malformed change string fails the test here.
		Assert.True(GameConstants.LoadFromFile(path));
	}

	// a started game whose player may get requests; every request chance is 1 unless changed
	static SmurfsPlayerData Ready(string changes = "")
	{
		SmurfsPlayerData player = GameWorld.Start();
		// Level index 19 is the lowest the request table accepts; 18 is refused.
		player.highestLevelCompletedIndex = 19;
		player.smurfRequestFTUEShown = true;
		// The changes are appended after the three default chances, and the chance1 -1 cases
		// expect a key given there to take effect over its default.
		SetConstants("{SMURF_DECOR_REQUEST_CHANCE_RANGE_0:1,SMURF_DECOR_REQUEST_CHANCE_RANGE_1:1,SMURF_DECOR_REQUEST_CHANCE_RANGE_2:1," + changes + "}");
		return player;
	}

	/// <summary>
	/// Looks up the view by unique id with Single, so a missing or repeated id throws.
	/// </summary>
	static PlacematNpcView View(string id) => GameWorld.OnScreen<PlacematNpcView>("Placemat").Single(v => v.ViewModel.UniqueNpcId == id);

	static Button RequestButton(PlacematNpcView v) => (Button)typeof(PlacematNpcView).GetField("m_requestButton", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(v);

	[Fact]
	public void SampleChestsGiveTheirPoolsRowsOrTheirDefault()
	{
		GameWorld.Start();
		// The row is drawn at random, so thirty draws are taken.
		for (int i = 0; i < 30; i++)
		{
			// level 5: the 30-60 coins row or the berries + star row, not the level-20 row
			RewardData wood = Rewards.GetRewardForChestType(5, ChestType.Wood);
			Assert.True(Quantity(wood, CoinsSingle) is >= 30 and <= 60 || Quantity(wood, SmurfberrySingle) is >= 10 and <= 20 && Quantity(wood, StarShower) == 1);
		}
		// Silver at level 5 gives 70 to 110 coins together with one or two SuperFill.
		RewardData silver = Rewards.GetRewardForChestType(5, ChestType.Silver);
		Assert.InRange(Quantity(silver, CoinsSingle), 70, 110);
		Assert.InRange(Quantity(silver, SuperFill), 1, 2);
	}

	/// <summary>
	/// Level 5 Wood is expected to give 7 every time, so the weight-0 row with 8 is never drawn.
	/// Level 9 Silver keeps the pool 1 row that needs level 10, while level 8 drops it and falls
	/// back to 51-100. Gold has no row and falls back to 101-150. The cohort B row with 11 is in no
	/// expected range.
	/// </summary>
	[Theory]
	[InlineData(5, ChestType.Wood, 7, 7)]
	[InlineData(9, ChestType.Silver, 9, 9)]
	[InlineData(8, ChestType.Silver, 51, 100)]
	[InlineData(5, ChestType.Gold, 101, 150)]
	public void ChestRowsAreKeptByCohortPoolLevelAndWeight(int level, ChestType chest, int minCoins, int maxCoins)
	{
		GameWorld.Start();
		// Replaces the reward database with four rows written as cohort, pool, weight, required
		// level and coins. For example, "A,0,1,1,7" becomes cohort A, pool 0, weight 1, required
		// level 1 and one CoinsSingle booster of 7.
		File.WriteAllText(PriorityDownloadManager.Instance.GenerateLocalPath("RewardDatabaseV2.json"), "{rewards:["
			+ string.Join(",", new[] { "A,0,1,1,7", "A,0,0,1,8", "A,1,1,10,9", "B,1,1,1,11" }.Select(row => row.Split(',')).Select(r =>
				$"{{cohort:'{r[0]}',pool:{r[1]},weight:{r[2]},requiredLevel:{r[3]},boosters:[{{booster:'CoinsSingle',quantity:{r[4]}}}]}}")) + "]}");
		// The service is rebuilt so that it reads the file just written.
		RewardSystemService.CreateInstance(SmurfsSaveService.Instance, PriorityDownloadManager.Instance);

		for (int i = 0; i < 10; i++)
		{
			Assert.InRange(Quantity(Rewards.GetRewardForChestType(level, chest), CoinsSingle), minCoins, maxCoins);
		}
	}

	/// <summary>
	/// Each expected string gives the coin, any-booster and unlimited-heart ranges and whether an
	/// NPC can drop, in the format built below.
	/// </summary>
	[Theory]
	[InlineData(ChestType.Wood, "coins 30-120 boosters 0-21 hours 0-0 npc False")]
	[InlineData(ChestType.Silver, "coins 70-110 boosters 1-2 hours 0-0 npc False")]
	[InlineData(ChestType.Gold, "coins 150-150 boosters 2-2 hours 1-1 npc False")]
	[InlineData(ChestType.Jeweled, "coins 0-0 boosters 104-153 hours 1-1 npc False")]
	[InlineData(ChestType.Rainbow, "coins 100-100 boosters 0-0 hours 0-0 npc True")]
	[InlineData(ChestType.Hefty1, "coins 0-0 boosters 6-6 hours 9-9 npc False")]
	public void TooltipBoundsCoverTheChestsPool(ChestType chest, string expected)
	{
		GameWorld.Start();
		PossibleRewards b = Rewards.GetPossibleRewardsForChestType(chest);
		Assert.Equal(expected, $"coins {b.minCoins}-{b.maxCoins} boosters {b.minAnyBooster}-{b.maxAnyBooster} hours {b.minUnlimitedHearts}-{b.maxUnlimitedHearts} npc {b.hasNpc}");
	}

	[Fact]
	public void StreakDaysAndHeftyRanksPickTheirChests()
	{
		GameWorld.Start();
		// Day 0 gives no chest, days 1-4 give Wood, 5-6 Silver and 7 Gold. Day 8 starts over with
		// Wood, and day 14 gives Gold again.
		Assert.Equal("None Wood Wood Wood Wood Silver Silver Gold Wood Gold", string.Join(" ", new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, 14 }.Select(Rewards.GetBoxTypeForDay)));
		// Ranks 1-100 give Hefty1, 101-500 Hefty2 and 501-1000 Hefty3; rank 0 and ranks above 1000
		// fall back to Wood.
		Assert.Equal("Wood Hefty1 Hefty1 Hefty2 Hefty2 Hefty3 Hefty3 Wood", string.Join(" ", new[] { 0, 1, 100, 101, 500, 501, 1000, 1001 }.Select(Rewards.GetChestTypeForHeftyRank)));
		// hefty chests: random boosters, then unlimited-heart hours
		Assert.Equal("6+9 5+5 4+2", string.Join(" ", new[] { 1, 101, 1000 }.Select(Rewards.GetRewardBasedOnRankForHeftysChallenge)
			.Select(reward => NotHearts(reward) + "+" + Quantity(reward, UnlimitedHearts))));
		// other ranks take a database Wood row (never coins with berries, unlike the default)
		RewardData wood = Rewards.GetRewardBasedOnRankForHeftysChallenge(2000);
		Assert.False(Quantity(wood, CoinsSingle) > 0 && Quantity(wood, SmurfberrySingle) > 0);
	}

	[Theory]
	[InlineData(RewardSequenceType.HEFTYSCHALLENGE, "HEFTYCHALLENGE", "HEFTYCHALLENGE")]
	[InlineData(RewardSequenceType.DAILYWHEEL, "DAILYGIFT", "DAILYGIFT")]
	[InlineData(RewardSequenceType.IAP, "BUYCOINS", "BUYBERRIES")]
	public void GrantingPutsTheShownRewardInThePlayersData(RewardSequenceType sequence, string coinEffector, string berryEffector)
	{
		SmurfsPlayerData player = GameWorld.Start();
		RewardData reward = Rewards.GetRewardForChestType(5, ChestType.Silver);
		// A drawn silver reward gets one extra entry of each other kind, so a single grant touches
		// every inventory path.
		reward.boosters.Add(new BoosterTouple(SmurfberrySingle, 5, null));
		reward.boosters.Add(new BoosterTouple(UnlimitedHearts, 3, null));
		reward.boosters.Add(new BoosterTouple(ExtraHearts, 1, null));
		reward.boosters.Add(new BoosterTouple(NPCUnlock, 1, "goldenFountain"));
		int shown = Quantity(reward, CoinsSingle), superFill = Quantity(reward, SuperFill);
		int coins = player.coins, berries = player.smurfberries;

		// Granting twice checks that amounts add up rather than overwrite.
		Rewards.UpdateRewardDataInInventory(reward, sequence);
		Rewards.UpdateRewardDataInInventory(reward, sequence);

		Assert.Equal(coins + 2 * shown, player.coins);
		Assert.Equal(berries + 10, player.smurfberries);
		Assert.Equal(2 * superFill, player.boosterInventory[SuperFill]);
		// Two grants of one extra heart give 2, and two grants of 3 hours stack to 6 hours from
		// now. The unlocked NPC is listed only once.
		Assert.Equal(2, player.extraHearts);
		Assert.InRange((player.unlimitedHeartsEndTime - DateTimeOffset.UtcNow).TotalHours, 5.99, 6);
		Assert.Equal(new[] { "goldenFountain" }, player.unlockedNPCs);
		// The log names the effector per sequence: IAP logs coins as BUYCOINS and berries as
		// BUYBERRIES, while the other sequences use one name for both.
		Assert.Contains(GameWorld.Log, line => line.Contains("coins (" + coinEffector + ")"));
		Assert.Contains(GameWorld.Log, line => line.Contains("smurfberries (" + berryEffector + ")"));
		// The save file already holds the new coin total after the grants.
		Assert.Equal(player.coins, (int)JObject.Parse(File.ReadAllText(SmurfsSaveService.SavePath))["coins"]);
	}

	[Fact]
	public void ARequestShowsOnItsSmurfsViewAndPaysOnceFulfilled()
	{
		SmurfsPlayerData player = Ready();
		// With every chance at 1, the request lands on villageLocation for either PapaSmurf or
		// Brainy.
		Assert.True(Requests.TryRunSmurfDecorationRequest(out string location, out string smurf, out string decor));
		Assert.Equal("villageLocation", location);
		Assert.Contains(smurf, new[] { "PapaSmurf", "Brainy" });

		// The view picks up the request only after the Collection is reloaded.
		GameWorld.ReloadCollection();
		Assert.Equal(decor, View(smurf).ViewModel.DecorationRequest);
		Assert.True(RequestButton(View(smurf)).gameObject.activeSelf);

		Requests.FulfillSmurfDecorRequest(smurf, "placed-" + decor);
		GameWorld.ReloadCollection();
		Assert.True(View(smurf).ViewModel.DecorationRequestComplete);
		int coins = player.coins;
		RequestButton(View(smurf)).onClick.Invoke();
		SmurfDatabase.Instance.TryGetDecorationData(decor, out DecorationData data);
		// The payout equals the requested decoration's coinBonus from the database.
		Assert.Equal(coins + data.coinBonus, player.coins);
		Assert.False(Requests.HasSmurfDecorRequest(smurf));
	}

	/// <summary>
	/// The level check refuses index 18. The cooldown depends on the berry balance: with 99
	/// berries, 29 minutes is too soon and 31 is enough; with 100 to 999 berries the wait is over
	/// 60 minutes; with 1000 it is over 240. With range 1's chance at -1, 50 berries are refused
	/// and 500 are not.
	/// </summary>
	[Theory]
	[InlineData(18, 999, 50, 1, false)]
	[InlineData(19, 29, 99, 1, false)]
	[InlineData(19, 31, 99, 1, true)]
	[InlineData(19, 59, 100, 1, false)]
	[InlineData(19, 61, 999, 1, true)]
	[InlineData(19, 239, 1000, 1, false)]
	[InlineData(19, 241, 1000, 1, true)]
	[InlineData(19, 999, 50, -1, false)]
	[InlineData(19, 999, 500, -1, true)]
	public void RequestsWaitForLevelCooldownAndChanceOfTheBerryRange(int level, int minutesAgo, int berries, int chance1, bool made)
	{
		SmurfsPlayerData player = Ready("SMURF_DECOR_REQUEST_CHANCE_RANGE_1:" + chance1);
		player.highestLevelCompletedIndex = level;
		player.smurfberries = berries;
		player.smurfLastRequestTime = DateTimeOffset.UtcNow.AddMinutes(-minutesAgo);

		Assert.Equal(made, Requests.TryRunSmurfDecorationRequest(out _, out string smurf, out _));
		// A refused request may leave smurf null, so an empty id is checked instead.
		Assert.Equal(made, Requests.HasSmurfDecorRequest(smurf ?? ""));
	}

	[Theory]
	[InlineData(25, 30, "mushroomHouse")]
	[InlineData(25, 31, "flowerBed")]
	[InlineData(33, 40, "mushroomHouse")]
	public void ThePriceBorderIsTheBalanceTimesTheMultiplierRoundedUp(int berries, int price, string decor)
	{
		// the pricier group; its decorations of the current location (flowerBed alone) first, then of the theme
		Ready("SMURF_DECOR_REQUEST_SMURFBERRY_PRICE_CHANCE_VALUE:-1").smurfberries = berries;
		// With pinkHouse made unrequestable, the pick is between flowerBed and mushroomHouse. At
		// 25 berries, price 30 leaves flowerBed out of the pricier group and 31 puts it in. At 33
		// berries, price 40 is still not above the border, because rounding up lifts the border to
		// 40.
		SmurfDatabase.Instance.decorations.Find(d => d.id == "pinkHouse").isRequestable = false;
		SmurfDatabase.Instance.decorations.Find(d => d.id == "flowerBed").price = price;
		Assert.True(Requests.TryRunSmurfDecorationRequest(out _, out _, out string requested));
		Assert.Equal(decor, requested);
	}

	/// <summary>
	/// One existing request on villageLocation still lets it be chosen, while two move the choice
	/// to mushroomLocation. Likewise, 29 extra Brainy placements still allow it and 30 do not.
	/// </summary>
	[Theory]
	[InlineData(1, 0, "villageLocation")]
	[InlineData(2, 0, "mushroomLocation")]
	[InlineData(0, 29, "villageLocation")]
	[InlineData(0, 30, "mushroomLocation")]
	public void ASmurfIsChosenOnTheCurrentLocationUnderItsCaps(int requestsThere, int moreSmurfsThere, string location)
	{
		SmurfsPlayerData player = Ready();
		for (int i = 0; i < requestsThere; i++)
		{
			Requests.AddSmurfDecorRequest("other" + i, "bridge", "villageLocation");
		}
		player.placematPositions.npcs = player.placematPositions.npcs.Concat(Enumerable.Range(0, moreSmurfsThere)
			.Select(i => new NpcPlacematData("Brainy" + i, "Brainy", "villageLocation", new int2(i, 0), false))).ToArray();

		Assert.True(Requests.TryRunSmurfDecorationRequest(out string chosenLocation, out string smurf, out _));
		Assert.Equal(location, chosenLocation);
		// The chosen smurf's own placement is on the chosen location.
		Assert.Equal(location, player.placematPositions.npcs.First(npc => npc.npcId == smurf).location);
	}

	[Fact]
	public void AForcedRequestMovesASmurfFromAnotherLocationToTheCurrentOne()
	{
		SmurfsPlayerData player = GameWorld.Start();
		Requests.AddSmurfDecorRequest("PapaSmurf", "pinkHouse", "villageLocation");
		Requests.AddSmurfDecorRequest("Brainy", "flowerBed", "villageLocation");

		// PapaSmurf and Brainy already have requests, so Clumsy is chosen and moved to
		// villageLocation at tile (25, 13).
		Assert.True(Requests.ForceSmurfDecorationRequest("villageLocation", out string smurf, out string decor));
		Assert.Equal("Clumsy", smurf);
		NpcPlacematData clumsy = player.placematPositions.npcs.Single(npc => npc.npcId == "Clumsy");
		Assert.Equal(("villageLocation", 25, 13), (clumsy.location, clumsy.tilePosition.x, clumsy.tilePosition.y));

		// After a reload, the moved smurf's view shows the request and its button.
		GameWorld.ReloadCollection();
		Assert.Equal(decor, View("Clumsy").ViewModel.DecorationRequest);
		Assert.True(RequestButton(View("Clumsy")).gameObject.activeSelf);
	}

	[Fact]
	public void RequestBookkeeping()
	{
		GameWorld.Start();
		Requests.AddSmurfDecorRequest("Brainy", "pinkHouse", "villageLocation");
		// A second request for Brainy is ignored: pinkHouse stays his request and mushroomLocation
		// counts none.
		Requests.AddSmurfDecorRequest("Brainy", "flowerBed", "mushroomLocation");
		Assert.True(Requests.TryGetSmurfDecorRequest("Brainy", out string decor) && decor == "pinkHouse");
		Assert.Equal((1, 0), (Requests.SmurfRequestCountOnLocation("villageLocation"), Requests.SmurfRequestCountOnLocation("mushroomLocation")));
		Assert.True(Requests.TryGetSmurfNpcIdByDecorRequest("pinkHouse", out string smurf) && smurf == "Brainy");
		Assert.True(Requests.TryGetSmurfFirstRequest(out smurf, out decor) && smurf == "Brainy" && decor == "pinkHouse");
		Assert.True(Requests.IsDecorRequestNotFulfilled("pinkHouse"));

		Requests.FulfillSmurfDecorRequest("Brainy", "pinkHouse1");
		// Fulfilling twice sends one COMPLETED event and marks pinkHouse as no longer unfulfilled.
		Requests.FulfillSmurfDecorRequest("Brainy", "pinkHouse1");
		Assert.True(Requests.HasFulfilledSmurfDecorRequest("Brainy"));
		Assert.False(Requests.IsDecorRequestNotFulfilled("pinkHouse"));
		Assert.Single(SwrveComponent.Instance.SDK.SentEvents, e => e.name == "smurf_request" && e.payload["state"] == "COMPLETED");

		// Removing the request leaves no first request and brings the village count back to zero.
		Requests.RemoveSmurfDecorRequest("Brainy");
		Assert.False(Requests.TryGetSmurfFirstRequest(out _, out _));
		Assert.Equal(0, Requests.SmurfRequestCountOnLocation("villageLocation"));
	}
}
