using UnityEngine;

/// <summary>
/// The game's log: each line names its context, an object (by its type) or a plain string.
/// </summary>
public static class LogIt
{
	public static void Error(object context, string message)
	{
		Debug.LogError(Format(context, message));
	}

	public static void Warn(object context, string message)
	{
		Debug.LogWarning(Format(context, message));
	}

	/// <summary>
	/// A developer's trace channel, logged as plain information.
	/// </summary>
	public static void Garth(object context, string message)
	{
		Debug.Log(Format(context, message));
	}

	private static string Format(object context, string message)
	{
		string name = context as string;
		if (name == null)
		{
			name = ReferenceEquals(context, null) ? "?" : context.GetType().Name;
		}
		return "[" + name + "] " + message;
	}
}
