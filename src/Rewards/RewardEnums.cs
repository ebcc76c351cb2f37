using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace QuameVio.ExampleProject
{
	[JsonConverter(typeof(StringEnumConverter))]
	public enum BoosterType
	{
		None,
		CoinsSingle,
		SmurfberrySingle,
		MoreBubbles,
		RainbowBubble,
		SuperFill,
		SuperFillInLevel,
		HorizontalZap,
		VerticalZap,
		ColorClear,
		StarShower,
		UnlimitedHearts,
		ExtraHearts,
		NPCUnlock
	}

	[JsonConverter(typeof(StringEnumConverter))]
	public enum ChestType
	{
		None,
		Wood,
		Silver,
		Gold,
		Jeweled,
		Rainbow,
		Hefty1,
		Hefty2,
		Hefty3
	}

	/// <summary>
	/// What gave out a reward; it decides which effector the granted currency is booked under.
	/// </summary>
	public enum RewardSequenceType
	{
		DAILYWHEEL,
		HEFTYSCHALLENGE,
		SEASONAL,
		PAPAQUEST,
		MINIMAP,
		IAP,
		VIDEO_AD
	}
}
