using System;
using System.Collections;
using Facebook.Unity;
using QuameVio.BubbleShooter;
using QuameVio.Lannodex;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Badge offering a one-time coin reward for connecting Facebook; a successful login reloads the
/// collection scene and the reward is granted after that load.
/// </summary>
public class FacebookBadge : MonoBehaviour
{
    #region Variables

    private int loginReward;
    private bool m_isDestroyed;

    /// <summary>
    /// Static so the flag survives the scene reload that destroys this instance; this instance's
    /// OnSceneLoaded, still subscribed, grants the reward.
    /// </summary>
    private static bool doRewardOnSceneLoad;
    private FacebookLoginFlowController m_facebookLoginFlowController;
    private bool m_loadedNewScene;
    private bool waitingForSaveServiceResponse;

    #endregion

    #region Singleton

    private SmurfsSaveService SaveService
    {
        get { return SmurfsSaveService.Instance; }
    }

    #endregion

    private void Start()
    {
        SceneManager.sceneLoaded += OnSceneLoaded;

        if (GameConstants.ConstantsLoaded)
            Setup();
        else
            GameConstants.ConstantsLoadedEvent += Setup;

        // DON'T show Fb badge when app starts offline.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // Only hides the badge, after Start has subscribed and started setup.
            gameObject.SetActive(false);
        }
    }

    private void Setup()
    {
        StartCoroutine(SetupCR());
    }

    private IEnumerator SetupCR()
    {
        // Unsubscribes so a later constants event doesn't start setup again.
        GameConstants.ConstantsLoadedEvent -= Setup;
        loginReward = GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2");
        // don't show when already connected or when reward is zero
        if (!string.IsNullOrEmpty(SaveService.playerData.facebookId) || FbService.instance.IsLoggedIn ||
            loginReward <= 0 || Application.internetReachability == NetworkReachability.NotReachable ||
            !CoppaCompliance.AgeSet || !ServerTime.isServerTimeFetched || CoppaCompliance.IsMinor)
        {
            gameObject.SetActive(false);
        }

        // wait for CoinPackMerge to complete
        while (IamSaleButton.BtnStatus == IamSaleButton.Status.START)
            yield return null;

        // disable when Sale is shown
        if (IamSaleButton.BtnStatus == IamSaleButton.Status.SHOWN)
        {
            gameObject.SetActive(false);
        }

        m_facebookLoginFlowController = new FacebookLoginFlowController();
    }

    public void OnLoginClicked()
    {
        // The flow controller is created only at the end of SetupCR.
        if (!FbService.instance.IsInitialized || m_facebookLoginFlowController == null)
            return;

        Scene currentScene = SceneManager.GetActiveScene();
        // Event name is the lowercased active scene name plus "_fbConnect".
        Sony.Analytics.Basic_Event(currentScene.name.ToLower() + "_fbConnect");
        BindCallbacks();
        m_facebookLoginFlowController.StartFlow();
        Button button = GetComponentInChildren<Button>();
        if (button)
            button.interactable = false;
    }

    private void BindCallbacks()
    {
        m_facebookLoginFlowController.FinishEvent += OnFacebookLoginFlowEnd;
    }

    private void UnbindCallbacks()
    {
        m_facebookLoginFlowController.FinishEvent -= OnFacebookLoginFlowEnd;
    }

    private void OnFacebookLoginFlowEnd(FacebookLoginFlowController controller)
    {
        UnbindCallbacks();
        if (controller.isFacebookLoginSuccessful)
        {
            m_loadedNewScene = false;
            SmurfsSaveService.cloudSyncSuccessful = false;
            if (waitingForSaveServiceResponse)
                LogIt.Error(this, "Response already in progress.");
            waitingForSaveServiceResponse = true;
        }

        HandleFacebookAndPlayerSyncComplete(controller.isFacebookLoginSuccessful);
        // reenable login button
        Button button = GetComponentInChildren<Button>();
        if (button)
            button.interactable = true;
    }

    private void HandleLoginReward()
    {
        UnbindCallbacks();
        // earnedFacebookIncent makes the reward one-time; it is set and saved before the coins are
        // granted.
        if (SaveService == null || SaveService.playerData == null || SaveService.playerData.earnedFacebookIncent)
            return;

        SaveService.playerData.earnedFacebookIncent = true;
        SaveService.Save(true);
        Sony.Deeplinks.Process("grantCoins-" + loginReward);
        // If the save response is still pending after 10 seconds, the collection is reloaded
        // anyway. A destroyed badge can start no coroutine.
        if (!m_isDestroyed)
            StartCoroutine(SyncAfterFacebookTimeoutRoutine());
    }

    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene,
        UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // A destroyed badge hears the one load that follows (the reload its login started), then stops listening.
        if (m_isDestroyed)
            SceneManager.sceneLoaded -= OnSceneLoaded;

        if (scene.name != "Collection")
        {
            return;
        }

        if (doRewardOnSceneLoad)
        {
            doRewardOnSceneLoad = false;
            HandleLoginReward();
        }
    }

    /// <summary>
    /// This is a make-shift way to force a reload if connectin is bad or Facebook times out.
    /// As of now with Smurf Village, the save service doesn't issue callbacks on connection darop.
    /// 
    /// This also forces the collection to reload in the event of the modal closing for some other reason.
    /// i.e. play button pressed and we needed to do an @Sync.
    /// </summary>
    private IEnumerator SyncAfterFacebookTimeoutRoutine()
    {
        yield return new WaitForSeconds(10f);

        if (waitingForSaveServiceResponse)
        {
            ReloadCollectionScene();
        }
    }

    protected virtual void HandleFacebookAndPlayerSyncComplete(bool syncSuccess)
    {
        waitingForSaveServiceResponse = false;
        if (!syncSuccess)
        {
            FbService.instance.LogOut();
        }
        else
        {
            // Set before the reload, so the reward is granted in the next Collection scene.
            doRewardOnSceneLoad = true;
            ReloadCollectionScene();
        }
    }

    /// <summary>
    /// Loads the collection scene in a way that can be canceled by deeplinks triggering a load first.
    /// </summary>
    private void ReloadCollectionScene()
    {
        // Prevent deeplink swoops if deeplink load the app whilst we are still finishing the pressing Play scenario.
        if (!m_loadedNewScene)
        {
            LoadingScreen.LoadLevel("Collection");
            m_loadedNewScene = true;

            // Cancel the syncTimeout for playerSave. 
            try
            {
                if (!m_isDestroyed)
                {
                    // Stops the pending timeout coroutine; skipped when the object is already
                    // destroyed.
                    StopAllCoroutines();
                }
            }
            catch (MissingReferenceException e)
            {
                LogIt.Error(this, "What to do about " + e + ": " + e.Message);
            }
        }

        // hide modal and maintain responsiveness for MissingRefrence cases.
        gameObject.SetActive(false);
    }

    private void OnDestroy()
    {
        m_isDestroyed = true;
        GameConstants.ConstantsLoadedEvent -= Setup;
    }
}
