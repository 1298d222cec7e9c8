using System;
using System.Collections.Generic;

using UnityEngine;

using Fungus;

using Match3;

using FendaDex;
using FendaDex.Persistence;

namespace Valroren.CityBuilding
{
	/// <summary>
	/// A class that assesses the map state (e.g. after a cancelled download) and corrects it if necessary.
	/// </summary>
	public class MapPersistenceRebuilder
	{
		private const string REBUILD_TRIGGER_KEY = "ShouldRebuildMapPersistence";

		/// <summary>
		/// Indexed by chapter: dlcs[i] must be chapter i's package, with at least current chapter +
		/// 1 entries.
		/// </summary>
		private List<IStoryPackage> dlcs;

		private MapDB mapDb;

		private Dictionary<int, MissionStatus> activeMissions;
		private HashSet<int> completedMissions;

		private readonly TPObjectSerializer objectSerializer;
		private readonly IMissionPersistence missionPersistence;

		public MapPersistenceRebuilder(List<IStoryPackage> dlcs)
		{
			this.dlcs = dlcs;
			mapDb = MapDB.GetDB();
			objectSerializer = new TPObjectSerializer();
			missionPersistence = new MissionPersistence();
		}

		public void RebuildPersistence()
		{
			if (!ShouldRebuild())
			{
				return;
			}

			try
			{
				InitMapPersistence();

				// The reset must come first. ApplyChanges only writes the final states of
				// ChangeObject commands, so any element not touched by an applied step would
				// otherwise keep its previous state.
				ResetMapDb();

				//Get the current chapter, apply all dlcs up to the current chapter
				int currentChapter = PlayerStatus.GetCurrentChapter();
				for(int i = 0; i <= currentChapter; i++)
				{
					ApplyChapter(dlcs[i], i);
				}

				//Save the persistence changes
				mapDb.CommitMapElements();

				//if this repeatedly fails to save, we don't want the trigger to repeatedly trigger.
				objectSerializer.SerializeAndSave(REBUILD_TRIGGER_KEY, false);
			}
			catch(Exception e)
			{
				// The trigger is only cleared after a successful commit, so an exception leaves it
				// set and the rebuild runs again next time.
				FenleLix.LogError("MapPersistenceRebuilder: Exception on rebuild! " + e.Message);
			}
		}

		/**
		 * Resets all map elements to the initial state
		 */
		private void ResetMapDb()
		{
			// The pool holds elements from every package, not only those up to the current
			// chapter, so later chapters' elements are reset too.
			MapElementsPool mapElementsPool = InitMapElementsPool();
			List<MapElementConfig> elementConfigs = mapElementsPool.GetAllMapElementConfigs();

			foreach(MapElementConfig config in elementConfigs)
			{
				mapDb.UpdateOrCreateMapElement(config.ObjId, config.InitialState, string.Empty, false);
			}
		}

		private MapElementsPool InitMapElementsPool()
		{
			MapElementsPool mapElementsPool = new MapElementsPool();
			foreach (IStoryPackage story in dlcs)
			{
				mapElementsPool.AddMapElements(story.GetChangleableObjectDlcConfig());
			}

			return mapElementsPool;
		}

		//Public api

		/* 
		 * Sets a trigger to reassess and rebuild the map persistence.
		 * This should happen after a failed download
		 */
		public static void SetRebuildTrigger()
		{
			// A fresh serializer is enough, since ShouldRebuild reads the flag back by the same
			// key.
			TPObjectSerializer objectSerializer = new TPObjectSerializer();
			objectSerializer.SerializeAndSave(REBUILD_TRIGGER_KEY, true);
		}

		/**
		 * Checks if the flag is raised for rebuilding the map persistence.
		 */
		private bool ShouldRebuild()
		{
			return objectSerializer.LoadAndDeserialize<bool>(REBUILD_TRIGGER_KEY);
		}

		private void InitMapPersistence()
		{
			List<MissionStatus> savedStatusList = missionPersistence.GetActiveMissions();

			//refresh our persitence data structures
			activeMissions = new Dictionary<int, MissionStatus>();
			foreach (MissionStatus status in savedStatusList)
			{
				// Indexing instead of Add means a duplicate id keeps the last saved status instead
				// of throwing.
				activeMissions[status.id] = status;
			}

			completedMissions = new HashSet<int>(missionPersistence.GetCompletedMissions());
		}

		private void ApplyChapter(IStoryPackage storyPackage, int chapterIndex)
		{
			// Earlier chapters apply every day. The current chapter stops at the current day, and
			// if that day is past the last one, all its days are applied.
			bool isOnCurrentChapter = (chapterIndex == PlayerStatus.GetCurrentChapter());
			int currentDay = PlayerStatus.GetCurrentDay();

			ChapterDLCConfig storyConfig = storyPackage.GetChapterDlcConfig();
			//in each day...
			for (int j = 0; j < storyConfig.days.Count; j++)
			{
				DayConfig dayConfig = storyConfig.days[j];

				//if it's the current day...
				if (isOnCurrentChapter && j == currentDay)
				{
					ApplyCurrentDay(dayConfig);
					// Days after the current one stay at their reset state.
					return;
				}

				//otherwise apply the whole day
				ApplyEntireDay(dayConfig);
			}
		}

		/** 
		 * Apply the changeMapObjects of an entire day, using the order config missions and narratives go in
		 */
		private void ApplyEntireDay(DayConfig dayConfig)
		{
			Dictionary<int, MissionConfig> missionMap = MissionUtils.CreateMissionMap(dayConfig);
			Dictionary<int, NarrativeConfig> narrativeMap = MissionUtils.CreateNarrativeMap(dayConfig);
			// Order comes from requirements, not list position. A mission applies all of its steps
			// in list order.
			List<int> missionOrder = MissionUtils.ComputeMissionsOrder(missionMap, narrativeMap);

			//go through the order, applying changes to the map_elements
			foreach (int missionId in missionOrder)
			{
				//id is a mission id
				if (missionMap.ContainsKey(missionId))
				{
					// If an id is both a mission and a narrative, the mission branch wins.
					MissionConfig mission = missionMap[missionId];
					//apply all step changes to the persistence layer
					foreach (MissionStep step in mission.steps)
					{
						ApplyChanges(step.fungusAction);
					}
				}
				//id is a narrative id
				else if (narrativeMap.ContainsKey(missionId))
				{
					NarrativeConfig narrative = narrativeMap[missionId];
					ApplyChanges(narrative.fungusAction);
				}
			}
		}

		/**
		 * Apply all the changeMapObjects of the current day, using the config order
		 * The commands executed respect completed missions and their steps, and any currently active mission steps are also applied
		 * Commands are always run for narratives as all narratives are completed once
		 */
		private void ApplyCurrentDay(DayConfig dayConfig)
		{
			Dictionary<int, MissionConfig> missionMap = MissionUtils.CreateMissionMap(dayConfig);
			Dictionary<int, NarrativeConfig> narrativeMap = MissionUtils.CreateNarrativeMap(dayConfig);
			List<int> missionOrder = MissionUtils.ComputeMissionsOrder(missionMap, narrativeMap);

			//go through the order, applying changes to the map_elements
			foreach (int missionId in missionOrder)
			{
				//check if the mission is completed..					
				if (!IsMissionCompleted(missionId) && !IsMissionActive(missionId))
				{
					// This check covers narrative ids too, so a narrative is applied only if its
					// id is in the completed or active set.
					continue;
				}

				//mission case
				if (missionMap.ContainsKey(missionId))
				{
					MissionConfig mission = missionMap[missionId];
					
					//for missions active, we have to stop at the steps already completed
					int executeUntilStepIndex = IsMissionActive(missionId) ? GetCurrentCompletedSteps(mission.id) : mission.steps.Count;

					//apply all step changes to the persistence layer
					for (int i = 0; i < mission.steps.Count && i < executeUntilStepIndex; i++)
					{
						MissionStep step = mission.steps[i];
						ApplyChanges(step.fungusAction);
					}
				}
				//narrative case
				//we always assume the narrative was completed as the narrative is only shown once
				else if (narrativeMap.ContainsKey(missionId))
				{
					NarrativeConfig narrative = narrativeMap[missionId];
					ApplyChanges(narrative.fungusAction);
				}
			}
		}

		/**
		 * Whether a missions currently being worked on
		 */
		private bool IsMissionActive(int missionId)
		{
			return activeMissions.ContainsKey(missionId);
		}

		/**
		 * Whether we've already completed a mission. 
		 * This means all its steps are already done
		 */
		private bool IsMissionCompleted(int missionId)
		{
			return completedMissions.Contains(missionId);
		}

		/**
		 * Assumes the mission is currently in progress, otherwise returns 0
		 */
		private int GetCurrentCompletedSteps(int missionId)
		{
			// Returns 0 for an unknown id.
			if (!IsMissionActive(missionId))
			{
				return 0;
			}

			return activeMissions[missionId].completedSteps;
		}

		/**
		 * Assumes the mission is not started yet, applying all the changes which it makes.
		 */
		private void ApplyChanges(GameObject stepFungusAction)
		{
			if (stepFungusAction == null)
			{
				FenleLix.LogError("MapPersistenceRebuilder: fungus object is null");
				return;
			}

			// The Flowchart may sit on a child, and blocks are read from the Flowchart's own
			// GameObject. Commands are never run; only their target states are read.
			Flowchart flowchart = stepFungusAction.GetComponentInChildren<Flowchart>();
			List<Block> allBlocks = new List<Block>(flowchart.GetComponents<Block>());

			//for each block of our fungus objects
			foreach (Block block in allBlocks)
			{
				//for each command
				foreach (Command command in block.CommandList)
				{
					if (!(command is ChangeObject))
					{
						continue;
					}

					ChangeObject changeObjectCommand = (ChangeObject) command;

					//update or create the map element using the final state
					mapDb.UpdateOrCreateMapElement(changeObjectCommand.UniqueId, changeObjectCommand.StateId, string.Empty);
				}
			}
		}
	}
}
