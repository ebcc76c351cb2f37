using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Lannodex
{
    /// <summary>
    /// The collection screen's tabs: the decorations tab opens and closes the decorations pane, the
    /// smurfs tab closes it (the smurfs pane is not part of this screen). The missions badge counts
    /// the smurfs' decoration requests still open.
    /// </summary>
    public class CollectionPanesController : MonoBehaviour
    {
        [SerializeField] private Button m_decorationsTabButton;
        [SerializeField] private Button m_smurfsTabButton;
        [SerializeField] private GameObject m_missionsBadge;
        [SerializeField] private Text m_missionsBadgeText;

        private DecorationsPaneView m_decorationsPane;
        private IPlacematViewModel m_placematViewModel;

        /// <summary>
        /// The screen builder makes the decorations pane separately and hands it over here.
        /// </summary>
        public void Init(IPlacematViewModel placematViewModel, DecorationsPaneView decorationsPane)
        {
            m_placematViewModel = placematViewModel;
            m_decorationsPane = decorationsPane;
            RefreshMissionsBadge();
        }

        private void OnEnable()
        {
            m_decorationsTabButton.onClick.AddListener(HandleDecorationsTabClicked);
            m_smurfsTabButton.onClick.AddListener(HandleSmurfsTabClicked);
        }

        private void OnDisable()
        {
            m_decorationsTabButton.onClick.RemoveListener(HandleDecorationsTabClicked);
            m_smurfsTabButton.onClick.RemoveListener(HandleSmurfsTabClicked);
        }

        public Transform GetTransformOfDecorationsTab()
        {
            return m_decorationsTabButton.transform;
        }

        public Transform GetTransformOfSmurfsTab()
        {
            return m_smurfsTabButton.transform;
        }

        /// <summary>
        /// The badge shows the number of unfulfilled decoration requests and hides at 0.
        /// </summary>
        public void RefreshMissionsBadge()
        {
            int openRequests = 0;
            var requests = SmurfsSaveService.Instance.playerData.smurfDecorRequests;
            if (requests != null)
            {
                foreach (var request in requests.Values)
                {
                    if (request != null && !request.isFulfilled)
                    {
                        openRequests++;
                    }
                }
            }

            m_missionsBadge.SetActive(openRequests > 0);
            m_missionsBadgeText.text = Localization.ConvertInt(openRequests);
        }

        private void HandleDecorationsTabClicked()
        {
            if (m_decorationsPane.gameObject.activeSelf)
            {
                CloseDecorationsPane();
            }
            else
            {
                OpenDecorationsPane();
            }
        }

        private void HandleSmurfsTabClicked()
        {
            if (m_decorationsPane.gameObject.activeSelf)
            {
                CloseDecorationsPane();
            }
        }

        private void OpenDecorationsPane()
        {
            m_decorationsPane.gameObject.SetActive(true);
            m_decorationsPane.SetData(SmurfDatabase.Instance, m_placematViewModel);
            RefreshMissionsBadge();
        }

        private void CloseDecorationsPane()
        {
            m_decorationsPane.HidePane();
            m_decorationsPane.gameObject.SetActive(false);
        }
    }
}
