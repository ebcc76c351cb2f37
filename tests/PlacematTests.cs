/*
 * Drives the Collection screen's placemat NPC views through a simulated game world. Each test
 * starts or reloads the world, finds a PlacematNpcView by NPC type, then feeds it pointer
 * callbacks, fake touches and timed frames. Private view fields are read by reflection to check
 * buttons, shadows and effects, and the game log is searched for sounds. Order matters: Place
 * reloads the Collection so new placements get views, and Tap sets each touch phase before its
 * pointer callback and clears the touches a frame after the lift.
 */
using System.Linq;
using System.Reflection;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

/// <summary>
/// The NPCs on the Collection screen's placemat, as Preloader builds them, driven by the engine's
/// pointer events, touches and frames.
/// </summary>
public class PlacematTests
{
	/// <summary>
	/// Every drag uses this pointer, which already has dragging set. The same screen point is later
	/// turned into a world point to check where the NPC ended up.
	/// </summary>
	static readonly PointerEventData Pointer = new PointerEventData { position = new Vector2(810, 1440), dragging = true };

	/// <summary>
	/// Reads a private instance field by name through reflection. A misspelled or renamed field
	/// makes GetField return null, so the call throws a NullReferenceException instead of failing
	/// an assert.
	/// </summary>
	static T Field<T>(object owner, string field)
	{
		return (T)owner.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}

	static PlacematNpcView View(string npcId)
	{
		// Matches on the type id, not the unique id, so if two NPCs share a type the first view
		// found is used.
		return GameWorld.OnScreen<PlacematNpcView>("Placemat").First(view => view.ViewModel.NpcTypeId == npcId);
	}

	/// <summary>Puts NPCs on the placemat at the current location and loads the Collection again.</summary>
	static void Place(SmurfsPlayerData player, params string[] npcIds)
	{
		// Appends to the existing placements rather than replacing them. Each new entry gets
		// unique id "<type>-1" and tile (3, 3) on the current location, so placing one type twice
		// would repeat an id.
		player.placematPositions.Npcs = player.placematPositions.npcs.Concat(npcIds.Select(id =>
			new NpcPlacematData(id + "-1", id, player.CurrentCollectionLocationId, new int2(3, 3), true))).ToArray();
		// The reload is what turns the new placements into views. The half second lets those views
		// finish appearing before the test uses them.
		GameWorld.ReloadCollection();
		GameWorld.Run(0.5f);
	}

	/// <summary>A finger pressed on the NPC for hold seconds and lifted; the lifted touch lasts one frame.</summary>
	static void Tap(PlacematNpcView view, float hold = 0.2f, int fingers = 1)
	{
		var pointer = new PointerEventData();
		// A single Began touch is in place while the press is reported, so the tap always starts
		// with one finger.
		Input.SetTouches(new Touch { phase = TouchPhase.Began });
		view.OnPointerDown(pointer);
		GameWorld.Run(hold);
		// The lift reports as many Ended touches as there are fingers, which is what the
		// two-finger case relies on.
		Input.SetTouches(Enumerable.Repeat(new Touch { phase = TouchPhase.Ended }, fingers).ToArray());
		view.OnPointerUp(pointer);
		// The Ended touches last one 0.1 second frame and are then cleared, so later frames do not
		// see the lift again.
		GameWorld.Run(0.1f);
		Input.SetTouches();
	}

	static void Drag(PlacematNpcView view, int frames)
	{
		// Each OnDrag is followed by a 0.1 second frame, so frames sets both the number of drag
		// events and the time spent dragging.
		view.OnBeginDrag(Pointer);
		for (int i = 0; i < frames; i++)
		{
			view.OnDrag(Pointer);
			GameWorld.Run(0.1f);
		}
	}

	static bool StoreButtonShown(PlacematNpcView view)
	{
		return Field<Button>(view, "m_storeButton").gameObject.activeSelf;
	}

	/// <summary>
	/// Counts matching log lines instead of checking the last sound, so a pick-up sound that
	/// repeats during one drag shows up as more than one.
	/// </summary>
	static int PickUpSounds()
	{
		return GameWorld.Log.Count(line => line.Contains("sound effect m_npcPickedUpClip"));
	}

	[Fact]
	public void NpcsLoadTheirAnimationPopInAndFollowTheirViewModel()
	{
		SmurfsPlayerData player = GameWorld.Start();
		// pinkHouse is a decoration and Smurfette a smurf. Both are placed beside PapaSmurf so
		// their views can be compared with his right after the load.
		player.placematPositions.Npcs = player.placematPositions.npcs.Concat(new[] {
			new NpcPlacematData("pinkHouse-1", "pinkHouse", "villageLocation", new int2(3, 3), true),
			new NpcPlacematData("Smurfette", "Smurfette", "villageLocation", new int2(5, 3), true) }).ToArray();
		LoadingScreen.LoadLevel("Collection");
		// Only one 0.1 second frame has run, so the checks below see the NPCs at the start of
		// their pop-in.
		GameWorld.Run(0.1f);
		PlacematNpcView papa = View("PapaSmurf"), house = View("pinkHouse"), smurfette = View("Smurfette");

		Transform houseShadow = Enumerable.Range(0, house.transform.childCount).Select(i => house.transform.GetChild(i)).First(c => c.name == "m_blobShadow");
		// The house still has a child named m_blobShadow, but it is shrunk to nothing and the
		// view's shadow field stays null. PapaSmurf keeps a shadow.
		Assert.Equal(Vector3.zero, houseShadow.localScale);
		Assert.Null(Field<RectTransform>(house, "m_blobShadow"));
		Assert.NotNull(Field<RectTransform>(papa, "m_blobShadow"));
		Assert.True(Field<GameObject>(smurfette, "m_landingSplashEffectObject").activeSelf);
		Assert.False(Field<GameObject>(papa, "m_landingSplashEffectObject").activeSelf);

		Transform animParent = Field<Transform>(papa, "m_npcAnimParentTransform");
		// The animation controller appears only after some frames, so frames are run until it
		// exists, up to five of them.
		for (int i = 0; i < 5 && papa.ViewModel.ExistingAnimController == null; i++)
		{
			GameWorld.Run(0.1f);
		}
		CollectNpcAnimController anim = papa.ViewModel.ExistingAnimController;
		Assert.Equal("PapaSmurf", anim.name);
		Assert.Same(animParent, anim.transform.parent);
		// Right after loading, the anim parent is scaled to almost zero; one more second later it
		// has popped in to a scale of 20.
		Assert.True(animParent.localScale.x < 0.001f);
		GameWorld.Run(1f);
		Assert.Equal(20f, animParent.localScale.x, 3);
		Assert.Equal("PinkHouse", house.ViewModel.ExistingAnimController.name);

		// Each view model change shows on the view and its animation controller without running a
		// frame, so the view follows its view model at once.
		papa.ViewModel.PlacematLocalPosition = new Vector3(50, 60, 0);
		papa.ViewModel.IsWalking = true;
		papa.ViewModel.Direction = new Vector2(-1, 0);
		papa.ViewModel.BlockedFromDropping = true;
		Assert.Equal(new Vector3(50, 60, 0), papa.transform.localPosition);
		Assert.True(anim.IsWalking);
		Assert.Equal(new Vector2(-1, 0), anim.Direction);
		// Being blocked from dropping tints the click target to (1, 0.3, 0.3); clearing the flag
		// brings back white.
		Assert.Equal(new Color(1f, 0.3f, 0.3f, 1f), anim.clickTarget.color);
		papa.ViewModel.BlockedFromDropping = false;
		Assert.Equal(Color.white, anim.clickTarget.color);

		papa.ViewModel.ShouldNotWalk = true;
		papa.ViewModel.DoAnimationName = "Jump";
		// Setting an animation name plays it and then resets the name to empty and ShouldNotWalk
		// to false, so the name works as a one-shot trigger.
		Assert.Equal("Jump", anim.LastAnimation);
		Assert.Equal("", papa.ViewModel.DoAnimationName);
		Assert.False(papa.ViewModel.ShouldNotWalk);
	}

	/// <summary>
	/// A 0.2 second one-finger tap shows the button, a 0.6 second hold does not, and a 0.2 second
	/// tap lifted with two fingers does not.
	/// </summary>
	[Theory]
	[InlineData(0.2f, 1, true)]
	[InlineData(0.6f, 1, false)]
	[InlineData(0.2f, 2, false)]
	public void OnlyAQuickOneFingerTapShowsTheStoreButton(float hold, int fingers, bool shown)
	{
		GameWorld.Start();
		PlacematNpcView papa = View("PapaSmurf");

		Tap(papa, hold, fingers);
		Assert.Equal(shown, StoreButtonShown(papa));

		// once the tap window has passed, lifting a finger anywhere puts the button away
		GameWorld.Run(1f);
		Input.SetTouches(new Touch { phase = TouchPhase.Ended });
		GameWorld.Run(0.1f);
		Input.SetTouches();
		Assert.False(StoreButtonShown(papa));
	}

	[Theory]
	[InlineData("Brainy", false)]
	[InlineData("pinkHouse", true)]
	public void StoringSendsTheNpcToItsTabAndIntoTheInventory(string npcId, bool decoration)
	{
		SmurfsPlayerData player = GameWorld.Start();
		// pinkHouse is added so that a decoration and the smurf Brainy are both on the placemat,
		// one for each case.
		Place(player, "pinkHouse");
		var panes = GameWorld.Find<CollectionPanesController>();
		// The two tabs are moved to mirror points, so where the NPC flies shows which tab it was
		// sent to.
		panes.GetTransformOfDecorationsTab().position = new Vector3(-3, -4, 0);
		panes.GetTransformOfSmurfsTab().position = new Vector3(3, -4, 0);
		Vector3 tab = (decoration ? panes.GetTransformOfDecorationsTab() : panes.GetTransformOfSmurfsTab()).position;
		// This pending request for another smurf, on another location, is what the missions badge
		// counts as 1 once storing happens.
		SmurfsRequestService.Instance.AddSmurfDecorRequest("Clumsy", "mushroomHouse", "mushroomLocation");
		string published = null;
		// Records the last published quest event as "<type> <id>". It stays null if nothing is
		// published while the listener is attached.
		System.Action<int, int, string> listener = (type, value, id) => published = (QuestEventType)type + " " + id;
		QuestEventBus.EventPublished += listener;

		PlacematNpcView papa = View("PapaSmurf"), view = View(npcId);
		CollectNpcAnimController anim = view.ViewModel.ExistingAnimController;
		// After a second NPC is tapped, only that NPC's store button is shown.
		Tap(papa);
		Tap(view);
		Assert.False(StoreButtonShown(papa));
		Assert.True(StoreButtonShown(view));

		Field<Button>(view, "m_storeButton").onClick.Invoke();
		// Storing plays Wave and updates the missions badge before any frame runs.
		Assert.Equal("Wave", anim.LastAnimation);
		Assert.True(Field<GameObject>(panes, "m_missionsBadge").activeSelf);
		Assert.Equal("1", Field<Text>(panes, "m_missionsBadgeText").text);
		GameWorld.Run(1.4f);
		// After 1.4 seconds the NPC sits 0.9 to 1 world units to the right of its tab, level with
		// it, and is shrunk below full size.
		Assert.InRange(view.transform.position.x, tab.x + 0.9f, tab.x + 1f);
		Assert.InRange(view.transform.position.y, tab.y - 0.05f, tab.y + 0.05f);
		Assert.InRange(view.transform.localScale.x, 0f, 1f);
		GameWorld.Run(0.5f);
		QuestEventBus.EventPublished -= listener;

		// Unity's overloaded equality makes a destroyed object compare equal to null, so this
		// checks the view is gone half a second later.
		Assert.True(view == null);
		Assert.Equal("m_npcStoredAudioClip", AudioManager.instance.lastSoundEffect.name);
		// The placement is kept, with its location set to INVENTORY, rather than removed.
		Assert.Equal("INVENTORY", player.placematPositions.npcs.Single(npc => npc.npcId == npcId).location);
		// Only storing a decoration publishes DECORATION_PLACED with its type id. Storing the
		// smurf publishes no quest event while the listener is attached.
		Assert.Equal(decoration ? "DECORATION_PLACED pinkHouse" : null, published);
	}

	[Fact]
	public void ADragPicksTheNpcUpFollowsThePointerAndPutsItDown()
	{
		GameWorld.Start();
		PlacematNpcView papa = View("PapaSmurf");
		CollectNpcAnimController anim = papa.ViewModel.ExistingAnimController;
		RectTransform shadow = Field<RectTransform>(papa, "m_blobShadow");

		Drag(papa, 5);
		GameWorld.Run(0.5f);
		Vector3 target = anim.clickTarget.canvas.worldCamera.ScreenToWorldPoint(Pointer.position);
		// The NPC ends exactly at the pointer's world point with z set to 0, and the view model's
		// placemat position matches the view.
		Assert.Equal(new Vector3(target.x, target.y, 0), papa.transform.position);
		Assert.Equal(papa.transform.localPosition, papa.ViewModel.PlacematLocalPosition);
		Assert.True(anim.pickedUp);
		// While picked up, the art scales to 1.25 and the shadow shrinks to at most 0.1. The
		// pick-up sound plays once despite five drag events.
		Assert.Equal(1.25f, anim.ArtScalerRoot.localScale.x, 3);
		Assert.InRange(shadow.localScale.x, 0f, 0.1f);
		Assert.Equal(1, PickUpSounds());

		papa.OnEndDrag(Pointer);
		// A second after the drop, the art and shadow are back near full size and the NPC stays
		// where it was dropped.
		GameWorld.Run(1f);
		Assert.False(anim.pickedUp);
		Assert.False(papa.ViewModel.IsPickedUp);
		Assert.Equal(1f, anim.ArtScalerRoot.localScale.x, 3);
		Assert.InRange(shadow.localScale.x, 0.9f, 1f);
		Assert.Equal(new Vector3(target.x, target.y, 0), papa.transform.position);
	}

	[Theory]
	[InlineData("popping in")]
	[InlineData("storing")]
	[InlineData("first time")]
	public void ADragIsRefused(string when)
	{
		GameWorld.Start();
		PlacematNpcView papa = View("PapaSmurf");
		// Each case puts PapaSmurf in a state where one drag frame must not start a drag, pick him
		// up or play the pick-up sound.
		if (when == "popping in")
		{
			LoadingScreen.LoadLevel("Collection");
			GameWorld.Run(0.1f);
			papa = View("PapaSmurf");
			// The reload starts a fresh pop-in. Waiting only until the controller exists puts the
			// drag inside the roughly one-second pop-in shown by the first test.
			for (int i = 0; i < 5 && papa.ViewModel.ExistingAnimController == null; i++)
			{
				GameWorld.Run(0.1f);
			}
			Assert.NotNull(papa.ViewModel.ExistingAnimController);
		}
		else if (when == "storing")
		{
			Tap(papa);
			// The store click starts the flight to the tab, so the drag happens during storing.
			Field<Button>(papa, "m_storeButton").onClick.Invoke();
		}
		else
		{
			// Setting FtueFlag on its own is enough to refuse the drag.
			papa.ViewModel.FtueFlag = true;
		}

		Drag(papa, 1);
		Assert.False(papa.isDragging);
		Assert.False(papa.ViewModel.IsPickedUp);
		Assert.Equal(0, PickUpSounds());
	}

	[Fact]
	public void AFulfilledRequestPaysItsCoinBonusOnce()
	{
		SmurfsPlayerData player = GameWorld.Start();
		SmurfsRequestService.Instance.AddSmurfDecorRequest("PapaSmurf", "pinkHouse", "villageLocation");
		GameWorld.ReloadCollection();
		PlacematNpcView papa = View("PapaSmurf");
		Button request = Field<Button>(papa, "m_requestButton");
		Assert.True(request.gameObject.activeSelf);
		// Before fulfilment the request button shows the requested decoration's graphic as its
		// first child and no fulfilled image.
		Assert.Equal("NpcGraphic-pinkHouse", Field<Transform>(papa, "m_requestGraphicContainer").GetChild(0).name);
		Assert.False(Field<GameObject>(papa, "m_fulfilledImage").activeSelf);
		int coins = player.coins;

		// Clicking an unfulfilled request pays nothing and keeps the request.
		request.onClick.Invoke();
		Assert.Equal(coins, player.coins);
		Assert.True(SmurfsRequestService.Instance.HasSmurfDecorRequest("PapaSmurf"));

		// Fulfilling with placed id pinkHouse-1 and reloading switches the view to the fulfilled
		// image.
		SmurfsRequestService.Instance.FulfillSmurfDecorRequest("PapaSmurf", "pinkHouse-1");
		GameWorld.ReloadCollection();
		papa = View("PapaSmurf");
		request = Field<Button>(papa, "m_requestButton");
		Assert.True(Field<GameObject>(papa, "m_fulfilledImage").activeSelf);

		request.onClick.Invoke();
		// Two clicks pay the 20-coin bonus once, send one REWARDED event, remove the request, play
		// Happy and hide the button.
		request.onClick.Invoke();
		Assert.Equal(coins + 20, player.coins);
		Assert.Single(SwrveComponent.Instance.SDK.SentEvents, e => e.name == "smurf_request" && e.payload["state"] == "REWARDED" && e.payload["decorId"] == "pinkHouse");
		Assert.False(SmurfsRequestService.Instance.HasSmurfDecorRequest("PapaSmurf"));
		Assert.Equal("Happy", papa.ViewModel.ExistingAnimController.LastAnimation);
		Assert.False(request.gameObject.activeSelf);
	}
}
