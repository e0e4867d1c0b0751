// Stand-in for the Umeng analytics SDK (Umeng.Analytics): nothing is sent, every call is only logged.
using UnityEngine;

namespace Umeng
{
	public static class Analytics
	{
		public static void StartWithAppKeyAndChannelId(string appKey, string channelId)
		{
			Debug.Log("Umeng.Analytics.StartWithAppKeyAndChannelId " + appKey + " " + channelId);
		}

		public static void SetLogEnabled(bool value)
		{
			Debug.Log("Umeng.Analytics.SetLogEnabled " + value);
		}

		public static void Event(string eventId)
		{
			Debug.Log("Umeng.Analytics.Event " + eventId);
		}

		public static void Event(string eventId, string label)
		{
			Debug.Log("Umeng.Analytics.Event " + eventId + " " + label);
		}

		public static void onKillProcess()
		{
			Debug.Log("Umeng.Analytics.onKillProcess");
		}
	}
}
