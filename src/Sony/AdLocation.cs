namespace Sony {
	/// <summary>
	/// Where in the game an ad is offered.
	/// </summary>
	public enum AdLocation {
		ANYREWARDED,
		INGAMEBOOSTER,
		OUTOFHEARTS,
		PRELEVELBOOSTER,
		PRERANDOMBOOSTER,
		SECONDCHANCE,
		COLLECTIONCOINS,
		INTERSTITIAL_PRELVL,
		INTERSTITIAL_POSTLVL
	}
}
