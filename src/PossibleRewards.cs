/// <summary>
/// The bounds of the rewards a chest can give. Used in the tooltips for chests.
/// </summary>
public struct PossibleRewards
{
	/// <summary>
	/// Every bound is 0 when the chest cannot give that kind of reward.
	/// </summary>
	public int minCoins { get; set; }

	public int maxCoins { get; set; }

	public int minAnyBooster { get; set; }

	public int maxAnyBooster { get; set; }

	public int minUnlimitedHearts { get; set; }

	public int maxUnlimitedHearts { get; set; }

	public bool hasNpc { get; set; }

	/// <summary>
	/// Used only for logging.
	/// </summary>
	public override string ToString()
	{
		return string.Format("[PossibleRewards: minCoins={0}, maxCoins={1}, minAnyBooster={2}, maxAnyBooster={3}, minUnlimitedHearts={4}, maxUnlimitedHearts={5}, hasNpc={6}]",
			minCoins, maxCoins, minAnyBooster, maxAnyBooster, minUnlimitedHearts, maxUnlimitedHearts, hasNpc);
	}
}
