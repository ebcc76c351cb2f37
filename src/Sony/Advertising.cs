/*
 * Decides when rewarded and interstitial ads may load and play, on top of AdService, using rules
 * read from remote resources and view counts stored in the saved player data. Init must run first:
 * it sets the static instance and finds the AdService on the same GameObject, and every static
 * method reaches AdService through that instance. OnSwrveResourcesUpdated fills the static rule
 * objects and, on the first call that reads every rule without throwing, starts two polling
 * coroutines that keep one ad of each kind requested while the rules allow it. The play methods
 * show an ad through AdService and, when the view ends, update counters, save and log analytics.
 */
namespace Sony {
	using UnityEngine;
	using UnityEngine.SceneManagement;
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using QuameVio.Lannodex;
	using QuameVio.Popups;
	using MopubConsent = MoPubBase.Consent;

	public class Advertising : MonoBehaviour {
		public const string TargetedAdsConsentPopupShownPlayerprefsKey = "TargetedAdsConsentPopupShown";

		/// <summary>
		/// Set by the first Init. The static methods below dereference it directly, so they must
		/// not run before Init.
		/// </summary>
		private static Advertising instance;
		private static Action adCallback;
		/// <summary>
		/// Resolved on each access, so these follow whatever the save service currently holds.
		/// </summary>
		private static SmurfsSaveService SaveService {
			get {
				return SmurfsSaveService.Instance;
			}
		}
		private static SmurfsPlayerData PlayerData {
			get {
				return SaveService.playerData;
			}
		}

		private Action<bool> onRewardedAdFinished;
		private float userSavedVolume = 1f;
		private bool adLoadsInvoked = false;
		/// <summary>
		/// Set by each rewarded play and consumed by the next pre-level interstitial attempt, which
		/// is then skipped once.
		/// </summary>
		private bool doSkipOneInterstitialPlay = false;
		/// <summary>
		/// Cached cohort name. An empty value means the lookup has not found one, and
		/// GetRewardedAdABCohort repeats the search while it stays empty.
		/// </summary>
		private string rewardedAdABCohort = string.Empty;
		private string currentAdReward;
		private AdLocation currentPlacement;

		/// <summary>
		/// Filled by OnSwrveResourcesUpdated and read by every rule check below.
		/// </summary>
		private static RewardedAdRules rewardedAdRules;
		private static InterstitialRules interstitialRules;

		private AdService adService;


		void Start () {
			// Restores a volume that MuteBGM left in PlayerPrefs, for example when the app stopped
			// while an ad was playing.
			RestoreBGM();
		}

		public void Init() {
			// Only the first call takes effect; later calls return early and leave instance
			// unchanged. A missing AdService is only logged, which leaves adService null.
			if(instance != null) {
				return;
			}

			instance = this;

			adService = gameObject.GetComponent<AdService>();
			if (adService == null) {
				Debug.LogError("Null AdService.");
			}
		}

		public static void ShowGdprConsentDialog(Action onConsentPopupFailed, Action<bool> onConsentPopupCompleted) {
			instance.adService.ShowGdprConsentDialog(onConsentPopupFailed, onConsentPopupCompleted);
		}

		/// <summary>
		/// Every 1.13 seconds, requests the shared rewarded video if none is loaded or loading and
		/// either the collection rules or the general rules allow a view. The collection check is
		/// evaluated first, so its counter resets and its save happen on every tick that reaches
		/// it.
		/// </summary>
		IEnumerator KeepRewardedAdLoaded() {
			while(true) {
				yield return new WaitForSeconds(1.13f);

				if(adService.IsRewardedAdLoaded || adService.IsRewardedAdLoading) {
					SonyLog.Log(this, "Aborting Rewarded Ad load: Ad already loaded or loading.");
				}
				else if(AreRewardedAdRequirementsMet(AdLocation.COLLECTIONCOINS) || AreRewardedAdRequirementsMet(AdLocation.ANYREWARDED)) {
					adService.RequestRewardedVideo(AdLocation.ANYREWARDED);
				}
			}
		}

		bool AreRewardedAdRequirementsMet(AdLocation placement) {
			// Returns false until cloud sync has succeeded, save data exists and the SDK is
			// initialized. The collection placement uses its own count and timer; every other
			// placement shares the daily count, cooldown and minimum level.
			if(!SmurfsSaveService.cloudSyncSuccessful || SaveService == null || PlayerData == null || !instance.adService.IsInitialized) {
				return false;
			}

			if(placement == AdLocation.COLLECTIONCOINS) {
				// With a timer of 60 and a last view at 10:00, views reset after 11:00.
				if(PlayerData.rvLastViewTimeCollection.AddMinutes(rewardedAdRules.collectionTimer) < DateTimeOffset.Now) {
					PlayerData.rvCollectionViews = 0;
				}

				// With the midnight reset on, a last view on an earlier calendar day also clears
				// the count, even inside the timer window.
				if(rewardedAdRules.collectionResetsAtMidnight) {
					if(PlayerData.rvLastViewTimeCollection.Date != DateTimeOffset.Now.Date) {
						PlayerData.rvCollectionViews = 0;
					}
				}

				// Saves on every check, because the resets above may have changed the counter.
				SaveService.Save(false);

				// A maximum of 0 blocks every collection view.
				if(PlayerData.rvCollectionViews >= rewardedAdRules.collectionMaxViews) {
					SonyLog.Log(instance, "Rewarded Ad load aborted: Too many collection ad views.");
					return false;
				}
			}
			else {
				// For example, with minimumLevel 10 and lastLevelCompleted 9, the check fails.
				if(rewardedAdRules.minimumLevel > PlayerData.lastLevelCompleted) {
					SonyLog.Log(instance, "Rewarded Ad load aborted: Not past required level.");
					return false;
				}

				DateTimeOffset lastViewTime = PlayerData.rvLastViewTime;
				int adViews;
				// Compares local calendar dates. A last view on an earlier day zeroes the daily
				// count in player data, but it is not saved here.
				if(lastViewTime.Date == DateTimeOffset.Now.Date) {
					adViews = PlayerData.rvViewsToday;
				}
				else {
					adViews = 0;
					PlayerData.rvViewsToday = 0;
				}

				if(adViews >= rewardedAdRules.sharedViewsPerDay) {
					SonyLog.Log(instance, "Rewarded Ad load aborted: Too many views today.");
					return false;
				}

				// For example, with sharedTimer 30 and a last view at 14:00, views are allowed
				// only after 14:30.
				if(DateTimeOffset.Now <= PlayerData.rvLastViewTime.AddMinutes(rewardedAdRules.sharedTimer)) {
					SonyLog.Log(instance, "Rewarded Ad load aborted: Cooldown not yet completed.");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Checks run in this order: the placement switch, the rule limits, then whether AdService
		/// holds a loaded video. All placements share that one video.
		/// </summary>
		public static bool IsPlacementReady(AdLocation placement) {
			if(!IsPlacementEnabled(placement)) {
				SonyLog.Log(instance, "Rewarded Ad load aborted: Placement not enabled.");
				return false;
			}

			if(!instance.AreRewardedAdRequirementsMet(placement)) {
				return false;
			}

			if(!instance.adService.IsRewardedAdLoaded) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Placements missing from the switch, such as ANYREWARDED and the interstitial ones, are
		/// reported as disabled.
		/// </summary>
		public static bool IsPlacementEnabled(AdLocation placement) {
			switch(placement) {
			case AdLocation.INGAMEBOOSTER:
				return rewardedAdRules.allowIngameBooster;
			case AdLocation.OUTOFHEARTS:
				return rewardedAdRules.allowOutOfHearts;
			case AdLocation.PRELEVELBOOSTER:
			case AdLocation.PRERANDOMBOOSTER:
				return rewardedAdRules.allowPrelevelBooster;
			case AdLocation.SECONDCHANCE:
				return rewardedAdRules.allowSecondChance;
			case AdLocation.COLLECTIONCOINS:
				return rewardedAdRules.allowCollectionCoins;
			}
			return false;
		}

		public static void PlayRewardedVideo(AdLocation placement, string reward, Action<bool> onVideoFinished) {
			if(!instance.adService.IsInitialized) {
				return;
			}

			// Placement, reward and callback live in single instance fields, so only one rewarded
			// play is tracked at a time. The shared ANYREWARDED unit always plays; the placement
			// only steers counters and analytics.
			instance.currentPlacement = placement;
			instance.currentAdReward = reward;
			instance.onRewardedAdFinished = onVideoFinished;
			NewPopupService.Instance.LoadingIndicatorVisible = true;
			instance.MuteBGM();
			instance.adService.PlayRewardedVideo(AdLocation.ANYREWARDED, instance.OnRewardedVideoFinished);

			instance.LogAnalyticsEvent(AdEventType.STARTED, instance.currentPlacement);
			instance.doSkipOneInterstitialPlay = true;
		}

		/// <summary>
		/// AdService calls this on close, passing whether the reward event fired.
		/// </summary>
		void OnRewardedVideoFinished(bool didWatch) {
			// Music comes back whether or not the video was watched.
			instance.RestoreBGM();
			if(didWatch) {
				// General placements increment the shared daily count and restart the cooldown;
				// collection views increment their own count.
				if(instance.currentPlacement != AdLocation.COLLECTIONCOINS) {
					PlayerData.rvViewsToday++;
					PlayerData.rvLastViewTime = DateTimeOffset.Now;
				}
				else {
					PlayerData.rvCollectionViews++;
					// Only the first view in a window stamps the time. With a 60-minute timer,
					// views at 10:00 and 10:40 both count toward one window that resets after
					// 11:00.
					if(PlayerData.rvCollectionViews == 1) {
						PlayerData.rvLastViewTimeCollection = DateTimeOffset.Now;
					}
				}

				SaveService.Save(false);
				LogAnalyticsEvent(AdEventType.REWARDED, currentPlacement);
			}
			else {
				SonyLog.Log(this, "Video view was not completed. Will not reward. (If in Editor, this is a test)");
				LogAnalyticsEvent(AdEventType.SKIPPED, currentPlacement);
			}

			// Hidden before the caller's callback runs.
			NewPopupService.Instance.LoadingIndicatorVisible = false;

			if(onRewardedAdFinished != null) {
				onRewardedAdFinished(didWatch);
			}
		}

		/// <summary>
		/// Every 1.04 seconds, checks the interstitial rules and requests an ad when all of them
		/// pass. Failures tied to slow-changing state wait longer: 60 s when interstitials are
		/// disabled, 120 s inside the purchase grace period and 10 s before the install age is
		/// reached. Every other failure retries on the next tick.
		/// </summary>
		IEnumerator KeepInterstitialLoaded() {
			while(true) {
				yield return new WaitForSeconds(1.04f);

				if(!interstitialRules.enabled) {
					SonyLog.Log(this, "Interstitial load aborted: Interstitials not enabled");
					yield return new WaitForSeconds(60);
					continue;
				}

				// An empty purchase history leaves MinValue, which never falls inside the grace
				// window.
				DateTime mostRecentPurchaseDate = DateTime.MinValue;
				for(int i=0 ; i < SaveService.playerData.iapPurchaseHistory.Count ; i++) {
					if(SaveService.playerData.iapPurchaseHistory[i].date > mostRecentPurchaseDate) {
						mostRecentPurchaseDate = SaveService.playerData.iapPurchaseHistory[i].date;
					}
				}

				// For example, with iapGracePeriod 3 and a purchase two days ago, the purchase is
				// later than now minus three days, so loading waits.
				if(mostRecentPurchaseDate > DateTime.Now.AddDays(-1 * interstitialRules.iapGracePeriod)) {
					SonyLog.Log(this, "Interstitial load aborted: Within IAP grace period.");
					yield return new WaitForSeconds(120);
					continue;
				}

				TimeSpan timeSinceInstall = DateTimeOffset.Now - PlayerData.timeOfInstall;
				// For example, with minimumAgeInDays 2, loading waits until 48 hours after
				// install.
				if(timeSinceInstall.TotalHours < interstitialRules.minimumAgeInDays * 24) {
					SonyLog.Log(this, "Interstitial load aborted: Player age requirement not reached");
					yield return new WaitForSeconds(10);
					continue;
				}

				if(adService.IsInterstitialLoaded || adService.IsInterstitialLoading) {
					SonyLog.Log(this, "Interstial load aborted: Already loaded or currently loading");
					continue;
				}

				if(PlayerData.lastLevelCompleted < interstitialRules.minimumLevel) {
					SonyLog.Log(this, "Interstitial load aborted: Minumum level requirement not reached");
					continue;
				}

				// Compares UTC dates. A last view on an earlier UTC day clears the count instead
				// of checking the daily limit.
				if(PlayerData.interstitialLastViewTime.UtcDateTime.Date != DateTimeOffset.UtcNow.UtcDateTime.Date) {
					PlayerData.interstitialViewsToday = 0;
				}
				else if(PlayerData.interstitialViewsToday >= interstitialRules.maxViewsPerDay) {
					SonyLog.Log(this, "Interstitial load aborted: Too many views today");
					continue;
				}

				// interstitialPlaysSinceView is raised by PlayInterstitial and reset when a view ends.
				if(PlayerData.interstitialPlaysSinceView < interstitialRules.playsPerView) {
					SonyLog.Log(this, "Interstitial load aborted: Cooldown not yet reached");
					continue;
				}

				adService.RequestInterstitial();
			}
		}

		public static bool PlayInterstitial(int placement) {
			// Placement 0 is pre-level and any other value is post-level. The value must equal the
			// configured location, or nothing is shown. Returns true only when an interstitial is
			// handed to AdService.
			AdLocation adLocation = placement == 0 ? AdLocation.INTERSTITIAL_PRELVL : AdLocation.INTERSTITIAL_POSTLVL;
			
			if(placement != interstitialRules.location) {
				SonyLog.Log(instance, "Aborting interstitial display - placement not enabled.");
				return false;
			}

			// Counted on every attempt that passes the location check, including attempts skipped
			// or not shown below, so plays build toward playsPerView even while nothing shows.
			PlayerData.interstitialPlaysSinceView++;

			if(placement == 0 && instance.doSkipOneInterstitialPlay) {
				SonyLog.Log(instance, "Aborting interstitial display - just watched a rewarded ad.");
				instance.doSkipOneInterstitialPlay = false;
				instance.LogAnalyticsEvent(AdEventType.SKIPPED, adLocation);
				return false;
			}

			if(PlayerData.interstitialGracePeriodEndDate > DateTimeOffset.Now) {
				SonyLog.Log(instance, "Aborting interstitial display - Within IAP grace period.");
				return false;
			}

			// AdService runs this when the interstitial is dismissed. It restarts the plays count
			// and adds a view for today, both of which the polling loop checks.
			Action onInterstitialPlayed = () => {
				PlayerData.interstitialPlaysSinceView = 0;
				PlayerData.interstitialViewsToday++;
				PlayerData.interstitialLastViewTime = DateTimeOffset.UtcNow;
				SaveService.Save(false);
				Debug.Log(PlayerData.interstitialViewsToday);
			};

			if(instance.adService.IsInterstitialLoaded) {
				instance.LogAnalyticsEvent(AdEventType.STARTED, adLocation);
				SonyLog.Log(instance, "Displaying interstitial");
				instance.adService.DisplayInterstitial(onInterstitialPlayed);
				return true;
			}
			return false;
		}

		public static void CalculateInterstitialGracePeriod(float purchasePrice) {
			// Only purchases priced above iapPriceRequirement extend the grace period. The end
			// date only moves later, so a shorter new window never cuts an existing one.
			if(purchasePrice > interstitialRules.iapPriceRequirement) {
				DateTimeOffset newEndDate = DateTimeOffset.Now.AddDays(interstitialRules.iapGracePeriod);
				if(newEndDate > PlayerData.interstitialGracePeriodEndDate) {
					PlayerData.interstitialGracePeriodEndDate = newEndDate;
					SaveService.Save(false);
				}
			}
		}

		//Returns true if the rewarded ad rules are set to show in-game banners on rewarded ad rewards like Extra Moves
		public static bool UseInGameBanners {
			get {
				return instance != null && rewardedAdRules.useInGameBanners;
			}
		}


		void MuteBGM() {
			// The saved volume is written to PlayerPrefs at once, so RestoreBGM can bring it back
			// even after a restart.
			PlayerPrefs.SetFloat("AdsSavedBgmVolume", AudioManager.instance.bgmVolume);
			PlayerPrefs.Save();
			AudioManager.instance.SetBackgroundMusicVolume(0);
		}

		void RestoreBGM() {
			// The key is deleted after restoring, so a second call, such as Start after an ad has
			// closed, leaves the volume alone.
			if(PlayerPrefs.HasKey("AdsSavedBgmVolume")) {
				float oldVolume = PlayerPrefs.GetFloat("AdsSavedBgmVolume");
				AudioManager.instance.SetBackgroundMusicVolume(oldVolume);
				PlayerPrefs.DeleteKey("AdsSavedBgmVolume");
			}
		}

		void LogAnalyticsEvent(AdEventType triggerType, AdLocation adLocation, string rewardType = null, string error = null) {
			// Reward and error fields are added only when non-empty, so the event always has the
			// three base fields.
			var eventData = new Dictionary<string, object>();
			eventData.Add("adLocation", adLocation);
			eventData.Add("adEventTrigger", triggerType.ToString());
			eventData.Add("abCohort", GetRewardedAdABCohort());
			if(!string.IsNullOrEmpty(rewardType)) {
				eventData.Add("adReward", rewardType);
			}
			if(!string.IsNullOrEmpty(error)) {
				eventData.Add("adError", error);
			}

			Analytics.Custom_Event("advertising", eventData);
		}

		private string GetRewardedAdABCohort() {
			// Scans AB_COHORT_1 through AB_COHORT_20. The first value containing "Payer" wins at
			// once; otherwise the last value containing "Nonpayer" is kept. The match is
			// case-sensitive, so "Nonpayer" does not match "Payer". For example, values
			// "Nonpayer_A" at 3 and "Payer_B" at 7 give "Payer_B".
			if(rewardedAdABCohort != string.Empty) {
				return rewardedAdABCohort;
			}
			string bestCohort = string.Empty;
			for(int i=1 ; i <= 20 ; i++) {
				string currentCohort = string.Empty;
				if(GameConstants.TryGetString("AB_COHORT_"+i, out currentCohort)) {
					if(currentCohort.Contains("Payer")) {
						bestCohort = currentCohort;
						break;
					}
					if(currentCohort.Contains("Nonpayer")) {
						bestCohort = currentCohort;
					}
				}
			}
			rewardedAdABCohort = bestCohort;
			return rewardedAdABCohort;
		}


		public static void OnSwrveResourcesUpdated() {
			// Reruns on each resource update. Interstitial rules come from the first of
			// IAD_RULES_CONDITIONS_1 to _3 whose resourceInUse is 1. General rewarded rules come
			// from RAD_RULES_CONDITIONS or its _2 to _4 variants, and collection rules from
			// RAD_RULES_COLLECTION or _2, where the flag is the string "true". A group with no
			// resource in use keeps its previous values. Any exception stops reading at that point
			// and is logged.
			try {
				var resources = SwrveComponent.Instance.SDK.ResourceManager;

				string resourceInUse = string.Empty;
				for(int i=1 ; i < 4 ; i++) {
					string abName = "IAD_RULES_CONDITIONS_"+i;
					if(resources.GetResourceAttribute<int>(abName, "resourceInUse", 0) == 1) {
						resourceInUse = abName;
						break;
					}
				}

				if(resourceInUse != string.Empty) {
					// Values arrive as strings. A non-numeric value makes Convert throw
					// FormatException, which the catch below logs.
					interstitialRules.enabled = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "enabled", "0")) == 1;
					interstitialRules.minimumLevel = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "minimumLevel", "0"));
					interstitialRules.minimumAgeInDays = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "minimumAgeInDays", "0"));
					interstitialRules.maxViewsPerDay = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "maxViewsPerDay", "999"));
					interstitialRules.playsPerView = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "playsPerView", "3"));
					interstitialRules.location = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "location", "0"));
					interstitialRules.iapGracePeriod = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "iapGracePeriod", "0"));
				}
				else {
					SonyLog.Error(instance, "No interstitial ad rules resource in use!");
				}

				// The allow flags have no variants and always come from one resource.
				rewardedAdRules.allowIngameBooster = Convert.ToBoolean(resources.GetResourceAttribute("RAD_RULES_STATES", "allowIngameBooster", "false"));
				rewardedAdRules.allowOutOfHearts = Convert.ToBoolean(resources.GetResourceAttribute("RAD_RULES_STATES", "allowOutOfHearts", "false"));
				rewardedAdRules.allowPrelevelBooster = Convert.ToBoolean(resources.GetResourceAttribute("RAD_RULES_STATES", "allowPrelevelBooster", "false"));
				rewardedAdRules.allowSecondChance = Convert.ToBoolean(resources.GetResourceAttribute("RAD_RULES_STATES", "allowSecondChance", "false"));
				rewardedAdRules.allowCollectionCoins = Convert.ToBoolean(resources.GetResourceAttribute("RAD_RULES_STATES", "allowCollectionCoins", "false"));
				rewardedAdRules.useInGameBanners = Convert.ToBoolean(resources.GetResourceAttribute("RAD_RULES_STATES", "useInGameBanners", "false"));

				resourceInUse = string.Empty;
				for(int i=1 ; i < 5 ; i++) {
					string abName = "RAD_RULES_CONDITIONS";
					if(i != 1) {
						abName += "_"+i;
					}
					if(resources.GetResourceAttribute<int>(abName, "resourceInUse", 0) == 1) {
						resourceInUse = abName;
						break;
					}
				}

				if(resourceInUse != string.Empty) {
					rewardedAdRules.minHrsSinceInstallToView = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "minHrsSinceInstallToView", "0"));
					// The resource key sharedMaxViewsPerDay fills sharedViewsPerDay.
					rewardedAdRules.sharedViewsPerDay = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "sharedMaxViewsPerDay", "0"));
					rewardedAdRules.sharedTimer = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "sharedTimer", "0"));
					rewardedAdRules.minimumLevel = Convert.ToInt32(resources.GetResourceAttribute(resourceInUse, "minimumLevel", "10"));
				}
				else {
					SonyLog.Error(instance, "No general rewarded ad rules resource in use!");
				}

				resourceInUse = string.Empty;
				for(int i=1 ; i < 3 ; i++) {
					string abName = "RAD_RULES_COLLECTION";
					if(i != 1) {
						abName += "_"+i;
					}
					if(resources.GetResourceAttribute(abName, "resourceInUse", "false") == "true") {
						resourceInUse = abName;
						break;
					}
				}
				
				if(resourceInUse != string.Empty) {
					// Read as typed ints, with 60 minutes as the fallback cadence.
					rewardedAdRules.collectionTimer = resources.GetResourceAttribute<int>(resourceInUse, "cadence", 60);
					rewardedAdRules.collectionMaxViews = resources.GetResourceAttribute<int>(resourceInUse, "maxViews", 0);
					rewardedAdRules.collectionResetsAtMidnight = Convert.ToBoolean(resources.GetResourceAttribute(resourceInUse, "resetAtMidnight", "false"));
				}
				else {
					SonyLog.Error(instance, "No collection ad rules resource in use!");
				}

				// The coroutines start only once, and only after a full read, so neither polling
				// loop begins before the rules are filled.
				if(!instance.adLoadsInvoked) {
					instance.adLoadsInvoked = true;
					SonyLog.Log(instance, "Ad rules read; starting the ad polling.");
					instance.StartCoroutine(instance.KeepInterstitialLoaded());
					instance.StartCoroutine(instance.KeepRewardedAdLoaded());
				}
			}
			catch (Exception e) {
				SonyLog.Error(instance, "OnSwrveResourcesUpdated received "+e+": "+e.Message);
			}
		}
	}
}
