using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A row of pages side by side, paged with a previous and a next button. Each page change
    /// (from SetPage or the buttons) raises OnPageScrollChanged with the 0-based page index, and
    /// slides the content to that page. The buttons do nothing while the component is disabled.
    /// </summary>
    public class PageButtonHorizontalScroll : MonoBehaviour
    {
        [SerializeField] private Button m_previousButton;
        [SerializeField] private Button m_nextButton;
        [SerializeField] private RectTransform m_content;
        [SerializeField] private float m_pageWidth;
        [SerializeField] private float m_scrollDuration = 0.25f;

        /// <summary>Number of pages; 0 means unknown, and then pages are not bounded above.</summary>
        [SerializeField] private int m_pageCount;

        public event Action<int> OnPageScrollChanged;

        /// <summary>The prefab's page count, for a screen built in code.</summary>
        public int PageCount
        {
            set { m_pageCount = value; }
        }

        private int m_pageIndex;
        private float m_scrollStartX;
        private float m_scrollElapsed;
        private bool m_isScrolling;

        private void Awake()
        {
            m_previousButton.onClick.AddListener(HandlePreviousClicked);
            m_nextButton.onClick.AddListener(HandleNextClicked);
        }

        private void OnDestroy()
        {
            m_previousButton.onClick.RemoveListener(HandlePreviousClicked);
            m_nextButton.onClick.RemoveListener(HandleNextClicked);
        }

        /// <summary>
        /// Page is 1-based; 0 and below mean the first page. Instant jumps the content there
        /// instead of sliding.
        /// </summary>
        public void SetPage(int page, bool instant)
        {
            int index = Math.Max(page, 1) - 1;
            if (m_pageCount > 0)
            {
                index = Math.Min(index, m_pageCount - 1);
            }

            m_pageIndex = index;
            RefreshButtons();

            if (m_content != null)
            {
                if (instant)
                {
                    m_isScrolling = false;
                    SetContentX(TargetX());
                }
                else
                {
                    m_scrollStartX = m_content.anchoredPosition.x;
                    m_scrollElapsed = 0F;
                    m_isScrolling = true;
                }
            }

            if (OnPageScrollChanged != null)
            {
                OnPageScrollChanged(m_pageIndex);
            }
        }

        private void Update()
        {
            if (!m_isScrolling)
            {
                return;
            }

            m_scrollElapsed += Time.deltaTime;
            float target = TargetX();
            SetContentX(Interpolate.EaseOutQuad(m_scrollStartX, target - m_scrollStartX, m_scrollElapsed, m_scrollDuration));
            m_isScrolling = m_scrollElapsed < m_scrollDuration;
        }

        private float TargetX()
        {
            return -m_pageIndex * m_pageWidth;
        }

        private void SetContentX(float x)
        {
            Vector2 position = m_content.anchoredPosition;
            position.x = x;
            m_content.anchoredPosition = position;
        }

        private void RefreshButtons()
        {
            m_previousButton.interactable = m_pageIndex > 0;
            m_nextButton.interactable = m_pageCount <= 0 || m_pageIndex < m_pageCount - 1;
        }

        private void HandlePreviousClicked()
        {
            if (enabled && m_pageIndex > 0)
            {
                // SetPage is 1-based, so the current index is the previous page's number.
                SetPage(m_pageIndex, false);
            }
        }

        private void HandleNextClicked()
        {
            if (enabled && (m_pageCount <= 0 || m_pageIndex < m_pageCount - 1))
            {
                SetPage(m_pageIndex + 2, false);
            }
        }
    }
}
