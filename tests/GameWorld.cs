using System;
using System.Collections.Generic;
using System.IO;
using Facebook.Unity;
using QuameVio.Lannodex;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Plays the engine player's part for the tests: a fresh install (new data folder), the preload
/// scene's Preloader, and frames of game time.
/// </summary>
public static class GameWorld
{
	public static readonly List<string> Log = new List<string>();

	/// <summary>
	/// Starts the game from Preloader on a fresh data folder and runs until the Collection screen is built.
	/// </summary>
	public static SmurfsPlayerData Start()
	{
		Reset();
		new GameObject("Preloader").AddComponent<Preloader>();
		Run(1f);
		Assert.Equal("Collection", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
		return SmurfsSaveService.Instance.playerData;
	}

	/// <summary>
	/// An empty world on a fresh data folder, with the stand-ins' settings at their defaults.
	/// </summary>
	public static void Reset()
	{
		EnginePlayer.ClearWorld();
		Log.Clear();
		Debug.LogHandler = (type, message) => Log.Add(type + ": " + message);
		string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		Application.persistentDataPath = folder;
		Application.internetReachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		MoPubAndroid.IsGdprApplicable = false;
		FB.StandInUserId = null;
		FB.LogOut();
		Input.SetTouches();
		Input.SetMouseButtonUp(0, false);
	}

	/// <summary>
	/// Runs frames of game time in steps of a tenth of a second.
	/// </summary>
	public static void Run(float seconds, float step = 0.1f)
	{
		for (float time = 0f; time < seconds - 0.0001f; time += step)
		{
			EnginePlayer.RunFrame(step);
		}
	}

	/// <summary>
	/// Loads the Collection scene again, as the game does after a change that the screen shows.
	/// </summary>
	public static void ReloadCollection()
	{
		LoadingScreen.LoadLevel("Collection");
		Run(0.5f);
	}

	public static T Find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	/// <summary>
	/// The components of type T on the children of the Collection screen's canvas (active or not),
	/// or on the children of its child of that name.
	/// </summary>
	public static List<T> OnScreen<T>(string childName = null) where T : Component
	{
		var found = new List<T>();
		Transform parent = Find<CollectionPanesController>().transform.parent;
		for (int i = 0; childName != null && i < parent.childCount; i++)
		{
			if (parent.GetChild(i).name == childName)
			{
				parent = parent.GetChild(i);
			}
		}
		for (int i = 0; i < parent.childCount; i++)
		{
			T component = parent.GetChild(i).GetComponent<T>();
			if (component != null)
			{
				found.Add(component);
			}
		}
		return found;
	}
}
