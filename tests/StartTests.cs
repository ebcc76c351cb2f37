/*
 * Two xUnit facts check game start-up. The first calls GameWorld.Start and checks that the
 * singleton services exist, the load flags are set, the ad rules were logged and the collection
 * screen was built, with placemat views matching the saved player data. The second resets the
 * world and writes a reward database and a constants file to disk. It then builds
 * RewardSystemService from them and checks the booster it rolls.
 */
using System.IO;
using System.Linq;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using QuameVio.ServerService;
using QuameVio.ToolTips;
using Sony;
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void PreloaderMakesTheServicesAndBuildsTheCollectionScreen()
	{
		SmurfsPlayerData player = GameWorld.Start();

		Assert.NotNull(RewardSystemService.Instance);
		Assert.NotNull(SmurfsRequestService.Instance);
		Assert.True(MinimapEventManager.Instance.minimapDataLoaded);
		Assert.NotNull(NewPopupService.Instance);
		Assert.NotNull(ToolTipService.instance);
		Assert.NotNull(AudioManager.instance);
		Assert.NotNull(FbService.instance);
		Assert.True(GameConstants.ConstantsLoaded);
		Assert.True(ServerTime.isServerTimeFetched);
		Assert.NotNull(GameWorld.Find<AdService>().GetComponent<Advertising>());
		Assert.Contains(GameWorld.Log, line => line.Contains("Ad rules read"));

		Assert.NotNull(GameWorld.Find<CollectionPanesController>().transform.parent.GetComponent<Canvas>().worldCamera);
		Assert.NotNull(GameWorld.Find<CollectionPanesController>());
		Assert.NotNull(GameWorld.Find<HeartService>());
		Assert.NotNull(GameWorld.Find<RewardedAdFreeCoins>());
		Assert.Single(GameWorld.OnScreen<FacebookBadge>());
		Assert.NotNull(GameWorld.Find<MinimapView>().ViewModel);
		// The saved placemat npcs at the player's current collection location must match the
		// PlacematNpcView objects under "Placemat". Both are sorted before comparing, so order
		// does not matter but a missing or extra view fails.
		var placed = player.placematPositions.npcs.Where(npc => npc.location == player.CurrentCollectionLocationId).Select(npc => npc.npcId);
		var views = GameWorld.OnScreen<PlacematNpcView>("Placemat").Select(view => view.ViewModel.NpcTypeId);
		Assert.Equal(placed.OrderBy(id => id), views.OrderBy(id => id));
	}

	[Fact]
	public void RewardSystemServiceReadsItsDatabaseFromTheDownloadFolder()
	{
		GameWorld.Reset();
		string downloads = PriorityDownloadManager.Instance.GenerateLocalPath("RewardDatabaseV2.json");
		Directory.CreateDirectory(Path.GetDirectoryName(downloads));
		// The only reward is in cohort "T", the same group the constants file written next names,
		// and its SuperFill quantity range of 4 to 6 is what the InRange assertion checks.
		File.WriteAllText(downloads, "{\"rewards\":[{\"cohort\":\"T\",\"pool\":0,\"weight\":1,\"requiredLevel\":1,\"boosters\":[{\"booster\":\"SuperFill\",\"isQuantityRandom\":true,\"minQuantity\":4,\"maxQuantity\":6}]}]}");
		File.WriteAllText(Path.Combine(Application.persistentDataPath, "constants.json"), "{\"CHEST_REWARD_SHEET_GROUP\":\"T\"}");
		// Constants and the download file are both in place before CreateInstance is called.
		GameConstants.LoadFromFile(Path.Combine(Application.persistentDataPath, "constants.json"));

		RewardSystemService.CreateInstance(SmurfsSaveService.Load(), PriorityDownloadManager.Instance);
		RewardData reward = RewardSystemService.Instance.GetRewardForChestType(5, ChestType.Wood);

		BoosterTouple booster = Assert.Single(reward.boosters);
		Assert.Equal(BoosterType.SuperFill, booster.booster);
		Assert.InRange(booster.GetRolledQuantity(), 4, 6);
	}
}
