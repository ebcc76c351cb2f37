/*
 * Connects a prize-window UI to an IMinimapViewModel. The play button forwards clicks to the view
 * model. A full refresh fills the image and quantity slots from the view model's Prizes list,
 * matching each slot index to a prize index.
 */
using UnityEngine;
using QuameVio.Windowing;
using UnityEngine.UI;

public class MinimapView : BaseView<IMinimapViewModel>
{
	#region Pre-serialized Variables

	[SerializeField]
	Button m_playButton;

	[SerializeField]
	Image[] m_prizeWindowImages;

	[SerializeField]
	Text[] m_prizeWindowQuantityTexts;

	[SerializeField]
	ScriptableObjectIconDatabase m_iconDatabase;

	#endregion

	#region Connected Variables

	IIconDatabase IconDatabase
	{
		get
		{
			return m_iconDatabase;
		}
	}

	#endregion

	#region Init/Destroy

	/// <summary>
	/// Subscribing here and unsubscribing in OnDisable keeps one listener per enable cycle, so a
	/// disable/enable pair does not make one click fire twice.
	/// </summary>
	void OnEnable()
	{
		if (m_playButton == null)
		{
			LogIt.Error (this, "null m_playButton");
			return;
		}
		m_playButton.onClick.AddListener (HandlePlayButtonClicked);
	}

	void OnDisable()
	{
		if (m_playButton != null)
		{
			m_playButton.onClick.RemoveListener (HandlePlayButtonClicked);
		}
	}

	#endregion

	#region Event Handling

    void HandlePlayButtonClicked()
	{
		ViewModel.HandlePlayButtonClicked ();
	}

	#endregion

	#region Helper Methods
	void RefreshPrizeWindow()
	{
		RefreshPrizeImages();
		RefreshPrizeQuantities();
	}

	/// <summary>
	/// Each slot shows one prize of the view model; the slots beyond the prizes are hidden.
	/// </summary>
	private void RefreshPrizeImages()
	{
		var prizes = ViewModel.Prizes;
		for (int i = 0; i < m_prizeWindowImages.Length; i++)
		{
			m_prizeWindowImages[i].gameObject.SetActive(i < prizes.Count);
			if (i < prizes.Count)
			{
				m_prizeWindowImages[i].sprite = IconDatabase.GetSprite(prizes[i].Key);
			}
		}
	}
	/// <summary>
	/// Works like RefreshPrizeImages but for the text slots; a prize whose Value is 3 shows "x3".
	/// </summary>
	private void RefreshPrizeQuantities()
	{
		var prizes = ViewModel.Prizes;
		for (int i = 0; i < m_prizeWindowQuantityTexts.Length; i++)
		{
			m_prizeWindowQuantityTexts[i].gameObject.SetActive(i < prizes.Count);
			if (i < prizes.Count)
			{
				m_prizeWindowQuantityTexts[i].text = "x" + prizes[i].Value;
			}
		}
	}

	#endregion

	#region Overrides

	protected override void RefreshView()
	{
		RefreshPrizeWindow ();
	}

	/// <summary>
	/// Single-property updates are not handled; every key is logged as an error, and only
	/// RefreshView changes the prize window.
	/// </summary>
	protected override void RefreshProperty(string key)
	{
		LogIt.Error(this, "Ignoring key " + key);
	}
	#endregion
}
