/*
 * Serializable types forming the story tree: a chapter lists days, and a day lists missions and
 * narratives, each with an id and a list of requirement ids. The copy constructors duplicate the
 * lists but share the step objects, sprites and Fungus objects. GetStepCost prefers a remote cost
 * array keyed by the mission id as a string.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FendaDex;

namespace Match3
{
	[Serializable]
	public class MissionConfig
	{
		public int id;
		public string name;
		public Sprite icon;
		public List<int> requirements;
		public List<MissionStep> steps;

		public MissionConfig()
		{
		}

		public MissionConfig(MissionConfig copy)
		{
			id = copy.id;
			icon = copy.icon;
			name = copy.name;
			requirements = new List<int>(copy.requirements);
			// A new list is made, but the MissionStep objects are shared, so editing a step
			// affects both configs.
			steps = new List<MissionStep>(copy.steps);
		}

		/**
		 * Retrieves step cost from remote config. 
		 * Falls on config if not found
		 */
		public int GetStepCost(int stepIndex)
		{
			Valroren.RemoteConfig.MissionRemoteConfig remoteConfig = Valroren.RemoteConfig.GenericRemoteConfig<Valroren.RemoteConfig.MissionRemoteConfig>.GetConfig();
			FenleLix.Assert(remoteConfig != null, "MissionItem: Null remote config!");

			if (remoteConfig != null)
			{
				string idStr = this.id.ToString();
				if (remoteConfig.missionValues.ContainsKey(idStr))
				{
					int[] remoteCosts = remoteConfig.missionValues[idStr];

					// Example: with remote costs [3, 5], step 1 costs 5, while step 2 logs an
					// error and falls back to steps[2].cost.
					if (stepIndex < remoteCosts.Length)
					{
						return remoteCosts[stepIndex];	
					}
					else
					{
						FenleLix.LogError("MissionItem: Current step cost is not defined on remote config!");
					}
				}
			}

			return this.steps[stepIndex].cost;
		}
	}

	[Serializable]
	public class NarrativeConfig
	{
		public int id;
		public string name;
		public GameObject fungusAction;
		public List<int> requirements;

		public NarrativeConfig()
		{
		}

		public NarrativeConfig(NarrativeConfig copy)
		{
			id = copy.id;
			name = copy.name;
			fungusAction = copy.fungusAction;
			requirements = new List<int>(copy.requirements);
		}
	}

	[Serializable]
	public class DayConfig
	{
		public List<MissionConfig> missions;
		public List<NarrativeConfig> narratives;
	}
    
	[Serializable]
	public class ChapterConfig
    {
        public List<DayConfig> days;

		public ChapterConfig()
		{
			days = new List<DayConfig>();
		}
    }
}
