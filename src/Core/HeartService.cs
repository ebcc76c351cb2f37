using System;
using QuameVio.Lannodex;
using UnityEngine;

/// <summary>
/// Grants hearts boosters into the player's save; a scene object that services find with
/// FindObjectOfType.
/// </summary>
public class HeartService : MonoBehaviour
{
	/// <summary>
	/// Unlimited hearts run from the later of now and the current end, so grants add up.
	/// </summary>
	public void GrantUnlimitedHeartsBooster(TimeSpan duration)
	{
		SmurfsSaveService saveService = SmurfsSaveService.Instance;
		if (saveService == null)
		{
			LogIt.Error(this, "No save to grant unlimited hearts into");
			return;
		}

		DateTimeOffset now = new DateTimeOffset(ServerTime.GetCurrentServerDateTime());
		DateTimeOffset currentEnd = saveService.playerData.unlimitedHeartsEndTime;
		DateTimeOffset from = currentEnd > now ? currentEnd : now;
		saveService.playerData.unlimitedHeartsEndTime = from + duration;
		saveService.Save();
		Debug.Log("Hearts: unlimited until " + saveService.playerData.unlimitedHeartsEndTime.ToString("u"));
	}

	public void AddExtraHeart(int amount)
	{
		SmurfsSaveService saveService = SmurfsSaveService.Instance;
		if (saveService == null)
		{
			LogIt.Error(this, "No save to add hearts into");
			return;
		}

		saveService.playerData.extraHearts += amount;
		saveService.Save();
		Debug.Log("Hearts: +" + amount + " extra, " + saveService.playerData.extraHearts + " now");
	}
}
