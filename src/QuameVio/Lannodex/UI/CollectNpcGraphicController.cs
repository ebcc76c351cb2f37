using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A still picture of an NPC (store tiles, request bubbles).
    /// </summary>
    public class CollectNpcGraphicController : MonoBehaviour
    {
        [SerializeField] private Image m_image;

        public void SetSprite(Sprite sprite)
        {
            m_image.sprite = sprite;
        }

        public void SetColor(Color color)
        {
            m_image.color = color;
        }
    }
}
