/*
 * Event object that carries a pre-game booster type and the button it belongs to.
 */
namespace Match3
{
    using FendaDex.Events;

    public class EnterPreGameTutorial : TPEvent
    {
        public BoosterInfo.PreGameBoosters BoosterType;
        public PreGameBoosterButton BoosterButton;
    }
}
