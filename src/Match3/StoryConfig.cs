/*
 * Asset holding the story as chapters of days, where each day lists mission and narrative configs.
 * GetMissions and GetNarratives return copied configs for one chapter and day, so callers can
 * change the lists without touching the asset. The two count methods read straight from the asset.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using Match3;
using FendaDex;

namespace Match3
{
	[CreateAssetMenu]
    public class StoryConfig : ScriptableObject
    {
    	//Story Configs
		[HideInInspector] public int currentId;
		[HideInInspector] public int version;
		public List<ChapterConfig> chapters;

		public List<MissionConfig> GetMissions(int chapter, int day)
		{
			// Only a chapter at or past the end returns null; a bad day index is left to List
			// indexing.
			if (chapter >= chapters.Count)
			{
				return null;
			}

			List<MissionConfig> resultList = new List<MissionConfig>();

			for (int i = 0; i < chapters[chapter].days[day].missions.Count; i++)
			{
				resultList.Add(new MissionConfig(chapters[chapter].days[day].missions[i]));
			}

			return resultList;
		}

		public List<NarrativeConfig> GetNarratives(int chapter, int day)
		{
			if (chapter >= chapters.Count)
			{
				return null;
			}

			List<NarrativeConfig> resultList = new List<NarrativeConfig>();

			for (int i = 0; i < chapters[chapter].days[day].narratives.Count; i++)
			{
				resultList.Add(new NarrativeConfig(chapters[chapter].days[day].narratives[i]));
			}

			return resultList;
		}

		public int GetNumberOfDaysInChapter(int chapter)
		{
			return chapters[chapter].days.Count;
		}

		public int GetNumberOfMissionInDay(int chapter, int day)
		{
			return chapters[chapter].days[day].missions.Count;
		}
    }
}
