using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.ExampleProject
{
	/// <summary>
	/// The chest reward rows of every cohort, loaded from a downloaded JSON file:
	/// {"rewards":[{"cohort":"A","pool":0,"weight":10,"requiredLevel":1,"boosters":[...]}]}.
	/// </summary>
	public class RewardDatabase : ScriptableObject
	{
		public List<RewardData> rewards = new List<RewardData>();

		private class RewardFile
		{
			public List<RewardData> rewards;
		}

		/// <summary>
		/// Replaces the rows with the file's. A missing or unreadable file leaves them as they were
		/// and returns false.
		/// </summary>
		public bool LoadFromJsonFile(string path)
		{
			if (string.IsNullOrEmpty(path) || !File.Exists(path))
			{
				Debug.LogWarning("RewardDatabase: no file at " + path);
				return false;
			}

			RewardFile file;
			try
			{
				file = JsonConvert.DeserializeObject<RewardFile>(File.ReadAllText(path));
			}
			catch (Exception e) when (e is JsonException || e is IOException || e is UnauthorizedAccessException)
			{
				Debug.LogWarning("RewardDatabase: cannot read " + path + ": " + e.Message);
				return false;
			}

			if (file == null || file.rewards == null)
			{
				Debug.LogWarning("RewardDatabase: no rewards in " + path);
				return false;
			}

			file.rewards.RemoveAll(row => row == null);
			rewards = file.rewards;
			Debug.Log("RewardDatabase: " + rewards.Count + " rewards read from " + path);
			return true;
		}

		public List<RewardData> GetRewards(string cohort)
		{
			return rewards.FindAll(row => row.cohort == cohort);
		}
	}
}
