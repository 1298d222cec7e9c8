/*
 * Playback state of audio: stopped, playing or paused.
 */
namespace FendaDex
{
    public enum AudioState
    {
        Stopped,
        Playing,
        Paused
    }
}
