using System.Collections;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.MinimapEvent;
using QuameVio.Popups;
using QuameVio.ServerService;
using QuameVio.ToolTips;
using Sony;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// The start of the game, as the preload scene holds it: loads the save and the downloaded data,
/// creates the services, then loads the Collection scene and builds that screen on every load.
/// </summary>
public class Preloader : MonoBehaviour
{
	private IEnumerator Start()
	{
		DontDestroyOnLoad(gameObject);
		// Subscribed first, so the screen is built before the services look for its objects.
		SceneManager.sceneLoaded += OnSceneLoaded;

		SmurfsSaveService saveService = SmurfsSaveService.Load();
		Debug.Log("Preloader: save loaded, " + saveService.playerData.placematPositions.npcs.Length + " npcs on the placemat");

		CdnRequest constantsRequest = new CdnRequest("GameConstants.json", Priority.Normal);
		CdnRequest rewardsRequest = new CdnRequest("RewardDatabaseV2.json", Priority.Normal);
		yield return constantsRequest;
		yield return rewardsRequest;
		if (!GameConstants.LoadFromFile(constantsRequest.LocalPath))
		{
			LogIt.Error(this, "Game constants not loaded: " + constantsRequest.Error);
		}

		ServerTime.Fetch();

		IPriorityDownloadManager downloadManager = PriorityDownloadManager.Instance;
		RewardSystemService.CreateInstance(saveService, downloadManager);
		SmurfsRequestService.CreateInstance(saveService);
		MinimapEventManager.CreateInstance(saveService, downloadManager);

		NewPopupService.Create();
		ToolTipService.Create();

		GameObject services = new GameObject("Services");
		DontDestroyOnLoad(services);
		services.AddComponent<AudioManager>();
		services.AddComponent<FbService>();

		GameObject advertising = new GameObject("Advertising");
		DontDestroyOnLoad(advertising);
		advertising.AddComponent<AdService>();
		advertising.AddComponent<Advertising>().Init();

		SwrveComponent.Create().SDK.Start(Advertising.OnSwrveResourcesUpdated);

		LoadingScreen.LoadLevel("Collection");
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		if (scene.name == "Collection")
		{
			BuildCollectionScreen();
		}
	}

	/// <summary>
	/// What the Collection scene holds, built from the resources.
	/// </summary>
	private void BuildCollectionScreen()
	{
		Camera camera = new GameObject("Camera").AddComponent<Camera>();
		Canvas canvas = new GameObject("Canvas").AddComponent<Canvas>();
		canvas.worldCamera = camera;
		Transform root = canvas.transform;

		new GameObject("HeartService").AddComponent<HeartService>();

		SmurfsSaveService saveService = SmurfsSaveService.Instance;
		PlacematViewModel placematViewModel = new PlacematViewModel();

		CollectionPanesController panes = Instantiate(Resources.Load<CollectionPanesController>("CollectionPanesController"), Vector3.zero, Quaternion.identity, root);
		DecorationsPaneView decorationsPane = Instantiate(Resources.Load<DecorationsPaneView>("DecorationsPaneView"), Vector3.zero, Quaternion.identity, panes.transform);
		panes.Init(placematViewModel, decorationsPane);
		// One theme page per theme, as the pane's prefab sets its scroll.
		decorationsPane.GetComponentInChildren<PageButtonHorizontalScroll>().PageCount = CollectionLocationDatabase.Instance.themes.Length;

		Transform placemat = new GameObject("Placemat").transform;
		placemat.SetParent(root);
		PlacematNpcView npcPrefab = Resources.Load<PlacematNpcView>("PlacematNpcView");
		foreach (var npc in saveService.playerData.placematPositions.npcs)
		{
			if (npc.location == saveService.playerData.CurrentCollectionLocationId)
			{
				PlacematNpcView npcView = Instantiate(npcPrefab, Vector3.zero, Quaternion.identity, placemat);
				npcView.ViewModel = new PlacematNpcViewModel(npc, placemat);
			}
		}

		Instantiate(Resources.Load<RewardedAdFreeCoins>("RewardedAdFreeCoins"), Vector3.zero, Quaternion.identity, root);

		// The badge's button is wired to OnLoginClicked, as the scene wires it.
		FacebookBadge badge = new GameObject("FacebookBadge").AddComponent<FacebookBadge>();
		badge.transform.SetParent(root);
		Button badgeButton = new GameObject("Button").AddComponent<Button>();
		badgeButton.transform.SetParent(badge.transform);
		badgeButton.onClick.AddListener(badge.OnLoginClicked);

		MinimapView minimapView = Instantiate(Resources.Load<MinimapView>("MinimapView"), Vector3.zero, Quaternion.identity, root);
		minimapView.ViewModel = new MinimapViewModel(MinimapEventManager.Instance);

		Debug.Log("Preloader: Collection scene built");
	}
}
