/*
 * Asset that holds one chapter's day configs together with a version number.
 */
using UnityEngine;
using System.Collections.Generic;
using Match3;

namespace Valroren.CityBuilding
{
    public class ChapterDLCConfig : ScriptableObject
    {
        public int Version;
        public List<DayConfig> days;
    }
}
