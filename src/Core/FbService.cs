using System;
using Facebook.Unity;
using UnityEngine;

/// <summary>
/// The game's side of the Facebook SDK: init on Awake, login with the read permissions the game
/// needs, logout and profile pictures.
/// </summary>
public class FbService : MonoBehaviour
{
	private static readonly string[] ReadPermissions = { "public_profile", "user_friends" };

	public static FbService instance;

	public bool IsInitialized
	{
		get { return FB.IsInitialized; }
	}

	public bool IsLoggedIn
	{
		get { return FB.IsLoggedIn; }
	}

	/// <summary>
	/// The signed-in user's id, or null.
	/// </summary>
	public string UserId
	{
		get { return AccessToken.CurrentAccessToken != null ? AccessToken.CurrentAccessToken.UserId : null; }
	}

	void Awake()
	{
		instance = this;
		if (!FB.IsInitialized)
		{
			FB.Init(OnInitComplete);
		}
	}

	void OnDestroy()
	{
		if (instance == this)
		{
			instance = null;
		}
	}

	private void OnInitComplete()
	{
		LogIt.Garth(this, "Facebook initialized, logged in: " + FB.IsLoggedIn);
	}

	/// <summary>
	/// Reports whether a user is signed in once the login ends.
	/// </summary>
	public void LogIn(Action<bool> onDone)
	{
		if (!FB.IsInitialized)
		{
			LogIt.Error(this, "LogIn before Facebook is initialized");
			if (onDone != null)
			{
				onDone(false);
			}
			return;
		}

		FB.LogInWithReadPermissions(ReadPermissions, result =>
		{
			bool success = string.IsNullOrEmpty(result.Error) && !result.Cancelled && result.AccessToken != null;
			if (!success)
			{
				LogIt.Warn(this, "Facebook login failed: " + (result.Cancelled ? "cancelled" : result.Error));
			}
			if (onDone != null)
			{
				onDone(success);
			}
		});
	}

	public void LogOut()
	{
		FB.LogOut();
	}

	/// <summary>
	/// Hands back the id with its picture, or with null when the picture could not be had.
	/// </summary>
	public void GetProfilePicture(string facebookId, Action<string, Texture2D> callback)
	{
		if (string.IsNullOrEmpty(facebookId))
		{
			LogIt.Error(this, "GetProfilePicture without an id");
			if (callback != null)
			{
				callback(facebookId, null);
			}
			return;
		}

		FB.API("/" + facebookId + "/picture", HttpMethod.GET, result =>
		{
			Texture2D picture = null;
			if (string.IsNullOrEmpty(result.Error))
			{
				picture = result.Texture;
			}
			else
			{
				LogIt.Warn(this, "No profile picture for " + facebookId + ": " + result.Error);
			}
			if (callback != null)
			{
				callback(facebookId, picture);
			}
		});
	}
}
