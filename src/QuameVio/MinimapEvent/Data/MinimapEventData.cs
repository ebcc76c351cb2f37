using System;
using System.Collections.Generic;
using System.Globalization;
using Newtonsoft.Json;

namespace QuameVio.MinimapEvent
{
	/// <summary>
	/// One minimap event as the event database lists it. Times are UTC strings ("2024-06-01T12:00:00Z");
	/// the parsed ones are read from them on each access and are not stored.
	/// </summary>
	[Serializable]
	public class MinimapEventData
	{
		public string ID;
		public string minVersion;
		public string startTime;
		public string endTime;
		public int hoursBeforeComingSoon;
		public int numberOfLevels;
		public int requiredLevel;
		/// <summary>NPC ids the event can reward.</summary>
		public string[] rewardPool;
		/// <summary>Files the event needs, by what they are for.</summary>
		public Dictionary<string, string> filesToDownload;
		public string[] levelsFileList;
		/// <summary>Atlases to load before a scene, by scene name.</summary>
		public Dictionary<string, List<string>> loadFilesBeforeSceneLoad;

		[JsonIgnore]
		public DateTime? parsedStartTime
		{
			get { return ParseUtc(startTime); }
		}

		[JsonIgnore]
		public DateTime? parsedEndTime
		{
			get { return ParseUtc(endTime); }
		}

		/// <summary>
		/// A time without a zone counts as UTC; null when the text is not a time.
		/// </summary>
		static DateTime? ParseUtc(string text)
		{
			DateTime time;
			if (!string.IsNullOrEmpty(text) && DateTime.TryParse(text, CultureInfo.InvariantCulture,
				DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal, out time))
			{
				return time;
			}
			return null;
		}
	}
}
