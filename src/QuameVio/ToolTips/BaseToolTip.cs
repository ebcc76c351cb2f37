using System.Collections;
using UnityEngine;

namespace QuameVio.ToolTips
{
    /// <summary>
    /// A tooltip the tooltip service places; it hides itself after m_showSeconds.
    /// </summary>
    public abstract class BaseToolTip : MonoBehaviour
    {
        [SerializeField] private float m_showSeconds = 2.5f;

        protected virtual void OnEnable()
        {
            StartCoroutine(HideAfterDelay());
        }

        private IEnumerator HideAfterDelay()
        {
            yield return new WaitForSeconds(m_showSeconds);
            gameObject.SetActive(false);
        }
    }
}
