/*
 * Exercises the ad rules from start to finish. Each test starts a fresh game through GameWorld,
 * sometimes on a rewritten copy of the sample ad rules. It then sets player counters and
 * timestamps, drives frames with GameWorld.Run, and checks player data, the events recorded by
 * SwrveComponent's SDK and the log. Private state is read or cleared through reflection with
 * Field, and MoPubManager's callbacks are fired directly with Raise, so closes and expiries can be
 * played without a real video.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using QuameVio.ExampleProject;
using QuameVio.Lannodex;
using QuameVio.Popups;
using QuameVio.ServerService;
using Sony;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class AdTests
{
	/// <summary>
	/// Reaches private fields, static or instance; Field uses these flags for every lookup.
	/// </summary>
	const BindingFlags Hidden = BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance;

	// Starts the game on the sample ad rules with changes ("RES.attribute=value"); runs the first polls.
	static SmurfsPlayerData Start(params string[] changes)
	{
		// Kept so the finally can put the sample path back even when parsing, writing or the start
		// throws; later starts then read the unchanged sample.
		string sample = SwrveSDK.ResourcesFile;
		try
		{
			// With no changes the sample file is read as is and no temporary file is written.
			if (changes.Length > 0)
			{
				var rules = JObject.Parse(File.ReadAllText(sample));
				// Each change splits on both '.' and '=', so "RAD_RULES_COLLECTION_2.maxViews=5"
				// gives ["RAD_RULES_COLLECTION_2", "maxViews", "5"]. Only the first three parts
				// are used, the value is always stored as a JSON string, and ??= creates a
				// resource object that the sample lacks.
				foreach (string[] c in changes.Select(c => c.Split('.', '=')))
				{
					(rules[c[0]] ??= new JObject())[c[1]] = c[2];
				}
				// The rewritten rules go to a new temporary file, so the sample file itself is
				// never changed.
				SwrveSDK.ResourcesFile = Path.GetTempFileName();
				File.WriteAllText(SwrveSDK.ResourcesFile, rules.ToString());
			}
			SmurfsPlayerData player = GameWorld.Start();
			// Two seconds of frames let the ad service run its first polls before anything is
			// checked.
			GameWorld.Run(2f);
			return player;
		}
		finally
		{
			SwrveSDK.ResourcesFile = sample;
		}
	}

	/// <summary>
	/// When owner is a Type the field is read as static with a null target; otherwise it is an
	/// instance field of owner's runtime type.
	/// </summary>
	static T Field<T>(object owner, string name)
	{
		return (T)(owner as Type ?? owner.GetType()).GetField(name, Hidden).GetValue(owner as Type == null ? owner : null);
	}

	/// <summary>
	/// Fires one of MoPubManager's static event delegates as the ad SDK would, passing the rewarded
	/// ad unit id as the only argument.
	/// </summary>
	static void Raise(string name)
	{
		Field<Delegate>(typeof(MoPubManager), name).DynamicInvoke("REWARDED_AD_UNIT_ID");
	}

	/// <summary>
	/// Looked up on each use, since every start builds a new world with a new AdService.
	/// </summary>
	static AdService Ads => GameWorld.Find<AdService>();

	/// <summary>
	/// Payloads of the recorded events with that name, in the SDK list's order.
	/// </summary>
	static List<Dictionary<string, string>> Events(string name)
	{
		return SwrveComponent.Instance.SDK.SentEvents.Where(e => e.name == name).Select(e => e.payload).ToList();
	}

	/// <summary>
	/// The adEventTrigger values, such as STARTED or SKIPPED, of one placement's advertising
	/// events; the placement is matched by its enum name.
	/// </summary>
	static IEnumerable<string> AdEvents(AdLocation location)
	{
		return Events("advertising").Where(e => e["adLocation"] == location.ToString()).Select(e => e["adEventTrigger"]);
	}

	[Fact]
	public void TheRulesInUseAreReadAndThePollingStartsOnce()
	{
		// Switches which rule sets are in use and overrides single values. The asserts then check
		// that values come from the sets marked in use, for example minimumLevel 7 from
		// RAD_RULES_CONDITIONS_2. resourceInUse is written both as 0/1 and as false/true.
		Start("IAD_RULES_CONDITIONS_2.enabled=0", "IAD_RULES_CONDITIONS_3.resourceInUse=1", "RAD_RULES_STATES.allowPrelevelBooster=true",
			"RAD_RULES_CONDITIONS.resourceInUse=0", "RAD_RULES_CONDITIONS_2.resourceInUse=1", "RAD_RULES_CONDITIONS_2.minimumLevel=7",
			"RAD_RULES_COLLECTION.resourceInUse=false", "RAD_RULES_COLLECTION_2.resourceInUse=true", "RAD_RULES_COLLECTION_2.maxViews=5");

		var interstitial = Field<InterstitialRules>(typeof(Advertising), "interstitialRules");
		Assert.Equal((false, 10, 6, 3, 3), (interstitial.enabled, interstitial.minimumLevel, interstitial.maxViewsPerDay,
			interstitial.playsPerView, interstitial.iapGracePeriod));
		var rewarded = Field<RewardedAdRules>(typeof(Advertising), "rewardedAdRules");
		Assert.Equal((7, 0, 5, 60, false), (rewarded.minimumLevel, rewarded.sharedTimer, rewarded.collectionMaxViews,
			rewarded.collectionTimer, rewarded.collectionResetsAtMidnight));
		// allowPrelevelBooster=true turns on PRELEVELBOOSTER, which RewardedPlacementRules shows
		// refused on the unchanged sample.
		Assert.True(Advertising.IsPlacementEnabled(AdLocation.PRELEVELBOOSTER));

		// A second resource update must not start a second polling loop. With the log cleared,
		// 11.3 seconds of frames give 9 to 11 aborted rewarded loads; a doubled loop would give
		// about twice that.
		Advertising.OnSwrveResourcesUpdated();
		GameWorld.Log.Clear();
		GameWorld.Run(11.3f);
		Assert.InRange(GameWorld.Log.Count(line => line.Contains("Aborting Rewarded Ad load")), 9, 11);
	}

	[Fact]
	public void ARewardedVideoPlaysMutedAndIsCountedAndLogged()
	{
		SmurfsPlayerData player = Start();
		// Level 5 passes the SECONDCHANCE level rule, which level 4 fails in
		// RewardedPlacementRules.
		player.lastLevelCompleted = 5;
		Assert.True(Advertising.IsPlacementReady(AdLocation.SECONDCHANCE));
		// A volume other than the default 1 shows that the music returns to its earlier value, not
		// to a default.
		AudioManager.instance.SetBackgroundMusicVolume(0.6f);
		bool? watched = null;

		Advertising.PlayRewardedVideo(AdLocation.SECONDCHANCE, "moves", result => watched = result);
		// While the video is requested the loading indicator shows and the music is muted to 0.
		Assert.True(NewPopupService.Instance.LoadingIndicatorVisible);
		Assert.Equal(0f, AudioManager.instance.bgmVolume);
		// Half a second of frames lets the video finish and report its reward.
		GameWorld.Run(0.5f);

		Assert.True(watched);
		Assert.False(NewPopupService.Instance.LoadingIndicatorVisible);
		// Compared to three decimal places because the volume is a float.
		Assert.Equal(0.6f, AudioManager.instance.bgmVolume, 3);
		// A SECONDCHANCE view counts toward the daily total but not toward the collection views.
		Assert.Equal((1, 0), (player.rvViewsToday, player.rvCollectionViews));
		Assert.Equal(new[] { "STARTED", "REWARDED" }, AdEvents(AdLocation.SECONDCHANCE));
		// Every advertising event carries the player's A/B cohort name.
		Assert.All(Events("advertising"), e => Assert.Equal("RewardedAds_Nonpayer_B", e["abCohort"]));
		// After another 1.5 seconds a new rewarded ad has loaded to replace the one used.
		GameWorld.Run(1.5f);
		Assert.True(Ads.IsRewardedAdLoaded);
	}

	[Fact]
	public void ASkippedVideoGivesMusicBackAndAnExpiredOneIsReplaced()
	{
		SmurfsPlayerData player = Start();
		bool? watched = null;
		Advertising.PlayRewardedVideo(AdLocation.COLLECTIONCOINS, "coins", result => watched = result);
		// The person closes the video before its end: no reward is reported.
		Field<System.Collections.IList>(GameWorld.Find<MoPubManager>(), "pending").Clear();
		Raise("OnRewardedVideoClosedEvent");

		Assert.False(watched);
		// The music is back at 1 because no other volume was set in this test.
		Assert.Equal(1f, AudioManager.instance.bgmVolume);
		// A skipped collection video adds nothing to rvCollectionViews.
		Assert.Equal(0, player.rvCollectionViews);
		Assert.Equal(new[] { "STARTED", "SKIPPED" }, AdEvents(AdLocation.COLLECTIONCOINS));

		GameWorld.Run(1.5f);
		Assert.True(Ads.IsRewardedAdLoaded);
		// Emptying MoPubAndroid's loadedRewarded set before the expiry leaves the placement with
		// no loaded ad; 1.5 seconds of frames then load a replacement.
		Field<HashSet<string>>(typeof(MoPubAndroid), "loadedRewarded").Clear();
		Raise("OnRewardedVideoExpiredEvent");
		Assert.False(Advertising.IsPlacementReady(AdLocation.COLLECTIONCOINS));
		GameWorld.Run(1.5f);
		Assert.True(Advertising.IsPlacementReady(AdLocation.COLLECTIONCOINS));
	}

	[Theory]
	[InlineData(AdLocation.PRELEVELBOOSTER, 9, 0, 999, "Placement not enabled")]
	[InlineData(AdLocation.SECONDCHANCE, 4, 0, 999, "Not past required level")]
	[InlineData(AdLocation.SECONDCHANCE, 5, 8, 0, "Too many views today")]
	[InlineData(AdLocation.SECONDCHANCE, 5, 8, -1, null)]
	[InlineData(AdLocation.SECONDCHANCE, 5, 7, 29, "Cooldown not yet completed")]
	[InlineData(AdLocation.SECONDCHANCE, 5, 7, 31, null)]
	[InlineData(AdLocation.COLLECTIONCOINS, 0, 3, 0, "Too many collection ad views")]
	[InlineData(AdLocation.COLLECTIONCOINS, 0, 3, 61, null)]
	public void RewardedPlacementRules(AdLocation placement, int level, int views, int ago, string refusal)
	{
		// Each row sets the level, the view counts and the time of the last view, then checks
		// readiness and, on refusal, that the log names the reason. SECONDCHANCE needs level 5.
		// Eight views today are refused unless the last view was in another month. Seven views are
		// refused 29 minutes after the last view but pass at 31. Three collection views are
		// refused until 61 minutes have passed.
		SmurfsPlayerData player = Start();
		player.lastLevelCompleted = level;
		// Both view counters and both last-view times get the same values, so one row serves
		// either placement.
		player.rvViewsToday = player.rvCollectionViews = views;
		// ago: minutes; negative: months (the same day of another month)
		player.rvLastViewTime = player.rvLastViewTimeCollection = ago < 0 ? DateTimeOffset.Now.AddMonths(ago) : DateTimeOffset.Now.AddMinutes(-ago);
		GameWorld.Log.Clear();

		Assert.Equal(refusal == null, Advertising.IsPlacementReady(placement));
		// Rows expected to pass check only readiness, not the log.
		Assert.True(refusal == null || GameWorld.Log.Any(line => line.Contains(refusal)));
	}

	[Fact]
	public void WithoutTheMidnightResetCollectionViewsResetAfterTheTimer()
	{
		// With resetAtMidnight off, 3 collection views stay refused 59 minutes after the last view
		// and are allowed at 61, so the timer boundary lies between the two.
		SmurfsPlayerData player = Start("RAD_RULES_COLLECTION.resetAtMidnight=false");
		player.rvCollectionViews = 3;
		player.rvLastViewTimeCollection = DateTimeOffset.Now.AddMinutes(-59);
		Assert.False(Advertising.IsPlacementReady(AdLocation.COLLECTIONCOINS));
		player.rvLastViewTimeCollection = DateTimeOffset.Now.AddMinutes(-61);
		Assert.True(Advertising.IsPlacementReady(AdLocation.COLLECTIONCOINS));
	}

	[Fact]
	public void AnInterstitialLoadsAfterEnoughPlaysAndCountsAView()
	{
		SmurfsPlayerData player = Start();
		player.lastLevelCompleted = 10;
		// The call with 1 adds no play: the three calls with 0 then bring the count to exactly 3.
		Assert.False(Advertising.PlayInterstitial(1));
		for (int i = 0; i < 3; i++)
		{
			Assert.False(Advertising.PlayInterstitial(0));
		}
		Assert.Equal(3, player.interstitialPlaysSinceView);
		// Three plays are enough here, and 1.5 seconds of frames give the interstitial time to
		// load.
		GameWorld.Run(1.5f);

		Assert.True(Advertising.PlayInterstitial(0));
		GameWorld.Run(0.5f);
		// Showing the ad resets plays since view to 0 and counts one view today.
		Assert.Equal((0, 1), (player.interstitialPlaysSinceView, player.interstitialViewsToday));
		Assert.Equal(new[] { "STARTED" }, AdEvents(AdLocation.INTERSTITIAL_PRELVL));
	}

	[Theory]
	[InlineData(10, 3, 0, 1, 2, 4, true)]
	[InlineData(9, 3, 0, 1, 2, 4, false)]
	[InlineData(10, 2, 0, 1, 2, 4, false)]
	[InlineData(10, 3, 6, 0, 2, 4, false)]
	[InlineData(10, 3, 6, 1, 2, 4, true)]
	[InlineData(10, 3, 0, 1, 0, 4, false)]
	[InlineData(10, 3, 0, 1, 2, 2, false)]
	public void InterstitialLoadRules(int level, int plays, int views, int viewMonthsAgo, int installDays, int purchaseDays, bool loads)
	{
		// With minimumAgeInDays=1 the install age matters. The first row loads: level 10, 3 plays,
		// 0 views, last view a month ago, installed 2 days ago, last purchase 4 days ago. Each
		// failing row changes one thing: level 9, 2 plays, 6 views with the last view this month,
		// install today, or a purchase 2 days ago. Six views with the last view a month ago still
		// load.
		SmurfsPlayerData player = Start("IAD_RULES_CONDITIONS_2.minimumAgeInDays=1");
		player.lastLevelCompleted = level;
		player.interstitialPlaysSinceView = plays;
		player.interstitialViewsToday = views;
		player.interstitialLastViewTime = DateTimeOffset.UtcNow.AddMonths(-viewMonthsAgo);
		player.timeOfInstall = DateTimeOffset.Now.AddDays(-installDays);
		player.iapPurchaseHistory.Add(new IapPurchase { date = DateTime.Now.AddDays(-purchaseDays) });
		GameWorld.Run(12f);

		Assert.Equal(loads, Ads.IsInterstitialLoaded);
	}

	[Fact]
	public void AnInterstitialIsSkippedAfterARewardedVideoAndInTheGracePeriod()
	{
		SmurfsPlayerData player = Start();
		player.lastLevelCompleted = 10;
		player.interstitialPlaysSinceView = 3;
		GameWorld.Run(1.5f);
		Advertising.PlayRewardedVideo(AdLocation.COLLECTIONCOINS, "coins", null);
		GameWorld.Run(0.5f);

		// The rewarded video just watched makes this interstitial skip, and the skip is recorded
		// as SKIPPED.
		Assert.False(Advertising.PlayInterstitial(0));
		Assert.Equal(new[] { "SKIPPED" }, AdEvents(AdLocation.INTERSTITIAL_PRELVL));
		// A period of 1.99 gives an end date about 3 days ahead (between 2.999 and 3 days); a
		// later end date already stored is kept, not shortened.
		Advertising.CalculateInterstitialGracePeriod(1.99f);
		Assert.InRange((player.interstitialGracePeriodEndDate - DateTimeOffset.Now).TotalDays, 2.999, 3);
		Assert.False(Advertising.PlayInterstitial(0));
		DateTimeOffset later = DateTimeOffset.Now.AddDays(9);
		player.interstitialGracePeriodEndDate = later;
		Advertising.CalculateInterstitialGracePeriod(1.99f);
		Assert.Equal(later, player.interstitialGracePeriodEndDate);

		player.interstitialGracePeriodEndDate = DateTimeOffset.Now;
		Assert.True(Advertising.PlayInterstitial(0));
		// The count is 6: the 3 set at the start plus one for each of the three calls. It is read
		// before any frame runs, whereas the earlier test saw it return to 0 after half a second.
		Assert.Equal(6, player.interstitialPlaysSinceView);
	}

	[Theory]
	[InlineData(true, "targetAds-opted-IN")]
	[InlineData(false, "targetAds-opted-OUT")]
	public void TheFirstTapUnderGdprShowsTheConsentDialogOnce(bool answer, string item)
	{
		SmurfsPlayerData player = Start();
		// GDPR is switched on after the start, so the consent dialog comes at the first tap; the
		// answer chooses the privacy item name.
		MoPubAndroid.IsGdprApplicable = true;
		MoPubAndroid.ConsentAnswer = answer;
		try
		{
			Button button = Field<Button>(GameWorld.Find<RewardedAdFreeCoins>(), "videoBtn");
			// Five seconds of frames let the free-coins button become ready before it is tapped.
			GameWorld.Run(5f);
			button.onClick.Invoke();
			GameWorld.Run(0.5f);

			Assert.Equal(answer, player.hasOptedInForTargetedAds);
			Assert.Equal(item, Assert.Single(Events("privacy"))["itemName"]);
			Assert.Empty(Events("advertising"));
			// The first tap only asked for consent and played no ad; this second tap plays the
			// video without raising another privacy event.
			button.onClick.Invoke();
			GameWorld.Run(0.5f);
			Assert.Single(Events("privacy"));
			Assert.Equal(1, player.rvCollectionViews);
		}
		finally
		{
			// GameWorld.Reset restores IsGdprApplicable but not ConsentAnswer, so it is put back
			// here.
			MoPubAndroid.ConsentAnswer = false;
		}
	}

	[Fact]
	public void FreeCoinsPlaysAVideoAndGrantsTheRolledCoins()
	{
		SmurfsPlayerData player = Start();
		Button button = Field<Button>(GameWorld.Find<RewardedAdFreeCoins>(), "videoBtn");
		// An age of 12 keeps the button hidden and 30 shows it, each after five seconds of frames.
		CoppaCompliance.SetAge(12);
		GameWorld.Run(5f);
		Assert.False(button.gameObject.activeSelf);
		CoppaCompliance.SetAge(30);
		GameWorld.Run(5f);
		Assert.True(button.gameObject.activeSelf);

		button.onClick.Invoke();
		GameWorld.Run(0.5f);
		// The tap hides the button and opens the reward popup with a single coin reward rolled
		// between 20 and 40.
		Assert.False(button.gameObject.activeSelf);
		var popup = NewPopupService.Instance.GetPopup<RewardSequencePopup>("RewardSequencePopup");
		Assert.True(popup.gameObject.activeSelf);
		var reward = Assert.Single(popup.Rewards);
		Assert.Equal(BoosterType.CoinsSingle, reward.Key);
		Assert.InRange(reward.Value, 20, 40);
		int coins = player.coins;
		popup.GetComponentInChildren<Button>().onClick.Invoke();

		// Collecting adds exactly the rolled amount, and the save file on disk holds the new
		// total.
		Assert.Equal(coins + reward.Value, player.coins);
		Assert.Equal(player.coins, (int)JObject.Parse(File.ReadAllText(SmurfsSaveService.SavePath))["coins"]);
		Assert.False(popup.gameObject.activeSelf);
		Assert.Equal(1, player.rvCollectionViews);
		GameWorld.Run(7f);
		Assert.True(button.gameObject.activeSelf);
	}

	[Fact]
	public void FreeCoinsStaysHiddenWhileNeitherRewardIsSetUp()
	{
		GameWorld.Start();
		string path = PriorityDownloadManager.Instance.GetLocalPath("GameConstants.json");
		JObject constants = JObject.Parse(File.ReadAllText(path));
		// Zero for the coin minimum and the smurfberry maximum leaves no reward to roll. After the
		// constants and the Collection screen are reloaded, the button stays hidden even though
		// the placement itself is ready.
		constants["COLLECTION_AD_COINS_MIN_AMOUNT"] = 0;
		constants["COLLECTION_AD_SMURFBERRIES_MAX_AMOUNT"] = 0;
		File.WriteAllText(path, constants.ToString());
		GameConstants.LoadFromFile(path);
		GameWorld.ReloadCollection();
		GameWorld.Run(6f);

		Assert.True(Advertising.IsPlacementReady(AdLocation.COLLECTIONCOINS));
		Assert.False(Field<Button>(GameWorld.Find<RewardedAdFreeCoins>(), "videoBtn").gameObject.activeSelf);
	}

	[Fact]
	public void TheAttachmentMovesAndPlaysItsPlacementsVideo()
	{
		SmurfsPlayerData player = Start();
		player.lastLevelCompleted = 5;
		var attachment = new GameObject("WatchVideo").AddComponent<RewardedVideoAttachment>();
		// As the editor wires it (the placeholder is its own child).
		Transform screen = new GameObject("Screen").transform;
		// defaultParent is set through reflection to a separate screen transform; the attachment
		// returns there when its button is tapped.
		typeof(RewardedVideoAttachment).GetField("defaultParent", Hidden).SetValue(attachment, screen);
		Transform point = new GameObject("AttachPoint").transform;
		point.position = new Vector3(40f, 25f, 0f);
		bool? watched = null;
		attachment.onVideoFinished += result => watched = result;

		attachment.Attach(point, AdLocation.SECONDCHANCE, "moves");
		Assert.Same(point, attachment.transform.parent);
		Assert.Equal(point.position, attachment.transform.position);
		attachment.GetComponentInChildren<Button>().onClick.Invoke();
		Assert.Same(screen, attachment.transform.parent);
		// Back under the screen, the attachment is moved to x = -3000 while the video plays.
		Assert.Equal(-3000f, attachment.transform.position.x);
		GameWorld.Run(0.5f);

		Assert.True(watched);
		// The SECONDCHANCE video counts as one view today.
		Assert.Equal(1, player.rvViewsToday);
	}
}
