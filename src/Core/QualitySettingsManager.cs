using UnityEngine;

/// <summary>
/// Device class checks for features that need memory.
/// </summary>
public static class QualitySettingsManager
{
	private const int LowEndMemoryMB = 512;

	public static bool IsLowEndDevice
	{
		get { return SystemInfo.systemMemorySize < LowEndMemoryMB; }
	}
}
