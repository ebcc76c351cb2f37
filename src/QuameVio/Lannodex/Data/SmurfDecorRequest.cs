using System;

namespace QuameVio.Lannodex
{
	public enum SmurfRequestStateEnum
	{
		REQUESTED,
		COMPLETED,
		REWARDED
	}

	/// <summary>
	/// A smurf's open request for a decoration, kept in the save until it is rewarded.
	/// </summary>
	[Serializable]
	public class SmurfDecorRequest
	{
		public string requestedDecorId;
		public string requestorLocationId;
		public bool isFulfilled;
	}
}
