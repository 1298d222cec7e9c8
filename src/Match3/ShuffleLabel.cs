/*
 * Animates this label whenever the match-3 controller raises OnShuffle. It snaps back to the
 * position captured in Awake, moves to local y 0, waits midDelay, then moves to endY. With the
 * default values the run lasts 1 + 1 + 1 = 3 seconds.
 */
using DG.Tweening;
using UnityEngine;

namespace Match3
{
	public class ShuffleLabel : MonoBehaviour
	{
		Vector3 _initialPos;
		Sequence _sequence;

		public float endY = 900f;
		public float tweenDuration = 1f;
		public float midDelay = 1f;
		public Ease inEase = Ease.InQuad;
		public Ease outEase = Ease.OutQuad;

		private void OnShuffle()
		{
			// Killing a running sequence lets a new shuffle restart the animation from the
			// beginning instead of stacking tweens.
			if (_sequence != null)
				_sequence.Kill();
			
			transform.localPosition = _initialPos;

			_sequence = DOTween.Sequence();

			var tween = transform.DOLocalMoveY(0, tweenDuration);
			tween.SetEase(inEase);

			var tweenOut = transform.DOLocalMoveY(endY, tweenDuration);
			tweenOut.SetEase(outEase);

			_sequence.Append(tween);
			_sequence.AppendInterval(midDelay);
			_sequence.Append(tweenOut);

			_sequence.Play();
		}

		private void Start()
		{
			Match3Controller.instance.OnShuffle += OnShuffle;
		}

		private void Awake()
		{
			_initialPos = transform.localPosition;
		}
	}
}
