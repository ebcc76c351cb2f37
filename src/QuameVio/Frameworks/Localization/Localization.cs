using System.Globalization;
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	/// <summary>
	/// Texts for keys from the "Strings" resource; a key with no text reads as itself.
	/// </summary>
	public static class Localization
	{
		private const string ResourceName = "Strings";

		private static LocalizationStrings s_strings;
		private static bool s_loggedMissingResource;

		public static string GetText(string key)
		{
			if (string.IsNullOrEmpty(key))
			{
				return string.Empty;
			}

			LocalizationStrings strings = Strings;
			string text;
			if (strings != null && strings.strings != null && strings.strings.TryGetValue(key, out text) && text != null)
			{
				return text;
			}
			return key;
		}

		/// <summary>
		/// A whole number with thousands separators: 12345 reads "12,345".
		/// </summary>
		public static string ConvertInt(int value)
		{
			return value.ToString("N0", CultureInfo.InvariantCulture);
		}

		private static LocalizationStrings Strings
		{
			get
			{
				// Loaded again once the engine has dropped the old resource.
				if (s_strings == null)
				{
					s_strings = Resources.Load<LocalizationStrings>(ResourceName);
					if (s_strings == null && !s_loggedMissingResource)
					{
						s_loggedMissingResource = true;
						LogIt.Error("Localization", "No '" + ResourceName + "' resource; keys are shown as they are");
					}
				}
				return s_strings;
			}
		}
	}
}
