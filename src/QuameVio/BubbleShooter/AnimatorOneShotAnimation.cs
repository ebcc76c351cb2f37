using UnityEngine;

namespace QuameVio.BubbleShooter
{
    /// <summary>
    /// Plays its animator's animation once each time the object is enabled.
    /// </summary>
    public class AnimatorOneShotAnimation : MonoBehaviour
    {
        [SerializeField] private Animator m_animator;
        [SerializeField] private string m_playTrigger = "Play";

        protected virtual void OnEnable()
        {
            m_animator.SetTrigger(m_playTrigger);
        }
    }
}
