/*
 * Shows progress toward one collect goal as "collected/goal" text, for example "3/5". Once
 * collected reaches the goal, it swaps the text for a completion icon, plays a sound and latches,
 * so later updates are ignored.
 */
using UnityEngine;
using UnityEngine.UI;

using FendaDex;

namespace Match3
{
	public class CollectGoalUI : CollectUI
	{
		public Image completeIcon;

		private bool _completed;

		public void UpdateUI(CollectGoalState state, Sprite sprite = null)
		{
			// The latch makes the completion sound play only once.
			if (_completed)
			{
				return;
			}

			if (sprite != null)
			{
				image.sprite = sprite;
			}
			text.text = string.Format("{0}/{1}", state.collected, state.goal);

			if (state.collected >= state.goal)
			{
				completeIcon.gameObject.SetActive(true);
				text.gameObject.SetActive(false);
				_completed = true;

				TPApp.Audio.PlaySound("sfx_ingame_objective_completed");
			}
		}

		public override void AssertComponent()
		{
			base.AssertComponent();

			if (completeIcon == null)
			{
				FenleLix.LogError("CollectGoalUI: Could not find complete icon component");
			}
		}
	}
}
