using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The animated figure of an NPC on the placemat. Its state (walking, facing, held) goes to the
    /// animator; clickTarget is the image that takes the touches, ArtScalerRoot the transform that
    /// scales the art.
    /// </summary>
    public class CollectNpcAnimController : MonoBehaviour
    {
        private const string WALKING_KEY = "IsWalking";
        private const string PICKED_UP_KEY = "PickedUp";
        private const string FACING_LEFT_KEY = "FacingLeft";

        public Image clickTarget;
        public Transform ArtScalerRoot;

        [SerializeField] private Animator m_animator;

        private bool m_pickedUp;
        private bool m_isWalking;
        private Vector2 m_direction;

        public string LastAnimation { get; private set; }

        public bool pickedUp
        {
            get { return m_pickedUp; }
            set
            {
                m_pickedUp = value;
                m_animator.SetBool(PICKED_UP_KEY, value);
            }
        }

        public bool IsWalking
        {
            get { return m_isWalking; }
            set
            {
                m_isWalking = value;
                m_animator.SetBool(WALKING_KEY, value);
            }
        }

        /// <summary>
        /// A direction with no sideways part keeps the way the figure faces.
        /// </summary>
        public Vector2 Direction
        {
            get { return m_direction; }
            set
            {
                m_direction = value;
                if (value.x != 0F)
                {
                    m_animator.SetBool(FACING_LEFT_KEY, value.x < 0F);
                }
            }
        }

        public void DoAnimation(string animationName)
        {
            LastAnimation = animationName;
            m_animator.SetTrigger(animationName);
        }

        public void SetSortingLayer(string layerName)
        {
            GetComponent<SortingLayer>().sortingLayerName = layerName;
        }

        public void SetSortingOrder(int order)
        {
            GetComponent<SortingLayer>().sortingOrder = order;
        }

        public void SetColor(Color color)
        {
            clickTarget.color = color;
        }
    }
}
