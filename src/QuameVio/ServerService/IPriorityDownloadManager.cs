namespace QuameVio.ServerService
{
	public interface IPriorityDownloadManager
	{
		/// <summary>
		/// The path of a downloaded file; empty when it has not been downloaded.
		/// </summary>
		string GetLocalPath(string file);

		/// <summary>
		/// Where the file sits in the download folder, downloaded or not.
		/// </summary>
		string GenerateLocalPath(string file);
	}
}
