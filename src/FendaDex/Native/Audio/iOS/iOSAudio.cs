/*
 * iOS native audio that returns fixed answers: no earphones, volume 0, no background sound.
 */
namespace FendaDex.Native.Audio.iOS
{
	class IOSAudio:INativeAudio
	{
        public bool IsUsingEarphones ()
		{
            return false;
        }

	    public double GetVolume ()
		{
            return 0;
        }

	    public bool HasBackGroundSoundPlaying ()
		{
            return false;
        }
    }
}
