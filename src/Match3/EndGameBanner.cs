/*
 * Slides the banner to local y 0, holds it there for delayDuration, and slides it back to its
 * starting y. Then it runs the stored callback and destroys the object. With the defaults the
 * whole run takes 1 + 2 + 1 = 4 seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace Match3
{
    public class EndGameBanner : MonoBehaviour
    {
        public Ease ease;
        public float tweenDuration = 1.0f;
        public float delayDuration = 2.0f;

        private TweenCallback _callback;

        /// <summary>
        /// The callback is read only when the sequence completes, so it only needs to be set before
        /// then.
        /// </summary>
        public void SetCallback(TweenCallback callback)
        {
            _callback = callback;
        }

        void Start()
        {
            Vector3 resetLocalPosition = transform.localPosition;
            Sequence bannerSequence = DOTween.Sequence();
            Tween moveIn = transform.DOLocalMoveY( 0, tweenDuration);
            moveIn.SetEase(ease);
            Tween moveOut = transform.DOLocalMoveY(resetLocalPosition.y, tweenDuration);
            moveOut.SetEase(ease);

            bannerSequence.Append(moveIn);
            bannerSequence.AppendInterval(delayDuration);
            bannerSequence.Append(moveOut);

            bannerSequence.OnComplete(() =>
            {
                _callback?.Invoke();
                FendaDex.TPApp.InstanceManager.Destroy(gameObject);
            });

            bannerSequence.Play();
        }
    }
}
