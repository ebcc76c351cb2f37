/*
 * Ties a serialized close button to BasePopup's close event while the popup is enabled; the
 * closing itself is left to whoever opened it.
 */
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Popups
{
    /// <summary>
    /// A popup with a close button.
    /// </summary>
    public class ClosePopup : BasePopup
    {
        [SerializeField] private Button m_closeButton;

        protected virtual void OnEnable()
        {
            m_closeButton.onClick.AddListener(OnCloseClicked);
        }

        protected virtual void OnDisable()
        {
            // Removed on disable, so enabling the popup again does not add a second listener.
            m_closeButton.onClick.RemoveListener(OnCloseClicked);
        }

        protected virtual void OnCloseClicked()
        {
            RaiseCloseEvent();
        }
    }
}
