/*
 * Game moments that each pick a character mood animation.
 */
namespace Match3
{
    public enum Match3CharacterMoodAnimationTypes
    {
        OutOfMoves,
        GameOver,
        GoalsCompleted,
        PostBonus,
        SuggestionBooster
    }
}
