/*
 * Keeps a UI Text showing the localized string for its id, and refreshes it when enabled and
 * whenever id is assigned.
 */
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.ToolTips
{
    /// <summary>
    /// A text that shows the localized string of its id.
    /// </summary>
    public class LocalizedText : MonoBehaviour
    {
        [SerializeField] private Text m_text;
        [SerializeField] private string m_id;

        public string id
        {
            get { return m_id; }
            set
            {
                m_id = value;
                Refresh();
            }
        }

        private void OnEnable()
        {
            Refresh();
        }

        private void Refresh()
        {
            // A null or empty id clears the text instead of looking up a translation.
            m_text.text = string.IsNullOrEmpty(m_id) ? string.Empty : Localization.GetText(m_id);
        }
    }
}
