/*
 * Keeps an ordered list of booster rewards, redraws the text after each add or clear, and raises
 * DoneEvent when the done button is clicked; closing is left to listeners.
 */
using System;
using System.Collections.Generic;
using System.Text;
using QuameVio.ExampleProject;
using QuameVio.Frameworks.Localization;
using UnityEngine;
using UnityEngine.UI;

namespace QuameVio.Popups
{
    /// <summary>
    /// Shows the rewards being granted, one line each, until the done button is pressed.
    /// </summary>
    public class RewardSequencePopup : BasePopup
    {
        [SerializeField] private Text m_rewardsText;
        [SerializeField] private Button m_doneButton;

        public ChestType chestType;
        public RewardSequenceType rewardSequenceType;

        public event Action DoneEvent;

        private readonly List<KeyValuePair<BoosterType, int>> m_rewards = new List<KeyValuePair<BoosterType, int>>();

        public IList<KeyValuePair<BoosterType, int>> Rewards
        {
            // A read-only view over the list, so callers add only through SetBoosterReward and the
            // text stays in step with it.
            get { return m_rewards.AsReadOnly(); }
        }

        private void OnEnable()
        {
            m_doneButton.onClick.AddListener(HandleDoneClicked);
        }

        private void OnDisable()
        {
            m_doneButton.onClick.RemoveListener(HandleDoneClicked);
        }

        public void ClearRewards()
        {
            m_rewards.Clear();
            RefreshRewardsText();
        }

        public void SetBoosterReward(BoosterType booster, int quantity)
        {
            // The same booster added twice gives two lines; quantities are not merged.
            m_rewards.Add(new KeyValuePair<BoosterType, int>(booster, quantity));
            RefreshRewardsText();
        }

        /// <summary>
        /// One line per reward: the booster's localized name, then "x" and the quantity.
        /// </summary>
        private void RefreshRewardsText()
        {
            // Rebuilt from all rewards each time, with the newline put before every line but the
            // first: two rewards give "name x5\nname x2" with no trailing newline, and no rewards
            // give empty text.
            var text = new StringBuilder();
            foreach (var reward in m_rewards)
            {
                if (text.Length > 0)
                {
                    text.Append('\n');
                }
                text.Append(Localization.GetText(reward.Key.ToString())).Append(" x").Append(Localization.ConvertInt(reward.Value));
            }
            m_rewardsText.text = text.ToString();
        }

        private void HandleDoneClicked()
        {
            if (DoneEvent != null)
            {
                DoneEvent();
            }
        }
    }
}
