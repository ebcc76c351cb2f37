namespace Sony {
	using System;
	using System.Globalization;
	using QuameVio.Lannodex;

	/// <summary>
	/// Commands that reach the game by link. "grantCoins-N" grants N coins.
	/// </summary>
	public static class Deeplinks {
		const string GrantCoinsCommand = "grantCoins-";

		/// <summary>
		/// Returns whether the link was understood and carried out.
		/// </summary>
		public static bool Process(string deeplink) {
			string link = deeplink == null ? string.Empty : deeplink.Trim();
			if(link.StartsWith(GrantCoinsCommand, StringComparison.OrdinalIgnoreCase)) {
				int coins;
				string amount = link.Substring(GrantCoinsCommand.Length);
				if(!int.TryParse(amount, NumberStyles.None, CultureInfo.InvariantCulture, out coins) || coins <= 0) {
					SonyLog.Error(null, "Deeplink '" + deeplink + "' has no coin amount.");
					return false;
				}
				SmurfInventory.AddCoins(coins, CoinEffector.DEEPLINK);
				return true;
			}

			SonyLog.Error(null, "Unknown deeplink '" + deeplink + "'.");
			return false;
		}
	}
}
