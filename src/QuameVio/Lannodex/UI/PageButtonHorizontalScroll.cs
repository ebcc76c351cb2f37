using System;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// A row of pages, paged with a previous and a next button. Each page change (from SetPage or
    /// the buttons) raises OnPageScrollChanged with the 0-based page index. The buttons do nothing
    /// while the component is disabled.
    /// </summary>
    public class PageButtonHorizontalScroll : MonoBehaviour
    {
        [SerializeField] private Button m_previousButton;
        [SerializeField] private Button m_nextButton;

        /// <summary>Number of pages; 0 means unknown, and then pages are not bounded above.</summary>
        [SerializeField] private int m_pageCount;

        public event Action<int> OnPageScrollChanged;

        /// <summary>The prefab's page count, for a screen built in code.</summary>
        public int PageCount
        {
            set { m_pageCount = value; }
        }

        private int m_pageIndex;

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
        /// Page is 1-based; 0 and below mean the first page. The pages have no art to slide, so
        /// instant changes nothing.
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

            if (OnPageScrollChanged != null)
            {
                OnPageScrollChanged(m_pageIndex);
            }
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
