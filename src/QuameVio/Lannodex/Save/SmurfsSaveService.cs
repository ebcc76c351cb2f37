using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Keeps the player's data as JSON in the data folder. The cloud save server is not part of
	/// this build: cloudSyncSuccessful turns true once the data is loaded and after each Save(true).
	/// </summary>
	public class SmurfsSaveService
	{
		private const string FileName = "player.json";

		private static readonly JsonSerializerSettings s_jsonSettings = new JsonSerializerSettings
		{
			Formatting = Formatting.Indented,
			ObjectCreationHandling = ObjectCreationHandling.Replace
		};

		public static SmurfsSaveService Instance { get; private set; }

		public static bool cloudSyncSuccessful;

		public SmurfsPlayerData playerData;

		public static string SavePath
		{
			get { return Path.Combine(Application.persistentDataPath, FileName); }
		}

		/// <summary>
		/// Makes the instance from the saved file, or with a new player's data when there is none
		/// or it cannot be read.
		/// </summary>
		public static SmurfsSaveService Load()
		{
			var service = new SmurfsSaveService();
			string path = SavePath;
			if (File.Exists(path))
			{
				try
				{
					service.playerData = JsonConvert.DeserializeObject<SmurfsPlayerData>(File.ReadAllText(path), s_jsonSettings);
				}
				catch (Exception e) when (e is JsonException || e is IOException)
				{
					LogIt.Error("SmurfsSaveService", "Cannot read " + path + ", starting a new player: " + e.Message);
				}
			}

			if (service.playerData == null)
			{
				service.playerData = SmurfsPlayerData.CreateNewPlayer();
				Debug.Log("SmurfsSaveService: new player");
			}
			else
			{
				Debug.Log("SmurfsSaveService: loaded " + path);
			}

			Instance = service;
			cloudSyncSuccessful = true;
			return service;
		}

		/// <summary>
		/// Writes the data; sync also stands for the cloud save.
		/// </summary>
		public void Save(bool sync = false)
		{
			string path = SavePath;
			string temp = path + ".tmp";
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(temp, JsonConvert.SerializeObject(playerData, s_jsonSettings));
			File.Move(temp, path, true);

			if (sync)
			{
				cloudSyncSuccessful = true;
			}
		}
	}
}
