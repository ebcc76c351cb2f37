using UnityEngine.SceneManagement;

/// <summary>
/// Scene changes: isLoading is true from LoadLevel until the scene has loaded.
/// </summary>
public static class LoadingScreen
{
	public static bool isLoading { get; private set; }

	public static void LoadLevel(string sceneName)
	{
		if (!isLoading)
		{
			SceneManager.sceneLoaded += OnSceneLoaded;
		}
		isLoading = true;
		LogIt.Garth("LoadingScreen", "Loading " + sceneName);
		SceneManager.LoadScene(sceneName);
	}

	private static void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		isLoading = false;
	}
}
