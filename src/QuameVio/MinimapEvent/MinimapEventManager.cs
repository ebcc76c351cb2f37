/*
 * Runs minimap events for the player as a singleton that survives scene loads. Init stores the
 * save and download services, reads the cohort settings from GameConstants, and starts a
 * coroutine. That coroutine fetches the event database JSON from the CDN with doubling retry
 * waits, then waits for a current event and creates CDN requests for its files, repeating hourly.
 * GetActiveOrUpcomingEvent is the central query: it prefers the event ID saved in playerData,
 * otherwise picks the first unplayed, eligible event in its time window and saves it as active.
 * The other methods read or reset that event's progress, outcome and popup flags in playerData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QuameVio.ServerService;
using QuameVio.Lannodex;
using UnityEngine;

namespace QuameVio.MinimapEvent
{
	public class MinimapEventManager : MonoBehaviour
	{
		public static MinimapEventManager Instance
		{
			get;
			private set;
		}

		#region Static Constants

		/// <summary>
		/// These keys are what RecordLevelWin and RecordLevelLoss store as the last level outcome.
		/// </summary>
		public const string LEVEL_OUTCOME_WIN_KEY = "WIN";
		public const string LEVEL_OUTCOME_LOSE_KEY = "LOSE";

		#endregion

		MinimapEventDatabase m_minimapEventDatabase;
		const string JSON_FILENAME = "MinimapEventDatabase.json";

        private QuameVio.Lannodex.SmurfsSaveService m_saveService;
        private IPriorityDownloadManager m_downloadManager;

        [SerializeField]
        private QuameVio.Lannodex.SmurfDatabase m_npcDatabase;

        /// <summary>
        /// Not serialized by Unity; in the code shown it is only ever cleared, by
        /// CompleteCurrentEvent.
        /// </summary>
        [NonSerialized]
        public string forcedMinimapId;
		#region Public Static Functions

        /// <summary>
        /// Init runs before Instance is assigned, so anything reached from Init cannot rely on
        /// Instance.
        /// </summary>
        public static void CreateInstance(SmurfsSaveService saveService, IPriorityDownloadManager downloadManager)
		{
			var prefab = Resources.Load<MinimapEventManager>("MinimapEventManager");
			MinimapEventManager instance = GameObject.Instantiate(prefab);
            instance.Init(saveService, downloadManager);
			Instance = instance;
			// Kept across scene loads, like the other services, so its downloads go on.
			DontDestroyOnLoad(instance.gameObject);
		}

		#endregion

		#region Public Functions

		public bool isInitialized
		{
			get
			{
				// All three must hold: the database has loaded, server time has been fetched, and
				// the constants that supply the cohort are loaded. Until then the event queries
				// return null.
				return m_minimapEventDatabase != null && ServerTime.isServerTimeFetched && GameConstants.ConstantsLoaded;
			}
		}

		public bool minimapDataLoaded
		{
			get
			{
				return m_minimapEventDatabase != null;
			}
		}

		/// <summary>
		/// Has side effects: when a new event is chosen, its ID is written to playerData and the
		/// started analytics event fires. Because isActive, isComingSoon and
		/// ShouldRewardUserForTheCurrentEvent call this method, reading them can trigger the same
		/// effects.
		/// </summary>
		public MinimapEventData GetActiveOrUpcomingEvent()
		{
			if (!isInitialized)
			{
				return null;
			}

			if (QualitySettingsManager.IsLowEndDevice)
			{
				LogIt.Warn(this, "No minimap because ramAmount is less than 512 MB");
				return null;
			}

			// A saved active event is returned as long as the database still has it for the
			// current cohort, with no time-window or download check. An empty or stale ID falls
			// through to a fresh search.
			var activeMinimapEventId = m_saveService.playerData.activeMinimapEventId;
			if (!String.IsNullOrEmpty(activeMinimapEventId))
			{
				var minimapEventData = m_minimapEventDatabase.GetMinimapEventData(activeMinimapEventId, cohort);
				if(minimapEventData != null)
				{
					return minimapEventData;
				}
			}

			var currentEvent = FindCurrentAndLevelRequirementMetEvents();
			if (currentEvent == null)
			{
				return null;
			}

			if (!LevelRequirementMet(currentEvent))
			{
				return null;
			}

			if (!DownloadRequirementMet(currentEvent))
			{
				return null;
			}

			// Saving the ID makes later calls take the early return above until
			// CompleteCurrentEvent or ClearActiveMinimapEvent clears it.
			m_saveService.playerData.activeMinimapEventId = currentEvent.ID;

			Sony.Analytics.Minimap_Event (MinimapEffector.STARTED);

			return currentEvent;
		}

		public IEnumerable<MinimapEventData> GetAllMinimapEvents()
		{
			if (!isInitialized)
			{
				return null;
			}
				
			// Returns null before initialization, so callers have to check before enumerating.
			return m_minimapEventDatabase.GetMinimapEventData(cohort);
		}

		public bool isActive
		{
			get
			{
				var minimapEventData = Instance.GetActiveOrUpcomingEvent();
				if (minimapEventData == null)
				{
					return false;
				}
				var utcNow = ServerTime.GetCurrentServerDateTime();
				// Both bounds are exclusive: at exactly the start or end time the event does not
				// count as active.
				return minimapEventData.parsedStartTime != null && minimapEventData.parsedEndTime != null &&
				utcNow > minimapEventData.parsedStartTime && utcNow < minimapEventData.parsedEndTime;
			}
		}

		public bool isComingSoon
		{
			get
			{
				var minimapEventData = Instance.GetActiveOrUpcomingEvent();
				if (minimapEventData == null)
				{
					return false;
				}
				var utcNow = ServerTime.GetCurrentServerDateTime();
				// Example: a start of 12:00 with hoursBeforeComingSoon 6 gives a window from 06:00
				// up to, but not including, 12:00. A null start makes the lifted subtraction null,
				// and the result is false.
				var comingSoonTime = minimapEventData.parsedStartTime - new TimeSpan(0, minimapEventData.hoursBeforeComingSoon, 0, 0); //We need to subtract the starttime, which is slightly annoying
				return comingSoonTime != null && minimapEventData.parsedStartTime != null &&
				utcNow > comingSoonTime && utcNow < minimapEventData.parsedStartTime;
			}
		}

		public bool ShouldRewardUserForTheCurrentEvent()
		{
			var currentEvent = Instance.GetActiveOrUpcomingEvent ();
			if(currentEvent == null)
			{
				return false;
			}

			// Example: with numberOfLevels 10, a progress of 10 counts as completed. The reward
			// stays due until activeMinimapEventRewardsGiven is set.
			var completed = m_saveService.playerData.activeMinimapEventProgress >= currentEvent.numberOfLevels;
			var rewarded = m_saveService.playerData.activeMinimapEventRewardsGiven;
			return completed && !rewarded;
		}

        /// <summary>
        /// Walks the reward pool in order and returns the first NPC ID that has data for its type
        /// in the NPC database and is not already placed by the player. IDs of any other type are
        /// skipped. Null means the pool is empty or nothing is left to give.
        /// </summary>
        public string GetNpcReward(MinimapEventData minimapEventData)
        {
            if (minimapEventData.rewardPool == null || minimapEventData.rewardPool.Length == 0)
            {
                return null;
            }

            foreach(var npcId in minimapEventData.rewardPool)
            {
                var npcType = m_npcDatabase.GetNpcType(npcId);
                if(npcType == NpcType.DECORATION)
                {
                    if(!m_npcDatabase.HasDecorationData(npcId))
                    {
                        continue;
                    }
                }
                else if(npcType == NpcType.SMURF)
                {
                    if(!m_npcDatabase.HasSmurfData(npcId))
                    {
                        continue;
                    }
                }
                else
                {
                    continue;
                }

                //We have npc data.

                var ownedNpcs = GetOwnedNpcs();
                if(ownedNpcs.Contains(npcId))
                {
                    continue;
                }

                return npcId;
            }

            return null;
        }

        /// <summary>
        /// An NPC counts as owned when it appears in the player's placemat positions; the set is
        /// rebuilt from save data on each call.
        /// </summary>
        private HashSet<string> GetOwnedNpcs()
        {
            var set = new HashSet<string>();

            foreach (var npc in m_saveService.playerData.placematPositions.npcs)
            {
                if (!set.Contains(npc.npcId))
                {
                    set.Add(npc.npcId);
                }
            }

            return set;
        }

		public string cohort
		{
			get
			{
				return m_cohort;
			}
			private set
			{
				m_cohort = value;
			}
		}


		string m_cohort;
		string m_rogueLikeCohort;
		public bool isRogueLike
		{
			get
			{
				// Null, empty, "CONTROL" or "A" count as roguelike; any other group value returns
				// false.
				return String.IsNullOrEmpty(m_rogueLikeCohort) || m_rogueLikeCohort == "CONTROL" || m_rogueLikeCohort == "A";
			}
		}

		#region Database Functions

		/// <summary>
		/// Adds the active ID to the played list, creating the list if needed and skipping
		/// duplicates, so FindCurrentEvent skips that event from now on. It then resets every
		/// active-event field.
		/// </summary>
		public void CompleteCurrentEvent()
		{
			forcedMinimapId = null;
			if (!string.IsNullOrEmpty(m_saveService.playerData.activeMinimapEventId))
			{
				if (m_saveService.playerData.minimapEventsPlayed == null)
				{
					m_saveService.playerData.minimapEventsPlayed = new List<string> ();
				}
				if (!m_saveService.playerData.minimapEventsPlayed.Contains (m_saveService.playerData.activeMinimapEventId))
				{
					m_saveService.playerData.minimapEventsPlayed.Add (m_saveService.playerData.activeMinimapEventId);
				}
			}
            // GetActiveOrUpcomingEvent treats an empty ID here the same as the null set by
            // ClearActiveMinimapEvent.
            m_saveService.playerData.activeMinimapEventId = String.Empty;
			m_saveService.playerData.activeMinimapEventFTUEPopupShown = false;
			m_saveService.playerData.activeMinimapEventLastLevelOutcome = String.Empty;
			m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
			m_saveService.playerData.activeMinimapEventProgress = 0;
			m_saveService.playerData.activeMinimapEventTimeOutPopupShown = false;
			m_saveService.playerData.activeMinimapEventIntroAnimShown = false;
			m_saveService.playerData.activeMinimapEventStartTime = DateTimeOffset.MinValue;
			m_saveService.playerData.activeMinimapEventRewardsGiven = false;
		}

		public int GetCurrentEventProgress()
		{
			return m_saveService.playerData.activeMinimapEventProgress;
		}

		public void ResetLevelWinStatus()
		{
			m_saveService.playerData.activeMinimapEventLastLevelOutcome = String.Empty;
			m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
		}

		public void RecordLevelWin(int levelNumberWon)
		{
			// Progress is overwritten, not incremented: winning level 3 stores 3, and
			// ShouldRewardUserForTheCurrentEvent compares that value with numberOfLevels.
			m_saveService.playerData.activeMinimapEventProgress = levelNumberWon;
			m_saveService.playerData.activeMinimapEventLastLevelOutcome = LEVEL_OUTCOME_WIN_KEY;
			m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
		}

		public void RecordLevelLoss()
		{
			m_saveService.playerData.activeMinimapEventLastLevelOutcome = LEVEL_OUTCOME_LOSE_KEY;
			m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
		}

		public void ResetMinimapLevelProgress()
		{
			m_saveService.playerData.activeMinimapEventProgress = 0;
			m_saveService.playerData.activeMinimapEventLastLevelOutcome = String.Empty;
			m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
		}

		/// <summary>
		/// Unlike CompleteCurrentEvent, this does not add the event to the played list, so the same
		/// event can be picked again while its window is open.
		/// </summary>
		public void ClearActiveMinimapEvent()
		{
			m_saveService.playerData.activeMinimapEventId = null;
			m_saveService.playerData.activeMinimapEventProgress = 0;
			m_saveService.playerData.activeMinimapEventFTUEPopupShown = false;
			m_saveService.playerData.activeMinimapEventTimeOutPopupShown = false;
			m_saveService.playerData.activeMinimapEventStartTime = DateTimeOffset.MinValue;
			m_saveService.playerData.activeMinimapEventLastLevelOutcome = String.Empty;
			m_saveService.playerData.activeMinimapLastLevelOutcomeDate = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
			m_saveService.playerData.activeMinimapEventIntroAnimShown = false;
			m_saveService.playerData.activeMinimapEventRewardsGiven = false;
		}

		public bool IsFtuePopupShown()
		{
			return m_saveService.playerData.activeMinimapEventFTUEPopupShown;
		}

		public void SetFtuePopupShownToUserToTrue()
		{
			m_saveService.playerData.activeMinimapEventFTUEPopupShown = true;
		}

		public bool IsTimeRunningOutPopupShown()
		{
			return m_saveService.playerData.activeMinimapEventTimeOutPopupShown;
		}

		public void SetTimeRunningOutPopupShownToTrue()
		{
			m_saveService.playerData.activeMinimapEventTimeOutPopupShown = true;
		}

		public TimeSpan GetTimeSpent()
		{
			// Uses the device clock rather than ServerTime. After a reset the start is
			// DateTimeOffset.MinValue, so the span counts from year 1.
			return DateTimeOffset.Now.UtcDateTime - m_saveService.playerData.activeMinimapEventStartTime.UtcDateTime;
		}
		#endregion

		#endregion

		#region Private Functions

		/// <summary>
		/// Needs a loaded database and reads the cohort. Its callers reach it only after
		/// isInitialized holds or after LoadFromCdnRoutine has filled the database.
		/// </summary>
		MinimapEventData FindCurrentAndLevelRequirementMetEvents()
		{
			var eventEnumerable = m_minimapEventDatabase.GetMinimapEventData(cohort);
			var currentEvent = FindCurrentEvent(eventEnumerable);
			if (currentEvent == null)
			{
				return null;
			}

			if (!LevelRequirementMet(currentEvent))
			{
				return null;
			}

			return currentEvent;
		}

		/// <summary>
		/// Every value in filesToDownload and every non-empty entry in levelsFileList must have a
		/// local path from the download manager. The first missing file is logged and ends the
		/// check with false.
		/// </summary>
		public bool DownloadRequirementMet(MinimapEventData minimapEventData)
		{
			if(minimapEventData.filesToDownload != null)
			{
				foreach(var downloadFile in minimapEventData.filesToDownload.Values)
				{
					var path = m_downloadManager.GetLocalPath(downloadFile);

					if (string.IsNullOrEmpty(path))
					{
						Debug.Log("File not downloaded:" + downloadFile);
						return false;
					}
				}
			}

			if(minimapEventData.levelsFileList != null)
			{
				for(int i = 0; i < minimapEventData.levelsFileList.Length; i++)
				{
					var file = minimapEventData.levelsFileList[i];
					if(String.IsNullOrEmpty(file))
					{
						continue;
					}
					var path = m_downloadManager.GetLocalPath(file);
					if(!string.IsNullOrEmpty(path))
					{
						continue;
					}
					Debug.Log("File not downloaded:" + file);
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Runs the same checks as DownloadRequirementMet but collects every missing file instead
		/// of stopping at the first. It also skips empty names in filesToDownload.
		/// </summary>
		public List<string> GetMissingFiles(MinimapEventData minimapEventData)
		{
			var result = new List<string> ();
			if(minimapEventData.filesToDownload != null)
			{
				foreach(var downloadFile in minimapEventData.filesToDownload.Values)
				{
					if(String.IsNullOrEmpty(downloadFile))
					{
						continue;
					}
					var path = m_downloadManager.GetLocalPath(downloadFile);

					if (string.IsNullOrEmpty(path))
					{
						result.Add (downloadFile);
					}
				}
			}

			if(minimapEventData.levelsFileList != null)
			{
				for(int i = 0; i < minimapEventData.levelsFileList.Length; i++)
				{
					var file = minimapEventData.levelsFileList[i];
					if(String.IsNullOrEmpty(file))
					{
						continue;
					}
					var path = m_downloadManager.GetLocalPath(file);
					if(!string.IsNullOrEmpty(path))
					{
						continue;
					}

					result.Add (file);
				}
			}

			return result;
		}


		public bool LevelRequirementMet(MinimapEventData minimapEventData)
		{
			// The +1 lets the next level qualify: with highestLevelCompletedIndex 4, events
			// requiring up to level 5 pass.
			return minimapEventData.requiredLevel <= m_saveService.playerData.highestLevelCompletedIndex + 1;
		}

		/// <summary>
		/// Returns the first event, in database order, that is not in the played list and whose
		/// window contains server time. The window runs from start minus hoursBeforeComingSoon
		/// (inclusive) to end (exclusive). Example: start 12:00, 6 hours and end 18:00 match from
		/// 06:00 until just before 18:00.
		/// </summary>
		MinimapEventData FindCurrentEvent(IEnumerable<MinimapEventData> events)
		{
			var currentTime = ServerTime.GetCurrentServerDateTime();

			List<string> minimapEventsPlayed;
			if (m_saveService.playerData.minimapEventsPlayed == null)
			{
				minimapEventsPlayed = new List<string> ();
			} else
			{
				minimapEventsPlayed = new List<string>(m_saveService.playerData.minimapEventsPlayed);
			}
			foreach (var minimapEventData in events)
			{
				// Events whose times failed to parse are logged and skipped rather than aborting
				// the search.
				if (minimapEventData.parsedStartTime == null || minimapEventData.parsedEndTime == null)
				{
					Debug.LogError ("null parsedStartTime or null parsedEndTime for event "+minimapEventData.ID);
					continue;
				}
				var expandedStartTime = minimapEventData.parsedStartTime.Value - new TimeSpan(0, minimapEventData.hoursBeforeComingSoon, 0, 0); //We need to subtract the starttime, which is slightly annoying
				if (expandedStartTime <= currentTime)
				{
					if (currentTime < minimapEventData.parsedEndTime.Value)
					{
						if (minimapEventsPlayed.Contains (minimapEventData.ID))
						{
							continue;
						}
						return minimapEventData;
					}
				}
			}
			return null;
		}
		#endregion

			#region Coroutine

		/// <summary>
		/// Loads, one after another, each atlas listed under the given scene name in the event's
		/// loadFilesBeforeSceneLoad. Yielding the nested enumerator makes Unity finish each atlas
		/// before starting the next.
		/// </summary>
		public IEnumerator LoadAtlasesBeforeMinimapEvent(string sceneName)
		{
			var currentEvent = GetActiveOrUpcomingEvent ();
			if (currentEvent == null)
			{
				Debug.LogError ("Unexpected null currentEvent");
				yield break;
			}
			List<string> files;
			// A scene with no entry leaves files null, so nothing is loaded.
			currentEvent.loadFilesBeforeSceneLoad.TryGetValue (sceneName, out files);
			if (files != null && files.Count > 0) {
				for (int i = 0; i < files.Count; i++) {
					yield return DownloadAtlas (files [i]);
				}
			}
		}

		IEnumerator DownloadAtlas(string atlasName)
		{
			var fileUrl = "file://";

			string imagePath = m_downloadManager.GetLocalPath (atlasName + ".png");
			string dataPath = m_downloadManager.GetLocalPath (atlasName + ".txt");
			string imageDownloadUrl = fileUrl + imagePath;
			string dataDownloadUrl = fileUrl + dataPath;

			if (!string.IsNullOrEmpty (imagePath) && !string.IsNullOrEmpty (dataPath)) {

				WWW wwwObject = new WWW (imageDownloadUrl);

				yield return wwwObject;

				Texture atlasImage = null;
				string atlasData = string.Empty;

				if (string.IsNullOrEmpty (wwwObject.error)) {
					atlasImage = wwwObject.texture;
				} else {
					Debug.LogError ("Not able to download from url :" + imageDownloadUrl + " Error :" + wwwObject.error);
				}
				wwwObject.Dispose ();

				wwwObject = new WWW (dataDownloadUrl);

				yield return wwwObject;

				if (string.IsNullOrEmpty (wwwObject.error)) {
					atlasData = wwwObject.text;
				} else {
					Debug.LogError ("Not able to download from url :" + dataDownloadUrl + " Error :" + wwwObject.error);
				}
				wwwObject.Dispose ();

				if (atlasImage != null && !string.IsNullOrEmpty (atlasData)) {
					TPackManager.load (atlasData, atlasImage, atlasName + ".png");
				}
			}
		}

		#endregion

		#region Monobehaviors

		#region Loaders
		/// <summary>
		/// Constants are applied now if loaded, otherwise when ConstantsLoadedEvent fires. An event
		/// whose rewards were already given is completed at startup so that a new one can be
		/// chosen.
		/// </summary>
		public void Init(QuameVio.Lannodex.SmurfsSaveService saveService, IPriorityDownloadManager downloadManager)
		{
			m_saveService = saveService;
			m_downloadManager = downloadManager;

			if (GameConstants.ConstantsLoaded)
			{
				OnGameConstantsLoaded ();
			} else
			{
				GameConstants.ConstantsLoadedEvent += OnGameConstantsLoaded;
			}

			if(m_saveService.playerData.activeMinimapEventRewardsGiven)
			{
				CompleteCurrentEvent ();
			}

			StartCoroutine (InitializationRoutine());
		}

		void LoadGameConstants()
		{
			m_rogueLikeCohort = GameConstants.GetString ("MINIMAP_EVENT_ISROGUELIKE_GROUP");
			cohort = GameConstants.GetString ("MINIMAP_EVENT_GROUP");
		}

		void OnGameConstantsLoaded()
		{
			// Unsubscribing first means later raises of the event do not reload the values.
			GameConstants.ConstantsLoadedEvent -= OnGameConstantsLoaded;
			LoadGameConstants ();
		}

		#endregion

		/// <summary>
		/// The database download has to finish before the file step, because that step searches the
		/// database.
		/// </summary>
		IEnumerator InitializationRoutine()
		{
			yield return StartCoroutine (LoadFromCdnRoutine ());
			yield return StartCoroutine (PriorityDownloadCurrentEventFiles ());

			while (true)
			{
				// After the first pass, both steps repeat every hour for the life of the object.
				yield return new WaitForSeconds (3600f);

				yield return LoadFromCdnRoutine ();
				yield return StartCoroutine(PriorityDownloadCurrentEventFiles());
			}
		}

		/// <summary>
		/// Polls for a current, level-eligible event, waiting 1, 2, 4 seconds and so on, capped at
		/// 3600. It then creates a normal-priority CdnRequest for each of the event's download and
		/// level files.
		/// </summary>
		IEnumerator PriorityDownloadCurrentEventFiles()
		{
			MinimapEventData activeEvent = null;

			var secondsUntilNextAttempt = 1f;

			while (activeEvent == null)
			{
				activeEvent = FindCurrentAndLevelRequirementMetEvents ();
				if (activeEvent == null)
				{
					yield return new WaitForSeconds (secondsUntilNextAttempt);
					secondsUntilNextAttempt = Mathf.Min (2f * secondsUntilNextAttempt, 3600f);
				}
			}

            if (activeEvent.filesToDownload != null)
            {
                foreach (var downloadFilePair in activeEvent.filesToDownload)
                {
                    var downloadFile = downloadFilePair.Value;
                    var cdnRequest = new CdnRequest(downloadFile, Priority.Normal);
                }
            }

            if (activeEvent.levelsFileList != null)
            {
                foreach(var levelFile in activeEvent.levelsFileList)
                {
                    var cdnRequest = new CdnRequest(levelFile, Priority.Normal);
                }
            }
		}

		/// <summary>
		/// Retries until the database loads. Each request is awaited, and on success
		/// LoadFromJsonFile decrypts and parses the file at its local path. On an error, a missing
		/// file or a parse exception it waits 1, 2, 4 seconds and so on; from the 13th failure on,
		/// each wait is 3600 seconds.
		/// </summary>
		IEnumerator LoadFromCdnRoutine()
		{

			var retryWaitTime = 1f;
			while (m_minimapEventDatabase == null)
			{

				var cdnRequest = new CdnRequest(JSON_FILENAME, Priority.Normal);
				yield return cdnRequest;

				bool hadError = !string.IsNullOrEmpty(cdnRequest.Error);
				bool fileExists = !hadError && !string.IsNullOrEmpty(cdnRequest.LocalPath)
					&& System.IO.File.Exists(cdnRequest.LocalPath);

				if (!hadError)
				{
					if (fileExists)
					{
						try
						{
							if (m_minimapEventDatabase == null)
							{
								m_minimapEventDatabase = ScriptableObject.CreateInstance<MinimapEventDatabase>();
							}
							m_minimapEventDatabase.LoadFromJsonFile (cdnRequest.LocalPath);

							if(m_minimapEventDatabase != null)
							{
								Debug.Log("MinimapEventManager: database loaded from " + cdnRequest.LocalPath);
								break;
							}

						}
						catch (Exception ex)
						{
							LogIt.Error("MinimapEventManager", ex.Message);
							// Nulling the database keeps the loop retrying and keeps isInitialized
							// false after a partial load.
							m_minimapEventDatabase = null;
						}
					}
				}

				yield return new WaitForSeconds (retryWaitTime);
				retryWaitTime = Mathf.Min (2f * retryWaitTime, 3600f);
			}
		}
		#endregion
	}
}
