/*
 * A counter widget with a text child and an image child. Awake finds both through AssertComponent,
 * UpdateUI writes the number and optionally a sprite, and SetVisible fades the CanvasGroup alpha
 * over half a second.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using FendaDex;


namespace Match3
{
	[RequireComponent(typeof(CanvasGroup))]
	public class CollectUI : MonoBehaviour
	{
		public Text text;
		public Image image;
		private CanvasGroup _canvasGroup;
		public Vector3 GetImagePos()
		{
			return image.transform.position;
		}

		public virtual void UpdateUI(int amount, Sprite sprite = null)
		{
			if (sprite != null)
			{
				image.sprite = sprite;
			}
			text.text = string.Format("{0}", amount);
		}

		public virtual void AssertComponent()
		{
			// AssertComponent replaces any inspector-assigned text and image with the first
			// matching components found on this object or its children.
			text = GetComponentInChildren<Text>();

			if (text == null)
			{
				FenleLix.LogError("CollectUI: Could not find text component");
			}

			image = GetComponentInChildren<Image>();

			if (image == null)
			{
				FenleLix.LogError("CollectUI: Could not find image component");
			}

			_canvasGroup = GetComponent<CanvasGroup>();
		}

		public void SetVisible(bool enable)
		{
			// SetVisible can run before Awake has run, for example while the object is inactive,
			// so the CanvasGroup is fetched here if it is missing.
			if (_canvasGroup == null)
			{
				_canvasGroup = GetComponent<CanvasGroup>();
			}
			// The object is activated first so a fade-in is visible. The alpha starts at the
			// opposite end, and OnComplete deactivates the object only when hiding.
			this.gameObject.SetActive(true);
			_canvasGroup.alpha = enable ? 0 : 1;
			var tween = DOTween.To(
				() => _canvasGroup.alpha,
				x => _canvasGroup.alpha = x,
				enable ? 1 : 0,
				.5f);
			tween.OnComplete(() =>
			{
				this.gameObject.SetActive(enable);
			});
			tween.Play();
		}

		void Awake()
		{
			AssertComponent();
		}
	}
}
