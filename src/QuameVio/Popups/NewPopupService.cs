using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Popups
{
    /// <summary>
    /// Makes popups from their resources (one of each, kept across scenes) and shows them one at a
    /// time: the front of the queue is shown, the others wait hidden until the ones in front close.
    /// Popups sit on their own canvas, seen by PopupupCamera.
    /// </summary>
    public class NewPopupService : MonoBehaviour, IPopupService
    {
        public static NewPopupService Instance { get; private set; }

        private readonly Dictionary<string, BasePopup> m_popups = new Dictionary<string, BasePopup>();
        private readonly List<BasePopup> m_queue = new List<BasePopup>();

        private Canvas m_canvas;
        private GameObject m_loadingIndicator;

        public Camera PopupupCamera { get; private set; }

        public bool LoadingIndicatorVisible
        {
            get { return m_loadingIndicator.activeSelf; }
            set { m_loadingIndicator.SetActive(value); }
        }

        /// <summary>
        /// The running service, or a new one kept across scene loads.
        /// </summary>
        public static NewPopupService Create()
        {
            if (Instance != null)
            {
                return Instance;
            }

            var serviceObject = new GameObject("NewPopupService");
            DontDestroyOnLoad(serviceObject);
            return serviceObject.AddComponent<NewPopupService>();
        }

        private void Awake()
        {
            Instance = this;

            PopupupCamera = new GameObject("PopupCamera").AddComponent<Camera>();
            PopupupCamera.transform.SetParent(transform, false);

            m_canvas = new GameObject("PopupCanvas").AddComponent<Canvas>();
            m_canvas.transform.SetParent(transform, false);
            m_canvas.worldCamera = PopupupCamera;

            m_loadingIndicator = new GameObject("LoadingIndicator");
            m_loadingIndicator.transform.SetParent(m_canvas.transform, false);
            m_loadingIndicator.SetActive(false);
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
        }

        /// <summary>
        /// Null (with an error logged) when there is no such resource.
        /// </summary>
        public T GetPopup<T>(string name) where T : BasePopup
        {
            BasePopup popup;
            if (m_popups.TryGetValue(name, out popup) && popup != null)
            {
                return popup as T;
            }

            T prefab = Resources.Load<T>(name);
            if (prefab == null)
            {
                LogIt.Error(this, "No popup resource " + name);
                return null;
            }

            T instance = Instantiate(prefab, Vector3.zero, Quaternion.identity, m_canvas.transform);
            instance.name = name;
            instance.gameObject.SetActive(false);
            m_popups[name] = instance;
            return instance;
        }

        /// <summary>
        /// Shows the popup in front of any other (which waits, hidden) and starts its intro.
        /// </summary>
        public void OpenAndGoToFrontOfQueue(BasePopup popup)
        {
            if (popup == null)
            {
                return;
            }

            if (m_queue.Count > 0 && m_queue[0] != popup && m_queue[0] != null)
            {
                m_queue[0].gameObject.SetActive(false);
            }

            m_queue.Remove(popup);
            m_queue.Insert(0, popup);
            Show(popup);
        }

        /// <summary>
        /// Hides the popup; when it was in front, the next one waiting is shown.
        /// </summary>
        public void ClosePopup(BasePopup popup)
        {
            if (popup == null)
            {
                return;
            }

            bool wasInFront = m_queue.Count > 0 && m_queue[0] == popup;
            m_queue.Remove(popup);
            popup.gameObject.SetActive(false);

            m_queue.RemoveAll(waiting => waiting == null);
            if (wasInFront && m_queue.Count > 0)
            {
                Show(m_queue[0]);
            }
        }

        private void Show(BasePopup popup)
        {
            popup.transform.SetAsLastSibling();
            popup.gameObject.SetActive(true);
            popup.StartIntro();
        }
    }
}
