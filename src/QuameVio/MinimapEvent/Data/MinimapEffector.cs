namespace QuameVio.MinimapEvent
{
	/// <summary>
	/// What happened to a minimap event, for analytics.
	/// </summary>
	public enum MinimapEffector
	{
		STARTED
	}
}
