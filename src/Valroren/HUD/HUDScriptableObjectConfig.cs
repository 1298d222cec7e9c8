/*
 * Asset pairing a HUD element prefab with its id and group.
 */
using UnityEngine;
using FendaDex;

namespace Valroren.HUD
{
	[CreateAssetMenu(menuName = "ScreenFlow/HUDConfig")]
	public class HUDElementConfig : ScriptableObject
	{
		public HUDElement element;
		public string id;
		public string hudGroup;
	}
}
