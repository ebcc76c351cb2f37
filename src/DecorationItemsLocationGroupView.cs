/*
 * Builds the list of decoration entries for one location, spread over frames so a long list does
 * not stall a single frame. SetData stores the panels, ids and localized location name, then
 * RefreshView destroys any old entries and starts CreateDecorationViews as a coroutine. That
 * coroutine sorts the location's decorations, filters them, creates one NpcItemView per kept entry
 * wired to the panel's buy and place handlers, and picks a focus item. Callers can yield on
 * WaitForCoroutine and then read the focus accessors.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using QuameVio.Frameworks.Localization;
using QuameVio.Lannodex;


/// <summary>
/// Each entry's state depends on SetData having supplied both panels first; RefreshView before
/// SetData has no panel to query.
/// </summary>
public class DecorationItemsLocationGroupView : MonoBehaviour
{
    [SerializeField] private Text               m_locationName;
    [SerializeField] private NpcItemView        m_npcItemView;
    [SerializeField] private Transform          m_container;
    [SerializeField] private ContentSizeFitter  m_contentSizeFitter;

    /// <summary>
    /// Holds every created entry so RemoveAllDecorations can unsubscribe and destroy them.
    /// </summary>
    private List<NpcItemView>           m_decorationItems;
    private DecorationDetailView        m_decorationDetailView;
    private DecorationsPaneView         m_decorationPanelView;
    /// <summary>
    /// The entry to scroll to or highlight. With an ftue decoration id it is that decoration,
    /// otherwise the recently unlocked one; null if neither was created.
    /// </summary>
    private NpcItemView                 m_focusDecorItem;
    private DecorationsPaneView.DecorationItemData      m_focusDecorItemData;
    private string                      m_locationId;
    private string                      m_ftueDecorId;
    /// <summary>
    /// Set once the first unavailable entry has been placed, so later unavailable ones are skipped.
    /// </summary>
    private bool                        m_hasComingsoon;
    private Coroutine                   m_populateCoroutine;


    public void SetData(DecorationDetailView decorationDetailView, DecorationsPaneView decorationPanelView,
                            string locationNameKey, string locationId, string ftueDecorId)
    {
        m_decorationDetailView = decorationDetailView;
        m_decorationPanelView = decorationPanelView;
        m_locationName.text = Localization.GetText(locationNameKey);
        m_locationId = locationId;
        m_ftueDecorId = ftueDecorId;

        RefreshView();
    }

    private List<DecorationsPaneView.DecorationItemData> GetSortedDecorationList(List<DecorationsPaneView.DecorationItemData> unsortedList)
    {
        // Sorts a copy, so the list returned by the panel keeps its own order.
        List<DecorationsPaneView.DecorationItemData> sortedList = new List<DecorationsPaneView.DecorationItemData>(unsortedList);
        sortedList.Sort(new DecorationsSorter());

        return sortedList;
    }

    private IEnumerator CreateDecorationViews(string locationId, string ftueDecorId)
    {
        List<DecorationsPaneView.DecorationItemData> locationDecorationsList = m_decorationPanelView.GetDecorationsForLocation(locationId);
        List<DecorationsPaneView.DecorationItemData> sortedList = GetSortedDecorationList(locationDecorationsList);

        string recentlyUnlockedId = m_decorationPanelView.GetRecentlyUnlockedId(locationId);

        bool hasFtue = !string.IsNullOrEmpty(ftueDecorId);

        m_decorationItems = new List<NpcItemView>();
        m_hasComingsoon = false;
        m_focusDecorItem = null;
        m_focusDecorItemData = null;

        for (int i = 0; i < sortedList.Count; i++)
        {
            if (sortedList[i] == null)
            {
                LogIt.Error(this, "null sortedList["+i+"]");
                continue;
            }

            // Drops decorations the player has none of and cannot get from a rainbow chest or
            // purchase.
            if (sortedList[i].quantityStored == 0 && !sortedList[i].decorationData.isRainbowChestable
                            && !sortedList[i].decorationData.isPurchaseable)
                continue;

            // Only one unavailable decoration is shown as the coming-soon entry: the first one in
            // sorted order.
            if (!sortedList[i].isAvailable && m_hasComingsoon)
                continue;
        
            if (!sortedList[i].isAvailable)
                m_hasComingsoon = true;
            

            NpcItemView tempItemView = Instantiate(m_npcItemView, Vector3.zero, Quaternion.identity, m_container);
            tempItemView.transform.localPosition = Vector3.zero;

            bool isRecentlyUnlocked = false;

            // The recently unlocked highlight is suppressed while an ftue decoration is set, so
            // only the ftue item can become the focus then.
            if (!hasFtue && sortedList[i].isUnlocked)
            {
                isRecentlyUnlocked = (recentlyUnlockedId == sortedList[i].decorationId);
                if (isRecentlyUnlocked)
                {
                    m_focusDecorItem = tempItemView;
                    m_focusDecorItemData = sortedList[i];
                }
            }

            tempItemView.BuyButtonClickedEvent += m_decorationPanelView.BuyButton;
            tempItemView.PlaceClickedEvent += m_decorationPanelView.PlaceDecoration;

            tempItemView.SetData(sortedList[i], NpcType.DECORATION, isRecentlyUnlocked, SmurfsRequestService.Instance.IsDecorRequestNotFulfilled(sortedList[i].decorationId));

            m_decorationItems.Add(tempItemView);

            if (sortedList[i].decorationId == ftueDecorId)
            {
                if (hasFtue)
                { 
                    m_focusDecorItem = tempItemView;
                    m_focusDecorItemData = sortedList[i];
                }
            }

            // Waits one frame per created entry; an entry that was filtered out costs no frame.
            yield return null;
        }

        // Turning the fitter off for a frame and back on makes it size the container again once
        // all entries exist.
        if (m_contentSizeFitter != null)
        {
            m_contentSizeFitter.enabled = false;
            yield return null;
            m_contentSizeFitter.enabled = true;
        }

        // Cleared on normal completion, so WaitForCoroutine returns null after population has
        // finished.
        m_populateCoroutine = null;
    }

    public void RemoveRecentlyUnlockedFlag()
    {
        // Re-sends the focus entry's data with the recently unlocked flag false; does nothing when
        // an ftue decoration is set, because that focus was never flagged.
        if (string.IsNullOrEmpty(m_ftueDecorId))
            m_focusDecorItem.SetData(m_focusDecorItemData, NpcType.DECORATION, false, SmurfsRequestService.Instance.IsDecorRequestNotFulfilled(m_focusDecorItemData.decorationId));
    }

    public void RemoveAllDecorations()
    {
        // Stops a population still in progress so it cannot add entries after the clear.
        StopAllCoroutines();

        if (m_decorationItems != null && m_decorationItems.Count > 0)
        {
            for (int i=0; i<m_decorationItems.Count; i++)
            {
                // Handlers are detached before destroying, so the panel keeps no subscriptions
                // from destroyed entries.
                m_decorationItems[i].BuyButtonClickedEvent -= m_decorationPanelView.BuyButton;
                m_decorationItems[i].PlaceClickedEvent -= m_decorationPanelView.PlaceDecoration;

                Destroy(m_decorationItems[i].gameObject);
            }

            m_decorationItems.Clear();
        }
    }

    public bool HasFocusItem()
    {
        return (m_focusDecorItem != null);
    }
    public Transform GetFocusItemTransform()
    {
        return m_focusDecorItem.transform;
    }
    public DecorationsPaneView.DecorationItemData GetFocusItemData()
    {
        return m_focusDecorItemData;
    }
    public NpcItemView GetFocusItemView()
    {
        return m_focusDecorItem;
    }
    public string GetLocationId()
    {
        return m_locationId;
    }

    public void RefreshView()
    {
        RemoveAllDecorations();
        m_populateCoroutine = StartCoroutine(CreateDecorationViews(m_locationId, m_ftueDecorId));
    }

    /// <summary>
    /// Lets callers yield until population finishes; it is null if nothing is running.
    /// </summary>
    public Coroutine WaitForCoroutine()
    {
        return m_populateCoroutine;
    }


    /// <summary>
    /// Puts nulls last, then available before unavailable, stored before not stored, and unlocked
    /// before locked. Two locked items order by unlock level. Two unlocked items order by unlock
    /// level, and by price when the levels match. Example: two available, stored, unlocked items at
    /// level 5 priced 100 and 50 reach the price compare, and the 50 one comes first.
    /// </summary>
    private class DecorationsSorter : IComparer<DecorationsPaneView.DecorationItemData>
    {
        public int Compare(DecorationsPaneView.DecorationItemData x, DecorationsPaneView.DecorationItemData y)
        {
            if (x == null && y == null)     return 0;
            if (x != null && y == null)     return -1;
            if (x == null)                  return 1;

            if (x.isAvailable != y.isAvailable)
                return (x.isAvailable ? -1 : 1);

            if (x.isStored != y.isStored)
                return (x.isStored ? -1 : 1);

            if (x.isUnlocked != y.isUnlocked)
                return (x.isUnlocked ? -1 : 1);

            if (!x.isUnlocked && !y.isUnlocked)                 
                return (x.unlockLevel-y.unlockLevel);

            if (x.unlockLevel == y.unlockLevel)
                return x.npcItemPrice.CompareTo(y.npcItemPrice);

            return x.unlockLevel.CompareTo(y.unlockLevel);

        }
    }
}
