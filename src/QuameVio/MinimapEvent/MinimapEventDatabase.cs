/*
 * Holds minimap event definitions grouped by cohort and answers lookups by cohort and event ID.
 * The serialized cohorts list is turned lazily into a two-level table that keeps only events whose
 * minimum version the running app meets. Loading new JSON replaces the list and drops the table,
 * so the next lookup rebuilds it. Saving and loading use the same serializer plus Encryption, so a
 * saved file reads back through LoadFromJsonFile.
 */
using System;
using System.Collections.Generic;
using FullInspector;
using UnityEngine;

namespace QuameVio.MinimapEvent
{
	public class MinimapEventDatabase : BaseScriptableObject
	{
		public List<MinimapEventCohort> cohorts = new List<MinimapEventCohort>();

		Dictionary<string, Dictionary<string, MinimapEventData>> m_cohortedTable;
		static bool _stopLogSpam;

		/// <summary>
		/// Built on first access and then cached. Cohorts with an empty name or a null event list
		/// are skipped. Two cohorts with the same name merge into one inner table, and when an ID
		/// repeats within a cohort the first entry that passes the version check wins.
		/// </summary>
		private Dictionary<string, Dictionary<string, MinimapEventData>> cohortedTable
		{
			get
			{
				if (m_cohortedTable == null)
				{
					m_cohortedTable = new Dictionary<string, Dictionary<string, MinimapEventData>> ();
					foreach (var cohort in cohorts)
					{
						if (String.IsNullOrEmpty(cohort.name))
						{
							continue;
						}
						if (cohort.minimapEvents == null)
						{
							continue;
						}
						if (!m_cohortedTable.ContainsKey (cohort.name))
						{
							m_cohortedTable.Add (cohort.name, new Dictionary<string, MinimapEventData> ());
						}
						foreach (var data in cohort.minimapEvents)
						{
							if (!MeetsVersionRequirement(data))
							{
								continue;
							}
							if (m_cohortedTable[cohort.name].ContainsKey(data.ID))
							{
								continue;
							}
							m_cohortedTable[cohort.name].Add (data.ID, data);
						}
					}
				}
				return m_cohortedTable;
			}
		}

		public MinimapEventData GetMinimapEventData(string id, string cohort)
		{
			if (String.IsNullOrEmpty(cohort))
			{
				return null;
			}

			if (String.IsNullOrEmpty(id))
			{
				return null;
			}

			if (!cohortedTable.ContainsKey(cohort))
			{
				return null;
			}

			if(!cohortedTable[cohort].ContainsKey(id))
			{
				return null;
			}

			return cohortedTable[cohort][id];
		}

		/// <summary>
		/// This is a lazy iterator: no check runs until enumeration starts. Events come in the
		/// inner table's enumeration order, which is the order callers scan them in.
		/// </summary>
		public IEnumerable<MinimapEventData> GetMinimapEventData(string cohort)
		{
			if(string.IsNullOrEmpty(cohort))
			{
				yield break;
			}

			if (!cohortedTable.ContainsKey(cohort))
			{
				yield break;
			}

			foreach(var kvp in cohortedTable[cohort])
			{
				yield return kvp.Value;
			}
		}

		/// <summary>
		/// Uses System.Version ordering, where a missing component ranks lowest: app "1.5.0" meets
		/// "1.5", but app "1.4.9" fails "1.5". An empty or unparseable app version becomes 0.0.0,
		/// so any event with a higher minimum is dropped.
		/// </summary>
		static bool MeetsVersionRequirement(MinimapEventData minimapEventData)
		{
			var appVersionString = Application.version.Trim();

			if(String.IsNullOrEmpty(appVersionString))
			{
				LogIt.Error("MinimapDatabase","Unexpected appVersionString "+appVersionString);
				appVersionString = "0.0.0";
			}

			Version appVersion;
			try{
				appVersion = new Version(appVersionString);
			}catch(Exception ex)
			{
				LogIt.Error("MinimapDatabase","Unable to parse appVersionString "+appVersionString+". Received "+ex+": "+ex.Message);
				appVersion = new Version(0,0,0);
			}

			var minimapMinVersionString = minimapEventData.minVersion;
			if(String.IsNullOrEmpty(minimapMinVersionString))
			{
				return true;
			}

			Version minimapMinVersion;
			try
			{
				minimapMinVersion = new Version(minimapMinVersionString);
			}catch(Exception ex)
			{
				LogIt.Error("MinimapDatabase","Unable to parse minimapMinVersionString. Received "+ex+": "+ex.Message);
				return false;
			}

			return appVersion >= minimapMinVersion;
		}

		public void SaveToJson(string filename)
		{
			var minimapEventDataJson = SerializationHelpers.SerializeToContent<List<MinimapEventCohort>, JsonNetSerializer>(cohorts);
			minimapEventDataJson = Encryption.Encrypt(minimapEventDataJson);
			// The extension is appended here, so pass a name without ".json"; LoadFromJsonFile
			// instead expects the full path.
			System.IO.File.WriteAllText(filename + ".json", minimapEventDataJson);
		}

		public void LoadFromJsonFile(string pathToJsonFileWithExtension)
		{
			string text = System.IO.File.ReadAllText(pathToJsonFileWithExtension);
			LoadFromJsonString(text);
		}

		public void LoadFromJsonString(string json)
		{
			json = Encryption.Decrypt (json);
			cohorts = SerializationHelpers.DeserializeFromContent<List<MinimapEventCohort>, FullInspector.JsonNetSerializer>(json);
			m_cohortedTable = null;
		}

		#region Spreadsheet Stuff

		public void RetrieveDataFromGoogleSheet()
		{
		}

		#endregion
	}
}
