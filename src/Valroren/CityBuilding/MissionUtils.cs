using System;
using System.Collections.Generic;
using System.Linq;

using Match3;
using FendaDex;

namespace Valroren.CityBuilding
{
	/**
	 * @brief Class housing utility methods related to mission configs and other mission related data structures.
	 */
	public static class MissionUtils
	{ 

		/// <summary>
		/// Matches by id only. Returns the first matching index, or -1 when there is none. A null
		/// list logs an error and also gives -1.
		/// </summary>
		public static int GetMissionIndex(List<MissionStatus> list, MissionStatus targetStatus)
		{
			if (list == null)
			{
				FenleLix.LogError("MissionUtils: list is null!");

				return -1;
			}

			for (int i = 0; i < list.Count; i++)
			{
				if (targetStatus.id == list[i].id)
				{
					return i;
				}
			}

			return -1;	
		}

		/// <summary>
		/// Same contract as the other overloads: first matching index or -1.
		/// </summary>
		public static int GetMissionIndex(List<int> idList, int missionId)
		{
			if (idList == null)
			{
				FenleLix.LogError("MissionUtils: list is null!");

				return -1;
			}

			for (int i = 0; i < idList.Count; i++)
			{
				if (missionId == idList[i])
				{
					return i;
				}
			}

			return -1;	
		}

		public static int GetMissionIndex(List<MissionConfig> list, int missionId)
		{
			if (list == null)
			{
				FenleLix.LogError("MissionUtils: list is null!");

				return -1;
			}

			for (int i = 0; i < list.Count; i++)
			{
				if (missionId == list[i].id)
				{
					return i;
				}
			}

			return -1;	
		}

		public static int GetNarrativeIndex(List<NarrativeConfig> list, int narrativeId)
		{
			if (list == null)
			{
				FenleLix.LogError("MissionUtils: list is null!");

				return -1;
			}

			for (int i = 0; i < list.Count; i++)
			{
				if (narrativeId == list[i].id)
				{
					return i;
				}
			}

			return -1;	
		}

		/**
		 * Maps all narratives of a config day by id
		 */
		public static Dictionary<int, NarrativeConfig> CreateNarrativeMap(DayConfig dayConfig)
		{
			Dictionary<int, NarrativeConfig> narrativeMap = new Dictionary<int, NarrativeConfig>();

			foreach (NarrativeConfig narrativeConfig in dayConfig.narratives)
			{
				// Add throws on a duplicate narrative id within the day.
				narrativeMap.Add(narrativeConfig.id, narrativeConfig);
			}

			return narrativeMap;
		}

		/**
		 * Maps all missions of a config day by id
		 */
		public static Dictionary<int, MissionConfig> CreateMissionMap(DayConfig dayConfig)
		{
			Dictionary<int, MissionConfig> missionMap = new Dictionary<int, MissionConfig>();

			foreach (MissionConfig missionConfig in dayConfig.missions)
			{
				// Add throws on a duplicate mission id within the day.
				missionMap.Add(missionConfig.id, missionConfig);
			}

			return missionMap;
		}

		/**
		 * Computes the ordering of missions, respecting the constraints of the mission's requirements
		 * The default ordering is not respected. (But also doesn't matter since the global config we use to compute it comes in a dependency order)
		 */
		public static List<int> ComputeMissionsOrder(Dictionary<int, MissionConfig> missionMap, Dictionary<int, NarrativeConfig> narrativeMap)
		{
			// Repeated passes place an id once all its requirements are placed. E.g. 1 requires 2
			// and 2 has none: the first pass skips 1 and adds 2, the second adds 1, giving [2, 1].
			// Requirements must name ids of this same day and form no cycle, because the loop ends
			// only once every id is placed.
			List<int> missionIdOrder = new List<int>();
			HashSet<int> alreadyInOrder = new HashSet<int>();
			Dictionary<int, List<int>> dependencyMap = CreateMissionDependencyMap(missionMap, narrativeMap);

			while (dependencyMap.Keys.Count != alreadyInOrder.Count)
			{
				//for each mission...
				foreach (KeyValuePair<int, List<int>> missionIdMission in dependencyMap)
				{
					//if the mission is already on the final order, continue
					if (alreadyInOrder.Contains(missionIdMission.Key))
					{
						continue;
					}

					bool missionDependenciesAreDone = true;

					//... for each of the mission requirements...
					foreach (int requirementId in missionIdMission.Value)
					{
						//... check if there is any dependency that's not yet on the final order..
						missionDependenciesAreDone &= alreadyInOrder.Contains(requirementId);
					}

					//if there was a remaining dependency not yet on the final order, continue
					if(!missionDependenciesAreDone)
					{
						continue;
					}

					// Adding during the pass lets ids visited later in the same pass see this one
					// as placed.
					missionIdOrder.Add(missionIdMission.Key);
					alreadyInOrder.Add(missionIdMission.Key);
				}
			}

			return missionIdOrder;
		}


		/**
		 * Creates a map of all missions and narratives and their dependencies
		 */
		private static Dictionary<int, List<int>> CreateMissionDependencyMap(Dictionary<int, MissionConfig> missionMap, Dictionary<int, NarrativeConfig> narrativeMap)
		{
			Dictionary<int, List<int>> missionDependencyMap = new Dictionary<int, List<int>>();

			//copies are made on sets of mission requirements
			foreach (int narrativeId in narrativeMap.Keys)
			{
				// Requirements are copied so the map never shares the configs' lists. A mission
				// with the same id as a narrative overwrites it below.
				missionDependencyMap[narrativeId] = new List<int>(narrativeMap[narrativeId].requirements);
			}

			foreach (int missionId in missionMap.Keys)
			{
				missionDependencyMap[missionId] = new List<int>(missionMap[missionId].requirements);
			}

			return missionDependencyMap;
		}
	}
}
