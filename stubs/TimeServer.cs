// Stand-in for the game's time server: not the server; it answers this machine's UTC clock.
using System;

public static class TimeServer
{
	/// <summary>Asks for the current UTC time; the answer comes at once.</summary>
	public static void RequestUtcNow(Action<DateTime> onAnswer)
	{
		if (onAnswer == null)
		{
			throw new ArgumentNullException("onAnswer");
		}
		onAnswer(DateTime.UtcNow);
	}
}
