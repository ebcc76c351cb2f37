namespace Sony {
	using UnityEngine;

	/// <summary>
	/// Log lines of the publisher's services, named after the object that writes them.
	/// </summary>
	public static class SonyLog {
		public static void Log(object context, string message) {
			Debug.Log(Format(context, message));
		}

		public static void Error(object context, string message) {
			Debug.LogError(Format(context, message));
		}

		static string Format(object context, string message) {
			string name = ReferenceEquals(context, null) ? "Sony" : context.GetType().Name;
			return "[" + name + "] " + message;
		}
	}
}
