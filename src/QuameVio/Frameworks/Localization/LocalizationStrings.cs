using System.Collections.Generic;
using UnityEngine;

namespace QuameVio.Frameworks.Localization
{
	/// <summary>
	/// The game's texts by key: the resource "Strings".
	/// </summary>
	public class LocalizationStrings : ScriptableObject
	{
		public Dictionary<string, string> strings = new Dictionary<string, string>();
	}
}
