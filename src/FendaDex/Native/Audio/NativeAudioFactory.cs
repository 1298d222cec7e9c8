using FendaDex;
using FendaDex.Native.Audio.Android;
using UnityEngine;

namespace FendaDex.Native.Audio
{
	public class NativeAudioFactory
	{
		public static INativeAudio CreateNativeAudio()
		{
			if(Application.isEditor) return new DummyNativeAudio();
			#if UNITY_IOS
				return new FendaDex.Native.Audio.iOS.IOSAudio();
			#elif UNITY_ANDROID
				return new AndroidAudio();
			#else
				return new DummyNativeAudio();
			#endif
		}
	}
}
