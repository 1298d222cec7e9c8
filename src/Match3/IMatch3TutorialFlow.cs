/*
 * Contract that pairs a tutorial initialisation call with a tutorial check call.
 */
namespace Match3
{
    public interface IMatch3TutorialFlow
    {
        void InitTutorial();

        void CheckForTutorial();
    }
}
