using System;
using System.Collections.Generic;

namespace QuameVio.MinimapEvent
{
	/// <summary>
	/// The events shown to one player group (the MINIMAP_EVENT_GROUP constant names the group).
	/// </summary>
	[Serializable]
	public class MinimapEventCohort
	{
		public string name;
		public List<MinimapEventData> minimapEvents;
	}
}
