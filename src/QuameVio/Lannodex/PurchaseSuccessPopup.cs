/*
 * A popup shown after a purchase, whose callers set the quantity and the product icon. A second
 * close button is wired to the inherited OnCloseClicked: it is added on enable before the base
 * runs, and removed on disable after the base runs. The purchase sound plays when the popup's
 * intro starts.
 */
using QuameVio.Frameworks.Localization;
using QuameVio.Popups;
using QuameVio.BubbleShooter;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class PurchaseSuccessPopup : ClosePopup
    {
        [SerializeField]
        private Button m_extraCloseButton;

        [SerializeField]
        private Text m_coinQuantityText;

        [SerializeField]
        private Image m_itemImage;

        [SerializeField]
        private AudioClip m_purchaseSFX;

        private int m_coinQuantity;

        public int quantity
        {
            get
            {
                return m_coinQuantity;
            }
            set
            {
                m_coinQuantity = value;
                // The text is updated as soon as the value is set. The label is shown only for
                // quantities above one: 1 hides it, and 5 shows "x5".
                m_coinQuantityText.text = "x" + Localization.ConvertInt(m_coinQuantity);
                m_coinQuantityText.gameObject.SetActive(m_coinQuantity > 1);
            }
        }

        public Sprite productIcon
        {
            get
            {
                return m_itemImage.sprite;
            }

            set
            {
                m_itemImage.sprite = value;
            }
        }

        protected override void OnEnable()
        {
            m_extraCloseButton.onClick.AddListener(OnCloseClicked);

            base.OnEnable();
        }

        protected override void OnDisable()
        {
            base.OnDisable();

            m_extraCloseButton.onClick.RemoveListener(OnCloseClicked);
        }

        protected override void OnIntroStart()
        {
            base.OnIntroStart();

            PlaySFX();
        }
        
        private void PlaySFX()
        {
            // If no clip is assigned, the popup opens silently.
            if(m_purchaseSFX != null)
            {
                AudioManager.instance.PlaySoundEffect(m_purchaseSFX);
            }
        }
    }
}
