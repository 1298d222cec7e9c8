/*
 * Plays a show or hide transition on its own GameObject by running one kept DOTween sequence
 * forward or backward, combining an optional move or scale with an optional CanvasGroup fade.
 * Awake creates the sequence and the CanvasGroup, Start fills the sequence, and the first Update
 * applies the awake behaviour. Show and Hide start a coroutine that waits for both steps, places
 * the object at its start or end pose, fires the start event and plays after the delay. The
 * completion and rewind handlers toggle interaction and fire the finished events.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FendaDex.GarroNor;

namespace FendaDex
{
	public class SimpleInOutAnimation : MonoBehaviour
	{

		public delegate void ShowEvent();
		public delegate void HideEvent();
		public enum AnimationAwakeType
		{
			NONE,
			SHOW_ON_AWAKE,
			HIDE_ON_AWAKE
		}
		public enum AnimationType
		{
			NONE,
			TRANSLATE,
			SCALE 
		}

		public bool shouldFade = true;
		public float targetAlpha = 1f;
		public float animationTime = .5f;
		public Ease easeType;
		public AnimationAwakeType awakeType = AnimationAwakeType.NONE;
		public float awakeDelay = 0;
		public AnimationType selectedAnimation;
		public Vector3 animationStart;
		public Vector3 animationEnd;
		public bool isTimeScaleIndependent;
		protected Sequence _animationSequence;
		CanvasGroup _canvasGroup;

		public ShowEvent OnStartShow;
		public ShowEvent OnFinishedShow;
		public HideEvent OnStartHide;
		public HideEvent OnFinishedHide;

		protected bool _isShown;

		protected bool _initialized;
		protected bool _animationReady;
		protected bool _awaken;


		public Sequence AnimationSequence
		{
			get { return _animationSequence; }
		}

		public bool IsShown
		{
			get { return _isShown; }
		}

		public void Show(float delay = .0f, bool forceAnimation = false)
		{
			// Ignored while shown or while the tween is playing, unless forced; forcing first
			// jumps the sequence to its start without playing it.
			if (forceAnimation || (!_isShown && !_animationSequence.IsPlaying()))
			{
				if (forceAnimation)
				{
					_animationSequence.Goto(0, false);
				}

				_isShown = true;
				StartCoroutine(Animate(delay));
			}
		}

		public void Hide(float delay = .0f, bool forceAnimation = false)
		{
			if (forceAnimation || (_isShown && !_animationSequence.IsPlaying()))
			{
				if (forceAnimation)
				{
					// Forcing jumps the sequence to its end, so the backward play covers the whole
					// hide.
					_animationSequence.Complete();
				}

				_isShown = false;
				StartCoroutine(Animate(delay, true));
			}
		}

		// Construct all the animations needed
		protected virtual void Init()
		{
			_canvasGroup = GetComponent<CanvasGroup>();
			if (_canvasGroup == null)
			{
				// A CanvasGroup is added when missing, since the fade and the interaction toggles
				// go through it.
				_canvasGroup = gameObject.AddComponent<CanvasGroup>();
			}

			_animationSequence = DOTween.Sequence();


			_animationSequence.SetUpdate(isTimeScaleIndependent);
			// Kept alive so it can replay in both directions; OnDestroy kills it.
			_animationSequence.SetAutoKill(false);

			_initialized = true;
		}

		public virtual void BuildAnimations()
		{
			// Guard so that repeated calls don't insert the tweens twice. An override must set
			// _animationReady, or Animate waits forever.
			if (_animationReady)
			{
				return;
			}

			// Check the animation type
			switch (selectedAnimation)
			{
				// Animate the position
				case AnimationType.TRANSLATE:
					_animationSequence.Insert(0, GetTranslateTransition(animationStart, animationEnd));
					break;
				// Animate the scale
				case AnimationType.SCALE:
					_animationSequence.Insert(0, GetScaleTransition(animationStart, animationEnd));
					break;
			}

			// Check if the alpha should animate (cannot be independant and still has an animation type)
			if (shouldFade)
			{
				// Include the alpha in the sequence
				_animationSequence.Insert(0, GetAlphaTransition(targetAlpha));
			}

			// Fires after forward play; the rewind handler below fires when backward play returns
			// to the start.
			_animationSequence.OnComplete(() =>
			{
				_canvasGroup.interactable = true;
				_canvasGroup.blocksRaycasts = true;
				if (OnFinishedShow != null)
					OnFinishedShow();
			});

			// On rewind:
			_animationSequence.OnRewind(() =>
			{
				_canvasGroup.interactable = false;
				_canvasGroup.blocksRaycasts = false;
				if (OnFinishedHide != null)
					OnFinishedHide();
			});

			_animationReady = true;			
		}

		Tween GetTranslateTransition(Vector3 startPos, Vector3 endPos)
		{
			Tween translateTrans = transform.DOBlendableLocalMoveBy(endPos - startPos, animationTime);
			translateTrans.SetEase(easeType);
			translateTrans.SetUpdate(isTimeScaleIndependent);
			return translateTrans;
		}

		Tween GetScaleTransition(Vector3 startScale, Vector3 endScale)
		{
			Tween scaleTrans = transform.DOScale(endScale, animationTime);
			scaleTrans.SetEase(easeType);
			scaleTrans.SetUpdate(isTimeScaleIndependent);
			return scaleTrans;
		}

		Tween GetAlphaTransition(float targetAlpha)
		{
			Tween alphaTrans = DOTween.To((float newAlpha) =>
			{
				_canvasGroup.alpha = newAlpha;
			}, 0, targetAlpha, animationTime);
			alphaTrans.SetEase(easeType);
			alphaTrans.SetUpdate(isTimeScaleIndependent);
			return alphaTrans;
		}

		protected virtual void PrepareAnimation(bool reverse = false)
		{
			if (!reverse)
			{
				// Check the animation type
				if (selectedAnimation == AnimationType.TRANSLATE)
				{
					// UI objects are placed by anchoredPosition and others by localPosition; the
					// tween then shifts the local position by animationEnd - animationStart.
					RectTransform currentRect = GetComponent<RectTransform>();
					if (currentRect)
						currentRect.anchoredPosition = animationStart;
					else
						transform.localPosition = animationStart;
				}
				else if (selectedAnimation == AnimationType.SCALE)
				{
					transform.localScale = animationStart;
				}

				// Check if alpha animation
				if (shouldFade)
				{
					_canvasGroup.alpha = 0;
				}
			}
			else
			{
				// Check the animation type
				if (selectedAnimation == AnimationType.TRANSLATE)
				{
					RectTransform currentRect = GetComponent<RectTransform>();
					if (currentRect)
						currentRect.anchoredPosition = animationEnd;
					else
						transform.localPosition = animationEnd;
				}
				else if (selectedAnimation == AnimationType.SCALE)
				{
					transform.localScale = animationEnd;
				}

				if (shouldFade)
				{
					// Hiding starts from the fully shown alpha, so the backward fade goes from
					// targetAlpha to 0.
					_canvasGroup.alpha = targetAlpha;
				}
			}
		}

		IEnumerator Animate(float delay = 0, bool shouldHide = false)
		{
			// During the transition the object blocks raycasts but ignores interaction.
			_canvasGroup.interactable = false;
			_canvasGroup.blocksRaycasts = true;

			//wait until initialized
			if (!_initialized)
			{
				yield return new WaitUntil(() => _initialized);
			}

			//wait until animation is _animationReady
			if (!_animationReady)
			{
				yield return new WaitUntil(() => _animationReady);
			}

			// Start the sequence
			if (!shouldHide)
			{
				PrepareAnimation();
				// Check if there is a callback
				if (OnStartShow != null)
					OnStartShow();
				// Start the animation
				_animationSequence.SetDelay(delay);
				_animationSequence.PlayForward();
			}
			else
			{
				PrepareAnimation(true);
				// Check if there is a callback
				if (OnStartHide != null)
					OnStartHide();
				// Start the animation
				_animationSequence.SetDelay(delay);
				_animationSequence.PlayBackwards();
			}
		}

		protected void Awake()
		{
			Init();
		}

		protected void Start()
		{
			BuildAnimations();
		}

		protected void Update()
		{
			// Runs once, on the first Update, after Start has built the sequence.
			if (!_awaken)
			{
				_awaken = true;
				switch (awakeType)
				{
					case AnimationAwakeType.SHOW_ON_AWAKE:
						// _isShown is forced to false so that Show's guard passes.
						_isShown = false;
						Show(awakeDelay, false);
						break;
					case AnimationAwakeType.HIDE_ON_AWAKE:
						_isShown = true;
						// Jumps to the shown end state, so the hide plays backward from fully
						// visible.
						_animationSequence.Complete();
						Hide(awakeDelay, false);
						break;
				}
			}
		}

		void OnDestroy()
		{
			DOTween.Kill (gameObject);
			// False kills without completing the sequence.
			_animationSequence.Kill(false);
		}
	}
}
