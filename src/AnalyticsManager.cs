/*
 * Static entry point that forwards named events to the scene's GoogleAnalyticsManager instance and
 * drops them when no instance exists.
 */
using System.Collections.Generic;
using UnityEngine;

public static class AnalyticsManager
{
	public static void LogEvent(string eventName, Dictionary<string, object> eventValues, Dictionary<int, string> dimensions = null, Dictionary<int, float> metrics = null)
	{
		// eventValues must hold "category", "label" and "value" keys; value goes through
		// Convert.ToInt64, so 5.0 is sent as 5.
		if (GoogleAnalyticsManager.Instance != null)
			GoogleAnalyticsManager.Instance.LogEvent(eventValues["category"].ToString(), eventName, eventValues["label"].ToString(), System.Convert.ToInt64(eventValues["value"]), eventValues);
	}

	public static void LogSimpleEvent(string eventName)
	{
	}
}
