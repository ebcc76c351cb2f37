using System;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// Purchase confirmation for one decoration tile: its name, unlock level and price, a buy button
    /// that pays the price in smurfberries and a cancel button.
    /// </summary>
    public class DecorationDetailView : MonoBehaviour
    {
        [SerializeField] private Text m_nameText;
        [SerializeField] private Text m_levelText;
        [SerializeField] private Text m_priceText;
        [SerializeField] private Button m_buyButton;
        [SerializeField] private Button m_cancelButton;

        public event Action<DecorationsPaneView.DecorationItemData, NpcItemView> BuyButtonAction;
        public event Action<Vector3> ShowNotEnoughCurrencyAction;
        public event Action CancelButtonAction;
        public event Action CancelEvent;

        private DecorationsPaneView.DecorationItemData m_itemData;
        private NpcItemView m_itemView;

        private void Awake()
        {
            m_buyButton.onClick.AddListener(HandleBuyClicked);
            m_cancelButton.onClick.AddListener(HandleCancelClicked);

            // A view with nothing to show starts hidden; the pane shows it after SetData.
            if (m_itemData == null)
            {
                gameObject.SetActive(false);
            }
        }

        private void OnDestroy()
        {
            m_buyButton.onClick.RemoveListener(HandleBuyClicked);
            m_cancelButton.onClick.RemoveListener(HandleCancelClicked);
        }

        public void SetData(DecorationsPaneView.DecorationItemData itemData, NpcItemView itemView)
        {
            m_itemData = itemData;
            m_itemView = itemView;

            m_nameText.text = Localization.GetText(itemData.decorationData.nameLocalizationId);
            m_levelText.text = Localization.ConvertInt(itemData.unlockLevel);
            m_priceText.text = Localization.ConvertInt(itemData.npcItemPrice);
        }

        /// <summary>
        /// Shows the given text in place of the price; the first-time purchase is made through the
        /// pane's own button, so nothing is charged for it here.
        /// </summary>
        public void ForcePriceForFTUE(string priceText)
        {
            m_priceText.text = priceText;
        }

        public void HideView()
        {
            gameObject.SetActive(false);
            m_itemData = null;
            m_itemView = null;
        }

        /// <summary>
        /// A short balance charges nothing and leaves the view open; otherwise the price is paid,
        /// the view closes, the purchase is raised, and then all is saved.
        /// </summary>
        private void HandleBuyClicked()
        {
            if (m_itemData == null)
            {
                return;
            }

            var saveService = SmurfsSaveService.Instance;
            int price = m_itemData.npcItemPrice;
            if (saveService.playerData.GetSmurfBerries() < price)
            {
                if (ShowNotEnoughCurrencyAction != null)
                {
                    ShowNotEnoughCurrencyAction(m_itemView.transform.position);
                }
                return;
            }

            saveService.playerData.smurfberries -= price;

            var itemData = m_itemData;
            var itemView = m_itemView;
            HideView();

            if (BuyButtonAction != null)
            {
                BuyButtonAction(itemData, itemView);
            }
            // Saved once the pane has added the bought copy, so the charge is never saved without it.
            saveService.Save();
        }

        private void HandleCancelClicked()
        {
            if (CancelButtonAction != null)
            {
                CancelButtonAction();
            }

            if (CancelEvent != null)
            {
                CancelEvent();
            }

            HideView();
        }
    }
}
