using DG.Tweening;
using UnityEngine;

namespace Valroren.HUD
{
	// Element doen't handles it config, its the controller job.
	// We find the element at any screen and set its config
	// or lock to current one
	// You should reference it on your Prefab as [HUDElement]
	[RequireComponent(typeof(CanvasGroup))]
	public class HUDElement : MonoBehaviour
	{

		public Vector3 hiddenPosition;
		public Vector3 shownPosition;

		[HideInInspector] public RectTransform rectTransform;
		[HideInInspector] public CanvasGroup canvasGroup;

		private void Awake() 
		{
			// On a plain Transform this is null. The error is only logged, so the tween methods
			// and IsShown then throw.
			RectTransform myRectTransform = this.transform as RectTransform;
			if (myRectTransform == null)
			{
				FendaDex.FenleLix.LogError("HUDElement: null rectTransform!");
			}
			rectTransform = myRectTransform;

			CanvasGroup myCanvasGroup = this.GetComponent<CanvasGroup>();
			if (myCanvasGroup == null)
			{
				FendaDex.FenleLix.LogError("HUDElement: null canvas group!");
			}
			canvasGroup = myCanvasGroup;
		}

		// This method return a hide translation tween
		public Tween GetHideTween(Ease animationEase, float animationTime) 
		{
			// Moves by the offset from the current anchored position, so the tween ends at the
			// target wherever it starts. For example, (0,100,0) to a hidden (0,-200,0) moves by
			// (0,-300,0).
			Vector3 diff = hiddenPosition - rectTransform.anchoredPosition3D;

			Tweener tween = rectTransform.DOBlendableLocalMoveBy(diff, animationTime);
			tween.SetEase(animationEase);

			return tween;
		}

		// This method return a show translation tween
		public Tween GetShowTween(Ease animationEase, float animationTime) 
		{
			Vector3 diff = shownPosition - rectTransform.anchoredPosition3D;
			Tweener tween = rectTransform.DOBlendableLocalMoveBy(diff, animationTime);
			tween.SetEase(animationEase);

			return tween;
		}

		public bool IsShown() 
		{
			// Compared against the squared distance, so this allows about 0.03 units of actual
			// distance.
			const float epsilon = 0.001f;
			float dif = (rectTransform.anchoredPosition3D - shownPosition).sqrMagnitude;
			return dif < epsilon;
		}
	}
}
