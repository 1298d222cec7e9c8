using System;

using UnityEngine;

namespace Valroren.CityBuilding
{
	 /**
	  * A config that refers to the current version number, and the current id of the narratives/missions
	  */
	[CreateAssetMenu(menuName="Citybuilding/NarrativeVersionConfig")]
	public class NarrativeVersionConfig : ScriptableObject
    {
        /// <summary>
        /// Both fields are public, so Unity serializes them into the asset.
        /// </summary>
        public int Version;
		public int CurrentId;
    }
}
