namespace Sony {
	/// <summary>
	/// What happened to an ad, for analytics.
	/// </summary>
	public enum AdEventType {
		STARTED,
		REWARDED,
		SKIPPED
	}
}
