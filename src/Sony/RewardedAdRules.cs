namespace Sony {
	/// <summary>
	/// The remotely configured limits on rewarded ads; timers are in minutes.
	/// </summary>
	public struct RewardedAdRules {
		public bool allowIngameBooster;
		public bool allowOutOfHearts;
		public bool allowPrelevelBooster;
		public bool allowSecondChance;
		public bool allowCollectionCoins;
		public bool useInGameBanners;

		public int minHrsSinceInstallToView;
		public int sharedViewsPerDay;
		public int sharedTimer;
		public int minimumLevel;

		public int collectionTimer;
		public int collectionMaxViews;
		public bool collectionResetsAtMidnight;
	}
}
