/*
 * Builds a paged store and inventory of decorations, one page per location theme, with a group of
 * item cards for each location in that theme. SetData stores the decoration database and the
 * placemat view model. It rebuilds the per-location item lists from save data (owned copies,
 * buyable state, unseen flags, scaled prices), then RefreshView picks the starting page. Each page
 * change from the theme scroller destroys the old groups, builds new ones, and then either plays
 * the unlock sequence for a recently unlocked item or, while a forced tutorial item id is set,
 * sets up a two-step fake purchase overlay. Purchases go through the detail view's buy action,
 * which appends an inventory entry to the placemat model and raises NpcPlaceAction. The lists,
 * unseen counters and recently-unlocked map are shared by the page builder, the public query
 * methods and the location group views.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using Smurfs.MVCS.Model;

using UnityEngine;
using UnityEngine.UI;
using QuameVio.Lannodex.Collection;
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Results leave this view only through its four events. Other views reach it through the
    /// public query and FTUE methods.
    /// </summary>
    public class DecorationsPaneView : MonoBehaviour
    {

        // Define the event
        public event Action<Vector3, string> NpcPlaceAction;

        /// <summary>
        /// Raised by ShowNotEnoughCurrency, which the detail view calls through
        /// ShowNotEnoughCurrencyAction while BuyButton's subscription is active.
        /// </summary>
        public event Action<Vector3> NotEnoughSmurfberriesEvent;

        /// <summary>
        /// Raised at the end of HandleTabClickedEvent, after the theme's decorations have been
        /// marked seen and the save written.
        /// </summary>
        public event Action TabClickedEvent;

        /// <summary>
        /// Raised by PaneLoaded when CreateDecorationViews finishes, whether or not a focus item
        /// was found.
        /// </summary>
        public event Action PaneLoadedEvent;
        
        /// <summary>
        /// Theme id of the page being shown. SetDisplayRoutine sets it from the current location,
        /// or from the forced FTUE item's theme. ScrollPageChange then sets it from m_themeIds.
        /// </summary>
        private string m_currentTabLocationTheme = string.Empty;

        [SerializeField] private CanvasGroup m_decorationsPaneCG;

        [SerializeField] private RectTransform m_scrollParent;

        [SerializeField] private ScrollRect scrollRect;
        [SerializeField] private ContentSizeFitter m_contentSizeFitter;

        [SerializeField] private Button m_infoButton;

        /// <summary>
        /// Ordered theme ids behind the theme scroller's pages. ScrollPageChange indexes this array
        /// with the page index it receives, while SetDisplayRoutine requests page IndexOf + 1.
        /// </summary>
        [SerializeField] private string[] m_themeIds;

        [SerializeField] private DecorationDetailView m_decorationDetailView;

        [SerializeField] private NpcItemView m_npcItemView;

        /// <summary>
        /// Prefab instantiated once per location that has an entry in m_allDecorations when a page
        /// is built.
        /// </summary>
        [SerializeField] private DecorationItemsLocationGroupView m_decorationItemsLocationGroupView;

        // FTUE
        [SerializeField] private Transform m_fakePinkHouseParent;
        /// <summary>
        /// Overlay shown in FTUE step 2 over the detail view's purchase button.
        /// </summary>
        [SerializeField] private Transform m_fakePinkHousePurchaseParent;
        /// <summary>
        /// Its click runs FakePurchaseButtonPressed, wired in Start and removed in OnDestroy.
        /// </summary>
        [SerializeField] private Button m_fakePurchaseButtonParent;
        [SerializeField] private AudioClip m_purchaseSFX;
        /// <summary>
        /// Shown while the FTUE fake card is active, and hidden again when SetupPurchaseFTUE2 runs.
        /// </summary>
        [SerializeField] private GameObject m_ftueScrimObject;
        [SerializeField] private PageButtonHorizontalScroll m_themeScroll;
        [SerializeField] private Text m_themeTitle;

        /// <summary>
        /// Read and then reset to null by CenterOnLastUnlocked.
        /// </summary>
        private NpcItemView m_lastRecentlyUnlockedMivilin;
        /// <summary>
        /// Real card in the list that holds the forced FTUE item. Its position decides where the
        /// fake card overlay is placed.
        /// </summary>
        private NpcItemView m_itemViewFtue;
        /// <summary>
        /// Fake copy of the FTUE card, parented under m_fakePinkHouseParent.
        /// RemoveAllItemLocationGroups unsubscribes and destroys it.
        /// </summary>
        private NpcItemView m_fakeItemViewFtue;
        /// <summary>
        /// Data shared by the real and fake FTUE cards. ClearPurchaseFTUE2 buys this item.
        /// </summary>
        private DecorationItemData m_decorationItemDataFtue;

        /// <summary>
        /// Groups for the current page only. Recreated on every page change and emptied by
        /// RemoveAllItemLocationGroups.
        /// </summary>
        private List<DecorationItemsLocationGroupView> m_decorationItemsLocationGroups;
        private bool m_isLoadingDecorations = false;

        /// <summary>
        /// Keyed by location id. After InitializeData every known location has a list, possibly
        /// empty, which CreateUnlockedDecorationsList then fills.
        /// </summary>
        private Dictionary<string, List<DecorationItemData>> m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
        /// <summary>
        /// At most one decoration id per location: the last unseen owned-or-buyable decoration met
        /// in database order overwrites earlier ones.
        /// </summary>
        private Dictionary<string, string> m_recentlyUnlockedIdBasedOnLocations = new Dictionary<string, string>();
        /// <summary>
        /// Per-location number of owned-or-buyable decorations that are not yet in
        /// decorationsSeenInventory.
        /// </summary>
        private Dictionary<string, int> m_unseenNpcCount = new Dictionary<string, int>();
        /// <summary>
        /// Non-empty while the tutorial forces a purchase. It picks the page theme in
        /// SetDisplayRoutine, is passed to each group, and switches CreateDecorationViews into the
        /// FTUE branch.
        /// </summary>
        private string m_ftueDecorId;
        private List<string> m_unlockedLocations = new List<string>();
        /// <summary>
        /// Ids of decorations counted as owned or buyable in the last CreateUnlockedDecorationsList
        /// run.
        /// </summary>
        private List<string> m_unlockedDecorationsList;

        private IPlacematViewModel m_placematViewModel;
        private SmurfDatabase m_mivilinDb;

        /// <summary>
        /// Re-read from the save service on every access, so it always reflects the current
        /// placemat array in player data.
        /// </summary>
        private PlacematPlayerData Model { get { return SmurfsSaveService.Instance.playerData.placematPositions; } }

        /// <summary>
        /// The scrim is hidden at once, but the pane deactivates itself only after one frame. The
        /// two subscriptions made after that are undone in OnDestroy.
        /// </summary>
        private IEnumerator Start()
        {
            m_ftueScrimObject.SetActive(false);
            yield return null;
            gameObject.SetActive(false);
            m_themeScroll.OnPageScrollChanged += ScrollPageChange;
            m_fakePurchaseButtonParent.onClick.AddListener(FakePurchaseButtonPressed);
        }

        private void OnDestroy()
        {
            m_themeScroll.OnPageScrollChanged -= ScrollPageChange;
            m_fakePurchaseButtonParent.onClick.RemoveListener(FakePurchaseButtonPressed);
        }

        /// <summary>
        /// Hides through alpha rather than deactivation and stops every coroutine via
        /// RemoveAllItemLocationGroups. It also undoes the subscriptions made by SetDisplayRoutine
        /// and BuyButton, and re-enables theme paging that BuyButton may have disabled.
        /// </summary>
        public void HidePane()
        {
            RemoveAllItemLocationGroups();
            m_decorationsPaneCG.alpha = 0;

            if (m_infoButton)
            {
                m_infoButton.onClick.RemoveListener(InfoButtonClicked);
            }

            m_decorationDetailView.CancelEvent -= OnDecorationDetailViewCancelClicked;
            // The buy, cancel and currency handlers only need removing while the detail view is
            // open. Closing it through buy or cancel has already removed them.
            if(m_decorationDetailView.gameObject.activeSelf)
            {
                m_decorationDetailView.BuyButtonAction -= BuyFromDetailView;
                m_decorationDetailView.CancelButtonAction -= CancelFromDetailView;
                m_decorationDetailView.ShowNotEnoughCurrencyAction -= ShowNotEnoughCurrency;
                m_decorationDetailView.HideView();
            }
            m_themeScroll.enabled = true;
        }

        /// <summary>
        /// Restores theme paging that BuyButton turned off while the detail view was open.
        /// </summary>
        private void OnDecorationDetailViewCancelClicked()
        {
            m_themeScroll.enabled = true;
        }


        #region FTUI

        /// <summary>
        /// Callback stored by SetupPurchaseFTUE2. It is called at most once, because
        /// ClearPurchaseFTUE2 clears it.
        /// </summary>
        private Action m_fakePurchaseButtonEvent;
        /// <summary>
        /// Runs the stored tutorial callback first, then completes the purchase of the FTUE item
        /// through ClearPurchaseFTUE2.
        /// </summary>
        private void FakePurchaseButtonPressed()
        {
            
            if(m_fakePurchaseButtonEvent != null)
            {
                m_fakePurchaseButtonEvent();
            }

            ClearPurchaseFTUE2();
        }

        /// <summary>
        /// Does nothing unless CreateDecorationViews has already created the fake card in its FTUE
        /// branch, so onClick is dropped if this is called too early.
        /// </summary>
        public void SetupPurchaseFTUE1(Action onClick)
        {
            if (m_fakeItemViewFtue != null)
            {
                m_ftueScrimObject.SetActive(true);
                m_fakeItemViewFtue.AddButtonEvent(onClick);
                StartCoroutine(DelaySetupPurchaseFtue1());
            }
        }

        /// <summary>
        /// Waits a frame before measuring, then centres the list on the real card. It converts the
        /// card's world origin into the local space of the overlay's parent so the fake card sits
        /// exactly over it, and a frame later moves the overlay to the last sibling so it draws
        /// above the others.
        /// </summary>
        private IEnumerator DelaySetupPurchaseFtue1()
        {
            yield return null;
            CenterOnItem(m_itemViewFtue.transform);

            var pos = m_itemViewFtue.transform.TransformPoint(Vector3.zero);
            pos = m_fakePinkHouseParent.transform.parent.InverseTransformPoint(pos);

            m_fakePinkHouseParent.gameObject.SetActive(true);
            m_fakePinkHouseParent.transform.localPosition = pos;

            // Clicking the fake card now also hides the overlay, in addition to the tutorial's
            // onClick added in SetupPurchaseFTUE1.
            m_fakeItemViewFtue.AddButtonEvent(ClearPurchaseFTUE1);
            yield return null;
            m_fakePinkHouseParent.transform.SetAsLastSibling();
            
        }

        /// <summary>
        /// Removes itself from the fake card so the overlay is hidden only once per setup.
        /// </summary>
        public void ClearPurchaseFTUE1()
        {
            
            m_fakePinkHouseParent.gameObject.SetActive(false);
            m_fakeItemViewFtue.RemoveButtonEvent(ClearPurchaseFTUE1);
        }

        /// <summary>
        /// Shows a localized free price in the detail view and exposes the purchase overlay. The
        /// actual buy waits for FakePurchaseButtonPressed.
        /// </summary>
        public void SetupPurchaseFTUE2(Action onClick)
        {
            m_ftueScrimObject.SetActive(false);
            m_decorationDetailView.ForcePriceForFTUE(Localization.GetText("Free"));
            m_fakePinkHousePurchaseParent.gameObject.SetActive(true);

            m_fakePurchaseButtonEvent = onClick;
        }

        /// <summary>
        /// The callback is cleared first. The FTUE item is then bought with the fake card as the
        /// position source, which adds an inventory entry and raises NpcPlaceAction, before the
        /// overlay and detail view are deactivated.
        /// </summary>
        public void ClearPurchaseFTUE2()
        {
            m_fakePurchaseButtonEvent = null;
            BuyFromDetailView(m_decorationItemDataFtue, m_fakeItemViewFtue);
            m_fakePinkHousePurchaseParent.gameObject.SetActive(false);
            m_decorationDetailView.gameObject.SetActive(false);
        }

        public void ClearForcedItemPurchase()
        {
            m_ftueDecorId = string.Empty;
        }

        /// <summary>
        /// Takes effect only when a page is next built, so it must be called before RefreshView or
        /// a page change.
        /// </summary>
        public void ForceItemPurchase(string decorId)
        {
            m_ftueDecorId = decorId;
        }

        /// <summary>
        /// StopAllCoroutines stops every coroutine on this behaviour, including a half-finished
        /// CreateDecorationViews or a pending DelayScrollActivation. After that, groups and the
        /// fake FTUE card are destroyed, with the card's events unsubscribed first.
        /// </summary>
        private void RemoveAllItemLocationGroups()
        {
            StopAllCoroutines();
            if (m_decorationItemsLocationGroups != null && m_decorationItemsLocationGroups.Count > 0)
            {
                for (int i = 0; i < m_decorationItemsLocationGroups.Count; i++)
                {
                    m_decorationItemsLocationGroups[i].RemoveAllDecorations();
                    Destroy(m_decorationItemsLocationGroups[i].gameObject);
                }

                m_decorationItemsLocationGroups.Clear();
            }

            if (m_fakeItemViewFtue != null)
            {
                m_fakeItemViewFtue.BuyButtonClickedEvent -= BuyButton;
                m_fakeItemViewFtue.PlaceClickedEvent -= PlaceDecoration;
                Destroy(m_fakeItemViewFtue.gameObject);
                m_fakeItemViewFtue = null;
            }
        }

        #endregion FTUI

        /// <summary>
        /// Building the cards is left to ScrollPageChange, which runs when the theme scroller
        /// reports a page change. Each call adds the info and cancel listeners again, and HidePane
        /// removes them.
        /// </summary>
        private IEnumerator SetDisplayRoutine()
        {
            m_themeScroll.enabled = true;

            if (m_infoButton)
            {
                m_infoButton.onClick.AddListener(InfoButtonClicked);
            }

            m_decorationDetailView.CancelEvent += OnDecorationDetailViewCancelClicked;
            m_decorationsPaneCG.alpha = 1;

            m_currentTabLocationTheme = GetCurrentLocationTheme(); // Always set the Model Menu tab to whatever my current location is

            // Dictionary iteration order decides the result if the forced id appears in more than
            // one location list, and the first match wins.
            if (!string.IsNullOrEmpty(m_ftueDecorId))
            {
                foreach (KeyValuePair<string, List<DecorationItemData>> kvp in m_allDecorations)
                {
                    DecorationItemData item = kvp.Value.Find(x => x.decorationId == m_ftueDecorId);
                    if (item != null)
                    {
                        //Force the inventory to show the location tab of this item.
                        m_currentTabLocationTheme = item.decorationData.npcThemeType;
                        break;
                    }
                }
            }

            // IndexOf gives -1 when the theme is missing from m_themeIds, so the page requested
            // becomes 0.
            var themeIndex = Array.IndexOf(m_themeIds, m_currentTabLocationTheme);

            yield return null;

            // Example: with m_themeIds = {a, b, c} and theme b, themeIndex is 1 and page 2 is
            // requested.
            m_themeScroll.SetPage(themeIndex + 1, true);

            yield return null;
        }

        /// <summary>
        /// Order matters here: title, then teardown of the old groups, then rebuilding.
        /// HandleTabClickedEvent then marks every decoration of the theme as seen and saves, but
        /// m_unseenNpcCount only changes on the next SetData.
        /// </summary>
        private void ScrollPageChange(int pageIndex)
        {
            m_currentTabLocationTheme = m_themeIds[pageIndex];
            var theme = CollectionLocationDatabase.Instance.GetThemeData(m_currentTabLocationTheme);
            m_themeTitle.text = Localization.GetText(theme.Value.NameLocalizationId);
            RemoveAllItemLocationGroups();
            StartCoroutine(CreateDecorationViews());
            HandleTabClickedEvent(m_currentTabLocationTheme);
        }

 
        /// <summary>
        /// Instantiates object in order to show the decoration list. It also takes care to show unlock sequence if the player has bought one.
        /// </summary>
        private IEnumerator CreateDecorationViews()
        {
            //Reset pane to be always on the top
            var oldPos = scrollRect.content.anchoredPosition;
            // Only y is reset, keeping x. Vertical scrolling stays on until a focus item forces it
            // off.
            oldPos.y = 0;
            scrollRect.content.anchoredPosition = oldPos;
            ActiveScrollView();

            // The HashSet drops duplicate location ids. Its enumeration order, not the database
            // order, decides the order the groups are added.
            var locationsInTheme = new HashSet<string>(CollectionLocationDatabase.Instance.GetLocationInTheme(m_currentTabLocationTheme));

            m_decorationItemsLocationGroups = new List<DecorationItemsLocationGroupView>();
            DecorationItemsLocationGroupView viewWithFocusItem = null;

            foreach (var locationId in locationsInTheme)
            {
                // Location ids unknown to InitializeData are skipped, so they get no group.
                if (!m_allDecorations.ContainsKey(locationId))
                {
                    continue;
                }

                var locationData = CollectionLocationDatabase.Instance.GetLocationData(locationId);

                //Create scroll view for each location
                DecorationItemsLocationGroupView decorItemsLocationGroupInstance = Instantiate(m_decorationItemsLocationGroupView, Vector3.zero, Quaternion.identity, m_scrollParent);
                decorItemsLocationGroupInstance.transform.localPosition = Vector3.zero;
                decorItemsLocationGroupInstance.SetData(m_decorationDetailView, this, locationData.Value.NameLocalizationId, locationId, m_ftueDecorId);
                m_decorationItemsLocationGroups.Add(decorItemsLocationGroupInstance);
                
                yield return decorItemsLocationGroupInstance.WaitForCoroutine(); //Wait for the card to be instance so we can search for the created card

            }

            // Switching the fitter off for one frame and back on makes it resize the content after
            // all groups have been added.
            if (m_contentSizeFitter)
            {
                m_contentSizeFitter.enabled = false;
                yield return null;
                m_contentSizeFitter.enabled = true;
            }

            // New unlock check
            foreach (var group in m_decorationItemsLocationGroups)
            {
                // If several groups report a focus item, only the last is kept. Example: with
                // groups A and B both flagged, A loses its flag and its recently-unlocked entry,
                // and B is focused.
                if (group.HasFocusItem())
                {
                    if (viewWithFocusItem != null)
                    {
                        ClearRecentlyUnlockedId(viewWithFocusItem.GetLocationId());
                        viewWithFocusItem.RemoveRecentlyUnlockedFlag();
                    }

                    viewWithFocusItem = group;
                }
            }

            // With no focus item the pane reports loaded straight away and scrolling stays
            // enabled.
            if(viewWithFocusItem == null)
            {
                PaneLoaded();
                yield break;
            }

            // Scrolling stays locked while the view jumps to the focus item.
            DeactivateScrollView();

            if (!string.IsNullOrEmpty(m_ftueDecorId))
            {
                m_itemViewFtue = viewWithFocusItem.GetFocusItemView();
                m_decorationItemDataFtue = viewWithFocusItem.GetFocusItemData();

                // Spawn the fake pink house in order to route the player to the purchase button

                m_fakeItemViewFtue = Instantiate(m_npcItemView, Vector3.zero, Quaternion.identity, m_fakePinkHouseParent);
                // The fake card gets the same data and flags as the real one. It is parked 10000
                // world units to the left until DelaySetupPurchaseFtue1 places it over the real
                // card.
                m_fakeItemViewFtue.SetFtuiItem();
                m_fakeItemViewFtue.transform.localPosition = Vector3.zero;
                m_fakePinkHouseParent.gameObject.SetActive(true);
                m_fakeItemViewFtue.BuyButtonClickedEvent += BuyButton;
                m_fakeItemViewFtue.PlaceClickedEvent += PlaceDecoration;

                m_fakeItemViewFtue.SetData(m_decorationItemDataFtue, 
                    NpcType.DECORATION, false, true, true, false, true,
                    SmurfsRequestService.Instance.IsDecorRequestNotFulfilled(m_ftueDecorId));

                m_fakePinkHouseParent.transform.position = Vector3.left * 10000;

                m_ftueScrimObject.SetActive(true);
                // Spawn the real pink house in order to highlight where the user will need to select in order to progress the ftue
                m_itemViewFtue.SetData(m_decorationItemDataFtue, 
                    NpcType.DECORATION, false, true, true, false, true, 
                    SmurfsRequestService.Instance.IsDecorRequestNotFulfilled(m_ftueDecorId));
                
                // Unlike the normal branch, no scroll reactivation is started here, so vertical
                // scrolling stays off after PaneLoaded.
                yield return new WaitForEndOfFrame();
            }
            else
            {
                // Centres on the card and plays its unlock sequence, then removes the location's
                // entry so it is not replayed. Scrolling comes back 0.8 seconds later.
                var itemView = viewWithFocusItem.GetFocusItemView();
                CenterOnItem(itemView.transform);
                itemView.ShowUnlockSequence();
                ClearRecentlyUnlockedId(viewWithFocusItem.GetLocationId());
                StartCoroutine(DelayScrollActivation());
            }

            PaneLoaded();
            
        }

        /// <summary>
        /// Unsubscribes the detail view handlers before buying so a second buy signal cannot reach
        /// this view. The card's world position becomes the placement position. Theme paging is not
        /// re-enabled here.
        /// </summary>
        private void BuyFromDetailView(DecorationItemData decorationItemData, NpcItemView npcItemView)
        {
            m_decorationDetailView.BuyButtonAction -= BuyFromDetailView;
            m_decorationDetailView.CancelButtonAction -= CancelFromDetailView;
            m_decorationDetailView.ShowNotEnoughCurrencyAction -= ShowNotEnoughCurrency;

            if (m_infoButton)
            {
                m_infoButton.gameObject.SetActive(true);
            }
            
            BuyDecoration(decorationItemData, npcItemView.transform.position);

            if (m_purchaseSFX)
            {
                AudioManager.instance.PlaySoundEffect(m_purchaseSFX);
            }
        }
        
        /// <summary>
        /// Only the detail view subscriptions and the info button are restored. Theme paging
        /// returns through OnDecorationDetailViewCancelClicked or HidePane.
        /// </summary>
        private void CancelFromDetailView()
        {
            m_decorationDetailView.BuyButtonAction -= BuyFromDetailView;
            m_decorationDetailView.CancelButtonAction -= CancelFromDetailView;
            m_decorationDetailView.ShowNotEnoughCurrencyAction -= ShowNotEnoughCurrency;

            if (m_infoButton)
            {
                m_infoButton.gameObject.SetActive(true);
            }
        }

        /// <summary>
        /// Show decoration panel (cost, lock level, buy)
        /// </summary>
        public void BuyButton(NpcItemView npcItemView, DecorationItemData decorationItemData)
        {
            // These three handlers stay subscribed until BuyFromDetailView, CancelFromDetailView
            // or HidePane removes them.
            m_decorationDetailView.BuyButtonAction += BuyFromDetailView;
            m_decorationDetailView.CancelButtonAction += CancelFromDetailView;
            m_decorationDetailView.ShowNotEnoughCurrencyAction += ShowNotEnoughCurrency;

            m_decorationDetailView.SetData(decorationItemData, npcItemView);
            m_decorationDetailView.gameObject.SetActive(true);

            // Page swiping is blocked while the detail view is open.
            m_themeScroll.enabled = false;

            if (m_infoButton)
            {
                m_infoButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Locks scrolling, and if a card is remembered, centres on it, plays its unlock sequence
        /// and re-enables scrolling after a delay. Otherwise scrolling is re-enabled at once. The
        /// remembered card is then forgotten.
        /// </summary>
        private void CenterOnLastUnlocked()
        {
            DeactivateScrollView();
            if (m_lastRecentlyUnlockedMivilin != null)
            {
                CenterOnItem(m_lastRecentlyUnlockedMivilin.transform);
                m_lastRecentlyUnlockedMivilin.ShowUnlockSequence();
                ClearRecentlyUnlockedId(m_currentTabLocationTheme);
                StartCoroutine(DelayScrollActivation());
            }
            else
            {
                ActiveScrollView();
            }
            m_lastRecentlyUnlockedMivilin = null;
        }

        /// <summary>
        /// Stopped, along with every other coroutine, by RemoveAllItemLocationGroups, in which case
        /// vertical scrolling is not restored here.
        /// </summary>
        private IEnumerator DelayScrollActivation()
        {
            yield return new WaitForSeconds(0.8f);
            ActiveScrollView();
        }

        private void ActiveScrollView()
        {
            if (scrollRect != null)
            {
                scrollRect.vertical = true;
            }
        }

        private void DeactivateScrollView()
        {
            if (scrollRect != null)
            {
                scrollRect.vertical = false;
            }
        }

        /// <summary>
        /// A simple center Y function that will center the scroll view on any target
        /// </summary>
        private void CenterOnItem(Transform target)
        {
            // Calculate the distance between the content's center and the target's center
            // Assuming the content's pivot is at (0.5, 0.5) - the center of the content
            // and the viewport's pivot is also at the center
            float deltaY = -target.position.y;

            // Apply the delta to the content's position
            // Since ScrollRect scrolls the content, we need to modify the content's position
            scrollRect.content.position += Vector3.up * deltaY;

            // Clamps after the jump. The viewport bounds come from the ScrollRect's own rect, and
            // the content bounds from its four world corners mapped into that rect's local space.
            var viewport = scrollRect.GetComponent<RectTransform>();
            var viewBounds = new Bounds(viewport.rect.center, viewport.rect.size);

            var contentMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            var contentMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            var matrix = viewport.worldToLocalMatrix;
            var corners = new Vector3[4];
            scrollRect.content.GetWorldCorners(corners);
            for (int j = 0; j < 4; j++)
            {
                Vector3 v = matrix.MultiplyPoint3x4(corners[j]);
                contentMin = Vector3.Min(v, contentMin);
                contentMax = Vector3.Max(v, contentMax);
            }

            var contentBounds = new Bounds(contentMin, Vector3.zero);
            contentBounds.Encapsulate(contentMax);

            // Example: content bottom at -200 and viewport bottom at -300 leaves a 100 gap below,
            // so the content is moved down by 100. The else branch closes a gap at the top the
            // same way.
            if (contentBounds.min.y > viewBounds.min.y)
            {
                float deltaHeight = contentBounds.min.y - viewBounds.min.y;
                scrollRect.content.anchoredPosition -= Vector2.up * deltaHeight;

            }
            else if (contentBounds.max.y < viewBounds.max.y)
            {
                float deltaHeight = viewBounds.max.y - contentBounds.max.y;
                scrollRect.content.anchoredPosition += Vector2.up * deltaHeight;
            }
        }

        public void RefreshView()
        {
            StartCoroutine(SetDisplayRoutine());
        }

        /// <summary>
        /// Order is required: the references are stored first, then the location lists are rebuilt,
        /// then they are filled before RefreshView chooses a page.
        /// </summary>
        public void SetData(SmurfDatabase mivilinDatabase, IPlacematViewModel placematViewModel)
        {
            m_mivilinDb = mivilinDatabase;
            m_placematViewModel = placematViewModel;

            InitializeData();
            CreateUnlockedDecorationsList();
            RefreshView();
        }

        /// <summary>
        /// Clears old data, and initializes a dictionary of decorations per decoration item location
        /// </summary>
        private void InitializeData()
        {
            // Fresh collections replace the old ones. Every known location gets an empty list and
            // a zero count, and it counts as unlocked only if its location data exists and passes
            // IsUnlocked.
            m_allDecorations = new Dictionary<string, List<DecorationItemData>>();
            m_unseenNpcCount = new Dictionary<string, int>();
            m_unlockedLocations = new List<string>();

            CollectionLocationData[] allLocations = CollectionLocationDatabase.Instance.GetAllLocations();
            for (int i = 0; i < allLocations.Length; ++i)
            {
                m_allDecorations[allLocations[i].Id] = new List<DecorationItemData>();
                m_unseenNpcCount[allLocations[i].Id] = 0;

                var locationData = CollectionLocationDatabase.Instance.GetLocationData(allLocations[i].Id);
                bool isUnlocked = locationData.HasValue && CollectionLocationDatabase.IsUnlocked(locationData.Value, SmurfsSaveService.Instance.playerData);
                if (isUnlocked)
                {
                    m_unlockedLocations.Add(allLocations[i].Id);
                }
            }
        }

        /// <summary>
        /// Generates a list of decoration items the player currently has unlocked.
        /// Updates unseen counter on every location, so we can show N in the tabs.
        /// </summary>
        private void CreateUnlockedDecorationsList()
        {
            // Walks every decoration in the database. Those whose unlock location is known are
            // turned into a DecorationItemData in that location's list, with owned, unseen and
            // price state worked out from player data.
            m_unlockedDecorationsList = new List<string>();
            m_recentlyUnlockedIdBasedOnLocations = new Dictionary<string, string>();

            var saveService = SmurfsSaveService.Instance;

            // Example: highestLevelCompletedIndex 3 passes level 5 to the buyable filter.
            List<string> buyableDecorationIds = m_mivilinDb.GetBuyableDecorationIds(
                CollectionLocationDatabase.Instance.GetAllUnlockedLocationIds(saveService.playerData),
                saveService.playerData.highestLevelCompletedIndex + 2, // +2 because we don't show the store button on level 0, but it would display for level completed index = 1
                false);

            List<DecorationData> allDecorations = new List<DecorationData>(m_mivilinDb.GetAllDecorations());

            // Ids of every decoration that has any placemat entry, wherever it is.
            HashSet<string> placedNpcIds = new HashSet<string>();
            foreach (var npc in saveService.playerData.placematPositions.npcs)
            {
                if(!placedNpcIds.Contains(npc.npcId))
                {
                    placedNpcIds.Add(npc.npcId);
                }
            }

            for (int i = 0; i < allDecorations.Count; i++)
            {
                string decorId = allDecorations[i].id;

                DecorationData decorData = allDecorations[i];

                bool isBuyable = buyableDecorationIds.Contains(decorId);
                bool isSeenByPlayer = true;
                bool isStored = false;
                int levelUnlock = allDecorations[i].levelUnlock;
                bool isMysteryItem = allDecorations[i].isMysteryItem;

                bool isAvailable = allDecorations[i].isAvailable;

                string npcUnlockLocation = decorData.npcUnlockLocation;

                // Decorations without an unlock location are filed under villageLocation.
                if (string.IsNullOrEmpty(npcUnlockLocation))
                {
                    npcUnlockLocation = "villageLocation";
                }

                bool isIntPlacematNPC = false;
                int quantityStored = 0;

                // Decorations whose location has no list are left out entirely, not counted or
                // shown.
                if (m_allDecorations.ContainsKey(npcUnlockLocation))
                {
                    // Counts inventory copies. An entry qualifies when its location is INVENTORY
                    // and its unique id differs from the decoration id, as the ids built in
                    // AddNpcToModel do. Example: two bought copies in inventory give
                    // quantityStored 2.
                    for (int n = 0; n < Model.npcs.Length; n++)
                    {
                        if (Model.npcs[n].npcId == decorId && Model.npcs[n].location == "INVENTORY" && Model.npcs[n].npcId != Model.npcs[n].uniqueNpcId)
                        {
                            isIntPlacematNPC = true;
                            quantityStored += 1;
                        }
                    }

                    // The conditional binds after &&, so this reads (placed && inInventory) ? true
                    // : isBuyable. Since any inventory copy is also in placedNpcIds, the result is
                    // inventory copy or buyable.
                    isStored = placedNpcIds.Contains(decorId) && isIntPlacematNPC == true ? true : isBuyable;

                    if (isStored)
                    {
                        // Unseen means absent from decorationsSeenInventory. It raises the
                        // location's counter and becomes that location's recently unlocked id.
                        if (!SmurfsSaveService.Instance.playerData.decorationsSeenInventory.Contains(decorId))
                        {
                            // Put the unseen NPC counter up
                            m_unseenNpcCount[npcUnlockLocation]++;

                            m_recentlyUnlockedIdBasedOnLocations[npcUnlockLocation] = decorId;
                            isSeenByPlayer = false;
                        }

                        m_unlockedDecorationsList.Add(decorId);
                    }

                    //start A/B test - buy mivilin cost difference
                    int npcItemPrice = decorData.price;
                    // A price from the A/B source, when present, replaces the database price
                    // before scaling.
                    int? parsedNpcPrice = NpcItemPriceABTesting.Instance.GetNpcPrice(decorId);
                    if (parsedNpcPrice != null)
                    {
                        npcItemPrice = parsedNpcPrice.Value;
                    }

                    // Prices scale by purchase count with three tiers, the last covering three or
                    // more. The cast truncates: a price of 100 with a tier value of 150 gives 150,
                    // and 33 gives 33.
                    int purchaseCount = GetPurchaseCountForDecoration(decorId);

                    if (purchaseCount == 1)
                    {
                        npcItemPrice = (int)(npcItemPrice * (GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_1") / 100f));
                    }
                    else if (purchaseCount == 2)
                    {
                        npcItemPrice = (int)(npcItemPrice * (GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_2") / 100f));
                    }
                    else if (purchaseCount >= 3)
                    {
                        npcItemPrice = (int)(npcItemPrice * (GameConstants.GetInt("DECORATION_PRICE_SCALE_PERCENTAGE_3") / 100f));
                    }

                    //end A/B test - buy mivilin cost difference

                    var itemData = new DecorationItemData
                    {
                        decorationId = decorId,
                        isUnlocked = isStored,
                        isStored = isIntPlacematNPC,
                        quantityStored = quantityStored,
                        decorationData = decorData,
                        isBuyable = isBuyable,
                        npcItemPrice = npcItemPrice,
                        isSeenByPlayer = isSeenByPlayer,
                        unlockLevel = levelUnlock,
                        isMysteryItem = isMysteryItem,
                        isAvailable = isAvailable
                    };
                    
                    // The item's isUnlocked takes the owned-or-buyable flag, while its isStored
                    // takes only the inventory-copy flag.
                    m_allDecorations[npcUnlockLocation].Add(itemData);
                }
            }
        }

        /// <summary>
        /// Counts placemat entries for this decoration id that have wasPurchased set, and returns 0
        /// if there are none.
        /// </summary>
        private int GetPurchaseCountForDecoration(string npcId)
        {
            NpcPlacematData[] npcs = SmurfsSaveService.Instance.playerData.placematPositions.npcs;

            int ret = 0;
            foreach (NpcPlacematData npc in npcs)
            {
                if (npc.npcId == npcId && npc.wasPurchased)
                {
                    ret++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Raises NpcPlaceAction only when something is subscribed.
        /// </summary>
        public void PlaceDecoration(Vector3 position, string npcId)
        {
            if (NpcPlaceAction != null)
            {
                NpcPlaceAction(position, npcId);
            }
        }

        public void ShowNotEnoughCurrency(Vector3 position)
        {
            if (NotEnoughSmurfberriesEvent != null)
            {
                NotEnoughSmurfberriesEvent(position);
            }
        }

        public void PaneLoaded()
        {
            if (PaneLoadedEvent != null)
            {
                PaneLoadedEvent();
            }
        }

        /// <summary>
        /// Returns 0 for a location with no counter.
        /// </summary>
        public int GetUnseenNpcCountForLocation(string locationId)
        {
            int value = 0;
            m_unseenNpcCount.TryGetValue(locationId, out value);
            return value;
        }

        /// <summary>
        /// Returns an empty string when the location has no recently unlocked id.
        /// </summary>
        public string GetRecentlyUnlockedId(string location)
        {
            string recentlyUnlockedId = string.Empty;
            if (m_recentlyUnlockedIdBasedOnLocations.TryGetValue(location, out recentlyUnlockedId))
            {
                return recentlyUnlockedId;
            }

            return string.Empty;

        }

        public void ClearRecentlyUnlockedId(string locationId)
        {
            if (m_recentlyUnlockedIdBasedOnLocations.ContainsKey(locationId))
            {
                m_recentlyUnlockedIdBasedOnLocations.Remove(locationId);
            }
        }

        /// <summary>
        /// The id is added to unlockedNPCs only once. Every call appends a new inventory entry, so
        /// repeat purchases make separate copies, then raises placement. No save is written here.
        /// </summary>
        public void BuyDecoration(DecorationItemData itemData, Vector3 position)
        {
            if (!SmurfsSaveService.Instance.playerData.unlockedNPCs.Contains(itemData.decorationId))
            {
                SmurfsSaveService.Instance.playerData.unlockedNPCs.Add(itemData.decorationId); // This is intentional. You don't need to add it to the model to place it in the scene, because the view has that behaviour already, but to be stored into the inventory that's different.
            }

            AddNpcToModel(itemData);

            PlaceDecoration(position, itemData.decorationId);
        }

        /// <summary>
        /// Arrays are replaced, not grown: the old entries are copied into one slot more, a null
        /// array gives a single slot, and the new entry goes last. Its id is the decoration id plus
        /// the first 10 characters of a fresh GUID string.
        /// </summary>
        private void AddNpcToModel(DecorationItemData itemData)
        {

            NpcPlacematData[] npcs = m_placematViewModel.Model.Npcs;
            NpcPlacematData[] newNpcs;

            if (npcs == null)
            {
                newNpcs = new NpcPlacematData[1];
            }
            else
            {
                newNpcs = new NpcPlacematData[npcs.Length + 1];
                npcs.CopyTo(newNpcs, 0);
            }

            m_mivilinDb.TryGetDecorationData(itemData.decorationId, out DecorationData decData);

            const string INVENTORY_STRING = "INVENTORY";
            // Generating unique id for decorationId (purchase more than once)
            string npcId = decData.id + Guid.NewGuid().ToString().Substring(0, 10);
            newNpcs[newNpcs.Length - 1] = new NpcPlacematData(npcId, decData.id, INVENTORY_STRING, new int2(0), true);
            npcs = newNpcs;
            m_placematViewModel.Model.Npcs = npcs;
        }

        /// <summary>
        /// Removing before adding keeps repeated clicks from stacking close handlers. Closing this
        /// popup opens the place popup.
        /// </summary>
        public void InfoButtonClicked()
        {
            FtueStoreMivilinPopUp popup = NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
            if (popup != null)
            {
                popup.CloseEvent -= FtueStoreMivilinPopUpOnCloseEvent;
                popup.CloseEvent += FtueStoreMivilinPopUpOnCloseEvent;
                NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
            }
        }

        #region PublicFunctionsForViewModel

        /// <summary>
        /// Returns the live list held by this view, or null for an unknown location.
        /// </summary>
        public List<DecorationItemData> GetDecorationsForLocation(string locationId)
        {
            if (m_allDecorations.TryGetValue(locationId, out List<DecorationItemData> data))
            {
                return data;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Gathers all decorations in the theme's locations and adds each id to
        /// decorationsSeenInventory without duplicates. It saves before raising TabClickedEvent.
        /// </summary>
        public void HandleTabClickedEvent(string themeId)
        {
            List<DecorationItemData> data = new List<DecorationItemData>();
            var locations = CollectionLocationDatabase.Instance.GetLocationInTheme(themeId);

            foreach (var location in locations)
            {
                data.AddRange(GetDecorationsForLocation(location));
            }

            for (int i = 0; i < data.Count; ++i)
            {
                Newtonsoft.Json.Utilities.CollectionUtils.AddDistinct(SmurfsSaveService.Instance.playerData.decorationsSeenInventory, data[i].decorationId);
            }

            SmurfsSaveService.Instance.Save(false);

            if (TabClickedEvent != null)
            {
                TabClickedEvent();
            }
        }

        /// <summary>
        /// Answers from the list built in InitializeData, so it reflects unlock state as of the
        /// last SetData.
        /// </summary>
        public bool IsLocationUnlocked(string locationId)
        {
            return m_unlockedLocations.Contains(locationId);
        }

        /// <summary>
        /// Maps the player's current collection location to its theme through the location
        /// database.
        /// </summary>
        public string GetCurrentLocationTheme()
        {
            var currentLocation = SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
            return CollectionLocationDatabase.Instance.GetThemeByLocationId(currentLocation);
        }

        public string GetCurrentLocation()
        {
            return SmurfsSaveService.Instance.playerData.CurrentCollectionLocationId;
        }

        /// <summary>
        /// Returns the stored FTUE flag from player data. The attribute only warns callers at
        /// compile time.
        /// </summary>
        [ObsoleteAttribute("You should not use this function to check if the store is shown")]
        public bool IsStoreFTUEShown()
        {
            return SmurfsSaveService.Instance.playerData.smurfberryDecorationsFTUEShown;
        }
        #endregion
        

        #region Popups
        
        /// <summary>
        /// Unsubscribes and closes the info popup, then chains to the place popup.
        /// </summary>
        private void FtueStoreMivilinPopUpOnCloseEvent()
        {
            FtueStoreMivilinPopUp popUp = NewPopupService.Instance.GetPopup<FtueStoreMivilinPopUp>("FtueStoreMivilinPopUp");
            if (popUp != null)
            {
                popUp.CloseEvent -= FtueStoreMivilinPopUpOnCloseEvent;
                NewPopupService.Instance.ClosePopup(popUp);
            }

            OpenFtuePlacePopup();
        }
        
        private void OpenFtuePlacePopup()
        {
            FtuePlaceMivilinPopup popup = NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
            if (popup != null)
            {
                popup.CloseEvent -= FtuePlaceMivilinPopupOnCloseEvent;
                popup.CloseEvent += FtuePlaceMivilinPopupOnCloseEvent;
                NewPopupService.Instance.OpenAndGoToFrontOfQueue(popup);
            }
        }

        /// <summary>
        /// Unsubscribes before closing so a reopened popup gets exactly one handler from
        /// OpenFtuePlacePopup.
        /// </summary>
        private void FtuePlaceMivilinPopupOnCloseEvent()
        {
            FtuePlaceMivilinPopup popUp = NewPopupService.Instance.GetPopup<FtuePlaceMivilinPopup>("FtuePlaceMivilinPopUp");
            if (popUp != null)
            {
                popUp.CloseEvent -= FtuePlaceMivilinPopupOnCloseEvent;
                NewPopupService.Instance.ClosePopup(popUp);
            }
        }
        #endregion

        /// <summary>
        /// Per-card state built in CreateUnlockedDecorationsList and handed to group views, the
        /// detail view and BuyDecoration.
        /// </summary>
        public class DecorationItemData
        {
            public string decorationId = string.Empty;
            public bool isUnlocked = false;
            public bool isStored = false;
            public int quantityStored = 0;
            public DecorationData decorationData;
            public bool isBuyable;
            public int npcItemPrice;
            public bool isSeenByPlayer = false;

            public int unlockLevel;
            public bool isMysteryItem = false;
            public bool isAvailable = true;

        }

        /// <summary>
        /// Serializable bundle of one location's tab references, keyed by location id.
        /// </summary>
        [Serializable]
        struct LocationDecorationUIObject
        {
            public string locationId;
            public GameObject activeTabObject;
            public Button tabButton;
            public GameObject badgeObject;
            public Text badgeNumberText;
            public Animator lockAnimator;
            public RectTransform rectTransform;
        }
    }
}
