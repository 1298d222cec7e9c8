/*
 * Four map tutorial step values: DEFAULT, PRE, AFTER and FINISHED.
 */
namespace Valroren.CityBuilding.ScreenFlow
{
    public enum MapTutorialSteps
    {
        DEFAULT,
        PRE,
        AFTER,
        FINISHED
    }
}
