/*
 * Replaces a straight in/out move with a curved one. The object travels a three-point Catmull-Rom
 * path whose middle point is pushed sideways from the line between animationStart and
 * animationEnd. The animation is built only once, and PrepareAnimation snaps the object to the
 * path's starting end for the chosen direction.
 */
using UnityEngine;
using DG.Tweening;
using FendaDex;

namespace CityBuilding
{
    public class AnimatedPathShell : SimpleInOutAnimation
    {
        public float curveFactor = 0.25f;

        public override void BuildAnimations()
        {
            if (_animationReady)
            {
                return;
            }

            // The curved path inserted below takes the place of a TRANSLATE animation.
            if (selectedAnimation == AnimationType.TRANSLATE)
            {
                selectedAnimation = AnimationType.NONE;
            }

            _animationSequence.Insert(0, GetPathTransition(animationStart, animationEnd));

            base.BuildAnimations();
        }

        protected override void PrepareAnimation(bool reverse = false)
        {
            base.PrepareAnimation(reverse);

            transform.position = reverse ? animationEnd : animationStart;
        }

        /// <summary>
        /// The bend is perpendicular to the travel direction and proportional to its length.
        /// Example: from (0,0) to (4,0) the midpoint is (2,0) and the normal is (0,4); with
        /// curveFactor 0.25 the offset is (0,1), so the middle point is (2,1). A factor of zero
        /// gives a straight line and a negative one bends the other way.
        /// </summary>
        Tween GetPathTransition(Vector3 startPosition, Vector3 endPosition)
        {
            Vector3[] path = new Vector3[3];
            path[0] = startPosition;
            path[2] = endPosition;
            path[1] = Vector3.Lerp(startPosition, endPosition, 0.5f);

            Vector3 direction = endPosition - startPosition;
            Vector3 normal = new Vector3(-direction.y, direction.x, 0f);
            path[1] += normal * curveFactor;

            Tween pathTransition = transform.DOPath(path, animationTime, PathType.CatmullRom);
            pathTransition.SetEase(easeType);
            pathTransition.SetUpdate(isTimeScaleIndependent);
            return pathTransition;
        }
    }
}
