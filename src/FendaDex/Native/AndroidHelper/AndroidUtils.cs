/*
 * Static helpers that reach the running Unity Android activity through JNI. They read its
 * application context, its launch intent and that intent's extras bundle, each returned as a Java
 * object wrapper. Every lookup starts from the static currentActivity field of Unity's player
 * class.
 */
using UnityEngine;

namespace FendaDex.Native.AndroidHelper
{
	internal class AndroidUtils
	{
		internal const string BUNDLE_CLASS = "android.os.Bundle";

		/// <summary>
		/// Goes through the current activity, then asks it for the process-wide application
		/// context.
		/// </summary>
		internal static AndroidJavaObject GetApplicationContext()
		{
			AndroidJavaObject currentActivity = GetCurrentActivity();
			return currentActivity.Call<AndroidJavaObject>("getApplicationContext");
		}

		internal static AndroidJavaObject GetCurrentActivity()
		{
			AndroidJavaClass unityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = unityPlayer.GetStatic<AndroidJavaObject>("currentActivity");

			return currentActivity;
		}

		internal static AndroidJavaObject GetIntentFromActivity(AndroidJavaObject activity)
		{
			AndroidJavaObject currentActivityIntent = activity.Call<AndroidJavaObject>("getIntent");
			return currentActivityIntent;
		}

		internal static AndroidJavaObject GetExtrasFromIntent(AndroidJavaObject currentActivityIntent)
		{
			AndroidJavaObject currentActivityIntentExtras = currentActivityIntent.Call<AndroidJavaObject>("getExtras");
			return currentActivityIntentExtras;
		}
	}
}
