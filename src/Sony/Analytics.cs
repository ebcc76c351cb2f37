/*
 * Sends game events to Swrve as named events whose fields are all strings. Each public method
 * builds a string payload and hands it to Send, which forwards it only when the Swrve component
 * and its SDK both exist, and otherwise logs the event and drops it. Custom_Event turns arbitrary
 * values into text through ToText first.
 */
namespace Sony {
	using System;
	using System.Collections.Generic;
	using System.Globalization;
	using QuameVio.Lannodex;
	using QuameVio.MinimapEvent;

	/// <summary>
	/// Game analytics: each event goes to Swrve with its fields as text. Events made before Swrve
	/// has started are logged and dropped.
	/// </summary>
	public static class Analytics {
		public static void Custom_Event(string eventName, Dictionary<string, object> fields) {
			var payload = new Dictionary<string, string>();
			if(fields != null) {
				foreach(var pair in fields) {
					// A null value becomes an empty string, so its key is still sent.
					payload[pair.Key] = ToText(pair.Value);
				}
			}
			Send(eventName, payload);
		}

		public static void Basic_Event(string eventName) {
			Send(eventName, new Dictionary<string, string>());
		}

		public static void SmurfRequest_Event(SmurfRequestStateEnum state, string smurfId, string decorId) {
			var payload = new Dictionary<string, string>();
			payload.Add("state", state.ToString());
			// Null ids are sent as empty strings, so all three keys are always present.
			payload.Add("smurfId", smurfId ?? string.Empty);
			payload.Add("decorId", decorId ?? string.Empty);
			Send("smurf_request", payload);
		}

		/// <summary>
		/// Carries the player's active minimap event, when there is one.
		/// </summary>
		public static void Minimap_Event(MinimapEffector effector) {
			var payload = new Dictionary<string, string>();
			payload.Add("effector", effector.ToString());
			SmurfsSaveService saveService = SmurfsSaveService.Instance;
			// Without a save service or an active event id, the payload carries only the effector
			// and no eventId key.
			if(saveService != null && !string.IsNullOrEmpty(saveService.playerData.activeMinimapEventId)) {
				payload.Add("eventId", saveService.playerData.activeMinimapEventId);
			}
			Send("minimap", payload);
		}

		static void Send(string eventName, Dictionary<string, string> payload) {
			if(SwrveComponent.Instance == null || SwrveComponent.Instance.SDK == null) {
				SonyLog.Log(null, "Analytics event '" + eventName + "' dropped: Swrve not started.");
				return;
			}
			SwrveComponent.Instance.SDK.NamedEvent(eventName, payload);
		}

		static string ToText(object value) {
			if(value == null) {
				return string.Empty;
			}
			IFormattable formattable = value as IFormattable;
			// Formattable values use the invariant culture, so 1.5f is sent as "1.5" even on a
			// device whose culture writes "1,5".
			return formattable != null ? formattable.ToString(null, CultureInfo.InvariantCulture) : value.ToString();
		}
	}
}
