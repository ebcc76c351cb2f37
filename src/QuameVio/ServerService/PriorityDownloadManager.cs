/*
 * Maps file names to paths under the Downloads folder in Unity's persistent data path, through one
 * shared instance made on first use.
 */
using System.IO;
using UnityEngine;

namespace QuameVio.ServerService
{
	/// <summary>
	/// The download folder (Downloads in the data folder) that CdnRequest fills.
	/// </summary>
	public class PriorityDownloadManager : IPriorityDownloadManager
	{
		private static PriorityDownloadManager s_instance;

		public static PriorityDownloadManager Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new PriorityDownloadManager();
				}
				return s_instance;
			}
		}

		public string GenerateLocalPath(string file)
		{
			if (string.IsNullOrEmpty(file))
			{
				return string.Empty;
			}
			return Path.Combine(Application.persistentDataPath, "Downloads", file);
		}

		public string GetLocalPath(string file)
		{
			string path = GenerateLocalPath(file);
			// An empty or missing name gives an empty path, which counts as not downloaded without
			// touching the file system.
			return path.Length > 0 && File.Exists(path) ? path : string.Empty;
		}
	}
}
