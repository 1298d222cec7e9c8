/*
 * Kinds of credit the game tracks. TPCreditManager stores balances under each member's name, so
 * renaming a member hides its saved balance.
 */
namespace FendaDex
{
    public enum TPCreditType
    {
        playerLives,
        playerSC,
        playerShells,
        SC,
        preGameBoosterMoreMoves,
        preGameBoosterLineArea,
        preGameBoosterRainbow,
        preGameBoosterDoubleLine,
        preGameBoosterDoubleArea,
        preGameBoosterRainbowArea,
        inGameBoosterPopsicle,
        inGameBoosterPopsicleLine,
        inGameBoosterRainbow
    }
}
