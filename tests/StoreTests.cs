/*
 * These tests drive the decorations store pane of the collection screen through reflection on
 * private fields and simulated taps. Each test starts the world with GameWorld.Start, changes
 * player data or the decoration database, then opens the store with Open. Assertions read the
 * pane's item data, the tiles in its scroll content, the save file on disk and the events the pane
 * raises. Look turns a tile's texts and visible parts into one string, so a whole tile state fits
 * in one comparison.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json.Linq;
using QuameVio.Lannodex;
using QuameVio.Lannodex.Collection;
using QuameVio.Popups;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class StoreTests
{
	private static readonly string[] Locations = { "villageLocation", "mushroomLocation", "forestLocation" };

	private static T Field<T>(object o, string name)
	{
		// Walks from the runtime type up through its base types until one declares the field, so
		// private fields of base classes are reachable. The loop has no other exit, so a name no
		// type declares ends in an exception once BaseType gives null.
		for (Type t = o.GetType(); ; t = t.BaseType)
		{
			FieldInfo f = t.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
			if (f != null) return (T)f.GetValue(o);
		}
	}

	private static Button ButtonField(object o, string field) => Field<Button>(o, field);

	private static string Text(object o, string field) => Field<Text>(o, field).text;

	/// <summary>
	/// Only the object's own active flag counts, so a component under an inactive parent still
	/// reads as on.
	/// </summary>
	private static bool On(Component c) => c.gameObject.activeSelf;

	/// <summary>
	/// The field may hold either a GameObject or a Component; for a component, its GameObject's own
	/// active flag is read.
	/// </summary>
	private static bool Active(object o, string field) { var f = Field<object>(o, field); return (f as GameObject ?? ((Component)f).gameObject).activeSelf; }

	/// <summary>A player's tap: only on a shown, interactable button.</summary>
	private static void Tap(Button b)
	{
		// The test fails here when the button is hidden anywhere up its hierarchy or is not
		// interactable.
		Assert.True(b.gameObject.activeInHierarchy && b.interactable);
		b.onClick.Invoke();
	}

	private static void Own(SmurfsPlayerData p, string id, string uniqueId, string location, bool bought = false)
	{
		// Append builds a new array with the copy at the end, which is why tests read the newest
		// copy with Last().
		p.placematPositions.npcs = p.placematPositions.npcs.Append(new NpcPlacematData(uniqueId, id, location, new int2(0), bought)).ToArray();
	}

	private static DecorationsPaneView Pane => Field<DecorationsPaneView>(GameWorld.Find<CollectionPanesController>(), "m_decorationsPane");

	private static DecorationDetailView Detail => Field<DecorationDetailView>(Pane, "m_decorationDetailView");

	/// <summary>
	/// Open(0f) taps without running frames; tests call Open(0f) then Open() to close the store and
	/// show it again.
	/// </summary>
	private static DecorationsPaneView Open(float seconds = 2f) // taps the tab: opens or closes the store
	{
		Tap(ButtonField(GameWorld.Find<CollectionPanesController>(), "m_decorationsTabButton"));
		GameWorld.Run(seconds);
		return Pane;
	}

	/// <summary>
	/// Collects depth-first in hierarchy order, including the start transform itself, so group and
	/// tile order follow the scroll content.
	/// </summary>
	private static List<T> All<T>(Transform t, List<T> found = null) where T : Component
	{
		found = found ?? new List<T>();
		if (t.GetComponent<T>() != null) found.Add(t.GetComponent<T>());
		for (int i = 0; i < t.childCount; i++) All(t.GetChild(i), found);
		return found;
	}

	/// <summary>
	/// Single fails the test when no tile or more than one tile has this id.
	/// </summary>
	private static NpcItemView Tile(string id) => All<NpcItemView>(Field<Transform>(Pane, "m_scrollParent")).Single(t => t.NpcData.id == id);

	private static void TapBuy(string id) { Tap(ButtonField(Tile(id), "m_buyButton")); }

	/// <summary>
	/// The item must appear in exactly one of the three location lists.
	/// </summary>
	private static DecorationsPaneView.DecorationItemData Item(string id) => Locations.SelectMany(Pane.GetDecorationsForLocation).Single(d => d.decorationId == id);

	private static List<string> Groups()
	{
		// Each entry reads "Location Name: id,id" in the order the tiles sit in that group.
		return All<DecorationItemsLocationGroupView>(Field<Transform>(Pane, "m_scrollParent"))
			.Select(g => Text(g, "m_locationName") + ": " + string.Join(",", All<NpcItemView>(g.transform).Select(t => t.NpcData.id))).ToList();
	}

	/// <summary>Title|price|quantity: shown Buy, pLace, New, Request, Coming soon.</summary>
	private static string Look(NpcItemView t)
	{
		// Each part's index picks its letter from "BLNRC". For example, "Flower Bed||x1:-LN--"
		// means the place button and the new badge are active.
		string[] parts = { "m_buyButton", "m_placeButton", "m_recentlyUnlockedBadge", "m_requestBadge", "m_comingSoonBG" };
		return Text(t, "m_itemTitleText") + "|" + Text(t, "m_priceText") + "|" + Text(t, "m_quantityText") + ":"
			+ string.Concat(parts.Select((p, i) => Active(t, p) ? "BLNRC"[i] : '-'));
	}

	/// <summary>
	/// Reads the save file on disk, so only what the pane has saved is seen here.
	/// </summary>
	private static string SavedSeen() => string.Join(",", JObject.Parse(File.ReadAllText(SmurfsSaveService.SavePath))["decorationsSeenInventory"]);

	[Fact]
	public void ListsCountStoredCopiesUnseenItemsAndPrices()
	{
		var player = GameWorld.Start();
		player.highestLevelCompletedIndex = 3;
		// Two bought copies in the inventory give quantityStored 2 and the price for two
		// purchases, 80.
		Own(player, "pinkHouse", "copy1", "INVENTORY", true);
		Own(player, "pinkHouse", "copy2", "INVENTORY", true);
		player.decorationsSeenInventory.Add("flowerBed");

		// The pane's data methods are queried without running any frames.
		var pane = Open(0f);

		Assert.Equal(new[] { "pinkHouse,flowerBed,statue,lamp,goldenFountain", "mushroomHouse,well,mysteryBox", "bridge,treeSwing" },
			Locations.Select(l => string.Join(",", pane.GetDecorationsForLocation(l).Select(d => d.decorationId))));
		var house = Item("pinkHouse");
		Assert.Equal((true, 2, true, false, 80), (house.isStored, house.quantityStored, house.isUnlocked, house.isSeenByPlayer, house.npcItemPrice));
		Assert.Equal(new[] { 2, 2, 0 }, Locations.Select(pane.GetUnseenNpcCountForLocation));
		// goldenFountain has no location: filed, counted and recently unlocked under the village
		Assert.Equal(new[] { "goldenFountain", "mysteryBox", "" }, Locations.Select(pane.GetRecentlyUnlockedId));
	}

	/// <summary>
	/// The rows expect a copy whose unique id equals its type id not to count as stored, and a copy
	/// placed on a location not to count either. They also expect a bridge placed in the forest to
	/// leave the bridge locked, while a stored one unlocks it.
	/// </summary>
	[Theory]
	[InlineData("pinkHouse", "copy", "INVENTORY", true, 1, true)]
	[InlineData("pinkHouse", "pinkHouse", "INVENTORY", false, 0, true)]
	[InlineData("pinkHouse", "copy", "villageLocation", false, 0, true)]
	[InlineData("bridge", "copy", "INVENTORY", true, 1, true)]
	[InlineData("bridge", "copy", "forestLocation", false, 0, false)]
	public void StoredCopiesCountAndUnlock(string id, string uniqueId, string location, bool stored, int quantity, bool unlocked)
	{
		Own(GameWorld.Start(), id, uniqueId, location);
		Open(0f);

		var item = Item(id);
		Assert.Equal((stored, quantity, unlocked), (item.isStored, item.quantityStored, item.isUnlocked));
	}

	[Theory]
	[InlineData("pinkHouse", 0, 40)]
	[InlineData("pinkHouse", 1, 60)]
	[InlineData("pinkHouse", 2, 80)]
	[InlineData("pinkHouse", 4, 100)]
	[InlineData("flowerBed", 1, 37)]
	public void PriceIsTheABPriceScaledByPurchases(string id, int purchases, int price)
	{
		var player = GameWorld.Start();
		// The first copy is not flagged as bought. The 0-purchase row still expects the base price
		// 40, so only bought copies raise it: 1 gives 60, 2 give 80 and 4 give 100.
		Own(player, id, id + "-free", "villageLocation");
		for (int i = 0; i < purchases; i++) Own(player, id, id + i, "villageLocation", true);
		Open(0f);

		Assert.Equal(price, Item(id).npcItemPrice);
	}

	[Fact]
	public void ThemePageShowsLocationGroupsFocusesTheNewItemAndMarksSeen()
	{
		GameWorld.Start().highestLevelCompletedIndex = 3;

		var pane = Open();

		Assert.Equal("Village", Text(pane, "m_themeTitle"));
		Assert.Equal(new[] { "Village Square: goldenFountain,flowerBed,pinkHouse,statue", "Mushroom Fields: mysteryBox,mushroomHouse,well" }, Groups());
		Func<string, int> lockState = id => Field<Animator>(Tile(id), "m_itemAnimator").GetInteger("LockState");
		Assert.Equal((2, 3), (lockState("mysteryBox"), lockState("flowerBed")));
		// The seen list is saved when the page opens, and it covers the mushroom items and lamp as
		// well as the tiles shown.
		Assert.Equal("pinkHouse,flowerBed,statue,lamp,goldenFountain,mushroomHouse,well,mysteryBox", SavedSeen());

		var scroll = Field<PageButtonHorizontalScroll>(pane, "m_themeScroll");
		Tap(ButtonField(scroll, "m_nextButton"));
		GameWorld.Run(1f);

		// The next button turns off on the Forest page, so Forest is the last theme.
		Assert.Equal(("Forest", false), (Text(pane, "m_themeTitle"), ButtonField(scroll, "m_nextButton").interactable));
		Assert.Equal(new[] { "Forest Edge: treeSwing,bridge" }, Groups());
		// Visiting the Forest page appends its items to the saved seen list.
		Assert.EndsWith("mysteryBox,bridge,treeSwing", SavedSeen());
	}

	[Fact]
	public void UnlockSequenceOfAnItemWithoutLocationPlaysOnce()
	{
		GameWorld.Start();
		var pane = Open();
		Func<int> lockState = () => Field<Animator>(Tile("goldenFountain"), "m_itemAnimator").GetInteger("LockState");
		// At the starting level the fountain's LockState is 2, and leaving and returning to the
		// page must change it.
		Assert.Equal(2, lockState());
		Assert.Equal("", pane.GetRecentlyUnlockedId("villageLocation"));

		var scroll = Field<PageButtonHorizontalScroll>(pane, "m_themeScroll");
		Tap(ButtonField(scroll, "m_nextButton"));
		GameWorld.Run(1f);
		Tap(ButtonField(scroll, "m_previousButton"));
		GameWorld.Run(1f);

		Assert.Equal("Village", Text(pane, "m_themeTitle"));
		Assert.NotEqual(2, lockState());
		Assert.Equal("", pane.GetRecentlyUnlockedId("villageLocation"));
	}

	[Theory]
	[InlineData("", "Mushroom Fields: mysteryBox,mushroomHouse,well")]
	[InlineData("unchestable", "Mushroom Fields: mysteryBox,mushroomHouse")]
	[InlineData("unchestable stored", "Mushroom Fields: well,mysteryBox,mushroomHouse")]
	[InlineData("statue", "Village Square: goldenFountain,flowerBed,pinkHouse,statue,lamp")]
	public void GroupsSortCutComingSoonAndLeaveOutTheUnobtainable(string change, string group)
	{
		var player = GameWorld.Start();
		player.highestLevelCompletedIndex = 3;
		var db = SmurfDatabase.Instance.decorations;
		// Database changes are made before Open, because the groups are asserted as built on
		// opening.
		db.Find(d => d.id == "well").isRainbowChestable = !change.Contains("unchestable");
		db.Find(d => d.id == "statue").isAvailable = change.Contains("statue");
		if (change.Contains("stored")) Own(player, "well", "well-1", "INVENTORY");
		Open();

		Assert.Contains(group, Groups());
	}

	[Fact]
	public void TilesShowTheirStateAndLoadThumbnailsOnceVisible()
	{
		Own(GameWorld.Start(), "flowerBed", "flowerBed-1", "INVENTORY");
		SmurfsRequestService.Instance.AddSmurfDecorRequest("PapaSmurf", "pinkHouse", "villageLocation");
		var camera = NewPopupService.Instance.PopupupCamera.transform;
		// With the popup camera moved far away, the tiles are out of view, and the flower bed
		// thumbnail must still be empty.
		camera.position = Vector3.up * 10000f;

		Open();

		Func<string, Sprite> thumbnail = id => Field<Image>(Field<CollectNpcGraphicController>(Tile(id), "m_npcGraphicController"), "m_image").sprite;
		Assert.Null(thumbnail("flowerBed"));
		camera.position = Vector3.zero;
		// Moving the camera back and running one short step must load the thumbnails of the
		// now-visible tiles.
		GameWorld.Run(0.1f);
		Assert.Equal(("flowerBed", "mushroomHouse"), (thumbnail("flowerBed").name, thumbnail("mushroomHouse").name));
		// The statue tile shows empty texts and only its coming-soon background. The fountain
		// shows a buy button at price 0.
		Assert.Equal(new[] { "||:----C", "Unlocks at level 3||x0:-----", "Mission||x0:-----", "Flower Bed||x1:-LN--", "Pink House|40|x0:B--R-", "Golden Fountain|0|x0:B-N--" },
			new[] { "statue", "mushroomHouse", "well", "flowerBed", "pinkHouse", "goldenFountain" }.Select(id => Look(Tile(id))));
		// The price background shows for the priced pink house but not for the fountain at 0.
		Assert.Equal((true, false), (Active(Tile("pinkHouse"), "m_priceBGObject"), Active(Tile("goldenFountain"), "m_priceBGObject")));
	}

	[Fact]
	public void BuyingChargesAddsAnInventoryCopyAndRaisesPlace()
	{
		var player = GameWorld.Start();
		// 40 berries pays for exactly one pink house at 40, so the later flower bed purchase finds
		// 0 and raises NotEnoughSmurfberriesEvent.
		player.smurfberries = 40;
		var pane = Open();
		var placed = new List<string>();
		int notEnough = 0;
		pane.NpcPlaceAction += (at, id) => placed.Add(id);
		pane.NotEnoughSmurfberriesEvent += at => notEnough++;

		TapBuy("pinkHouse");
		Assert.Equal(("Pink House", "40", true), (Text(Detail, "m_nameText"), Text(Detail, "m_priceText"), On(Detail)));
		Tap(ButtonField(Detail, "m_buyButton"));

		var copy = player.placematPositions.npcs.Last();
		Assert.Equal((0, "pinkHouse", "INVENTORY", true, false), (player.smurfberries, copy.npcId, copy.location, copy.wasPurchased, On(Detail)));
		Assert.Matches("^pinkHouse.", copy.uniqueNpcId);
		// The new copy's unique id is already in the save file, written together with the charge.
		Assert.Contains(copy.uniqueNpcId, File.ReadAllText(SmurfsSaveService.SavePath)); // saved with its charge
		Assert.Equal(new[] { "pinkHouse" }, placed);

		TapBuy("flowerBed");
		Tap(ButtonField(Detail, "m_buyButton"));
		Assert.Equal((1, 0, true), (notEnough, player.smurfberries, On(Detail)));
		Tap(ButtonField(Detail, "m_cancelButton"));
		Assert.False(On(Detail));

		TapBuy("goldenFountain");
		var tip = ToolTipService.instance.GetToolTip<ToolTipText>("MaxSmurfText");
		// The fountain is limited to one copy, so tapping buy shows the tooltip instead of the
		// detail view.
		Assert.Equal((true, "You can only own one of these.", false), (On(tip), Text(tip.toolTipText, "m_text"), On(Detail)));

		// Purchases are locked around the tap and unlocked before the assertion so later taps
		// work. While locked, the detail view stays closed.
		InputLocker.Lock(InputLocker.Inputs.DECORATIONPURCHASE);
		TapBuy("pinkHouse");
		InputLocker.Unlock(InputLocker.Inputs.DECORATIONPURCHASE);
		Assert.False(On(Detail));

		Open(0f);
		Open();
		Assert.Equal("Pink House||x1:-L---", Look(Tile("pinkHouse")));
		// Placing a stored copy raises NpcPlaceAction a second time with the same id.
		Tap(ButtonField(Tile("pinkHouse"), "m_placeButton"));
		Assert.Equal(new[] { "pinkHouse", "pinkHouse" }, placed);
	}

	[Fact]
	public void FirstTimePurchaseBuysForFreeAndInfoOpensTheHelpPopups()
	{
		var player = GameWorld.Start();
		player.highestLevelCompletedIndex = 5;
		Pane.ForceItemPurchase("treeSwing");
		var pane = Open();

		var fakeParent = Field<Transform>(pane, "m_fakePinkHouseParent");
		var fake = All<NpcItemView>(fakeParent).Single();
		Assert.Equal(("Forest", "treeSwing", "Free", true), (Text(pane, "m_themeTitle"), fake.NpcData.id, Text(fake, "m_priceText"), Active(pane, "m_ftueScrimObject")));
		int steps = 0;
		pane.SetupPurchaseFTUE1(() => steps++);
		GameWorld.Run(0.3f);
		// After running 0.3 seconds, the fake parent sits exactly over the real treeSwing tile.
		Assert.Equal(Tile("treeSwing").transform.position, fakeParent.position);

		Tap(ButtonField(fake, "m_buyButton"));
		Assert.Equal((1, false, true), (steps, On(fakeParent), On(Detail)));
		pane.SetupPurchaseFTUE2(() => steps++);
		Assert.Equal(("Free", false), (Text(Detail, "m_priceText"), Active(pane, "m_ftueScrimObject")));
		// The fake purchase button completes the free purchase and runs the second step callback.
		// The copy goes to the inventory flagged as bought, and the balance asserted is 50.
		Tap(ButtonField(pane, "m_fakePurchaseButtonParent"));

		var copy = player.placematPositions.npcs.Last();
		Assert.Equal((2, 50, "treeSwing", "INVENTORY", true), (steps, player.smurfberries, copy.npcId, copy.location, copy.wasPurchased));
		Assert.False(On(Detail) || Active(pane, "m_fakePinkHousePurchaseParent"));

		pane.ClearForcedItemPurchase();
		Open(0f);
		Open();
		// After the forced purchase is cleared and the store reopened, it shows the Village page
		// again and the fake parent holds no tile.
		Assert.Equal(("Village", 0), (Text(pane, "m_themeTitle"), All<NpcItemView>(fakeParent).Count));

		Tap(ButtonField(pane, "m_infoButton"));
		var store = NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
		var place = NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
		Assert.True(On(store));
		Tap(ButtonField(store, "m_closeButton"));
		// Closing the store help popup opens the place help popup next.
		Assert.Equal((false, true), (On(store), On(place)));
		Tap(ButtonField(place, "m_closeButton"));
		Assert.False(On(place));
	}
}
