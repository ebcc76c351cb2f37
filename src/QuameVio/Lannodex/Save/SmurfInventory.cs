using UnityEngine;

namespace QuameVio.Lannodex
{
	/// <summary>
	/// Where a coin grant comes from.
	/// </summary>
	public enum CoinEffector
	{
		OTHER,
		HEFTYCHALLENGE,
		GIFTSEASONAL,
		DAILYGIFT,
		NORMALPAPAQUESTV2REWARD,
		MINIMAP,
		BUYCOINS,
		VIDEO_AD,
		SMURFREQUESTFILLED,
		DEEPLINK
	}

	/// <summary>
	/// Where a smurfberry grant comes from.
	/// </summary>
	public enum BerryEffector
	{
		OTHER,
		HEFTYCHALLENGE,
		GIFTSEASONAL,
		DAILYGIFT,
		NORMALPAPAQUESTV2REWARD,
		MINIMAP,
		BUYBERRIES,
		VIDEO_AD
	}

	/// <summary>
	/// Adds to the player's balances and saves.
	/// </summary>
	public static class SmurfInventory
	{
		/// <summary>
		/// source, animate and fromPosition describe the coins flying to the counter; they are
		/// logged with the grant.
		/// </summary>
		public static void AddCoins(int amount, CoinEffector effector, object source = null, bool animate = false, Vector3 fromPosition = default(Vector3))
		{
			SmurfsSaveService saveService = SmurfsSaveService.Instance;
			if (saveService == null)
			{
				LogIt.Error("SmurfInventory", "No save to add " + amount + " coins (" + effector + ") into");
				return;
			}

			saveService.playerData.coins += amount;
			saveService.Save();
			Debug.Log("SmurfInventory: +" + amount + " coins (" + effector + "), " + saveService.playerData.coins + " now"
				+ (source != null ? ", from " + source : "")
				+ (animate ? ", flying from " + fromPosition : ""));
		}

		public static void AddBerries(int amount, BerryEffector effector)
		{
			SmurfsSaveService saveService = SmurfsSaveService.Instance;
			if (saveService == null)
			{
				LogIt.Error("SmurfInventory", "No save to add " + amount + " smurfberries (" + effector + ") into");
				return;
			}

			saveService.playerData.smurfberries += amount;
			saveService.Save();
			Debug.Log("SmurfInventory: +" + amount + " smurfberries (" + effector + "), " + saveService.playerData.smurfberries + " now");
		}
	}
}
