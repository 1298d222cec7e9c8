/*
 * Rating popup screen that plays the rating dialog from the first loaded story package that offers
 * one, and hides itself when that dialog ends. HasAlreadyRated reads a saved per-profile flag
 * without needing a popup instance.
 */
using System;
using Fungus;
using System.Collections.Generic;
using CityBuilding.Narrative;
using Valroren;
using Valroren.CityBuilding;
using FendaDex;
using UnityEngine;

namespace Valroren
{
	public class RatingPopup : TPScreenBase
	{
		private const string HAS_RATED_KEY = "HasRated";
		public const string RATING_POPUP_ID = "ratingPopup";

		public static bool HasAlreadyRated()
		{
			// The key comes from the popup prefab's Flowchart, so the check works before the popup
			// is ever shown.
			var popup = ScreenFlow.ScreenManager.instance.GetScreenConfig(RATING_POPUP_ID).prefab;
			var flowchart = popup.gameObject.GetComponentInChildren<Flowchart>();
			var saveKey = SetSaveProfile.saveProfile + "_" + flowchart.SubstituteVariables(HAS_RATED_KEY);

			// PlayerPrefs.GetInt returns 0 for a missing key, so a player with no saved value
			// counts as not rated.
			return PlayerPrefs.GetInt(saveKey) == 1;
		}

		public override void Show(Action callback = null)
		{
			var dialogPrefab = this.GetRatingDialog();			

			FenleLix.Assert(dialogPrefab != null, "RatingPopup: Rating popup is null");

			// The callback runs only after the dialog completes and the popup hides; base.Show is
			// called without it.
			DialogManager.LoadDialogAndPlay(dialogPrefab, () => {
				this.Hide(callback); 
			});
				
			base.Show();
		}

		public override void Hide(Action callback = null)
		{
			base.Hide(callback);
		}

		private GameObject GetRatingDialog()
		{
			List<IStoryPackage> loadedDLCs = StoryDLCManager.Instance.LoadedDLCs;
			GameObject prefab; 
				
			// Packages are tried in load order and the first non-null prefab is returned; the
			// result is null when none provides one.
			foreach(IStoryPackage loadedDLC in loadedDLCs)
			{				
				prefab = loadedDLC.GetRatingDialogPrefab();

				if(prefab != null)
				{			
					return prefab;
				}
			}

			return null;
		}
	}
}
