namespace Sony {
	/// <summary>
	/// The remotely configured limits on interstitial ads. location is the placement number that
	/// may play (0 before a level, else after); iapGracePeriod is in days.
	/// </summary>
	public struct InterstitialRules {
		public bool enabled;
		public int minimumLevel;
		public int minimumAgeInDays;
		public int maxViewsPerDay;
		public int playsPerView;
		public int location;
		public int iapGracePeriod;
		public float iapPriceRequirement;
	}
}
