/*
 * Serializable pair mapping a chapter number to a DLC name, used in StoryDLCConfig's lists.
 */
using System;
using UnityEngine;

namespace Valroren.CityBuilding
{
    [Serializable]
    public class ChapterDLCEntry
    {
        public int Chapter;
        public string DLCName;
    }
}
