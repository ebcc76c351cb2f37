using System;
using UnityEngine;

namespace QuameVio.Popups
{
    /// <summary>
    /// A popup the popup service opens and closes. Its intro plays when the service shows it;
    /// CloseEvent asks whoever opened it to close it.
    /// </summary>
    public abstract class BasePopup : MonoBehaviour
    {
        private const string INTRO_TRIGGER = "Intro";

        [SerializeField] private Animator m_animator;

        public event Action CloseEvent;

        internal void StartIntro()
        {
            OnIntroStart();
        }

        protected virtual void OnIntroStart()
        {
            m_animator.SetTrigger(INTRO_TRIGGER);
        }

        protected void RaiseCloseEvent()
        {
            if (CloseEvent != null)
            {
                CloseEvent();
            }
        }
    }
}
