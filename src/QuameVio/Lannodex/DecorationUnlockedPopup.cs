/*
 * Shows a one-shot popup announcing that a decoration was unlocked, with its localized name and
 * thumbnail sprite.
 */
using QuameVio.BubbleShooter;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    public class DecorationUnlockedPopup : AnimatorOneShotAnimation
    {
        [SerializeField] private SmurfDatabase m_npcDatabase = null;
        [SerializeField] private Text m_unlockedText = null;
        [SerializeField] private SpriteRenderer m_decorationSpriteRenderer = null;

        private DecorationData m_unlockedDecorationData;

        public void Init(DecorationData decorationData)
        {
            m_unlockedDecorationData = decorationData;
            // Puts the decoration's localized name into the localized unlock message's format
            // string.
            m_unlockedText.text = string.Format(Localization.GetText("You_Unlocked_Item"), Localization.GetText(m_unlockedDecorationData.nameLocalizationId));
            m_decorationSpriteRenderer.sprite = CollectionNpcGraphicLoader.GetDecorationThumbnailSprite(decorationData.id);
        }
    }
}
