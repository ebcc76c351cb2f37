using UnityEngine;

/// <summary>
/// The age the person entered, kept in PlayerPrefs. Under 13 is a minor (COPPA): no ads, no
/// Facebook connect.
/// </summary>
public static class CoppaCompliance
{
	private const string AgeKey = "CoppaAge";
	private const int MinorAgeLimit = 13;

	public static bool AgeSet
	{
		get { return PlayerPrefs.HasKey(AgeKey); }
	}

	/// <summary>
	/// False while no age has been entered.
	/// </summary>
	public static bool IsMinor
	{
		get { return AgeSet && PlayerPrefs.GetInt(AgeKey, 0) < MinorAgeLimit; }
	}

	public static void SetAge(int age)
	{
		PlayerPrefs.SetInt(AgeKey, age);
		PlayerPrefs.Save();
	}
}
