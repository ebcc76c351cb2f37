/*
 * Tests the minimap event lifecycle against a CDN folder. MakeCdn copies the sample CDN files into
 * a new folder, replaces the event database with chosen events in cohort "A", and points
 * CdnRequest at it. The game is then started and run, so the manager downloads the database and
 * its files and picks an event. Dispose restores the CDN address and app version after each test,
 * since GameWorld.Reset does not touch them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.MinimapEvent;
using QuameVio.ServerService;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MinimapTests : IDisposable
{
	/// <summary>
	/// Read once when the class is first used, before any test changes them.
	/// </summary>
	static readonly string SampleCdn = CdnRequest.CdnAddress;
	static readonly string AppVersion = Application.version;

	/// <summary>
	/// xUnit disposes each test's instance after the test, so every test begins on the sample CDN
	/// and version.
	/// </summary>
	public void Dispose()
	{
		CdnRequest.CdnAddress = SampleCdn;
		Application.version = AppVersion;
	}

	static MinimapEventManager Manager => MinimapEventManager.Instance;

	static string Downloaded(string file) => PriorityDownloadManager.Instance.GetLocalPath(file);

	/// <summary>
	/// Hours count from now in UTC and are written in round-trip format; the defaults give a window
	/// from an hour ago to an hour ahead. The only file to download is "&lt;id&gt;_levels.json",
	/// which a test writes into the CDN folder when the event should be complete.
	/// </summary>
	static MinimapEventData Event(string id, double startHours = -1, double endHours = 1, int soonHours = 0, string minVersion = null)
	{
		DateTime now = DateTime.UtcNow;
		return new MinimapEventData
		{
			ID = id, minVersion = minVersion, numberOfLevels = 1, requiredLevel = 1, hoursBeforeComingSoon = soonHours,
			startTime = now.AddHours(startHours).ToString("o"), endTime = now.AddHours(endHours).ToString("o"),
			rewardPool = new string[0], levelsFileList = new string[0], loadFilesBeforeSceneLoad = new Dictionary<string, List<string>>(),
			filesToDownload = new Dictionary<string, string> { { "levels", id + "_levels.json" } }
		};
	}

	/// <summary>A CDN folder holding the sample files, with the database replaced by these events (cohort "A").</summary>
	static string MakeCdn(params MinimapEventData[] events)
	{
		string folder = Path.Combine(Path.GetTempPath(), "game-tests", "cdn-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		foreach (string file in Directory.GetFiles(SampleCdn))
		{
			File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
		}
		var database = ScriptableObject.CreateInstance<MinimapEventDatabase>();
		database.cohorts = new List<MinimapEventCohort> { new MinimapEventCohort { name = "A", minimapEvents = events.ToList() } };
		// Saved under a name without an extension; the file read back elsewhere is
		// MinimapEventDatabase.json.
		database.SaveToJson(Path.Combine(folder, "MinimapEventDatabase"));
		CdnRequest.CdnAddress = folder;
		return folder;
	}

	static void Own(SmurfsPlayerData player, string npcId)
	{
		// Appends an inventory NPC to the placemat data, which GetNpcReward then treats as owned.
		player.placematPositions.npcs = player.placematPositions.npcs.Append(new NpcPlacematData(npcId, npcId, "INVENTORY", new int2(0, 0), true)).ToArray();
	}

	[Fact]
	public void SampleEventIsDownloadedThenRunsItsLifecycle()
	{
		SmurfsPlayerData player = GameWorld.Start();
		// Two more seconds let the sample database and spring's files download.
		GameWorld.Run(2f);
		MinimapEventManager m = Manager;

		Assert.Equal(new[] { "spring" }, m.GetAllMinimapEvents().Select(e => e.ID));
		MinimapEventData spring = m.GetActiveOrUpcomingEvent();
		Assert.Equal("spring", spring.ID);
		Assert.Equal("spring", player.activeMinimapEventId);
		// Becoming active sends a minimap STARTED event for spring.
		Assert.Contains(SwrveComponent.Instance.SDK.SentEvents, e => e.name == "minimap" && e.payload["effector"] == "STARTED" && e.payload["eventId"] == "spring");
		Assert.Empty(m.GetMissingFiles(spring));
		Assert.NotEmpty(Downloaded("minimap_spring_3.json"));
		Assert.True(m.isActive);
		Assert.False(m.isComingSoon);

		// A win on level 2 does not make the reward due but a win on level 3 does, and a reward
		// already given stops it again.
		m.RecordLevelWin(2);
		Assert.Equal("WIN", player.activeMinimapEventLastLevelOutcome);
		Assert.False(m.ShouldRewardUserForTheCurrentEvent());
		m.RecordLevelLoss();
		Assert.Equal("LOSE", player.activeMinimapEventLastLevelOutcome);
		m.ResetLevelWinStatus();
		Assert.Equal("", player.activeMinimapEventLastLevelOutcome);
		m.RecordLevelWin(3);
		Assert.True(m.ShouldRewardUserForTheCurrentEvent());
		player.activeMinimapEventRewardsGiven = true;
		Assert.False(m.ShouldRewardUserForTheCurrentEvent());
		m.ResetMinimapLevelProgress();
		Assert.Equal(0, m.GetCurrentEventProgress());

		m.SetFtuePopupShownToUserToTrue();
		m.SetTimeRunningOutPopupShownToTrue();
		Assert.True(m.IsFtuePopupShown() && m.IsTimeRunningOutPopupShown());
		player.activeMinimapEventStartTime = DateTimeOffset.Now.AddHours(-2);
		// A start two hours back gives a time spent within 0.01 hours of 2.
		Assert.InRange(m.GetTimeSpent().TotalHours, 1.99, 2.01);
		m.ClearActiveMinimapEvent();
		Assert.Null(player.activeMinimapEventId);
		Assert.False(m.IsFtuePopupShown() || m.IsTimeRunningOutPopupShown() || player.activeMinimapEventRewardsGiven);

		// After clearing, spring is picked again because it was never completed;
		// CompleteCurrentEvent then records it as played and leaves no event.
		Assert.Equal("spring", m.GetActiveOrUpcomingEvent().ID);
		m.CompleteCurrentEvent();
		Assert.Equal(new[] { "spring" }, player.minimapEventsPlayed);
		Assert.Null(m.GetActiveOrUpcomingEvent());
		Assert.False(m.isActive);
	}

	[Fact]
	public void EventWhoseRewardWasGivenIsCompletedAtTheNextStart()
	{
		GameWorld.Start();
		GameWorld.Run(2f);
		Manager.GetActiveOrUpcomingEvent();
		SmurfsSaveService.Instance.playerData.activeMinimapEventRewardsGiven = true;
		// The reward flag is saved, then the game restarts from Preloader. The startup completes
		// the event: it adds it to minimapEventsPlayed and clears the active id and flag.
		SmurfsSaveService.Instance.Save();

		EnginePlayer.ClearWorld();
		new GameObject("Preloader").AddComponent<Preloader>();
		GameWorld.Run(1f);

		SmurfsPlayerData player = SmurfsSaveService.Instance.playerData;
		Assert.Equal(new[] { "spring" }, player.minimapEventsPlayed);
		Assert.True(string.IsNullOrEmpty(player.activeMinimapEventId));
		Assert.False(player.activeMinimapEventRewardsGiven);
	}

	[Theory]
	[InlineData("1.0.0", "any")]
	[InlineData("1.10.0", "any,v1.9")]
	[InlineData("9.0", "any,v1.9,v9.0")]
	[InlineData("junk", "any")]
	public void DatabaseRoundTripKeepsOnlyEventsTheAppVersionAllows(string appVersion, string expected)
	{
		// One event has an unreadable version. The saved text must not contain the plain id v1.9,
		// so the database is stored encrypted.
		string folder = MakeCdn(Event("any"), Event("v1.9", minVersion: "1.9"), Event("v9.0", minVersion: "9.0"), Event("bad", minVersion: "x.y"));
		string text = File.ReadAllText(Path.Combine(folder, "MinimapEventDatabase.json"));
		Assert.DoesNotContain("v1.9", text);

		// 1.0.0 allows only the event with no minimum. 1.10.0 passes 1.9, so versions are compared
		// as numbers, not text. 9.0 passes both. An unreadable app version allows only "any". The
		// "x.y" event is dropped in every row.
		Application.version = appVersion;
		var database = ScriptableObject.CreateInstance<MinimapEventDatabase>();
		database.LoadFromJsonString(text);

		Assert.Equal(expected.Split(','), database.GetMinimapEventData("A").Select(e => e.ID));
		Assert.Equal("any", database.GetMinimapEventData("any", "A").ID);
		Assert.Null(database.GetMinimapEventData("bad", "A"));
		// An unknown cohort B gives null for a single lookup and an empty list for all events.
		Assert.Null(database.GetMinimapEventData("any", "B"));
		Assert.Empty(database.GetMinimapEventData("B"));
	}

	[Theory]
	[InlineData("not an encrypted file")]
	[InlineData("{ not json")]
	public void UnreadableDatabaseIsRetriedUntilItReads(string content)
	{
		string folder = MakeCdn(Event("e"));
		string good = File.ReadAllText(Path.Combine(folder, "MinimapEventDatabase.json"));
		File.WriteAllText(Path.Combine(folder, "e_levels.json"), "{}");
		// The level file exists, so only the database can fail. Text beginning with "{" is
		// encrypted first, so it decrypts to broken JSON; the other row cannot be decrypted at
		// all.
		File.WriteAllText(Path.Combine(folder, "MinimapEventDatabase.json"), content.StartsWith("{") ? Encryption.Encrypt(content) : content);

		GameWorld.Start();
		Assert.False(Manager.minimapDataLoaded);
		// The failed read logs an error naming MinimapEventManager; once the good file is back,
		// ten seconds of frames are enough for a retry to load it.
		Assert.Contains(GameWorld.Log, line => line.StartsWith("Error") && line.Contains("MinimapEventManager"));

		File.WriteAllText(Path.Combine(folder, "MinimapEventDatabase.json"), good);
		GameWorld.Run(10f);
		Assert.True(Manager.minimapDataLoaded);
		Assert.Equal("e", Manager.GetActiveOrUpcomingEvent().ID);
	}

	[Theory]
	[InlineData(-1, 1, 0, true, "e", true, false)]
	[InlineData(2, 5, 3, true, "e", false, true)]
	[InlineData(4, 5, 3, true, null, false, false)]
	[InlineData(-2, -0.01, 0, true, null, false, false)]
	[InlineData(-1, 1, 0, false, null, false, false)]
	public void TimeWindowAndFilesDecideTheActiveEvent(double start, double end, int soon, bool onCdn, string expected, bool active, bool comingSoon)
	{
		// Start and end are hours from now, and soon is hoursBeforeComingSoon. A window around now
		// is active. A start in 2 hours with 3 soon hours is coming soon. A start in 4 hours lies
		// beyond the soon hours and is not returned, nor is an ended window. Without the level
		// file on the CDN nothing is returned. Only a returned event meets its download
		// requirement and has no missing files.
		string folder = MakeCdn(Event("e", start, end, soon));
		if (onCdn)
		{
			File.WriteAllText(Path.Combine(folder, "e_levels.json"), "{}");
		}
		GameWorld.Start();
		GameWorld.Run(2f);

		Assert.Equal(expected, Manager.GetActiveOrUpcomingEvent()?.ID);
		Assert.Equal(active, Manager.isActive);
		Assert.Equal(comingSoon, Manager.isComingSoon);
		MinimapEventData e = Manager.GetAllMinimapEvents().Single();
		Assert.Equal(expected != null, Manager.DownloadRequirementMet(e));
		Assert.Equal(expected != null ? new string[0] : new[] { "e_levels.json" }, Manager.GetMissingFiles(e));
	}

	[Fact]
	public void LevelRequirementHoldsBackTheEventAndItsFiles()
	{
		MinimapEventData e = Event("e");
		e.requiredLevel = 3;
		File.WriteAllText(Path.Combine(MakeCdn(e), "e_levels.json"), "{}");
		SmurfsPlayerData player = GameWorld.Start();
		GameWorld.Run(5f);
		Assert.Null(Manager.GetActiveOrUpcomingEvent());
		Assert.Empty(Downloaded("e_levels.json"));

		// requiredLevel 3 held the event and its file back; a highestLevelCompletedIndex of 2
		// meets it, and 20 seconds of frames are enough for the download.
		player.highestLevelCompletedIndex = 2;
		GameWorld.Run(20f);
		Assert.NotEmpty(Downloaded("e_levels.json"));
		Assert.Equal("e", Manager.GetActiveOrUpcomingEvent().ID);
	}

	[Fact]
	public void AnEventWithoutFilesToDownloadStillGetsItsLevelFiles()
	{
		MinimapEventData e = Event("e");
		// With filesToDownload null, levelsFileList alone names the file to fetch.
		e.filesToDownload = null;
		e.levelsFileList = new[] { "e_levels.json" };
		File.WriteAllText(Path.Combine(MakeCdn(e), "e_levels.json"), "{}");
		GameWorld.Start();
		GameWorld.Run(2f);

		Assert.NotEmpty(Downloaded("e_levels.json"));
		Assert.Equal("e", Manager.GetActiveOrUpcomingEvent()?.ID);
	}

	[Theory]
	[InlineData("Hefty,goldenFountain", null, "Hefty")]
	[InlineData("Hefty,goldenFountain", "Hefty", "goldenFountain")]
	[InlineData("PapaSmurf,Smurfette,unknown,goldenFountain", null, "goldenFountain")]
	[InlineData("Hefty,Brainy", "Hefty", null)]
	public void NpcRewardIsTheFirstUnownedPoolEntryWithData(string pool, string owned, string expected)
	{
		SmurfsPlayerData player = GameWorld.Start();
		if (owned != null)
		{
			Own(player, owned);
		}
		// The reward is the first pool entry that the player does not own and that has data.
		// Owning Hefty moves on to goldenFountain, entries such as "unknown" are skipped, and null
		// comes back when no entry qualifies.
		Assert.Equal(expected, Manager.GetNpcReward(new MinimapEventData { rewardPool = pool.Split(',') }));
	}

	[Fact]
	public void PrizeWindowShowsThePrizesAndPlayLoadsTheAtlasThenTheLevel()
	{
		SmurfsPlayerData player = GameWorld.Start();
		GameWorld.Run(2f);
		// The screen is rebuilt after the downloads so MinimapView shows the event's prizes.
		GameWorld.ReloadCollection();
		AssertPrizeWindow("Hefty", "goldenFountain");

		Own(player, "Hefty");
		GameWorld.ReloadCollection();
		AssertPrizeWindow("goldenFountain");

		Transform view = GameWorld.Find<MinimapView>().transform;
		// The play button loads MinimapLevel after the event's atlas has been read; prize_glow.png
		// is the 4-by-4 cell starting at x 4 of that atlas.
		Child(view, "m_playButton").GetComponent<Button>().onClick.Invoke();
		GameWorld.Run(0.5f);

		Assert.Equal("MinimapLevel", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.Contains("Log: TPackManager stand-in: 2 sprites from atlas minimap_spring_atlas.png", GameWorld.Log);
		Assert.Equal(new Rect(4, 0, 4, 4), TPackManager.GetSprite("prize_glow.png").rect);
	}

	[Fact]
	public void SummerPreviewIsPlayedOnceSpringIsCompleted()
	{
		Application.version = "9.0";
		GameWorld.Start();
		GameWorld.Run(2f);
		Assert.Equal("spring", Manager.GetActiveOrUpcomingEvent().ID);
		Manager.CompleteCurrentEvent();
		// An hour of frames in 60-second steps lets the summer preview be downloaded and picked,
		// with the app version set to 9.0 at the start.
		GameWorld.Run(3601f, 60f);
		Assert.Equal("summerPreview", Manager.GetActiveOrUpcomingEvent().ID);

		Child(GameWorld.Find<MinimapView>().transform, "m_playButton").GetComponent<Button>().onClick.Invoke();
		GameWorld.Run(0.5f);

		Assert.Equal("MinimapLevel", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		Assert.DoesNotContain(GameWorld.Log, line => line.Contains("Exception"));
	}

	static void AssertPrizeWindow(params string[] prizes)
	{
		Transform view = GameWorld.Find<MinimapView>().transform;
		// The window has three slots; the first prizes.Length show their prize sprite and "x1",
		// and the rest are hidden.
		for (int i = 0; i < 3; i++)
		{
			GameObject image = Child(view, "m_prizeWindowImages[" + i + "]");
			GameObject quantity = Child(view, "m_prizeWindowQuantityTexts[" + i + "]");
			Assert.Equal(i < prizes.Length, image.activeSelf);
			Assert.Equal(i < prizes.Length, quantity.activeSelf);
			if (i < prizes.Length)
			{
				Assert.Equal(prizes[i], image.GetComponent<Image>().sprite.name);
				Assert.Equal("x1", quantity.GetComponent<Text>().text);
			}
		}
	}

	static GameObject Child(Transform parent, string name)
	{
		// Single throws unless exactly one direct child has that name.
		return Enumerable.Range(0, parent.childCount).Select(parent.GetChild).Single(child => child.name == name).gameObject;
	}
}
