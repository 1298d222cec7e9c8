/*
 * Wraps a Java audio object built by a native factory class from the application context, and
 * forwards the earphone, volume and background-sound queries to it. If creation throws, the
 * message is logged and both references stay null. Each query then returns false or 0 without
 * calling Java.
 */
using UnityEngine;
using System;

namespace FendaDex.Native.Audio.Android
{
	class AndroidAudio:INativeAudio
	{
		AndroidJavaClass audioFactoryClass = null;
		AndroidJavaObject audioInstance = null;

		public AndroidAudio()
		{
			try
			{
				audioFactoryClass = new AndroidJavaClass("br.com.fenbetor.unitynative.AudioFactory");
				audioInstance = audioFactoryClass.CallStatic<AndroidJavaObject>("CreateAudio", FendaDex.Native.AndroidHelper.AndroidUtils.GetApplicationContext());
			}
			catch(Exception e)
			{
				FenleLix.LogError(e.Message);
				audioFactoryClass = null;
				audioInstance = null;
			}
		}

		public bool IsUsingEarphones ()
		{
			if(audioInstance == null) return false;
			return audioInstance.Call<bool>("IsUsingEarphones");
		}

		public double GetVolume ()
		{
			if(audioInstance == null) return 0;
			return audioInstance.Call<double>("GetVolume");
		}

		public bool HasBackGroundSoundPlaying ()
		{
			if(audioInstance == null) return false;
			return audioInstance.Call<bool>("HasBackGroundSoundPlaying");
		}
	}
}
