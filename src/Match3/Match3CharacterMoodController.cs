/*
 * Maps mood values to named animations on a Spine SkeletonGraphic and plays the chosen one looping
 * on track 0. GoalsCompleted and PostBonus share the same animation name. Mood values with no case
 * in the switch leave the current animation unchanged.
 */
namespace Match3
{
    using UnityEngine;
    using DG.Tweening;
    using Spine.Unity;

    public class Match3CharacterMoodController : MonoBehaviour
    {
        /// <summary>
        /// These names must match animation names in the skeleton data.
        /// </summary>
        private const string OUT_OF_MOVES_CONCIERGE_ANIMATION_NAME = "nomoremoves_animation";
        private const string GAME_OVER_CONCIERGE_ANIMATION_NAME = "sad_animation";
        private const string GOALS_COMPLETED_CONCIERGE_ANIMATION_NAME = "happy_animation";
        private const string POST_BONUS_CONCIERGE_ANIMATION_NAME = "happy_animation";
        private const string SUGGESTION_BOOSTER_CONCIERGE_ANIMATION_NAME = "thinking";

        public SkeletonGraphic SkeletonGraphic;

        public void SetSkeletonAnimation(Match3CharacterMoodAnimationTypes toAnimationType)
        {
            switch (toAnimationType)
            { 
            case Match3CharacterMoodAnimationTypes.OutOfMoves:
            	SetSkeletonGraphicAnimation(OUT_OF_MOVES_CONCIERGE_ANIMATION_NAME);
            break;
            case Match3CharacterMoodAnimationTypes.GameOver:
            	SetSkeletonGraphicAnimation(GAME_OVER_CONCIERGE_ANIMATION_NAME);
            break;
            case Match3CharacterMoodAnimationTypes.GoalsCompleted:
            	SetSkeletonGraphicAnimation(GOALS_COMPLETED_CONCIERGE_ANIMATION_NAME);
            break;
            case Match3CharacterMoodAnimationTypes.PostBonus:
                SetSkeletonGraphicAnimation(POST_BONUS_CONCIERGE_ANIMATION_NAME);
            break;
            case Match3CharacterMoodAnimationTypes.SuggestionBooster:
                SetSkeletonGraphicAnimation(SUGGESTION_BOOSTER_CONCIERGE_ANIMATION_NAME);
            break;
            }
        }

        private void SetSkeletonGraphicAnimation(string animationName)
        {
            // startingAnimation is set as well, so the same animation is used if the graphic
            // initialises its skeleton again.
            SkeletonGraphic.startingAnimation = animationName;
            // Setting track 0 with loop on replaces what is on that track and repeats until
            // another mood is set.
            SkeletonGraphic.AnimationState.SetAnimation(0, animationName, true);
        }
    }
}
