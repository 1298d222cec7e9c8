/*
 * Toggle that shows the pressed colour or pressed sprite while on, and the normal look while off.
 * Start remembers the original sprite and applies defaulValue. It also adds a listener so later
 * value changes make the same colour-or-sprite choice.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FendaDex
{
	public class TPToggleButton : Toggle
	{
		public bool defaulValue;
		private Sprite normalSprite;

		protected override void Start()
		{
			base.Start();
			normalSprite = targetGraphic.GetComponent<Image>().sprite;

			onValueChanged.AddListener(delegate(bool value)
				{
					switch(transition)
					{
					case Selectable.Transition.ColorTint:
						image.color = isOn ? colors.pressedColor : colors.normalColor;
						break;
					case Selectable.Transition.SpriteSwap:
						image.sprite = isOn ? spriteState.pressedSprite : normalSprite;
						break;
					}
				});

			isOn = defaulValue;
			switch(transition)
			{
			case Selectable.Transition.ColorTint:
				image.color = isOn ? colors.pressedColor : colors.normalColor;
				break;
			case Selectable.Transition.SpriteSwap:
				image.sprite = isOn ? spriteState.pressedSprite : normalSprite;
				break;
			}
		}
	}
}
