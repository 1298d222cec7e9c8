/*
 * Queries device audio: earphone use, volume and other background sound playing.
 */
namespace FendaDex.Native.Audio
{
    public interface INativeAudio
    {
        bool IsUsingEarphones();

        double GetVolume();

        bool HasBackGroundSoundPlaying();
    }
}
