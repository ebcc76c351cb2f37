// Stand-in for the Facebook SDK (Facebook.Unity): not the SDK; no network. Logging in signs in as the user a setting names (and fails when none is set); a profile picture is a blank texture. A login is answered on a later frame, as the SDK's login dialog answers; other callbacks at once.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void FacebookDelegate<T>(T result);

	public enum HttpMethod
	{
		GET
	}

	public class AccessToken
	{
		/// <summary>The token of the signed-in user, or null.</summary>
		public static AccessToken CurrentAccessToken { get; internal set; }

		public string UserId { get; private set; }

		internal AccessToken(string userId)
		{
			UserId = userId;
		}
	}

	public interface ILoginResult
	{
		string Error { get; }
		bool Cancelled { get; }
		AccessToken AccessToken { get; }
	}

	public interface IGraphResult
	{
		string Error { get; }
		Texture2D Texture { get; }
	}

	class LoginResult : ILoginResult
	{
		public string Error { get; set; }
		public bool Cancelled { get; set; }
		public AccessToken AccessToken { get; set; }
	}

	class GraphResult : IGraphResult
	{
		public string Error { get; set; }
		public Texture2D Texture { get; set; }
	}

	/// <summary>The login dialog: answers on the next frame; clearing the world drops the answer.</summary>
	class LoginDialog : MonoBehaviour
	{
		internal static void AnswerLater(Action answer)
		{
			var go = new GameObject("Facebook login dialog");
			DontDestroyOnLoad(go);
			go.AddComponent<LoginDialog>().StartCoroutine(Answer(go, answer));
		}

		static IEnumerator Answer(GameObject go, Action answer)
		{
			yield return null;
			Destroy(go);
			answer();
		}
	}

	public static class FB
	{
		/// <summary>Setting: the user id a login signs in as (env FB_USER); null makes logins fail.</summary>
		public static string StandInUserId { get; set; } = Environment.GetEnvironmentVariable("FB_USER");

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return AccessToken.CurrentAccessToken != null; }
		}

		public static void Init(InitDelegate onInitComplete = null)
		{
			IsInitialized = true;
			Debug.Log("Facebook stand-in: initialized");
			if (onInitComplete != null)
			{
				onInitComplete();
			}
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			var result = new LoginResult();
			if (!IsInitialized)
			{
				result.Error = "FB.Init has not been called";
			}
			else if (string.IsNullOrEmpty(StandInUserId))
			{
				result.Error = "no user to log in as (FB.StandInUserId is not set)";
			}
			else
			{
				AccessToken.CurrentAccessToken = new AccessToken(StandInUserId);
				result.AccessToken = AccessToken.CurrentAccessToken;
			}
			string asked = permissions == null ? "" : string.Join(", ", permissions);
			Debug.Log("Facebook stand-in: login (" + asked + ") " + (result.Error == null ? "as " + StandInUserId : "failed: " + result.Error));
			if (callback != null)
			{
				LoginDialog.AnswerLater(() => callback(result));
			}
		}

		public static void LogOut()
		{
			AccessToken.CurrentAccessToken = null;
			Debug.Log("Facebook stand-in: logged out");
		}

		/// <summary>
		/// Answers "/{id}/picture" with a blank 50 by 50 texture (the size of the SDK's default
		/// picture); any other query gets an error.
		/// </summary>
		public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
		{
			var result = new GraphResult();
			string[] parts = (query ?? "").Trim('/').Split('/');
			if (!IsInitialized)
			{
				result.Error = "FB.Init has not been called";
			}
			else if (parts.Length == 2 && parts[0].Length > 0 && parts[1] == "picture")
			{
				result.Texture = new Texture2D(50, 50);
			}
			else
			{
				result.Error = "the stand-in answers only GET /{id}/picture, not " + query;
			}
			Debug.Log("Facebook stand-in: " + method + " " + query + (result.Error == null ? "" : " failed: " + result.Error));
			if (callback != null)
			{
				callback(result);
			}
		}
	}
}
