/*
 * Drives a booster button built on a UI Toggle. Awake caches the Toggle and the status background
 * image, and forwards every value change to the overridable OnToggle. Subclasses supply the count
 * through GetBoosterAmount and call Init with a lock flag, which sets the icons, interactability
 * and count badges. DefaultToggleAction is the shared reaction to a toggle. It shows the check
 * mark, hides the count while the toggle is on, tints the status background and plays a click
 * sound. OnPress and OnRelease shrink the button to 85% and restore it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using FendaDex;

namespace Match3
{
	public class BoosterButton : MonoBehaviour
	{
		public Image layoutIcon;
		public Image checkIcon;
		public GameObject layoutMoreIcon;
		public Text boosterAmount;
		public GameObject lockedIcon;
		public GameObject availableStatus;
		public Toggle boosterUIButton;

		protected Toggle _boosterUIButton;

		protected Image _availableStatusBgImage;

		public void OnPress()
		{
			Tween scaleTween = transform.DOScale(Vector3.one * 0.85f, 0.2f);
			// SetUpdate(true) runs the tween on unscaled time, so the press feedback still plays
			// while Time.timeScale is zero.
			scaleTween.SetUpdate(true);
			scaleTween.Play();
		}

		public void OnRelease()
		{
			Tween scaleTween = transform.DOScale(Vector3.one, 0.2f);
			scaleTween.SetUpdate(true);
			scaleTween.Play();
		}

		public virtual void OnToggle()
		{}

		public virtual void Awake()
		{
			_boosterUIButton = GetComponent<Toggle>();
			_availableStatusBgImage = availableStatus.GetComponent<Image>();

			_boosterUIButton.onValueChanged.AddListener((x) =>
			{
				OnToggle();
			});
		}

		protected virtual int GetBoosterAmount()
		{
			Debug.LogError("[BoosterButton] GetBoosterAmount must be overwritten by child class");
			// A result of -1 fails every check in UpdateBoosterAmount, which hides the count, the
			// more icon and the status badge.
			return -1;
		}

		// Common audio/visual for every toggle
		protected void DefaultToggleAction()
		{
			checkIcon.enabled = _boosterUIButton.isOn;

			bool isAvailable = GetBoosterAmount() > 0 && !_boosterUIButton.isOn;
			boosterAmount.gameObject.SetActive(isAvailable);

			_availableStatusBgImage.color = !_boosterUIButton.isOn ? Color.white : Color.yellow;

			TPApp.Audio.PlaySound("sfx_interface_generic_button");
		}

		protected virtual void UpdateBoosterAmountAndVisibility(bool isLocked)
		{
			lockedIcon.SetActive(isLocked);
			layoutIcon.gameObject.SetActive(!isLocked);
			_boosterUIButton.interactable = !isLocked;

			UpdateBoosterAmount(isLocked);
		}

		protected void UpdateBoosterAmount(bool isLocked)
		{
			int amount = GetBoosterAmount();
			boosterAmount.text = amount + string.Empty;

			boosterAmount.gameObject.SetActive(amount > 0 && !isLocked);
			layoutMoreIcon.SetActive(amount == 0 && !isLocked);
			// The check uses >= 0, so a count of zero still shows the status badge next to the
			// more icon.
			availableStatus.SetActive(amount >= 0 && !isLocked);
		}

		protected void Init(bool isLocked)
		{
			UpdateBoosterAmountAndVisibility(isLocked);
		}

	}
}
