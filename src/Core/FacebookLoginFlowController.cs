using System;
using QuameVio.Lannodex;

/// <summary>
/// One Facebook login attempt: logs in through FbService, keeps the user's id in the save on
/// success, then raises FinishEvent.
/// </summary>
public class FacebookLoginFlowController
{
	public event Action<FacebookLoginFlowController> FinishEvent;

	public bool isFacebookLoginSuccessful { get; private set; }

	public void StartFlow()
	{
		isFacebookLoginSuccessful = false;
		if (FbService.instance == null)
		{
			LogIt.Error("FacebookLoginFlow", "No FbService");
			Finish(false);
			return;
		}
		FbService.instance.LogIn(Finish);
	}

	private void Finish(bool loggedIn)
	{
		SmurfsSaveService saveService = SmurfsSaveService.Instance;
		string userId = loggedIn ? FbService.instance.UserId : null;
		isFacebookLoginSuccessful = loggedIn && !string.IsNullOrEmpty(userId) && saveService != null;
		if (isFacebookLoginSuccessful)
		{
			saveService.playerData.facebookId = userId;
			saveService.Save();
		}

		if (FinishEvent != null)
		{
			FinishEvent(this);
		}
	}
}
