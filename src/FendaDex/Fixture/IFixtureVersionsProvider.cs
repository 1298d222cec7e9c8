/*
 * Exposes the game and TP fixture version numbers.
 */
namespace FendaDex.Fixture
{
    public interface IFixtureVersionsProvider
    {
        int GameFixtureVersion { get; }

        int TPFixtureVersion { get; }
    }
}
