// Stand-in for the MoPub ads SDK: not the SDK; no ad network is reached. Requests "load" an ad, shows report their outcome, and every callback arrives through MoPubManager's events on a later frame.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>The SDK's shared types.</summary>
public class MoPubBase
{
	public enum RewardedNetwork
	{
		AdColony,
		AdMob,
		Facebook
	}

	public class SdkConfiguration
	{
		public string AdUnitId;
		public RewardedNetwork[] NetworksToInit;
	}

	public static class Consent
	{
		public enum Status
		{
			Unknown,
			Denied,
			Consented
		}
	}
}

/// <summary>
/// The SDK's calls. Ads load for the ad units whose plugins were loaded once the SDK is initialized;
/// a request for any other unit fails. Whether GDPR applies and what the person answers in the
/// consent dialog are settings.
/// </summary>
public class MoPubAndroid : MoPubBase
{
	/// <summary>Setting: env MOPUB_GDPR_APPLIES=1 makes it true; default false.</summary>
	public static bool? IsGdprApplicable { get; set; } = Environment.GetEnvironmentVariable("MOPUB_GDPR_APPLIES") == "1";

	/// <summary>Setting: what the person answers in the consent dialog (env MOPUB_GDPR_ANSWER=yes -> true; default false).</summary>
	public static bool ConsentAnswer { get; set; } =
		string.Equals(Environment.GetEnvironmentVariable("MOPUB_GDPR_ANSWER"), "yes", StringComparison.OrdinalIgnoreCase);

	public static bool IsSdkInitialized { get; private set; }

	/// <summary>True while GDPR applies and the person has not answered the consent dialog.</summary>
	public static bool ShouldShowConsentDialog
	{
		get { return IsGdprApplicable == true && consentStatus == Consent.Status.Unknown; }
	}

	static readonly HashSet<string> rewardedUnits = new HashSet<string>();
	static readonly HashSet<string> interstitialUnits = new HashSet<string>();
	static readonly HashSet<string> loadedRewarded = new HashSet<string>();
	static readonly HashSet<string> loadedInterstitials = new HashSet<string>();
	static Consent.Status consentStatus = Consent.Status.Unknown;
	static bool consentDialogLoaded;

	public static void InitializeSdk(SdkConfiguration config)
	{
		if (config == null)
		{
			throw new ArgumentNullException("config");
		}
		// A fresh start of the SDK, as on a new install: no ad is loaded, no consent is given yet, and
		// no listener of an earlier start (a destroyed one) is called.
		IsSdkInitialized = true;
		MoPubManager.ClearListeners();
		loadedRewarded.Clear();
		loadedInterstitials.Clear();
		consentStatus = Consent.Status.Unknown;
		consentDialogLoaded = false;
		string networks = config.NetworksToInit == null ? "" : string.Join(", ", config.NetworksToInit);
		Debug.Log("MoPub stand-in: SDK initialized for ad unit " + config.AdUnitId + " (networks: " + networks + ")");
	}

	public static void LoadRewardedVideoPluginsForAdUnits(string[] adUnitIds)
	{
		foreach (var id in adUnitIds)
		{
			rewardedUnits.Add(id);
		}
		Debug.Log("MoPub stand-in: rewarded video units ready: " + string.Join(", ", adUnitIds));
	}

	public static void LoadInterstitialPluginsForAdUnits(string[] adUnitIds)
	{
		foreach (var id in adUnitIds)
		{
			interstitialUnits.Add(id);
		}
		Debug.Log("MoPub stand-in: interstitial units ready: " + string.Join(", ", adUnitIds));
	}

	public static bool HasRewardedVideo(string adUnitId)
	{
		return loadedRewarded.Contains(adUnitId);
	}

	public static void RequestRewardedVideo(string adUnitId, string keywords = null, string userDataKeywords = null,
		string customerId = null, double mediationLatitude = 99999.0, double mediationLongitude = 99999.0,
		string mediationCustomData = null)
	{
		Debug.Log("MoPub stand-in: rewarded video requested for " + adUnitId);
		string error = RequestError(adUnitId, rewardedUnits);
		if (error != null)
		{
			MoPubManager.Post(() => MoPubManager.RewardedVideoFailed(adUnitId, error));
			return;
		}
		MoPubManager.Post(() =>
			{
				loadedRewarded.Add(adUnitId);
				MoPubManager.RewardedVideoLoaded(adUnitId);
			});
	}

	/// <summary>The person watches the video to the end: the reward is reported, then the close.</summary>
	public static void ShowRewardedVideo(string adUnitId)
	{
		if (!loadedRewarded.Remove(adUnitId))
		{
			Debug.LogWarning("MoPub stand-in: no rewarded video loaded for " + adUnitId + "; nothing shown");
			return;
		}
		Debug.Log("MoPub stand-in: showing rewarded video " + adUnitId);
		MoPubManager.Post(() => MoPubManager.RewardedVideoReceivedReward(adUnitId, "reward", 1f));
		MoPubManager.Post(() => MoPubManager.RewardedVideoClosed(adUnitId));
	}

	public static void RequestInterstitialAd(string adUnitId, string keywords = "", string userDataKeywords = "")
	{
		Debug.Log("MoPub stand-in: interstitial requested for " + adUnitId);
		string error = RequestError(adUnitId, interstitialUnits);
		if (error != null)
		{
			MoPubManager.Post(() => MoPubManager.InterstitialFailed(adUnitId, error));
			return;
		}
		MoPubManager.Post(() =>
			{
				loadedInterstitials.Add(adUnitId);
				MoPubManager.InterstitialLoaded(adUnitId);
			});
	}

	/// <summary>The person closes the interstitial: it is reported dismissed.</summary>
	public static void ShowInterstitialAd(string adUnitId)
	{
		if (!loadedInterstitials.Remove(adUnitId))
		{
			Debug.LogWarning("MoPub stand-in: no interstitial loaded for " + adUnitId + "; nothing shown");
			return;
		}
		Debug.Log("MoPub stand-in: showing interstitial " + adUnitId);
		MoPubManager.Post(() => MoPubManager.InterstitialDismissed(adUnitId));
	}

	public static void LoadConsentDialog()
	{
		Debug.Log("MoPub stand-in: loading the consent dialog");
		if (!IsSdkInitialized)
		{
			MoPubManager.Post(() => MoPubManager.ConsentDialogFailed("SDK not initialized"));
			return;
		}
		MoPubManager.Post(() =>
			{
				consentDialogLoaded = true;
				MoPubManager.ConsentDialogLoaded();
			});
	}

	/// <summary>The person answers the dialog with ConsentAnswer; a changed status is reported.</summary>
	public static void ShowConsentDialog()
	{
		if (!consentDialogLoaded)
		{
			Debug.LogWarning("MoPub stand-in: the consent dialog is not loaded; nothing shown");
			return;
		}
		consentDialogLoaded = false;
		Debug.Log("MoPub stand-in: showing the consent dialog");
		MoPubManager.Post(() =>
			{
				bool answer = ConsentAnswer;
				var previous = consentStatus;
				consentStatus = answer ? Consent.Status.Consented : Consent.Status.Denied;
				if (previous == consentStatus)
				{
					Debug.Log("MoPub stand-in: consent unchanged (" + consentStatus + ")");
					return;
				}
				MoPubManager.ConsentStatusChanged(previous, consentStatus, answer);
			});
	}

	static string RequestError(string adUnitId, HashSet<string> units)
	{
		if (!IsSdkInitialized)
		{
			return "SDK not initialized";
		}
		if (adUnitId == null || !units.Contains(adUnitId))
		{
			return "no plugin loaded for ad unit " + adUnitId;
		}
		return null;
	}
}

/// <summary>
/// The SDK's callbacks. The stand-in queues them and a behaviour delivers them in its Update on a later
/// frame. The behaviour is made on demand and kept across scene loads; clearing the world drops what
/// was still queued.
/// </summary>
public class MoPubManager : MonoBehaviour
{
	public static event Action<string> OnRewardedVideoLoadedEvent;
	public static event Action<string, string> OnRewardedVideoFailedEvent;
	public static event Action<string> OnRewardedVideoExpiredEvent;
	public static event Action<string, string, float> OnRewardedVideoReceivedRewardEvent;
	public static event Action<string> OnRewardedVideoClosedEvent;

	public static event Action<string> OnInterstitialLoadedEvent;
	public static event Action<string, string> OnInterstitialFailedEvent;
	public static event Action<string> OnInterstitialExpiredEvent;
	public static event Action<string> OnInterstitialDismissedEvent;

	public static event Action OnConsentDialogLoadedEvent;
	public static event Action<string> OnConsentDialogFailedEvent;
	public static event Action<MoPubBase.Consent.Status, MoPubBase.Consent.Status, bool> OnConsentStatusChangedEvent;

	static MoPubManager instance;
	readonly List<KeyValuePair<float, Action>> pending = new List<KeyValuePair<float, Action>>();

	internal static void Post(Action callback)
	{
		if (instance == null)
		{
			var go = new GameObject("MoPubManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<MoPubManager>();
		}
		instance.pending.Add(new KeyValuePair<float, Action>(Time.time, callback));
	}

	void Update()
	{
		// Only what was queued on an earlier frame; what the callbacks queue waits for the next one.
		float now = Time.time;
		var due = pending.FindAll(p => p.Key < now);
		pending.RemoveAll(p => p.Key < now);
		foreach (var item in due)
		{
			try
			{
				item.Value();
			}
			catch (Exception e)
			{
				Debug.LogError("MoPub stand-in: a callback failed: " + e);
			}
		}
	}

	internal static void ClearListeners()
	{
		OnRewardedVideoLoadedEvent = null;
		OnRewardedVideoFailedEvent = null;
		OnRewardedVideoExpiredEvent = null;
		OnRewardedVideoReceivedRewardEvent = null;
		OnRewardedVideoClosedEvent = null;
		OnInterstitialLoadedEvent = null;
		OnInterstitialFailedEvent = null;
		OnInterstitialExpiredEvent = null;
		OnInterstitialDismissedEvent = null;
		OnConsentDialogLoadedEvent = null;
		OnConsentDialogFailedEvent = null;
		OnConsentStatusChangedEvent = null;
	}

	internal static void RewardedVideoLoaded(string adUnitId)
	{
		Debug.Log("MoPub stand-in: rewarded video loaded for " + adUnitId);
		if (OnRewardedVideoLoadedEvent != null) OnRewardedVideoLoadedEvent(adUnitId);
	}

	internal static void RewardedVideoFailed(string adUnitId, string error)
	{
		Debug.Log("MoPub stand-in: rewarded video failed for " + adUnitId + ": " + error);
		if (OnRewardedVideoFailedEvent != null) OnRewardedVideoFailedEvent(adUnitId, error);
	}

	internal static void RewardedVideoReceivedReward(string adUnitId, string label, float amount)
	{
		Debug.Log("MoPub stand-in: rewarded video " + adUnitId + " watched to the end; reward " + amount + " " + label);
		if (OnRewardedVideoReceivedRewardEvent != null) OnRewardedVideoReceivedRewardEvent(adUnitId, label, amount);
	}

	internal static void RewardedVideoClosed(string adUnitId)
	{
		Debug.Log("MoPub stand-in: rewarded video closed for " + adUnitId);
		if (OnRewardedVideoClosedEvent != null) OnRewardedVideoClosedEvent(adUnitId);
	}

	internal static void InterstitialLoaded(string adUnitId)
	{
		Debug.Log("MoPub stand-in: interstitial loaded for " + adUnitId);
		if (OnInterstitialLoadedEvent != null) OnInterstitialLoadedEvent(adUnitId);
	}

	internal static void InterstitialFailed(string adUnitId, string error)
	{
		Debug.Log("MoPub stand-in: interstitial failed for " + adUnitId + ": " + error);
		if (OnInterstitialFailedEvent != null) OnInterstitialFailedEvent(adUnitId, error);
	}

	internal static void InterstitialDismissed(string adUnitId)
	{
		Debug.Log("MoPub stand-in: interstitial dismissed for " + adUnitId);
		if (OnInterstitialDismissedEvent != null) OnInterstitialDismissedEvent(adUnitId);
	}

	internal static void ConsentDialogLoaded()
	{
		Debug.Log("MoPub stand-in: consent dialog loaded");
		if (OnConsentDialogLoadedEvent != null) OnConsentDialogLoadedEvent();
	}

	internal static void ConsentDialogFailed(string error)
	{
		Debug.Log("MoPub stand-in: consent dialog failed to load: " + error);
		if (OnConsentDialogFailedEvent != null) OnConsentDialogFailedEvent(error);
	}

	internal static void ConsentStatusChanged(MoPubBase.Consent.Status previous, MoPubBase.Consent.Status current, bool canCollectPersonalInfo)
	{
		Debug.Log("MoPub stand-in: consent " + previous + " -> " + current);
		if (OnConsentStatusChangedEvent != null) OnConsentStatusChangedEvent(previous, current, canCollectPersonalInfo);
	}
}
