using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.ToolTips
{
    /// <summary>
    /// Makes tooltips from their resources (one of each, kept across scenes) and shows one at a time
    /// at a given position.
    /// </summary>
    public class ToolTipService : MonoBehaviour
    {
        public static ToolTipService instance { get; private set; }

        private readonly Dictionary<string, BaseToolTip> m_toolTips = new Dictionary<string, BaseToolTip>();
        private Canvas m_canvas;
        private BaseToolTip m_openToolTip;

        /// <summary>
        /// The running service, or a new one kept across scene loads.
        /// </summary>
        public static ToolTipService Create()
        {
            if (instance != null)
            {
                return instance;
            }

            var serviceObject = new GameObject("ToolTipService");
            DontDestroyOnLoad(serviceObject);
            return serviceObject.AddComponent<ToolTipService>();
        }

        private void Awake()
        {
            instance = this;

            m_canvas = new GameObject("ToolTipCanvas").AddComponent<Canvas>();
            m_canvas.transform.SetParent(transform, false);
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Hidden until opened; null (with an error logged) when there is no such resource.
        /// </summary>
        public T GetToolTip<T>(string name) where T : BaseToolTip
        {
            BaseToolTip toolTip;
            if (m_toolTips.TryGetValue(name, out toolTip) && toolTip != null)
            {
                return toolTip as T;
            }

            T prefab = Resources.Load<T>(name);
            if (prefab == null)
            {
                LogIt.Error(this, "No tooltip resource " + name);
                return null;
            }

            T created = Instantiate(prefab, Vector3.zero, Quaternion.identity, m_canvas.transform);
            created.name = name;
            created.gameObject.SetActive(false);
            m_toolTips[name] = created;
            return created;
        }

        /// <summary>
        /// Shows the tooltip at the world position; a tooltip still open is hidden first. Opening
        /// it again restarts its display time.
        /// </summary>
        public void OpenAt(BaseToolTip toolTip, Vector3 position)
        {
            if (m_openToolTip != null)
            {
                m_openToolTip.gameObject.SetActive(false);
            }

            toolTip.transform.position = position;
            toolTip.transform.SetAsLastSibling();
            toolTip.gameObject.SetActive(true);
            m_openToolTip = toolTip;
        }
    }
}
