/*
 * A watch-video button that Attach moves onto a target transform and Detach parks off screen under
 * defaultParent. When GDPR applies and the PlayerPrefs key is still 0, a click opens the consent
 * dialog and does nothing else. Otherwise the click plays the rewarded video for the stored
 * placement if it is ready, and then detaches the button. The consent answer sets the key, saves
 * the opt-in flag when consent is granted, and sends a "privacy" analytics event either way.
 * onVideoFinished passes on the video's result.
 */
using UnityEngine;
using UnityEngine.UI;
using QuameVio.Lannodex;
using System.Collections.Generic;

public class RewardedVideoAttachment : MonoBehaviour
{
    private const string TargetedAdsPrefKey = "TargetedAdsConsentPopupShown";

    [SerializeField] private Button btnWatch;
    [SerializeField] private Transform defaultParent;

    string rewardForVideo;
    Transform attachPoint;
    public event System.Action<bool> onVideoFinished;
    Sony.AdLocation placement;

    void Awake()
    {
        this.btnWatch.onClick.AddListener(this.OnWatchButtonClicked);
    }

    /// <summary>
    /// Attach must run before any click so that the placement and reward name are set. The scale is
    /// reset to one after reparenting.
    /// </summary>
    public void Attach(Transform attachPoint, Sony.AdLocation placement , string rewardName)
    {
        this.placement = placement;
        transform.SetParent(attachPoint);
        transform.position = attachPoint.position;
        this.rewardForVideo = rewardName;
        transform.localScale = Vector3.one;
    }

    public void Detach()
    {
        transform.SetParent(this.defaultParent);
        // Moves the button far to the left, out of view, until the next Attach.
        transform.position = new Vector3(-3000f, 0f, 0f);
    }

    void OnWatchButtonClicked()
    {
        // Check for consent
        if (MoPubAndroid.IsGdprApplicable == true && PlayerPrefs.GetInt(TargetedAdsPrefKey, 0) == 0)
        {
            ShowTargetedAdsConsentPopup();
            return;
        }

        if (Sony.Advertising.IsPlacementReady(this.placement))
            Sony.Advertising.PlayRewardedVideo(this.placement, rewardForVideo, OnVideoFinished);
        // Detach runs whether or not the placement was ready, so a click with no video ready only
        // hides the button.
        Detach();
    }

    void ShowTargetedAdsConsentPopup()
    {
        Sony.Advertising.ShowGdprConsentDialog(null, OnConsentPopupCompleted);
    }

    private void OnConsentPopupCompleted(bool didGrantConsent)
    {
        // The key is set to 1 whatever the answer, so the dialog is not shown again and later
        // clicks go straight to the video.
        PlayerPrefs.SetInt(TargetedAdsPrefKey, 1);
        PlayerPrefs.Save();

        if (didGrantConsent == true)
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

        Dictionary<string, object> evt = new Dictionary<string, object>();
        evt.Add("itemName", "targetAds-opted-IN");
        Sony.Analytics.Custom_Event("privacy", evt);

        CloseTargetedAdsConsentPopup();
    }

    private void TargetedAdsConsentPopupOnCancelEvent()
    {
        Dictionary<string, object> evt = new Dictionary<string, object>();
        evt.Add("itemName", "targetAds-opted-OUT");
        if (PlayerPrefs.HasKey("Sony_PlatformAdId"))
        {
            evt.Add("adid_google", PlayerPrefs.GetString("Sony_PlatformAdId"));
        }

        Sony.Analytics.Custom_Event("privacy", evt);

        CloseTargetedAdsConsentPopup();
    }

    private void CloseTargetedAdsConsentPopup()
    {
    }

    void OnVideoFinished(bool didWatch)
    {
        if (this.onVideoFinished != null)
            this.onVideoFinished(didWatch);
    }
}
