using System;
using System.Collections;
using System.Collections.Generic;
using QuameVio.Lannodex;
using QuameVio.MinimapEvent;

/// <summary>
/// Play screen of the active minimap event, read from the event manager.
/// </summary>
public class MinimapViewModel : IMinimapViewModel
{
	/// <summary>The event's level scene; also the key of its files in loadFilesBeforeSceneLoad.</summary>
	private const string LevelSceneName = "MinimapLevel";

	public event Action<string> PropertyChanged;

	private readonly MinimapEventManager m_manager;
	private bool m_isLoadingLevel;

	public MinimapViewModel(MinimapEventManager manager)
	{
		m_manager = manager;
	}

	/// <summary>
	/// The active event's reward pool entries the player does not own yet (none placed on the
	/// placemat or stored), one of each. Empty when there is no active event.
	/// </summary>
	public List<KeyValuePair<string, int>> Prizes
	{
		get
		{
			var prizes = new List<KeyValuePair<string, int>>();
			var activeEvent = m_manager.GetActiveOrUpcomingEvent();
			if (activeEvent == null || activeEvent.rewardPool == null)
			{
				return prizes;
			}

			var owned = new HashSet<string>();
			var npcs = SmurfsSaveService.Instance.playerData.placematPositions.npcs;
			if (npcs != null)
			{
				foreach (var npc in npcs)
				{
					owned.Add(npc.npcId);
				}
			}

			foreach (var npcId in activeEvent.rewardPool)
			{
				if (!owned.Contains(npcId))
				{
					prizes.Add(new KeyValuePair<string, int>(npcId, 1));
				}
			}
			return prizes;
		}
	}

	/// <summary>
	/// Loads the event's atlases for the level scene, then the scene. Ignored while a load is
	/// already under way or when there is no event to play.
	/// </summary>
	public void HandlePlayButtonClicked()
	{
		if (m_isLoadingLevel)
		{
			return;
		}

		if (m_manager.GetActiveOrUpcomingEvent() == null)
		{
			LogIt.Warn(this, "No minimap event to play");
			return;
		}

		m_isLoadingLevel = true;
		m_manager.StartCoroutine(PlayRoutine());
	}

	private IEnumerator PlayRoutine()
	{
		yield return m_manager.LoadAtlasesBeforeMinimapEvent(LevelSceneName);
		m_isLoadingLevel = false;
		LoadingScreen.LoadLevel(LevelSceneName);
	}
}
