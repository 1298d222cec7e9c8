/*
 * Floats the bubble up in a zigzag and then pops it. Show goes to AnimateBubble, which shows the
 * popup through the base class and plays a two-second path tween. When the path ends, a sound
 * plays, "pop_out" runs once on track 0, and after one second the banner hides.
 */
using DG.Tweening;
using Spine.Unity;
using FendaDex;
using UnityEngine;

namespace Match3
{
    public class BubbleGameOverBanner : PopupBase
    {
        public SkeletonGraphic bubble;

        public void AnimateBubble(System.Action callback = null)
        {
            Sequence finalSequence = DOTween.Sequence();

            // The five points run from the bubble's world y up to y 0 in four equal steps, and x
            // alternates between start+0.3 and start. For example, from y -4 the points are at y
            // -4, -3, -2, -1, 0.
            var points = new Vector3[5];
            Vector3 currentPosition = bubble.transform.position;

            int pointIndex = 0;
            float maxY = 0;
            float currentX = currentPosition.x;
            float currentMoveX = 0.3f;

            for (float y = bubble.transform.position.y; y <= maxY; y+= (maxY - currentPosition.y) / 4)
            {
                currentX += currentMoveX; // += current move x,
                points[pointIndex] = new Vector3(currentX, y, bubble.transform.position.z);
                currentMoveX *= -1;   // = -1 * (+/- 1)
                pointIndex++;
            }

            Tween path = bubble.transform.DOPath(points, duration: 2f, pathType: PathType.CatmullRom, pathMode: PathMode.Sidescroller2D);
            finalSequence.Insert(0, path);
            finalSequence.OnComplete(() =>
            {
                FendaDex.TPApp.Audio.PlaySound("sfx_ingame_obstacle_remove_bubble");
                bubble.AnimationState.SetAnimation(0, "pop_out", false);
                FendaDex.TPTimer.RunWithDelay(this, 1f, () => { HideBanner(null); });
            });

            // The caller's callback goes only to base.Show. The later hide passes null.
            base.Show(callback);
            finalSequence.Play();
        }

        public override void Show(System.Action callback = null)
        {
            AnimateBubble(callback);
        }

        private void HideBanner(System.Action callback)
        {
            base.Hide(callback);
        }
    }
}
