/*
 * Reports whether the player has sound effects and music enabled.
 */
namespace FendaDex.InteractionAndInterface
{
    public interface IPlayerAudioConfigProvider
    {
        bool IsSoundFXEnabled { get; }

        bool IsMusicEnabled { get; }
    }
}
