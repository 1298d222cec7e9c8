/*
 * Drives a debug panel that replays the story from the start up to a chosen chapter, day and
 * mission. Awake builds chapter, day and mission toggle lists from MissionManager's story config,
 * and each selection writes into the shared _selected fields: picking a chapter rebuilds the day
 * list, and picking a day rebuilds the mission list. ApplyStoryState rewinds progress and map
 * elements to chapter 0, day 0. It then completes narratives and missions in turn, running each
 * one's ChangeObject commands on the map. It stops once the selected mission is reached on the
 * selected day, and commits all map changes at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using UnityEngine.UI;

using Fungus;
using Match3;
using AutoCore;
using FendaDex;
using FendaDex.Persistence;
using Valroren.CityBuilding;
using static Valroren.CityBuilding.Map;

namespace CityBuilding
{
	public class MissionQATool : MonoBehaviour
	{
		/// <summary>
		/// Set in Awake, so it points at whichever instance woke last.
		/// </summary>
		public static MissionQATool instance { get; private set; }


		//Chapter materials
		public GameObject chapterButtonPrefab;
		public GameObject dayButtonPrefab;
		public GameObject missionButtonPrefab;

		/// <summary>
		/// Parents for the instantiated toggles; each must carry a ToggleGroup, which the Init
		/// methods assert.
		/// </summary>
		public GameObject chapterList;
		public GameObject dayList;
		public GameObject missionList;


		//Story stuff
		private List<Toggle> _listedChapters = null;
		private ToggleGroup _chaptersGroup = null;
		/// <summary>
		/// Zero-based index into StoryConfig.chapters, shared by the UI handlers and
		/// ApplyStoryState.
		/// </summary>
		private int _selectedChapter;

		private List<Toggle> _listedDays = null;
		private ToggleGroup _daysGroup = null;
		/// <summary>
		/// Zero-based index into the selected chapter's days.
		/// </summary>
		private int _selectedDay;

		private List<Toggle> _listedMissions = null;
		private ToggleGroup _missionsGroup = null;
		/// <summary>
		/// A mission id, not an index; LoadMissions sets it to -1 and then to the first listed
		/// mission's id.
		/// </summary>
		private int _selectedMission;

		//map stuff
		public void ApplyMapState(GameObject fungus, bool commit = false)
		{
			// With commit false, changes stay pending until ElementsModel.CommitChanges runs, as
			// it does at the end of ApplyStoryState.
			RunChangeObjectsCommand(fungus, commit);
		}

		/**
		 *  chapter - expected 0 index
		 *  day - expected 0 index
		 *  missionId - mission Id to stop at, negative values are clamped to 0
		 */
		public void ApplyStoryState(int chapter, int day, int missionId)
		{
			//Clamp Values
			if (chapter < 0)
			{
				chapter = 0;
			}
			else if (chapter >= MissionManager.Instance.StoryConfig.chapters.Count)
			{
				// Example: with 3 chapters, a request for chapter 5 becomes chapter 2.
				chapter = MissionManager.Instance.StoryConfig.chapters.Count - 1;
			}

			_selectedChapter = chapter;

			if (day < 0)
			{
				day = 0;   
			}
			else if (day >= MissionManager.Instance.StoryConfig.chapters[chapter].days.Count)
			{
				day = MissionManager.Instance.StoryConfig.chapters[chapter].days.Count - 1;
			}

			_selectedDay = day;

			// Only the lower bound is clamped, because this is an id rather than an index into a
			// list.
			if (missionId < 0)
			{
				missionId = 0;
			}

			_selectedMission = missionId;

			ApplyStoryState();
		}

		public void ApplyStoryState()
		{
			// Rewinds progress to chapter 0, day 0 and resets map elements without committing, so
			// the replay always starts from the beginning.
			ResetStory();
			int currentChapter = 0;
			int currentDay = 0;
			bool stopExecuting = false;

			// Completions made during the replay are not logged to analytics; logging is switched
			// back on after the loop.
			MissionManager.logAnalytics = false;

			//load the starting point
			MissionManager.Instance.LoadMissionsAndNarratives(currentDay, currentChapter);

			//chapters and days go from 0 index
			while(currentChapter < _selectedChapter || (currentChapter == _selectedChapter && currentDay < _selectedDay || (currentChapter == _selectedChapter && currentDay == _selectedDay && !stopExecuting)))
			{
				// The loop runs while progress is before the selected chapter and day, or is on
				// them with the target not yet found. Example: for chapter 1, day 2 it runs
				// through all of chapter 0 and chapter 1's days 0 and 1, then keeps going on day 2
				// until stopExecuting is set. A pending narrative is played before any mission is
				// loaded.
				if (MissionManager.Instance.HasNarrativeToPlay())
				{
					//no missions currently active, load narrative
					NarrativeConfig narrative = MissionManager.Instance.GetNarrativeUnlockById(-1);
					if(narrative != null)
					{
						// The narrative is marked complete first, and then its map commands are
						// applied.
						MissionManager.Instance.NarrativeComplete(narrative);
						ApplyMapState(narrative.fungusAction);
					}
					else
					{
						FenleLix.LogError("MissionQATool: Should have a narrative, but doesn't!");
					}
				}
				else
				{
					//get all the missions for the day until we get to our destination
					MissionManager.Instance.LoadInitialActiveMissions();

					//copy the mission lists so we can mutate it while looping
					List<MissionStatus> toPlayList = new List<MissionStatus>(MissionManager.Instance.ActiveMissions);
					foreach(MissionStatus status in toPlayList)
					{
						// On the selected day, meeting the target stops the pass before that
						// mission is played, so the map shows the state just before it. The break
						// leaves any later missions in the copy unplayed.
						if(currentChapter == _selectedChapter && currentDay == _selectedDay && status.id == _selectedMission)
						{
							stopExecuting = true;
							break;
						}

						// Every step is applied, so the map reflects the mission as fully done.
						foreach(MissionStep step in status.missionConfig.steps)
						{
							ApplyMapState(step.fungusAction);
						}

						// The mission is marked complete first, and its id is then passed to
						// narrative progression.
						MissionManager.Instance.MissionComplete(status);
						MissionManager.Instance.UpdateNarrativeProgression(status.id);
					}

				}

				//refresh current status
				currentChapter = PlayerStatus.GetCurrentChapter();
				// The loop only moves forward through what PlayerStatus reports here after the
				// completion calls above.
				currentDay = PlayerStatus.GetCurrentDay();
				// Finding the target among the newly active missions sets the stop flag, but the
				// while condition still ends the loop only on the selected chapter and day.
				foreach(MissionStatus status in MissionManager.Instance.ActiveMissions)
				{
					if(status.id == _selectedMission)
					{
						stopExecuting = true;
						break;
					}
				}
			}

			MissionManager.logAnalytics = true;
			// A single commit covers both the reset and every change made during the replay.
			ElementsModel.CommitChanges();
		}

		/**
		 * Resets the story back to the start of the current chapter and day
		 */
		public void ReloadStoryState()
		{
			// Turns on the toggle for PlayerStatus's current chapter. Because its listener is
			// attached, this runs SelectChapter, which rebuilds the day and mission lists. If that
			// toggle is already on, nothing happens.
			int currentChapter = PlayerStatus.GetCurrentChapter();

			for(int i = 0; i < _listedChapters.Count; i++)
			{
				Toggle chapterToggle = _listedChapters[i];
				//auto-check the current chapter
				if(i == currentChapter && !chapterToggle.isOn)
				{
					chapterToggle.isOn = true;
					// Tells the group which toggle is active, so the group switches the other
					// toggles off.
					_chaptersGroup.NotifyToggleOn(chapterToggle);
					break;
				}
			}
		}

		/// <summary>
		/// Only the toggle being switched on triggers selection. The toggle the group switches off
		/// is ignored, so each change calls SelectChapter once.
		/// </summary>
		public void ToggleChapter(bool toggleState, int chapter)
		{
			if (toggleState)
			{
				SelectChapter(chapter);
			}
		}

		/// <summary>
		/// Same pattern as ToggleChapter, applied to days.
		/// </summary>
		public void ToggleDay(bool toggleState, int day)
		{
			if (toggleState)
			{
				SelectDay(day);
			}
		}

		/// <summary>
		/// Same pattern as ToggleChapter; receives the mission id captured when the toggle was
		/// built.
		/// </summary>
		public void ToggleMission(bool toggleState, int missionId)
		{
			if (toggleState)
			{
				SelectMission(missionId);
			}
		}

		public void SelectChapter(int selectedChapter)
		{
			_selectedChapter = selectedChapter;

			//reset day toggles
			foreach (Toggle dayToggle in _listedDays)
			{
				// Each toggle is detached from the group before it is destroyed, so the group
				// keeps no references to destroyed toggles.
				_daysGroup.UnregisterToggle(dayToggle);
				dayToggle.group = null;
				TPApp.InstanceManager.DestroyImmediate(dayToggle.gameObject);
			}

			_listedDays.Clear();

			//recreate day toggles
			LoadDays();
			// LoadDays with no argument resets _selectedDay to 0, so this rebuilds the mission
			// list for the chapter's first day.
			SelectDay(_selectedDay);
		}

		public void SelectDay(int selectedDay)
		{
			_selectedDay = selectedDay;

			//reset Mission Toggles
			foreach (Toggle missionToggle in _listedMissions)
			{
				missionToggle.group = null;
				_missionsGroup.UnregisterToggle(missionToggle);
				// Missions are cleared the same way as days; LoadMissions then rebuilds the list
				// and selects the first entry.
				TPApp.InstanceManager.DestroyImmediate(missionToggle.gameObject);
			}

			_listedMissions.Clear();

			//recreate missions
			LoadMissions();
		}

		public void SelectMission(int selectedMission)
		{
			// Only records the id; nothing runs until ApplyStoryState is called.
			_selectedMission = selectedMission;
		}

		/**
		 * Executes the fungus ChangeObject commands of a sequence
		 */
		private void RunChangeObjectsCommand(GameObject fungusSequence, bool commit = false)
		{
			// A null sequence is logged and skipped, so nothing changes and nothing is committed.
			if (fungusSequence == null)
			{
				FenleLix.LogError("MissionQATool: fungus object is null");
				return;
			}

			Flowchart flowchart = fungusSequence.GetComponentInChildren<Flowchart>();
			// Blocks are read from the Flowchart's own GameObject, which is found in the
			// sequence's children.
			List<Block> allBlocks = new List<Block>(flowchart.GetComponents<Block>());

			foreach (Block block in allBlocks)
			{
				foreach (Command command in block.CommandList)
				{
					// Only ChangeObject commands are used; every other command type in the blocks
					// is skipped.
					if (command is ChangeObject)
					{
						ChangeObject changeObjectCommand = (ChangeObject) command;

						// The element config is looked up by the command's UniqueId and decides
						// which of the two branches below runs.
						MapElementConfig MapElementConfig = ElementsModel.GetMapElementConfig(changeObjectCommand.UniqueId);

						//For customizable objects, set to the first step we find
						if (MapElementConfig.IsCustomizableState(changeObjectCommand.StateId))
						{
							//load customizable items to the first item of the state
							ChangeElementsParameters changeElementsParameters = new ChangeElementsParameters(
								changeObjectCommand.UniqueId, 
								changeObjectCommand.StateId, 
								MapElementConfig.CustomizableState.Options[0].OptionId, //just pick the first option
								false, 
								null
							);

							// For customizable states, the first option is both recorded as the
							// state and applied to the element.
							ElementsModel.ChangeMapElementState(changeElementsParameters);
							ElementsModel.ApplyMapElementChanges(changeElementsParameters);
						}

						// The two checks are independent: a state matching both runs both
						// branches, and a state matching neither changes nothing.
						if (MapElementConfig.IsStaticState(changeObjectCommand.StateId))
						{
							//for static states, just execute the command normally
							changeObjectCommand.ChangeMapObject();
						}


					}
				}
			}

			// Without a commit, the changes stay pending in ElementsModel.
			if (commit)
			{
				ElementsModel.CommitChanges();
			}
		}

		public void ResetStory()
		{
			// Clears MissionManager's data, moves progress to chapter 0, day 0, and returns each
			// element from the loaded DLCs to its initial state. Nothing is committed here.
			MissionManager.Instance.ClearDataForNextDay();

			//go back to the first chapter and day
			PlayerStatus.SetCurrentChapter(0);
			PlayerStatus.SetCurrentDay(0);

			// The pool is rebuilt on each call from the DLCs that are currently loaded.
			MapElementsPool mapElementsPool = new MapElementsPool();
			mapElementsPool.AddMapElementsFromLoadedDLCs();
			List<MapElementConfig> allConfigs = mapElementsPool.GetAllMapElementConfigs();

			//reset all objects to the initial state
			foreach (MapElementConfig config in allConfigs)
			{
				ChangeElementsParameters changeElementsParameters = new ChangeElementsParameters(
					config.ObjId,
					config.InitialState,
					false
				);

				//Change state to init state, with no commit
				ElementsModel.ChangeMapElementState(changeElementsParameters);
			}
		}
		#region UI elements


		private void InitChapters()
		{
			// The chapter from the saved progress decides which toggle starts on and becomes
			// _selectedChapter.
			int currentChapter = PlayerStatus.GetCurrentChapter();

			_chaptersGroup = chapterList.GetComponent<ToggleGroup>();
			FenleLix.Assert(_chaptersGroup != null, "MissionQATool: Chapter List should have a ToggleGroup");

			List<ChapterConfig> chaptersConfig = MissionManager.Instance.StoryConfig.chapters;
			_listedChapters = new List<Toggle>(chaptersConfig.Count);
			int chapterIndex = 0;
			Toggle chapterButton;
			foreach (ChapterConfig chapter in chaptersConfig)
			{
				// A per-iteration copy, so each listener keeps its own index instead of the final
				// value of chapterIndex.
				int cIndex = chapterIndex;
				chapterButton = TPApp.InstanceManager.InstantiateAs<Toggle>(chapterButtonPrefab, chapterList.transform, false);

				//Set up toggle state
				chapterButton.GetComponentInChildren<Text>().text = "Chapter " + chapterIndex;
				// Chapter labels above count from 0, while day labels count from 1.
				_listedChapters.Add(chapterButton);

				// isOn is set before the listener is attached, so building the list does not run
				// ToggleChapter.
				if (chapterIndex == currentChapter)
				{
					chapterButton.isOn = true;
					_selectedChapter = currentChapter;
				}
				else
				{
					chapterButton.isOn = false;
				}

				//Register toggle
				chapterButton.group = _chaptersGroup;
				_chaptersGroup.RegisterToggle(chapterButton);

				chapterButton.onValueChanged.AddListener(
					delegate(bool toggleState)
				{
					ToggleChapter(toggleState, cIndex);
				}
				);

				chapterIndex++;
			}
		}

		/**
		 * @param selectedDay - day to toggle on, 0 index
		 */
		private void LoadDays(int selectedDay = 0)
		{
			// Reads _selectedChapter and needs _daysGroup to be set already, which InitDays does.
			List<DayConfig> daysConfig = MissionManager.Instance.StoryConfig.chapters[_selectedChapter].days;
			_listedDays = new List<Toggle>(daysConfig.Count);
			// If selectedDay is at or past the day count, no day toggle starts on.
			_selectedDay = selectedDay;

			//instantiate days
			Toggle dayButton;
			int dayIndex = 0;

			foreach (DayConfig day in daysConfig)
			{
				// A per-iteration copy for the listener, for the same reason as cIndex.
				int dIndex = dayIndex;
				dayButton = TPApp.InstanceManager.InstantiateAs<Toggle>(dayButtonPrefab, dayList.transform, false);;

				//Set up toggle state
				dayButton.GetComponentInChildren<Text>().text = "Day " + (dayIndex + 1); //Days are start to 1
				_listedDays.Add(dayButton);
				// As with chapters, the initial isOn is set before the listener exists.
				if (dayIndex == _selectedDay)
				{
					dayButton.isOn = true;
					_selectedDay = dayIndex;
				}
				else
				{
					dayButton.isOn = false;
				}

				//Register toggle
				dayButton.group = _daysGroup;
				_daysGroup.RegisterToggle(dayButton);

				dayButton.onValueChanged.AddListener(
					delegate(bool toggleState)
				{
					ToggleDay(toggleState, dIndex);
				}
				);

				dayIndex++;
			}
		}

		private void InitDays()
		{
			// Uses the saved day, so the initial selection matches the saved chapter and day.
			int currentDay = PlayerStatus.GetCurrentDay();

			//toggle group for day buttons
			_daysGroup = dayList.GetComponent<ToggleGroup>();
			FenleLix.Assert(_daysGroup != null, "MissionQATool: Day List should have a ToggleGroup");

			LoadDays(currentDay);
		}

		private void LoadMissions()
		{
			//missions toggle state
			List<MissionConfig> missionsConfig = MissionManager.Instance.StoryConfig.chapters[_selectedChapter].days[_selectedDay].missions;
			_listedMissions = new List<Toggle>(missionsConfig.Count);
			_selectedMission = -1;

			//instantiate missions
			Toggle missionButton;
			foreach (MissionConfig mission in missionsConfig)
			{
				// The listener captures the mission id rather than the mission's position in the
				// list.
				int missionId = mission.id;
				missionButton = TPApp.InstanceManager.InstantiateAs<Toggle>(missionButtonPrefab, missionList.transform, false);

				// The button's MissionItemQA shows the mission's icon, id and name.
				missionButton.GetComponent<MissionItemQA>().SetDisplay(mission.icon, mission.id, mission.name);

				_listedMissions.Add(missionButton);

				//toggle state
				missionButton.group = _missionsGroup;
				_missionsGroup.RegisterToggle(missionButton);

				missionButton.onValueChanged.AddListener(
					delegate(bool toggleState)
				{
					ToggleMission(toggleState, missionId);
				}
				);
			}

			// Setting isOn below also fires ToggleMission with this same id, because the listeners
			// are already attached at that point.
			_selectedMission = missionsConfig[0].id;
			//this must be called for the toggle group object to resolve _isOn
			_listedMissions[0].isOn = true;
			_missionsGroup.NotifyToggleOn(_listedMissions[0]);
		}

		private void InitMissions()
		{
			//toggle group for mission buttons
			_missionsGroup = missionList.GetComponent<ToggleGroup>();
			FenleLix.Assert(_missionsGroup != null, "MissionQATool: Mission List should have a ToggleGroup");

			LoadMissions();
		}

		private void Awake()
		{
			// The Init calls run in dependency order: chapters set _selectedChapter, days use it
			// and set _selectedDay, and missions use both.
			instance = this;
			InitChapters();
			
			InitDays();
			
		    InitMissions();
		}

		#endregion
	}
}
