/*
 * Answers every native audio query with fixed values: no earphones, volume 0, no background sound.
 */
namespace FendaDex.Native.Audio
{
	public class DummyNativeAudio : INativeAudio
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
