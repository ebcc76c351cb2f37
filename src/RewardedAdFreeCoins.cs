/*
 * Offers a free coins or smurfberries reward for watching a rewarded video. Setup reads the reward
 * bounds from GameConstants, waiting for their load event if needed, then polls every five seconds
 * until a video is ready and the player is not a minor, and shows the button. A click first runs
 * the GDPR consent dialog once, if it applies; that click then plays no video. Otherwise it plays
 * the video. A watched video builds a RewardData, shows it in the RewardSequencePopup, and on the
 * popup's DoneEvent grants it through RewardSystemService as VIDEO_AD and saves.
 */
using System.Collections.Generic;
using Sony;
using QuameVio.ExampleProject;
using QuameVio.Popups;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Show the Free Coins button if a Mobile ad video is ready. 
/// </summary>
public class RewardedAdFreeCoins : MonoBehaviour
{
	[SerializeField]
	private Button   videoBtn;
	
	private RewardData m_rewardData;
	
	private IPopupService m_popupService;
	private SmurfsSaveService m_saveService;
	
	private int m_minSmurfberryReward;
	private int m_maxSmurfberryReward;
	private int m_minCoinsReward;
	private int m_maxCoinsReward;
	
	private bool m_isVideoAdsEnabled = false;
	/// <summary>
	/// Left at its default (coins) when neither pair of bounds is positive, so the coin art is
	/// shown even with ads disabled.
	/// </summary>
	private VideoAdsRewardType m_rewardType;
	private enum VideoAdsRewardType { coins, smurfberries };
	[SerializeField]
	private GameObject m_coinsVersion;
	[SerializeField]
	private GameObject m_smurfberriesVersion;

	private void Awake()
	{
		m_popupService = NewPopupService.Instance;
		m_saveService = SmurfsSaveService.Instance;

		videoBtn.gameObject.SetActive(false);
		videoBtn.onClick.AddListener(ShowAd);
		
		if (GameConstants.ConstantsLoaded)
		{
			Setup();
		}
		else
		{
			GameConstants.ConstantsLoadedEvent += OnConstantsLoaded;
		}
	}

	private void OnConstantsLoaded()
	{
		GameConstants.ConstantsLoadedEvent -= OnConstantsLoaded;

		Setup();
	}

	private void OnDestroy()
	{
		// Covers the case where the object is destroyed before the constants load; removing a
		// handler that is not subscribed does nothing.
		GameConstants.ConstantsLoadedEvent -= OnConstantsLoaded;
	}
	
	private void Setup()
	{
		m_minCoinsReward = GameConstants.GetInt("COLLECTION_AD_COINS_MIN_AMOUNT");
		m_maxCoinsReward = GameConstants.GetInt("COLLECTION_AD_COINS_MAX_AMOUNT");
		m_minSmurfberryReward = GameConstants.GetInt("COLLECTION_AD_SMURFBERRIES_MIN_AMOUNT");
		m_maxSmurfberryReward = GameConstants.GetInt("COLLECTION_AD_SMURFBERRIES_MAX_AMOUNT");
		
		// A reward type counts only if both of its bounds are positive: coins 0–10 with berries
		// 5–20 enables ads with smurfberries.
		m_isVideoAdsEnabled = (m_minCoinsReward > 0 && m_maxCoinsReward > 0) || (m_minSmurfberryReward > 0 && m_maxSmurfberryReward > 0);
		
		// Coins win when both pairs are valid.
		if(m_minCoinsReward > 0 && m_maxCoinsReward > 0)
		{
			m_rewardType = VideoAdsRewardType.coins;
		}
		else if(m_minSmurfberryReward > 0 && m_maxSmurfberryReward > 0)
		{
			m_rewardType = VideoAdsRewardType.smurfberries;
		}

		UpdateArt();
		// Invoked by method name: first check after 1 second, then every 5 seconds, until
		// CheckToShowAdButton cancels it.
		InvokeRepeating("CheckToShowAdButton", 1, 5);
	}
	
	private void UpdateArt()
	{
		m_coinsVersion.SetActive(m_rewardType == VideoAdsRewardType.coins);
		m_smurfberriesVersion.SetActive(m_rewardType == VideoAdsRewardType.smurfberries);
	}

	private void CheckToShowAdButton()
	{
		// No reward is set up, so there is nothing to watch for.
		if(!m_isVideoAdsEnabled)
		{
			return;
		}

		// Don't show the video ad button if the player is COPPA
		if(CoppaCompliance.IsMinor)
		{
			return;
		}

		if(!Advertising.IsPlacementReady(AdLocation.COLLECTIONCOINS))
		{
			return;
		}

		videoBtn.gameObject.SetActive(true);
		// Cancels every pending Invoke on this behaviour, which ends the polling once the button
		// is visible.
		CancelInvoke();
	}

	private void ShowAd()
	{
		// A missing key reads as 0, meaning the consent dialog has not been shown yet.
		bool hasGdprConsentBeenShown = PlayerPrefs.GetInt("TargetedAdsConsentPopupShown", 0) != 0;
		if(MoPubAndroid.IsGdprApplicable == true && hasGdprConsentBeenShown == false)
		{
			ShowTargetedAdsConsentPopup();
		}
		else
		{
			if (Advertising.IsPlacementReady(AdLocation.COLLECTIONCOINS))
			{ 
				Advertising.PlayRewardedVideo(AdLocation.COLLECTIONCOINS, "coins", OnVideoFinished);
			}
		}
	}

	private void ShowTargetedAdsConsentPopup()
	{
		Advertising.ShowGdprConsentDialog(null, OnConsentPopupCompleted);
	}

	private void OnConsentPopupCompleted( bool didGrantConsent )
	{
		// Stored before branching, so either answer stops the dialog from appearing on later
		// clicks.
		PlayerPrefs.SetInt( "TargetedAdsConsentPopupShown", 1 );
		PlayerPrefs.Save();

		if ( didGrantConsent )
		{
			TargetedAdsConsentPopupOnConfirmEvent();
		}
		else
		{
			TargetedAdsConsentPopupOnCancelEvent();
		}
	}

	private void TargetedAdsConsentPopupOnConfirmEvent()
	{
		SmurfsSaveService.Instance.playerData.hasOptedInForTargetedAds = true;
		SmurfsSaveService.Instance.Save(false);
		
		Dictionary<string, object> customAttributes = new Dictionary<string, object>();
		customAttributes.Add("itemName", "targetAds-opted-IN");
		Analytics.Custom_Event( "privacy", customAttributes );
		
		CloseTargetedAdsConsentPopup();
	}
	
	private void TargetedAdsConsentPopupOnCancelEvent()
	{
		Dictionary<string, object> customAttributes = new Dictionary<string, object>();
		customAttributes.Add("itemName", "targetAds-opted-OUT");
		
		// If the device's advertising id has been stored
		if( PlayerPrefs.HasKey( "Sony_PlatformAdId" ) )
		{
			customAttributes.Add( "adid_google", PlayerPrefs.GetString( "Sony_PlatformAdId" ) );
		}

		Analytics.Custom_Event( "privacy", customAttributes );
		
		CloseTargetedAdsConsentPopup();
	}
	
	private void CloseTargetedAdsConsentPopup()
	{
	}
	
	private void OnVideoFinished(bool didWatch)
	{
		if(didWatch)
		{
			OpenRewardSequencePopup();
		}
		
		// Runs whether or not the video was watched; the button only returns once polling finds
		// another ready video.
		videoBtn.gameObject.SetActive(false);
		InvokeRepeating("CheckToShowAdButton", 1, 5);
	}
	
	private void RewardSequenceDoneCallback()
	{
		SmurfsSaveService.Instance.Save(true);
	}
	
	private void OpenRewardSequencePopup()
	{
		// Kept in a field because OnRewardSequenceDone grants it after the popup closes.
		m_rewardData = new RewardData();
		
		if(m_rewardType == VideoAdsRewardType.coins)
		{
			BoosterTouple coins = new BoosterTouple();
			coins.booster = BoosterType.CoinsSingle;
			coins.isQuantityRandom = true;
			
			coins.minQuantity = m_minCoinsReward;
			coins.maxQuantity = m_maxCoinsReward;
			
			m_rewardData.boosters.Add(coins);
		}
		else
		{
			BoosterTouple smurfberries = new BoosterTouple();
			smurfberries.booster = BoosterType.SmurfberrySingle;
			smurfberries.isQuantityRandom = true;
			
			smurfberries.minQuantity = m_minSmurfberryReward;
			smurfberries.maxQuantity = m_maxSmurfberryReward;
			
			m_rewardData.boosters.Add(smurfberries);
		}
		
		RewardSequencePopup popup = m_popupService.GetPopup<RewardSequencePopup>( "RewardSequencePopup" );
		popup.chestType = ChestType.None;
		popup.rewardSequenceType = RewardSequenceType.VIDEO_AD;
		popup.ClearRewards();
		
		foreach( BoosterTouple boosterTouple in m_rewardData.boosters )
		{
			if(boosterTouple.booster != BoosterType.NPCUnlock)
			{
				int quantity = boosterTouple.GetRolledQuantity();
				// A zero quantity is left out of the popup, but the booster stays in m_rewardData
				// and is still passed to the inventory.
				if(quantity > 0)
				{
					popup.SetBoosterReward( boosterTouple.booster, quantity);
				}
				else
				{
					Debug.LogWarning("Quantity is 0.");
				}
			}
		}
		
		// CloseRewardSequencePopup removes this handler, so later videos do not add further
		// handlers to the shared popup.
		popup.DoneEvent += OnRewardSequenceDone;

		m_popupService.OpenAndGoToFrontOfQueue(popup);
	}
	
	private void OnRewardSequenceDone()
	{
		// The popup is closed before the reward is granted and saved.
		CloseRewardSequencePopup();
		
		RewardSystemService.Instance.UpdateRewardDataInInventory(m_rewardData, RewardSequenceType.VIDEO_AD);
		
		m_saveService.Save(true);
	}
	
	private void CloseRewardSequencePopup()
	{
		RewardSequencePopup popup = m_popupService.GetPopup<RewardSequencePopup>("RewardSequencePopup");
		popup.DoneEvent -= OnRewardSequenceDone;
		m_popupService.ClosePopup(popup);
	}
}
