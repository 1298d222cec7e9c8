/*
 * Shows the move counter and registers itself as a static singleton in Awake. Awake also caches
 * the Text and its world position. Start subscribes UpdateCounter to the Match3Controller move
 * event, and OnDestroy unsubscribes it. The text always comes from
 * Match3Controller.instance.MoveCounter; the counter argument is not read. In animated mode the
 * scale is punched, by default after 0.5s, and the more-moves effect spawns when the punch starts.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

using FendaDex;

namespace Match3
{
	public class CounterUI : MonoBehaviour
	{
		public static CounterUI instance { get; private set; }
		public Vector3 scaleFactorAnimation;
		public GameObject moreMovesFx;
		public float animationTime = 0.5f;

		private Text _text;
		private int _initialCounter;
		private Vector3 _counterPosition;

		private void Awake()
		{
			instance = this;
			_text = GetComponent<Text>();
			_counterPosition = _text.rectTransform.position;
		}

		private void Start()
		{
			Match3Controller.instance.OnUpdateMoveCounter += UpdateCounter;
		}

		private void OnDestroy()
		{
			Match3Controller.instance.OnUpdateMoveCounter -= UpdateCounter;
		}

		public void UpdateCounter(int counter, bool animated = false, bool withDelay = true)
		{
			if (_text == null)
			{
				FenleLix.LogError("CounterUI: text is null");
			}

			if (animated)
			{
				// DOKill(true) completes any running punch first, so repeated updates do not stack
				// scale offsets.
				_text.transform.DOKill(true);
				var upAnimation = _text.transform.DOPunchScale(scaleFactorAnimation, animationTime, 6, 0.5f);
				if (withDelay)
				{
					upAnimation.SetDelay(0.5f);
				}
				upAnimation.OnPlay(() =>
				{
					// play animation when you earn new moves
					var fx = TPApp.InstanceManager.Instantiate(moreMovesFx, this.transform.position, Quaternion.identity, this.transform);
					// The effect is moved 5 units along its local negative z, relative to the
					// counter it is parented to.
					fx.transform.Translate(0, 0, -5);
					_text.text = Match3Controller.instance.MoveCounter.ToString();
				});
				upAnimation.Play();
			}
			else
			{
				_text.text = Match3Controller.instance.MoveCounter.ToString();
			}
		}

		public static Vector3 GetCounterPosition()
		{
			// Returns the position cached in Awake. The static instance must have woken first.
			return instance._counterPosition;
		}

	}
}
