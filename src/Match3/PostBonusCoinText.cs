/*
 * Displays the controller's coin count. Each AnimationUpdateCoins call adds one coin to
 * Match3Controller.CoinsCounter and then refreshes the text.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;


namespace Match3
{
	public class PostBonusCoinText : MonoBehaviour
	{
		public Text coinText;

		public void UpdateCoins()
		{
			coinText.text = Match3Controller.instance.CoinsCounter.ToString();
		}

		public void AnimationUpdateCoins()
		{
			Match3Controller.instance.CoinsCounter += 1;
			UpdateCoins();
		}

		void Start()
		{
			UpdateCoins();
		}
	}
}
