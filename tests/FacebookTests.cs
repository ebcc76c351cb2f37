/*
 * Tests the Facebook badge on the Collection screen and three popups. Badge tests start a game,
 * enter an adult age, choose the user id that FB logs in as, and rebuild the Collection screen.
 * Tapping the badge then runs a second of frames before player data, the save file and the log are
 * checked. Popup tests build a popup and reach its parts through Child, which finds a child by the
 * name of the field it fills.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using QuameVio.Lannodex;
using QuameVio.Popups;
using QuameVio.ServerService;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class FacebookTests
{
	/// <summary>A started game where an adult age is entered and FB logs in as fbUser, the Collection screen rebuilt.</summary>
	static SmurfsPlayerData StartAdult(string fbUser)
	{
		// The age and the FB user are set before ReloadCollection so that the rebuilt screen sees
		// them.
		SmurfsPlayerData player = GameWorld.Start();
		CoppaCompliance.SetAge(30);
		FB.StandInUserId = fbUser;
		GameWorld.ReloadCollection();
		return player;
	}

	static FacebookBadge Badge()
	{
		// Fails unless exactly one badge is among the canvas children.
		return Assert.Single(GameWorld.OnScreen<FacebookBadge>());
	}

	/// <summary>Taps the badge's button and runs a second of frames.</summary>
	static void TapBadge()
	{
		Badge().GetComponentInChildren<Button>().onClick.Invoke();
		GameWorld.Run(1f);
	}

	/// <summary>The component on the owner's child of that name (a placeholder child is named after its field).</summary>
	static T Child<T>(Component owner, string name) where T : Component
	{
		// Only direct children are searched; the first with that name wins, and null means none
		// matched.
		for (int i = 0; i < owner.transform.childCount; i++)
		{
			if (owner.transform.GetChild(i).name == name)
			{
				return owner.transform.GetChild(i).GetComponent<T>();
			}
		}
		return null;
	}

	[Fact]
	public void TappingTheBadgeLogsInReloadsTheCollectionAndGrantsTheReward()
	{
		SmurfsPlayerData player = StartAdult("fb-42");
		FacebookBadge badge = Badge();
		Assert.True(badge.gameObject.activeSelf);
		int coins = player.coins;

		TapBadge();

		// The tapped badge compares equal to null once the reload has destroyed it, and the new
		// screen's badge is hidden.
		Assert.True(badge == null);
		Assert.False(Badge().gameObject.activeSelf);
		Assert.False(LoadingScreen.isLoading); // the reload ran all its listeners
		Assert.Equal("fb-42", player.facebookId);
		Assert.True(player.earnedFacebookIncent);
		// 100 coins is the connect reward in the sample constants.
		Assert.Equal(coins + 100, player.coins);
		// Loading the save shows that the id, the reward flag and the coins were written to disk,
		// not just held in memory.
		SmurfsPlayerData saved = SmurfsSaveService.Load().playerData;
		Assert.Equal(coins + 100, saved.coins);
		Assert.Equal("fb-42", saved.facebookId);
		Assert.True(saved.earnedFacebookIncent);
	}

	[Fact]
	public void ABadgeStopsListeningForScenesOnceDestroyed()
	{
		StartAdult("fb-42");
		TapBadge();
		GameWorld.ReloadCollection();
		GameWorld.ReloadCollection();

		// After two more reloads only one sceneLoaded listener belongs to a badge, so each
		// destroyed badge unsubscribed.
		var listeners = (System.Delegate)typeof(SceneManager).GetField("sceneLoaded", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		Assert.Single(listeners.GetInvocationList(), listener => listener.Target is FacebookBadge);
		Assert.True(SmurfsSaveService.Instance.playerData.earnedFacebookIncent);
	}

	[Fact]
	public void ASecondConnectionGrantsNothingMore()
	{
		SmurfsPlayerData player = StartAdult("fb-42");
		TapBadge();
		int coins = player.coins;
		// Clearing the saved id and logging out lets the badge show again for a different user.
		player.facebookId = null;
		FB.LogOut();
		FB.StandInUserId = "fb-43";
		GameWorld.ReloadCollection();
		Assert.True(Badge().gameObject.activeSelf);

		TapBadge();

		Assert.Equal("fb-43", player.facebookId);
		// earnedFacebookIncent stays set, so the second login grants no coins.
		Assert.Equal(coins, player.coins);
	}

	[Fact]
	public void AFailedLoginLogsOutAndGrantsNothing()
	{
		// A null user id makes the login fail.
		SmurfsPlayerData player = StartAdult(null);
		FacebookBadge badge = Badge();
		int coins = player.coins;

		TapBadge();

		Assert.True(badge == Badge());
		Assert.True(badge.GetComponentInChildren<Button>().interactable);
		Assert.Null(player.facebookId);
		Assert.False(FB.IsLoggedIn);
		Assert.False(player.earnedFacebookIncent);
		Assert.Equal(coins, player.coins);
		// The failure line must come before a later "logged out" line in the log.
		int failed = GameWorld.Log.FindIndex(line => line.Contains("login (public_profile, user_friends) failed"));
		Assert.True(GameWorld.Log.FindIndex(failed, line => line.Contains("logged out")) > failed);
	}

	[Fact]
	public void ABadgeThatStartedOfflineLetsALaterLoginBeRewarded()
	{
		SmurfsPlayerData player = StartAdult("fb-42");
		// The world is cleared and Preloader restarts offline, so the badge starts hidden; player
		// is read again from the save service.
		EnginePlayer.ClearWorld();
		Application.internetReachability = NetworkReachability.NotReachable;
		new GameObject("Preloader").AddComponent<Preloader>();
		GameWorld.Run(1f);
		player = SmurfsSaveService.Instance.playerData;
		Assert.False(Badge().gameObject.activeSelf);
		int coins = player.coins;

		// Back online, the reloaded badge rewards the login with FACEBOOK_CONNECT_REWARD2, logs no
		// exception and leaves no loading screen open.
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		GameWorld.ReloadCollection();
		TapBadge();

		Assert.Equal(coins + GameConstants.GetInt("FACEBOOK_CONNECT_REWARD2"), player.coins);
		Assert.DoesNotContain(GameWorld.Log, line => line.Contains("Exception"));
		Assert.False(LoadingScreen.isLoading);
	}

	[Theory]
	[InlineData("offline")]
	[InlineData("id saved")]
	[InlineData("logged in")]
	[InlineData("no reward")]
	[InlineData("no age")]
	[InlineData("minor")]
	[InlineData("no server time")]
	[InlineData("sale shown")]
	public void TheBadgeHides(string reason)
	{
		// Each row applies one condition that must hide the badge; everything else keeps the adult
		// defaults.
		SmurfsPlayerData player = GameWorld.Start();
		CoppaCompliance.SetAge(reason == "minor" ? 12 : 30);
		try
		{
			switch (reason)
			{
				case "offline": Application.internetReachability = NetworkReachability.NotReachable; break;
				case "id saved": player.facebookId = "fb-42"; break;
				case "logged in": FB.StandInUserId = "fb-42"; FbService.instance.LogIn(null); break;
				case "no age": PlayerPrefs.DeleteKey("CoppaAge"); break;
				// isServerTimeFetched is cleared through reflection; the finally fetches the
				// server time again.
				case "no server time": typeof(ServerTime).GetProperty("isServerTimeFetched").SetValue(null, false); break;
				case "sale shown": IamSaleButton.BtnStatus = IamSaleButton.Status.SHOWN; break;
				case "no reward":
					string path = PriorityDownloadManager.Instance.GetLocalPath("GameConstants.json");
					JObject constants = JObject.Parse(File.ReadAllText(path));
					constants["FACEBOOK_CONNECT_REWARD2"] = 0;
					File.WriteAllText(path, constants.ToString());
					GameConstants.LoadFromFile(path);
					break;
			}
			GameWorld.ReloadCollection();

			Assert.False(Badge().gameObject.activeSelf);
		}
		finally
		{
			// GameWorld.Reset sets neither of these, so both are restored here for later tests.
			IamSaleButton.BtnStatus = IamSaleButton.Status.NONE;
			ServerTime.Fetch();
		}
	}

	[Fact]
	public void PurchaseSuccessPopupShowsTheItemPlaysItsSoundAndBothButtonsCloseIt()
	{
		GameWorld.Start();
		NewPopupService service = NewPopupService.Instance;
		PurchaseSuccessPopup popup = service.GetPopup<PurchaseSuccessPopup>("PurchaseSuccessPopup");
		// Closing goes through the service, wired to the popup's CloseEvent.
		popup.CloseEvent += () => service.ClosePopup(popup);
		Sprite icon = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), Vector2.zero);
		popup.productIcon = icon;
		popup.quantity = 5;
		Text count = Child<Text>(popup, "m_coinQuantityText");
		Assert.Null(AudioManager.instance.lastSoundEffect);

		// Each close button is tried on a reopened popup. Every opening plays m_purchaseSFX and
		// shows the icon and the "x5" count.
		foreach (string closeButton in new[] { "m_closeButton", "m_extraCloseButton" })
		{
			service.OpenAndGoToFrontOfQueue(popup);
			Assert.True(popup.gameObject.activeInHierarchy);
			Assert.Equal("m_purchaseSFX", AudioManager.instance.lastSoundEffect.name);
			Assert.Same(icon, Child<Image>(popup, "m_itemImage").sprite);
			Assert.Equal("x5", count.text);
			Assert.True(count.gameObject.activeSelf);

			Child<Button>(popup, closeButton).onClick.Invoke();

			Assert.False(popup.gameObject.activeSelf);
		}
		// A quantity of 1 or 0 hides the count text.
		popup.quantity = 1;
		Assert.False(count.gameObject.activeSelf);
		popup.quantity = 0;
		Assert.False(count.gameObject.activeSelf);
	}

	[Fact]
	public void DecorationUnlockedPopupShowsTheNameAndThumbnail()
	{
		GameWorld.Start();
		DecorationData statue = SmurfDatabase.Instance.GetAllDecorations().Find(decoration => decoration.id == "statue");
		DecorationUnlockedPopup popup = new GameObject("DecorationUnlockedPopup").AddComponent<DecorationUnlockedPopup>();

		popup.Init(statue);

		// The message uses the decoration's display name; the sprite is named after its id.
		Assert.Equal("You unlocked the Statue!", popup.GetComponentInChildren<Text>().text);
		Assert.Equal("statue", popup.GetComponentInChildren<SpriteRenderer>().sprite.name);
	}

	[Fact]
	public void SendLivesItemShowsTheFriendAndReportsItsToggle()
	{
		GameWorld.Start();
		SendLivesItem item = new GameObject("SendLivesItem").AddComponent<SendLivesItem>();
		Toggle toggle = item.GetComponentInChildren<Toggle>();
		// The listener is added here so the toggle's changes reach the item's ToggleEvent.
		toggle.onValueChanged.AddListener(item.HandleToggleClicked);
		var raised = new List<string>();
		item.ToggleEvent = (value, id) => raised.Add(value + " " + id);

		item.UpdatePlayerInfo("fb-7", "Hefty");
		Assert.Equal("Hefty", item.GetComponentInChildren<Text>().text);
		Sprite picture = item.GetComponentInChildren<Image>().sprite;
		Assert.Equal(50, picture.texture.width);

		// Turning the toggle on raises True once. ActivateItem raises True once more. The two
		// DisableItem calls raise False three times in all.
		toggle.isOn = true;
		Assert.Equal(new[] { "True fb-7" }, raised);
		raised.Clear();
		item.ActivateItem();
		Assert.Equal(new[] { "True fb-7" }, raised);
		raised.Clear();
		item.DisableItem();
		item.DisableItem();
		Assert.Equal(new[] { "False fb-7", "False fb-7", "False fb-7" }, raised);
	}
}
