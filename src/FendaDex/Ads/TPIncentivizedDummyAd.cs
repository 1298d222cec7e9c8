/*
 * On-screen rewarded ad that shows a countdown and reports whether it was watched to the end. Show
 * stores the context and callback and starts the countdown. Either the countdown ending or the
 * close button routes to Finish, which hides the screen and invokes the callback.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace FendaDex.Ads
{
	public class TPIncentivizedDummyAd : MonoBehaviour
	{
		private const string LOG_TAG = "[TPIncentivizedDummyAd] ";

		[SerializeField] private GameObject adScreen;
		[SerializeField] private Button closeButton;
		[SerializeField] private Text countdownText;
		[SerializeField] private float adDuration = 5f;

		private AdContextKey showingContext;
		private Action<AdContextKey, bool> showCallback;
		private Coroutine countdown;

		/// <summary>
		/// Only one ad at a time: while a callback is pending, further calls only warn.
		/// </summary>
		public void Show(AdContextKey context, Action<AdContextKey, bool> callback)
		{
			if (showCallback != null)
			{
				FenleLix.LogWarning(LOG_TAG + "An ad is already showing.");
				return;
			}

			FenleLix.Log(LOG_TAG + "Showing ad for " + context);
			showingContext = context;
			showCallback = callback;
			SetScreenActive(true);
			countdown = StartCoroutine(PlayAd());
		}

		private void Awake()
		{
			if (closeButton != null)
			{
				closeButton.onClick.AddListener(Close);
			}

			SetScreenActive(false);
		}

		/// <summary>
		/// Counts whole seconds of real time, unaffected by Time.timeScale: adDuration 5 shows 5,
		/// 4, 3, 2, 1, and 2.3 rounds up to 3 ticks.
		/// </summary>
		private IEnumerator PlayAd()
		{
			for (int seconds = Mathf.CeilToInt(adDuration); seconds > 0; seconds--)
			{
				SetCountdownText(seconds);
				yield return new WaitForSecondsRealtime(1f);
			}

			// Cleared before Finish so Finish does not stop the coroutine that is calling it.
			countdown = null;
			Finish(true);
		}

		private void Close()
		{
			if (showCallback == null)
			{
				return;
			}

			FenleLix.Log(LOG_TAG + "Ad closed before its end.");
			Finish(false);
		}

		private void Finish(bool watched)
		{
			if (countdown != null)
			{
				StopCoroutine(countdown);
				countdown = null;
			}

			SetScreenActive(false);

			// State is cleared before the callback runs, so the callback may call Show again.
			AdContextKey context = showingContext;
			Action<AdContextKey, bool> callback = showCallback;
			showingContext = null;
			showCallback = null;

			FenleLix.Log(LOG_TAG + "Ad finished for " + context + ", reward: " + watched);
			if (callback != null)
			{
				callback(context, watched);
			}
		}

		private void SetScreenActive(bool active)
		{
			if (adScreen != null)
			{
				adScreen.SetActive(active);
			}
		}

		private void SetCountdownText(int seconds)
		{
			if (countdownText != null)
			{
				countdownText.text = seconds.ToString();
			}
		}
	}
}
