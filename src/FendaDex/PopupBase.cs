/*
 * Shows and hides a popup child, with an optional modal backdrop, by playing one reusable DOTween
 * sequence forward or backward. Show and Hide flip IsShowing at once, switch off back-key handling
 * and start a coroutine. That coroutine waits for Setup, which Start runs, and then passes the
 * delay and direction to Update, which counts the delay down and calls StartAnimation. The
 * completion handler enables the modal click and the back key and fires OnShow and the show
 * callback; the rewind handler fires OnHide and the hide callback.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FendaDex.GarroNor;
using DG.Tweening;
using System;

namespace FendaDex
{
	[RequireComponent(typeof(CanvasGroup))]
	public class PopupBase : TPScreenBase
	{
		public enum AnimationType
		{
			NONE,
			TRANSLATE,
			SCALE
		}

		/// <summary>
		/// Animated child; Awake asserts that it has a CanvasGroup and a RectTransform.
		/// </summary>
		public GameObject popup;

		/// <summary>
		/// Default modal collider size, applied only when Init has to add the BoxCollider itself.
		/// </summary>
		public const float BOX_COLLIDER_WIDTH = 2276f;
		public const float BOX_COLLIDER_HEIGHT = 1536f;
		public const float BOX_COLLIDER_DEPTH = 1f;

		[Header("Modal")]
		public GameObject modal;
		public bool haveModal;
		public bool closeOnModalTouch;
		public bool closeOnBackKey = true;
		public Vector3 modalBoxColliderSize = new Vector3(BOX_COLLIDER_WIDTH, BOX_COLLIDER_HEIGHT, BOX_COLLIDER_DEPTH);
		public bool blockTouchScript = true;
		public Color modalColor;
		public bool shouldModalFade = true;
		/// <summary>
		/// Duration of the modal fade; at 0 the modal jumps straight to modalColor's alpha.
		/// </summary>
		public float modalFadeTime = 0;
		public Ease modalEaseType;
		/// <summary>
		/// Start color that Setup writes to the modal; its alpha is zeroed when shouldModalFade so
		/// that the fade begins transparent.
		/// </summary>
		Color _initModalColor;

		[Header("Popup Animation")]
		public AnimationType inOutAnimation;
		public Vector3 animStart;
		public Vector3 animEnd;
		public bool shouldAnimateAlpha = true;
		public float targetAlpha = 1f;
		public float animTime = .5f;
		public Ease animEaseType;
		public bool isTimeScaleIndependent;
		RectTransform _popupTransform;
		Sequence _animationSequence;
		/// <summary>
		/// Set by Setup; Animate coroutines wait on it, so no animation begins before Start has
		/// run.
		/// </summary>
		bool _animationEnabled;
		/// <summary>
		/// These three fields carry a pending request from Animate to Update. A newer request
		/// overwrites one that has not started yet.
		/// </summary>
		bool _shouldAnimate;
		float _animDelayTimer;
		bool _animateBackwards;
		Vector3 _popupInitPos;
		Vector3 _modalInitPos;

		protected CanvasGroup _popupCanvasGroup;
		Action _showCallback;
		Action _hideCallback;

		public Action OnBackKey;

		[Header("Sounds")]
		public string inSoundFX = "sfx_interface_popup_in";
		public string outSoundFX = "sfx_interface_popup_out";

		/// <summary>
		/// When true, InstantiatePopUp strips durations and fades from each popup it creates.
		/// </summary>
		public static bool screenshotMode = false;


		// Override parent's method -> show popup only
		override public void Show(Action callback = null)
		{
			// The callback is stored only for a hidden popup; for one already showing, Show(0)
			// does nothing and the callback is dropped.
			if (!IsShowing)
				_showCallback = callback;
			Show(0);
		}

		// Hide the object
		override public void Hide(Action callback = null)
		{
			if (IsShowing)
				_hideCallback = callback;
			Hide(0f, true);
		}

		public void Show(float delay)
		{
			// Check if the popup is not already shown
			if (!IsShowing)
			{
				// Back-key handling stays off until the sequence completes or rewinds, so the key
				// can't act in the middle of a transition.
				TPBackKeyManager.EnableHandleBackKey(false);
				if (OnBeginShow != null)
					OnBeginShow.Invoke();
				// IsShowing flips before any animation, so a second Show during the delay or the
				// tween is ignored.
				IsShowing = true;
				StartCoroutine(Animate(delay, false));
			}
		}

		public virtual void HidePopUp()
		{
			// Hide the popup but not the parent screen
			Hide(0f, true);
		}

		public virtual void Hide(float delay, bool deregisterBackKey)
		{
			// Check if the popup is currently showing
			if (IsShowing)
			{
				TPBackKeyManager.EnableHandleBackKey(false);
				if (OnBeginHide != null)
					OnBeginHide.Invoke();

				if (closeOnBackKey)
				{
					// False only from the back-key handler registered in BuildAnimations, which
					// calls Hide(0, false).
					if (deregisterBackKey)
					{
						TPBackKeyManager.DeRegisterBackKeyEvent();
					}
				}

				IsShowing = false;
				StartCoroutine(Animate(delay, true));
			}
		}

		public static PopupBase InstantiatePopUp(PopupBase popup, Canvas screenCanvas)
		{
			PopupBase newPopup = TPApp.InstanceManager.InstantiateAs<PopupBase>(popup.gameObject, screenCanvas.transform);

			// Screenshot mode zeroes the durations and turns off the alpha and modal fades on the
			// returned copy.
			if (screenshotMode)
			{
				newPopup.animTime = 0;
				newPopup.modalFadeTime = 0;
				newPopup.shouldAnimateAlpha = false;
				newPopup.shouldModalFade = false;
			}

			return newPopup;
		}

		void Init()
		{
			_popupInitPos = popup.transform.localPosition;

			if (haveModal)
			{
				FenleLix.Assert(modal != null, "Popupbase: could not find modal object");

				modal.SetActive(true);
				_modalInitPos = modal.transform.localPosition;
				// Try to get the Button/Graphic component or create it
				Button modalButton = modal.GetComponent<Button>();
				if (modalButton == null)
				{
					modalButton = modal.AddComponent<Button>();
				}
				// The modal needs a Button and a Graphic: the completion handler toggles the
				// Button, while Setup and the fade tween write the Graphic's color.
				modalButton.interactable = true;

				Graphic modalGraphic = modal.GetComponent<Graphic>();
				if (modalGraphic == null)
				{
					// With no Graphic present, an Image is added as the default one.
					modalGraphic = modal.AddComponent<Image>();
				}

				// Check if the modal also needs to block TouchScreen
				if (blockTouchScript)
				{
					// Try to get the BoxCollider component or create it
					BoxCollider modalTouchScript = modal.GetComponent<BoxCollider>();
					// Only a collider added here gets modalBoxColliderSize; an existing collider
					// keeps its own size and center.
					if (modalTouchScript == null)
					{
						modalTouchScript = modal.AddComponent<BoxCollider>();
						// Set the default dimension
						modalTouchScript.size = modalBoxColliderSize;
						modalTouchScript.center = Vector3.one;
					}
				}
				_initModalColor = new Color(modalColor.r, modalColor.g, modalColor.b, modalColor.a);
			}
			else if (modal != null)
			{
				modal.SetActive(false);
			}

			// Init runs from Awake, so the sequence below is built before Start calls Setup.
			transform.localScale = Vector3.one;

			// Init all the animations
			BuildAnimations();
		}

		public void Setup()
		{
			if (haveModal)
			{
				if (shouldModalFade)
				{
					// The fade tween targets modalColor.a, so a zero starting alpha makes the
					// modal fade in.
					_initModalColor.a = 0;
				}
				modal.GetComponent<Graphic>().color = _initModalColor;
				modal.transform.localPosition = _modalInitPos;
			}

			if (shouldAnimateAlpha)
			{
				_popupCanvasGroup.alpha = 0f;
			}

			// A popup with neither alpha nor movement counts as already shown. For example,
			// shouldAnimateAlpha false with NONE gives true, so Show is ignored until Hide runs.
			IsShowing = !(shouldAnimateAlpha || inOutAnimation != AnimationType.NONE);
			_animDelayTimer = 0;
			_shouldAnimate = _shouldAnimate && _shouldAnimate;
			_animateBackwards = false;
			popup.transform.localPosition = _popupInitPos;
			// Releases any Animate coroutine started before Start, such as a Show called right
			// after instantiation.
			_animationEnabled = true;
		}

		private System.Collections.IEnumerator Animate(float delay = 0f, bool reverse = false)
		{
			// After Setup, this only records the request; Update starts the animation once the
			// delay has run out.
			yield return new WaitUntil(() => _animationEnabled);

			_animDelayTimer = delay;
			_animateBackwards = reverse;
			_shouldAnimate = true;
		}

		void StartAnimation(bool reverse = false)
		{
			// Interaction stays off until the completion handler turns it back on.
			_popupCanvasGroup.interactable = false;
			IsShowing = !reverse;

			// Check if playing forward
			if (!reverse)
			{
				// Reset the position
				if (inOutAnimation == AnimationType.TRANSLATE)
				{
					// TRANSLATE moves by the offset animEnd - animStart, so placing the popup at
					// animStart first makes it stop at animEnd.
					_popupTransform.localPosition = animStart;
				}
				// Reset the scaling
				else if (inOutAnimation == AnimationType.SCALE)
				{
					_popupTransform.localScale = animStart;
				}

				if (shouldAnimateAlpha)
				{
					_popupCanvasGroup.alpha = 0f;
				}
				// Check if the popup should be activated when not animated
				else if (inOutAnimation == AnimationType.NONE)
				{
					// With no alpha and no movement the popup is simply switched on; the backward
					// branch switches it off.
					popup.SetActive(true);
				}
				if (!string.IsNullOrEmpty(inSoundFX))
				{
					TPApp.Audio.PlaySound(inSoundFX);
				}
				_animationSequence.PlayForward();
			}
			// Play animation backwards
			else
			{
				// Check the animation type again
				if (inOutAnimation == AnimationType.TRANSLATE)
				{
					// Backward play starts from the fully shown pose, so the rewind finishes at
					// animStart.
					_popupTransform.localPosition = animEnd;
				}
				else if (inOutAnimation == AnimationType.SCALE)
				{
					_popupTransform.localScale = animEnd;
				}

				if (shouldAnimateAlpha)
				{
					_popupCanvasGroup.alpha = targetAlpha;
				}
				// Check if the popup should be deactivated when not animated
				else if (inOutAnimation == AnimationType.NONE)
				{
					popup.SetActive(false);
				}
				if (!string.IsNullOrEmpty(outSoundFX))
				{
					TPApp.Audio.PlaySound(outSoundFX);
				}
				_animationSequence.PlayBackwards();
			}
		}

		void BuildAnimations()
		{
			// Init the sequence animation
			_animationSequence = DOTween.Sequence();
			// Auto-kill is off so that the same sequence can play forward and backward on every
			// show and hide; OnDestroy kills it.
			_animationSequence.SetAutoKill(false);
			// True makes the sequence ignore Time.timeScale.
			_animationSequence.SetUpdate(isTimeScaleIndependent);

			// Check the animation type
			switch (inOutAnimation)
			{
				// Animate the position
				case AnimationType.TRANSLATE:
					// Every tween is inserted at time 0, so movement, alpha and modal fade run
					// together.
					_animationSequence.Insert(0, GetTranslateTransition(animStart, animEnd));
					break;
				// Animate the scale
				case AnimationType.SCALE:
					_animationSequence.Insert(0, GetScaleTransition(animStart, animEnd));
					break;
			}

			// Check if the alpha should animate (cannot be independant and still has an animation type)
			if (shouldAnimateAlpha)
			{
				// Include the alpha in the sequence
				_animationSequence.Insert(0, GetAlphaTransition());
			}

			// Check if the modal should fade
			if (haveModal && shouldModalFade)
			{
				_animationSequence.Insert(0, GetModalFadeTransition());
			}

			_animationSequence.OnComplete(() =>
			{
				// Check if the modal should listen to the touch
				if (haveModal)
				{
					// The modal takes clicks only once the popup is fully shown, and only when
					// closeOnModalTouch is set.
					modal.GetComponent<Button>().interactable = closeOnModalTouch;
				}
				else
				{
					// Without a modal the flag is cleared, so the listener step below is skipped.
					closeOnModalTouch = false;
				}
				
				// Enable the parent's BlockRaycast
				GetComponent<CanvasGroup>().blocksRaycasts = true;
				_popupCanvasGroup.interactable = true;

				if (closeOnModalTouch)
				{
					Button modalButton = modal.GetComponent<Button>();
					modalButton.onClick.AddListener(() => { Hide(); });
				}

				// Create new BackKey Event for the popup
				if (closeOnBackKey)
				{
					// The handler runs OnBackKey and then hides with false, so Hide does not
					// deregister the back-key event on this path.
					TPBackKeyManager.RegisterBackKeyEvent(() =>
					{
						if (OnBackKey != null)
							OnBackKey();
						Hide(0, false);
					});
				}

				TPBackKeyManager.EnableHandleBackKey(true);

				// If there was a callback, call it
				if (OnShow != null)
					OnShow.Invoke();

				// The callback is cleared before it runs, so a callback that shows the popup again
				// can store a new one without it being wiped.
				Action showCallback = _showCallback;
				_showCallback = null;
				if (showCallback != null)
					showCallback.Invoke();
			});

			// On rewind:
			_animationSequence.OnRewind(() =>
			{
				if (haveModal)
				{
					modal.GetComponent<Button>().interactable = false;
				}

				TPBackKeyManager.EnableHandleBackKey(true);

				if (OnHide != null)
					OnHide.Invoke();

				Action hideCallback = _hideCallback;
				_hideCallback = null;
				if (hideCallback != null)
					hideCallback.Invoke();
			});
		}

		Tween GetTranslateTransition(Vector3 startPos, Vector3 endPos)
		{
			// Relative move: for example, animStart (0,-800,0) and animEnd (0,0,0) give an offset
			// of (0,800,0) from where StartAnimation placed the popup.
			Tween translateTrans = _popupTransform.DOBlendableLocalMoveBy(endPos - startPos, animTime);
			translateTrans.SetEase(animEaseType);
			translateTrans.SetUpdate(isTimeScaleIndependent);
			return translateTrans;
		}

		Tween GetScaleTransition(Vector3 startScale, Vector3 endScale)
		{
			// The start scale comes from StartAnimation, which sets localScale to animStart before
			// playing.
			Tween scaleTrans = _popupTransform.DOScale(endScale, animTime);
			scaleTrans.SetEase(animEaseType);
			scaleTrans.SetUpdate(isTimeScaleIndependent);
			return scaleTrans;
		}

		Tween GetAlphaTransition()
		{
			// Drives the popup CanvasGroup alpha from 0 to targetAlpha.
			Tween alphaTrans = DOTween.To((float newAlpha) =>
			{
				_popupCanvasGroup.alpha = newAlpha;
			}, 0, targetAlpha, animTime);
			alphaTrans.SetEase(animEaseType);
			alphaTrans.SetUpdate(isTimeScaleIndependent);
			return alphaTrans;
		}

		Tween GetModalFadeTransition()
		{
			Graphic modalGraphic = modal.GetComponent<Graphic>();
			// Fades from the Graphic's current color to modalColor's alpha over modalFadeTime.
			Tween modalFadeTrans = DOTween.ToAlpha(() => modalGraphic.color, (Color newAlphaColor) => { modalGraphic.color = newAlphaColor; }, modalColor.a, modalFadeTime);
			modalFadeTrans.SetEase(modalEaseType);
			modalFadeTrans.SetUpdate(isTimeScaleIndependent);
			return modalFadeTrans;
		}
	

		public override void Awake()
		{
			FenleLix.Assert(popup != null, "PopupBase: could not find Popup Game Object");
			_popupCanvasGroup = popup.GetComponent<CanvasGroup>();
			FenleLix.Assert(_popupCanvasGroup != null, "PopupBase: could not find CanvasGroup component");

			_popupTransform = popup.GetComponent<RectTransform>();
			FenleLix.Assert(_popupTransform, "PopupBase: could not find RectTranform component");
			ScreenName = name;
			base.Awake();

			Init();
		}

		new protected void Start()
		{
			Setup();
		}

		new protected void Update()
		{
			if (_animationEnabled && _shouldAnimate)
			{
				// Uses scaled Time.deltaTime, so a nonzero delay does not pass while
				// Time.timeScale is 0. For example, a delay of 0.25 with 0.1 s frames leaves 0.15,
				// then 0.05, then -0.05, so the animation starts on the third frame.
				_animDelayTimer -= Time.deltaTime;
				// Check if the animation should play now
				if (_animDelayTimer <= 0f)
				{
					_animDelayTimer = 0f;
					_shouldAnimate = false;
					StartAnimation(_animateBackwards);
					_animateBackwards = false;
				}
			}
		}

		protected virtual void OnDestroy()
		{
			// Kills tweens whose target is this GameObject, then the sequence kept alive by
			// disabling auto-kill.
			DOTween.Kill(gameObject);
			_animationSequence.Kill();
		}
	}
}
