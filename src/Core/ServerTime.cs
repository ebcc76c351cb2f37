using System;

/// <summary>
/// The time server's clock, kept as an offset to this device's clock once fetched; before that the
/// device's UTC clock is used.
/// </summary>
public static class ServerTime
{
	private static TimeSpan s_offset = TimeSpan.Zero;

	public static bool isServerTimeFetched { get; private set; }

	public static void Fetch()
	{
		TimeServer.RequestUtcNow(OnServerTime);
	}

	private static void OnServerTime(DateTime serverUtc)
	{
		if (serverUtc.Kind == DateTimeKind.Local)
		{
			serverUtc = serverUtc.ToUniversalTime();
		}
		s_offset = serverUtc - DateTime.UtcNow;
		isServerTimeFetched = true;
		LogIt.Garth("ServerTime", "Server time fetched");
	}

	/// <summary>
	/// Now on the server's clock, in UTC.
	/// </summary>
	public static DateTime GetCurrentServerDateTime()
	{
		return DateTime.SpecifyKind(DateTime.UtcNow + s_offset, DateTimeKind.Utc);
	}
}
