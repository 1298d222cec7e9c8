/*
 * Inputs for TPApp.Initialize: a game fixture provider, the game save manager and a provider for
 * the player's audio settings.
 */
using FendaDex.Fixture;
using FendaDex.InteractionAndInterface;
using FendaDex.SaveArchive;

namespace FendaDex
{
    public class TPArguments
    {
        public IFixturesProvider GameFixturesProvider { get; set; }

        public IGameSaveManager GameSaveManager { get; set; }

        public IPlayerAudioConfigProvider PlayerAudioConfigProvider { get; set; }
    }
}
