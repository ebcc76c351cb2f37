using System;
using System.IO;
using UnityEngine;

namespace QuameVio.ServerService
{
	/// <summary>
	/// Downloads one file from the CDN into the download folder as soon as it is made; yield it to
	/// wait for the result. On failure Error says why and LocalPath is the copy downloaded before,
	/// if any.
	/// </summary>
	public class CdnRequest : CustomYieldInstruction
	{
		/// <summary>
		/// Setting: the CDN, a folder path or a file: URL (env GAME_CDN; default the Cdn folder
		/// beside the program).
		/// </summary>
		public static string CdnAddress { get; set; } =
			Environment.GetEnvironmentVariable("GAME_CDN") ?? Path.Combine(AppContext.BaseDirectory, "Cdn");

		public string Error { get; private set; }
		public string LocalPath { get; private set; }

		/// <summary>
		/// The copy is made in the constructor, so there is nothing left to wait for.
		/// </summary>
		public override bool keepWaiting
		{
			get { return false; }
		}

		public CdnRequest(string file, Priority priority)
		{
			Error = Download(file);
			LocalPath = PriorityDownloadManager.Instance.GetLocalPath(file);
			if (Error != null)
			{
				LogIt.Warn("CdnRequest", "Download of '" + file + "' failed: " + Error);
			}
		}

		/// <summary>
		/// Copies the file; returns the error, or null.
		/// </summary>
		private static string Download(string file)
		{
			if (string.IsNullOrEmpty(file))
			{
				return "No file name";
			}
			if (Application.internetReachability == NetworkReachability.NotReachable)
			{
				return "No internet connection";
			}

			string folder;
			string address = CdnAddress ?? string.Empty;
			if (address.StartsWith("file:", StringComparison.OrdinalIgnoreCase))
			{
				Uri uri;
				if (!Uri.TryCreate(address, UriKind.Absolute, out uri))
				{
					return "Bad CDN address " + address;
				}
				folder = uri.LocalPath;
			}
			else if (address.Contains("://"))
			{
				return "Unsupported CDN address " + address;
			}
			else
			{
				folder = address;
			}

			string source = Path.Combine(folder, file);
			if (!File.Exists(source))
			{
				return "Not on the CDN: " + source;
			}

			try
			{
				string destination = PriorityDownloadManager.Instance.GenerateLocalPath(file);
				Directory.CreateDirectory(Path.GetDirectoryName(destination));
				File.Copy(source, destination, true);
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				return e.Message;
			}
			return null;
		}
	}
}
