/*
 * String constants naming audio snapshot triggers: a default, muting everything, music or effects,
 * and two popup-shown variants.
 */
using UnityEngine;

namespace FendaDex {
	public class TPAudioSnapshotTriggers  {
		public const string ON_POPUP_SHOWN = "On_Popup_Shown";
		public const string DEFAULT = "Default";
		public const string MUTE_ALL = "Mute_All";
		public const string MUTE_BGM = "Mute_BGM";
		public const string MUTE_SFX = "Mute_SFX";
		public const string ON_POPUP_SHOWN_MUTE_SFX = "On_Popup_Shown_Mute_SFX";
	}
}
