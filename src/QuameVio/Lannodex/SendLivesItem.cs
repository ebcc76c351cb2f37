/*
 * One row in a friend list for sending lives. UpdatePlayerInfo stores the player's id, shows the
 * name and requests the profile picture, which arrives later in HandleGetPictureCallback. Every
 * toggle change goes out through ToggleEvent together with the stored id.
 */
using System;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class SendLivesItem : MonoBehaviour
    {
        [SerializeField]
        private Text m_playerName;

        [SerializeField]
        private Image m_playerProfilePic;

        [SerializeField]
        private Toggle m_toggleItem;

        public Action<bool, string> ToggleEvent;

        private string m_facebookId;

        public void UpdatePlayerInfo(string fbId, string playerName)
        {
            m_facebookId = fbId;
            m_playerName.text = playerName;
            FbService.instance.GetProfilePicture(m_facebookId, HandleGetPictureCallback);
        }

        public void HandleToggleClicked(bool value)
        {
            if(ToggleEvent != null)
            {
                ToggleEvent(value, m_facebookId);
            }
        }

        /// <summary>
        /// A null image leaves the current picture unchanged. Otherwise the whole texture becomes a
        /// sprite with a centred pivot and bilinear filtering.
        /// </summary>
        private void HandleGetPictureCallback(string facebookID, Texture2D image)
        {
            if(image != null && m_playerProfilePic != null)
            {
                image.filterMode = FilterMode.Bilinear;
                m_playerProfilePic.sprite = Sprite.Create(image, new Rect(0, 0, image.width, image.height), new Vector2(0.5f, 0.5f));
            }
        }

        public void ActivateItem()
        {
            m_toggleItem.isOn = true;
            // onValueChanged is invoked explicitly, so its listeners run even when the toggle was
            // already on.
            m_toggleItem.onValueChanged.Invoke(true);
        }

        public void DisableItem()
        {
            m_toggleItem.isOn = false;
            m_toggleItem.onValueChanged.Invoke(false);
        }
    }
}
