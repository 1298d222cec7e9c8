/*
 * Asset holding two lists of chapter-to-DLC-name entries, LocalPackages and ChapterDLCs, created
 * from the DLC asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Valroren.CityBuilding
{
    [CreateAssetMenu(menuName = "DLC/StoryDLCConfig")]
    public class StoryDLCConfig : ScriptableObject
    {
        public List<ChapterDLCEntry> LocalPackages;

        public List<ChapterDLCEntry> ChapterDLCs;
    }
}
