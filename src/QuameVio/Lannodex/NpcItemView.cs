/*
 * Drives one tile in a grid of placeable NPCs and decorations. A SetData overload copies the
 * item's state into properties and fields, and RefreshView then picks a coming-soon, locked or
 * unlocked layout that sets the backgrounds, badges, title, animator parameters and buy/place
 * buttons. The thumbnail is not loaded by the layout methods; they only set m_shouldLoadNpc.
 * Update loads it the first time the tile's RectTransform is visible from the popup camera, then
 * shows or hides the graphic as the tile moves in and out of view. Clicks leave the tile through
 * PlaceClickedEvent, BuyButtonClickedEvent and callbacks added with AddButtonEvent.
 */
using System;
using QuameVio.Popups;
using QuameVio.Frameworks.Localization;
using QuameVio.BubbleShooter;
using QuameVio.ToolTips;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class NpcItemView : MonoBehaviour
    {
        /// <summary>
        /// Graphic tints: locked items get m_lockedColor, while unlocked items get m_unlockedColor,
        /// which is then replaced by one of the two NPC colors below.
        /// </summary>
        [SerializeField] private Color m_lockedColor;
        [SerializeField] private Color m_unlockedColor;

        [SerializeField] private Transform m_smurfPlacement;

        [SerializeField] private Text m_itemTitleText;
        [SerializeField] private GameObject m_recentlyUnlockedBadge;
        [SerializeField] private GameObject m_requestBadge;

        [SerializeField] private Image m_comingSoonBG;
        [SerializeField] private Image m_blueBG;
        [SerializeField] private Image m_pinkBG;

        [SerializeField] private Animator m_itemAnimator;
        [SerializeField] private RectTransform m_rectTransform;

        [SerializeField]
        [FormerlySerializedAs("m_placeButtonObject")]
        private Button m_placeButton;

        /// <summary>
        /// The final tint of an unlocked item is m_defaultColorForNPC when IsStored is true, and
        /// m_notStoredColorForNPC otherwise.
        /// </summary>
        [SerializeField] private Color m_defaultColorForNPC;
        [SerializeField] private Color m_notStoredColorForNPC;

        [SerializeField] private Button m_buyButton;
        [SerializeField] private GameObject m_priceBGObject;
        [SerializeField] private Text m_priceText;
        [SerializeField] private Text m_quantityText;

        [SerializeField] private SmurfThumbnailIconDatabase m_lannodexThumbnailDatabase;

        [SerializeField] private CollectNpcGraphicController m_npcGraphicController;

        /// <summary>
        /// Set once the sprite has been loaded and never cleared in this class, so a later
        /// RefreshView does not load the sprite again.
        /// </summary>
        private bool m_isNpcLoaded;
        /// <summary>
        /// Only LockItem and UnlockItem set this, so a tile that has only ever shown the
        /// coming-soon layout never loads a sprite.
        /// </summary>
        private bool m_shouldLoadNpc;
        private bool m_isLocked;
        /// <summary>
        /// Zero means there is no level requirement, and LockItem then shows the mission text
        /// instead of "unlocks at N". The first SetData overload always resets it to 0.
        /// </summary>
        private int m_unlockLevel;
        private bool m_isMysteryItem;
        private bool m_isRequestItem;
        private bool m_isAvailableItem;

        private const string missionsKey = "Mission";
        /// <summary>
        /// LockState is an integer set to 1 for locked or recently unlocked items, 2 for the unlock
        /// sequence, and 3 for unlocked or coming-soon items.
        /// </summary>
        private const string animatorLockKey = "LockState";
        private const string animatorStoredKey = "Stored";

        private Camera m_popupCamera;

        private bool m_isFtueItem;

        /// <summary>
        /// Only the decoration overloads of SetData set this. The first overload leaves the
        /// previous value, and BuyClicked passes that value on.
        /// </summary>
        private DecorationsPaneView.DecorationItemData m_decorationItemData;

        private Camera popupCamera
        {
            get
            {
                // The camera is fetched from the popup service on first read and cached for every
                // later read.
                return m_popupCamera ?? (m_popupCamera = NewPopupService.Instance.PopupupCamera);
            }
        }

        public BasePlaceableData NpcData { get; private set; }
        public NpcType NpcType { get; private set; }
        public int NpcPrice { get; private set; }
        public bool IsStored { get; private set; }
        public int QuantityStored { get; private set; }
        public bool IsUnlocked { get; private set; }
        public bool IsRecentlyUnlocked { get; private set; }
        public bool IsBuyable { get; private set; }
        public bool IsSeenByPlayer { get; private set; }
        public event Action<Vector3, string> PlaceClickedEvent;
        public event Action<NpcItemView, DecorationsPaneView.DecorationItemData> BuyButtonClickedEvent;
        /// <summary>
        /// Raised by HandleBuyButtonClick after BuyClicked. It is raised even when a zero price
        /// makes BuyClicked show a tooltip instead of raising BuyButtonClickedEvent.
        /// </summary>
        private event Action BuyButtonPressedEvent;

        public void AddButtonEvent(Action onClick) { BuyButtonPressedEvent += onClick; }

        public void RemoveButtonEvent(Action onClick) { BuyButtonPressedEvent -= onClick; }

        /// <summary>
        /// Example: a locked NpcType.SMURF item gets the pink background and LockItem. Any item
        /// that is not a SMURF always gets the blue background, whatever its lock state.
        /// </summary>
        private void SetDisplayRoutine()
        {
            if(m_isAvailableItem == false)
            {
                ComingSoonItem();
                return;
            }

            // Hides the coming-soon background in case an earlier refresh of this tile showed it.
            if(m_comingSoonBG != null)
            {
                m_comingSoonBG.gameObject.SetActive(false);
            }

            UpdateQuantity();

            if(NpcType != NpcType.SMURF)
            {
                m_blueBG.gameObject.SetActive(true);
                m_pinkBG.gameObject.SetActive(false);
            }
            else if(IsUnlocked)
            {
                m_blueBG.gameObject.SetActive(true);
                m_pinkBG.gameObject.SetActive(false);
            }
            else
            {
                m_blueBG.gameObject.SetActive(false);
                m_pinkBG.gameObject.SetActive(true);
            }

            if(IsUnlocked)
            {
                UnlockItem();
            }
            else
            {
                LockItem();
            }
        }

        private void UpdateQuantity()
        {
            if(m_quantityText == null)
            {
                return;
            }

            // For example, QuantityStored 3 shows "x3". The first SetData overload never sets
            // QuantityStored, so it keeps its earlier value, which starts at 0.
            m_quantityText.text = "x" + QuantityStored;
        }

        /// <summary>
        /// Listeners are added on enable and removed on disable, so enabling the tile again does
        /// not stack duplicate handlers.
        /// </summary>
        private void OnEnable()
        {
            if(m_placeButton)
            {
                m_placeButton.onClick.AddListener(HandlePlaceButtonClick);
            }

            if(m_buyButton)
            {
                m_buyButton.onClick.AddListener(HandleBuyButtonClick);
            }
        }

        private void OnDisable()
        {
            if(m_placeButton)
            {
                m_placeButton.onClick.RemoveListener(HandlePlaceButtonClick);
            }

            if(m_buyButton)
            {
                m_buyButton.onClick.RemoveListener(HandleBuyButtonClick);
            }
        }

        private void Update()
        {
            // Loads at most once. A layout method must have run first to set m_shouldLoadNpc, and
            // the tile must be visible from the popup camera.
            if(m_shouldLoadNpc == true && m_isNpcLoaded == false && m_rectTransform.IsVisibleFrom(popupCamera))
            {
                m_isNpcLoaded = true;
                LoadSprite();

                // The place button is shown only for unlocked items that are stored, and the
                // animator's Stored flag follows IsStored.
                if(m_isLocked == false)
                {
                    m_placeButton.gameObject.SetActive(IsStored);
                    m_itemAnimator.SetBool(animatorStoredKey, IsStored);
                }
                else
                {
                    m_placeButton.gameObject.SetActive(false);
                }
            }

            // After loading, this check runs every frame. It keeps the graphic active only while
            // the tile is visible, and it calls SetActive only when the state changes.
            if(m_isNpcLoaded && m_npcGraphicController)
            {
                if(m_rectTransform.IsVisibleFrom(popupCamera))
                {
                    if(!m_npcGraphicController.gameObject.activeSelf)
                    {
                        m_npcGraphicController.gameObject.SetActive(true);
                    }
                }
                else
                {
                    if(m_npcGraphicController.gameObject.activeSelf)
                    {
                        m_npcGraphicController.gameObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Sprite lookup is keyed by NpcData.id, from the thumbnail database for lannodex and from
        /// the decoration loader for everything else.
        /// </summary>
        private void LoadSprite()
        {
            // load smurf NPC
            if(NpcType == NpcType.SMURF)
            {
                m_npcGraphicController.SetSprite(m_lannodexThumbnailDatabase.GetSprite(NpcData.id));
            }
            else // load decoration NPC
            {
                m_npcGraphicController.SetSprite(CollectionNpcGraphicLoader.GetDecorationThumbnailSprite(NpcData.id));
            }

            // A locked item keeps the title that LockItem wrote. An unlocked item has its title
            // replaced by the localized name, and its final tint follows IsStored.
            if(m_isLocked)
            {
                if(m_npcGraphicController != null)
                {
                    m_npcGraphicController.SetColor(m_lockedColor);
                }
            }
            else
            {
                if(m_npcGraphicController != null)
                {
                    m_npcGraphicController.SetColor(m_unlockedColor);
                    m_npcGraphicController.SetColor(!IsStored ? m_notStoredColorForNPC : m_defaultColorForNPC);
                }

                if(m_itemTitleText)
                {
                    m_itemTitleText.text = Localization.GetText(NpcData.nameLocalizationId);
                }
            }

            m_isNpcLoaded = true;
        }

        private void HandlePlaceButtonClick()
        {
            // Sends the tile's world position and NpcData.id, so SetData must have run before any
            // click.
            PlaceClicked(gameObject.transform.position, NpcData.id);
        }

        private void HandleBuyButtonClick()
        {
            // While DECORATIONPURCHASE input is locked, the click is ignored completely: there is
            // no tooltip and no event.
            if(InputLocker.IsLocked(InputLocker.Inputs.DECORATIONPURCHASE))
            {
                return;
            }

            BuyClicked(m_buyButton.transform.position);

            if(BuyButtonPressedEvent != null)
            {
                BuyButtonPressedEvent();
            }
        }

        /// <summary>
        /// Hides the backgrounds, badges and both buttons, clears the title, and puts the animator
        /// in state 3. It does not set m_shouldLoadNpc.
        /// </summary>
        private void ComingSoonItem()
        {
            m_itemAnimator.SetInteger(animatorLockKey, 3);
            m_itemAnimator.SetTrigger("Reset");
            m_itemTitleText.text = string.Empty;
            m_blueBG.gameObject.SetActive(false);
            m_pinkBG.gameObject.SetActive(false);

            if(m_comingSoonBG != null)
            {
                m_comingSoonBG.gameObject.SetActive(true);
            }

            m_recentlyUnlockedBadge.SetActive(false);

            if(m_requestBadge != null)
            {
                m_requestBadge.SetActive(false);
            }

            if(m_buyButton)
            {
                m_buyButton.gameObject.SetActive(false);
            }

            if(m_priceBGObject != null)
            {
                m_priceBGObject.SetActive(false);
            }

            if(m_placeButton != null)
            {
                m_placeButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Marks the tile for sprite loading as locked, hides both badges and the buy button, and
        /// puts the animator in state 1.
        /// </summary>
        private void LockItem()
        {
            m_shouldLoadNpc = true;
            m_isLocked = true;
            m_recentlyUnlockedBadge.SetActive(false);

            if(m_requestBadge != null)
            {
                m_requestBadge.SetActive(false);
            }

            m_itemAnimator.SetInteger(animatorLockKey, 1);
            m_itemAnimator.SetTrigger("Reset");

            if(m_buyButton)
            {
                m_buyButton.gameObject.SetActive(false);
            }

            if(m_itemTitleText)
            {
                // For example, m_unlockLevel 12 shows the localized "UNLOCKS_AT" text followed by
                // 12. A value of 0 or less shows the localized "Mission" text.
                if(m_unlockLevel > 0)
                {
                    m_itemTitleText.text = string.Format("{0} {1}", Localization.GetText("UNLOCKS_AT"), m_unlockLevel);
                }
                else
                {
                    m_itemTitleText.text = Localization.GetText(missionsKey);
                }
            }
        }

        private void UnlockItem()
        {
            m_shouldLoadNpc = true;

            if(m_itemTitleText)
            {
                m_itemTitleText.text = Localization.GetText(NpcData.nameLocalizationId);
            }

            // Recently unlocked items start in the locked animator state 1, and other items go
            // straight to state 3. ShowUnlockSequence later sets state 2.
            if(!IsRecentlyUnlocked)
            {
                m_itemAnimator.SetInteger(animatorLockKey, 3);
                m_itemAnimator.SetTrigger("Reset");
            }
            else
            {
                m_itemAnimator.SetInteger(animatorLockKey, 1);
                m_itemAnimator.SetTrigger("Reset");
            }

            m_isLocked = false;
            // The recently-unlocked badge appears only for items that have not been seen and are
            // not requested, so the request badge takes its place.
            m_recentlyUnlockedBadge.SetActive(!IsSeenByPlayer && !m_isRequestItem);

            if(m_requestBadge != null)
            {
                m_requestBadge.SetActive(m_isRequestItem);
            }

            if(m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(m_unlockedColor);
            }

            // m_placeButton is used here without a null check, so it must be assigned for every
            // unlocked item.
            m_placeButton.gameObject.SetActive(IsStored);
            m_itemAnimator.SetBool(animatorStoredKey, IsStored);

            if(m_npcGraphicController != null)
            {
                m_npcGraphicController.SetColor(!IsStored ? m_notStoredColorForNPC : m_defaultColorForNPC);
            }

            if(m_buyButton)
            {
                // The buy button and price appear only when the item is not stored and is buyable.
                // The price is formatted with Localization.ConvertInt.
                if((IsStored == false) && (IsBuyable == true))
                {
                    m_buyButton.gameObject.SetActive(true);

                    if(m_priceBGObject != null)
                    {
                        m_priceBGObject.SetActive(true);
                    }

                    m_priceText.text = Localization.ConvertInt(NpcPrice);
                }
                else
                {
                    m_buyButton.gameObject.SetActive(false);

                    if(m_priceBGObject != null)
                    {
                        m_priceBGObject.SetActive(false);
                    }
                }

                // For a decoration that is not stored, this applies whether or not it is buyable.
                // An FTUE item shows the "Free" text in place of the price, and any other item
                // with a price of 0 or less has its price background hidden.
                if(NpcType == NpcType.DECORATION && (IsStored == false))
                {
                    if(m_isFtueItem)
                    {
                        m_priceText.text = Localization.GetText("Free");
                    }
                    else if((NpcPrice <= 0) && m_priceBGObject != null)
                    {
                        m_priceBGObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// The flag is never cleared. It takes effect only at the next UnlockItem, so set it before
        /// SetData or RefreshView.
        /// </summary>
        public void SetFtuiItem()
        {
            m_isFtueItem = true;
        }

        public void ShowUnlockSequence()
        {
            // The unlock animation (state 2) plays only when the tile is on screen. A tile off
            // screen keeps its current animator state.
            if(m_rectTransform.IsVisibleFrom(popupCamera))
            {
                m_itemAnimator.SetInteger(animatorLockKey, 2);
                m_itemAnimator.SetTrigger("Reset");
            }
        }

        public void ShowPlaceButton()
        {
            // Neither button is null-checked here. IsStored does not change, so the next
            // RefreshView sets the buttons from the stored state again.
            m_buyButton.gameObject.SetActive(false);
            m_placeButton.gameObject.SetActive(true);
        }

        public void IncrementQuanity()
        {
            if(m_quantityText == null)
            {
                return;
            }

            // Shows QuantityStored + 1 without changing QuantityStored. For example, with 2
            // stored, one or several calls all show "x3", and a later refresh shows "x2" again.
            m_quantityText.text = "x" + (QuantityStored + 1);
        }

        public void RefreshView()
        {
            SetDisplayRoutine();
        }

        /// <summary>
        /// Sets the unlock level to 0 and marks the item as available. QuantityStored and
        /// m_decorationItemData keep their earlier values.
        /// </summary>
        public void SetData(BasePlaceableData npcData, NpcType npcType, int npcItemPrice, bool isStored, bool isUnlocked,
            bool isBuyable, bool isRecentlyUnlocked, bool isSeenByPlayer, bool hasRequest)
        {
            NpcData = npcData;
            NpcType = npcType;
            NpcPrice = npcItemPrice;
            IsStored = isStored;
            IsUnlocked = isUnlocked;
            IsBuyable = isBuyable;
            IsRecentlyUnlocked = isRecentlyUnlocked;
            IsSeenByPlayer = isSeenByPlayer;
            m_unlockLevel = 0;

            m_isMysteryItem = false;
            m_isRequestItem = false;
            m_isAvailableItem = true; // i.e. not coming soon item.

            m_isRequestItem = hasRequest;

            RefreshView();
        }

        /// <summary>
        /// Takes every state value from the item data except the recently-unlocked and request
        /// flags. When isAvailable is false, the tile shows the coming-soon layout.
        /// </summary>
        public void SetData(DecorationsPaneView.DecorationItemData decorationItemData, NpcType npcType,
            bool isRecentlyUnlocked, bool isRequestItem)
        {
            m_decorationItemData = decorationItemData;

            NpcData = decorationItemData.decorationData;
            NpcType = npcType;
            NpcPrice = decorationItemData.npcItemPrice;
            IsStored = decorationItemData.isStored;
            QuantityStored = decorationItemData.quantityStored;
            IsUnlocked = decorationItemData.isUnlocked;
            IsBuyable = decorationItemData.isBuyable;
            IsRecentlyUnlocked = isRecentlyUnlocked;
            IsSeenByPlayer = decorationItemData.isSeenByPlayer;
            m_unlockLevel = decorationItemData.unlockLevel;

            m_isMysteryItem = decorationItemData.isMysteryItem;
            m_isRequestItem = isRequestItem;
            m_isAvailableItem = decorationItemData.isAvailable; // i.e. not coming soon item.

            RefreshView();
        }

        /// <summary>
        /// The caller supplies the stored, unlocked, buyable and seen values in place of the item
        /// data's values. The item is always treated as available.
        /// </summary>
        public void SetData(DecorationsPaneView.DecorationItemData decorationItemData, NpcType npcType,
            bool isStored, bool isUnlocked, bool isBuyable, bool isRecentlyUnlocked, bool isSeenByPlayer,
            bool isRequestItem)
        {
            m_decorationItemData = decorationItemData;

            NpcData = decorationItemData.decorationData;
            NpcType = npcType;
            NpcPrice = decorationItemData.npcItemPrice;
            IsStored = isStored;
            QuantityStored = decorationItemData.quantityStored;
            IsUnlocked = isUnlocked;
            IsBuyable = isBuyable;
            IsRecentlyUnlocked = isRecentlyUnlocked;
            IsSeenByPlayer = isSeenByPlayer;
            m_unlockLevel = decorationItemData.unlockLevel;

            m_isMysteryItem = decorationItemData.isMysteryItem;
            m_isRequestItem = isRequestItem;
            m_isAvailableItem = true; // i.e. not coming soon item.

            RefreshView();
        }

        public void PlaceClicked(Vector3 position, string npcId)
        {
            if(PlaceClickedEvent != null)
            {
                PlaceClickedEvent(position, npcId);
            }
        }

        public void BuyClicked(Vector3 toolTipPosition)
        {
            // A price of 0 or less opens the "MaxSmurfText" tooltip at the given position with the
            // unique-purchase text id, and it does not raise BuyButtonClickedEvent.
            if(NpcPrice <= 0)
            {
                ToolTipText toolText = ToolTipService.instance.GetToolTip<ToolTipText>("MaxSmurfText");
                toolText.toolTipText.id = "PurchaseUniqueNPC_DecorationPaneItem";
                ToolTipService.instance.OpenAt(toolText, toolTipPosition);
                return;
            }

            if(BuyButtonClickedEvent != null)
            {
                BuyButtonClickedEvent(this, m_decorationItemData);
            }
        }
    }
}
