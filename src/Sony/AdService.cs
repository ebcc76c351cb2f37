/*
 * Wraps the MoPub Android SDK for one rewarded and one interstitial ad unit. Start initializes the
 * SDK, preloads plugins for both units and subscribes handlers to the MoPubManager events. Public
 * request and show methods start SDK work, and the handlers later update the loaded and loading
 * flags and invoke whichever callback the last caller stored. A caller must request an ad and wait
 * for its loaded flag before showing it. Consent works the same way: ShowGdprConsentDialog stores
 * callbacks that the consent events fire later.
 */
namespace Sony {
	using UnityEngine;
	using System;
	using System.Collections.Generic;
	using MopubConsent = MoPubBase.Consent;

	public class AdService : MonoBehaviour {
		private static string[] adUnitIds_rewarded = new string[]{ "REWARDED_AD_UNIT_ID" };
		private static string[] adUnitIds_interstitial = new string[]{ "INTERSTITIAL_AD_UNIT_ID" };

		/// <summary>
		/// Maps placements to ad unit ids. Only two placements have entries, so any other
		/// AdLocation passed to a lookup here throws KeyNotFoundException.
		/// </summary>
		private Dictionary<AdLocation, string> adUnitIds = new Dictionary<AdLocation, string> {
			{ AdLocation.ANYREWARDED, adUnitIds_rewarded[0] },
			{ AdLocation.INTERSTITIAL_PRELVL, adUnitIds_interstitial[0] }
		};

		/// <summary>
		/// Set by the public methods and fired by the event handlers. Each field holds only the
		/// latest caller's delegate, so a second call replaces the first caller's callback.
		/// </summary>
		private Action<bool> onRewardedAdClosed;
		private Action<bool> onRewardedAdLoaded;
		private Action<bool> onConsentCompleted;
		private Action onInterstitialClosed;
		private Action onConsentFailedToLoad;

		/// <summary>
		/// Set by the reward event and read on close, so the close callback learns whether the
		/// video reached its reward. It is cleared after each close.
		/// </summary>
		private bool didWatchVideo;

		public bool IsInitialized {
			get {
				return MoPubAndroid.IsSdkInitialized;
			}
		}
		/// <summary>
		/// These flags are kept by the event handlers below rather than read from the SDK. The
		/// polling in Advertising relies on them to avoid duplicate requests.
		/// </summary>
		public bool IsInterstitialLoaded { get; private set; }
		public bool IsInterstitialLoading { get; private set; }
		public bool IsRewardedAdLoaded { get; private set; }
		public bool IsRewardedAdLoading { get; private set; }


		void Start () {
			IsInterstitialLoaded = false;
			IsRewardedAdLoaded = false;
			InitSDK();
		}

		/// <summary>
		/// Start calls this once, so each SDK event gets exactly one handler per AdService
		/// instance.
		/// </summary>
		void InitSDK() {
			var sdkConfiguration = new MoPubBase.SdkConfiguration {
				AdUnitId = adUnitIds_rewarded[0],
				NetworksToInit = new MoPubBase.RewardedNetwork[] {
					MoPubBase.RewardedNetwork.AdColony,
					MoPubBase.RewardedNetwork.AdMob,
					MoPubBase.RewardedNetwork.Facebook
				}
			};
			MoPubAndroid.InitializeSdk(sdkConfiguration);
			MoPubAndroid.LoadRewardedVideoPluginsForAdUnits(adUnitIds_rewarded);
			MoPubAndroid.LoadInterstitialPluginsForAdUnits(adUnitIds_interstitial);

			MoPubManager.OnRewardedVideoLoadedEvent += OnVideoLoaded;
			MoPubManager.OnRewardedVideoClosedEvent += OnVideoClosed;
			MoPubManager.OnRewardedVideoReceivedRewardEvent += OnVideoCompleted;
			MoPubManager.OnRewardedVideoFailedEvent += OnVideoFailed;
			MoPubManager.OnRewardedVideoExpiredEvent += OnVideoExpired;

			MoPubManager.OnInterstitialLoadedEvent += OnInterstitialLoaded;
			MoPubManager.OnInterstitialExpiredEvent += OnInterstitialExpired;
			MoPubManager.OnInterstitialDismissedEvent += OnInterstitialDismissed;
			MoPubManager.OnInterstitialFailedEvent += OnInterstitialFailed;

			MoPubManager.OnConsentDialogLoadedEvent += OnConsentDialogLoaded;
			MoPubManager.OnConsentDialogFailedEvent += OnConsentDialogFailedEvent;
			MoPubManager.OnConsentStatusChangedEvent += OnConsentChangedEvent;
		}

		/// <summary>
		/// Both callbacks are stored even when no dialog loads. If the SDK is not initialized or
		/// reports that no dialog is needed, neither callback fires from this call.
		/// </summary>
		public void ShowGdprConsentDialog(Action onPopupFailed, Action<bool> onPopupCompleted) {
			onConsentFailedToLoad = onPopupFailed;
			onConsentCompleted = onPopupCompleted;
			if(MoPubAndroid.IsSdkInitialized && MoPubAndroid.ShouldShowConsentDialog) {
				MoPubAndroid.LoadConsentDialog();
			}
		}

		/// <summary>
		/// Shows the dialog as soon as it loads, so the caller sees loading and showing as a single
		/// step.
		/// </summary>
		void OnConsentDialogLoaded() {
			MoPubAndroid.ShowConsentDialog();
		}		

		void OnConsentDialogFailedEvent(string msg) {
			if(onConsentFailedToLoad != null) {
				onConsentFailedToLoad();
			}
		}

		/// <summary>
		/// Ignores changes to Unknown. The completion callback fires once and is then cleared, so
		/// later status changes do not report again.
		/// </summary>
		void OnConsentChangedEvent(MopubConsent.Status prevConsentState, MopubConsent.Status newConsentState, bool consentGranted) {
			if(onConsentCompleted != null && newConsentState != MopubConsent.Status.Unknown) {
				onConsentCompleted(consentGranted);
				onConsentCompleted = null;
			}
		}

		public void RequestRewardedVideo(AdLocation location) {
			if(!IsInitialized) {
				return;
			}

			string id = adUnitIds[location];
			// This asks the SDK rather than the local flag, so a video the SDK already holds
			// blocks a second request.
			bool hasVideo = MoPubAndroid.HasRewardedVideo(id);
			if(hasVideo) {
				SonyLog.Log(this, "Already have a video loaded. Ignoring Request command.");
				return;
			}
			else {
				// Marks loading before the request. The loaded or failed handler clears it.
				IsRewardedAdLoading = true;
				MoPubAndroid.RequestRewardedVideo(id, keywords: null, userDataKeywords: null, customerId: null, mediationLatitude: 99999.0, mediationLongitude: 99999.0, mediationCustomData: null);
			}
		}

		public void PlayRewardedVideo(AdLocation location, Action<bool> callback) {
			// The callback is stored before the initialization check, so a later close event can
			// still fire it.
			onRewardedAdClosed = callback;

			if(!IsInitialized) {
				return;
			}

			string id = adUnitIds[location];
			// Shows only when the SDK reports a cached video. Otherwise nothing plays and the
			// stored callback waits for a later close.
			if(MoPubAndroid.HasRewardedVideo(id)) {
				MoPubAndroid.ShowRewardedVideo(id);
			}
			else {
				SonyLog.Log(this, "No video loaded. Ignoring Play command.");
			}
		}

		public void RequestInterstitial() {
			// Repeated calls during a pending load, or while an ad is waiting to be shown, are
			// ignored.
			if(!IsInterstitialLoaded && !IsInterstitialLoading) {
				IsInterstitialLoading = true;
				MoPubAndroid.RequestInterstitialAd(adUnitIds[AdLocation.INTERSTITIAL_PRELVL], string.Empty, string.Empty);
			}
		}

		public void DisplayInterstitial(Action onClosed) {
			if(IsInterstitialLoaded) {
				onInterstitialClosed = onClosed;
				MoPubAndroid.ShowInterstitialAd(adUnitIds[AdLocation.INTERSTITIAL_PRELVL]);
				// Clearing the flag right after showing lets the next RequestInterstitial fetch a
				// replacement while this one is on screen.
				IsInterstitialLoaded = false;
			}
		}

		void OnInterstitialLoaded(string adUnitId) {
			IsInterstitialLoaded = true;
			IsInterstitialLoading = false;
		}

		/// <summary>
		/// Expiry and failure both clear the two flags, which lets the next RequestInterstitial go
		/// through.
		/// </summary>
		void OnInterstitialExpired(string adUnitId) {
			IsInterstitialLoaded = false;
			IsInterstitialLoading = false;
		}

		void OnInterstitialDismissed(string adUnitId) {
			// Fires the callback from the last DisplayInterstitial. It is not cleared here, so it
			// stays set until the next display replaces it.
			if(onInterstitialClosed != null) {
				onInterstitialClosed();
			}
		}

		void OnInterstitialFailed(string adUnitId, string error) {
			IsInterstitialLoaded = false;
			IsInterstitialLoading = false;
		}

		void OnVideoFailed(string adUnitId, string error) {
			SonyLog.Log(this, "Video failed to load.");
			// Only the loading flag is cleared; the loaded flag keeps its previous value.
			IsRewardedAdLoading = false;
			if(onRewardedAdLoaded != null) {
				onRewardedAdLoaded(false);
			}
		}

		/// <summary>
		/// An expired video can no longer be played, so both flags clear and the polling loop asks
		/// for a new one.
		/// </summary>
		void OnVideoExpired(string adUnitId) {
			IsRewardedAdLoaded = false;
			IsRewardedAdLoading = false;
		}

		void OnVideoLoaded(string adUnitId) {
			SonyLog.Log(this, "Video successfully loaded.");
			IsRewardedAdLoaded = true;
			IsRewardedAdLoading = false;
			if(onRewardedAdLoaded != null) {
				onRewardedAdLoaded(true);
			}
		}

		void OnVideoCompleted(string adUnitId, string label, float amount) {
			SonyLog.Log(this, "Video completed.");
			// Only this event marks the view as watched, so closing a video early reports false on
			// close.
			didWatchVideo = true;
		}

		void OnVideoClosed(string adUnitId) {
			SonyLog.Log(this, "Video closed.");
			if(onRewardedAdClosed != null) {
				// The callback reads didWatchVideo before the reset below. Reversing the order
				// would always report false.
				onRewardedAdClosed(didWatchVideo);
			}
			IsRewardedAdLoaded = false;
			didWatchVideo = false;
		}
	}
}
