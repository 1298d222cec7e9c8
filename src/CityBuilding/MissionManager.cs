/*
 * Tracks the player's story progress as chapters of days, where each day has missions and
 * narratives that unlock one another through lists of requirement ids. Setup must run first: it
 * sets the static Instance, builds the StoryConfig from the loaded story packages, and loads the
 * current day's state. Completing a step, a mission or a narrative strips its id from the
 * requirement lists of what is still available, and anything left with no requirements is returned
 * or activated. The day's state is saved as comma-separated strings through PlayerStatus, and
 * reloading replays those completions against fresh config. The System.Action fields let the HUD
 * react to each change.
 */
using System.Collections.Generic;
using System.Text;
using Fungus;
using Match3;
using Valroren;
using Valroren.Analytics;
using Valroren.AsyncAwait;
using Valroren.CityBuilding;
using Valroren.RemoteConfig;
using Valroren.ScreenFlow;
using FendaDex;
using UnityEngine;

namespace CityBuilding {
    public class MissionManager : MonoBehaviour {
        /// <summary>
        /// Used both as the name of a Fungus flowchart variable that marks a narrative as the
        /// tutorial and as the base of the PlayerPrefs key that stores its TutorialStatus.
        /// </summary>
        public const string HAS_STARTED_MATCH3_ONCE_KEY = "HasPlayedMatch3";
        /// <summary>
        /// Stored as an int in PlayerPrefs. A missing key reads back as 0, which is NotPlayed.
        /// </summary>
        public enum TutorialStatus {
            NotPlayed = 0,
            PlayedFirstStep = 1,
            PlayedSecondStep = 2,
        }
        /// <summary>
        /// Assigned in Setup. The static GetPlayerFinishedStory depends on it, so it must be set
        /// before that call.
        /// </summary>
        public static MissionManager Instance { get; private set; }

        /// <summary>
        /// Each event is null-checked before it is invoked, so subscribers are optional.
        /// </summary>
        public System.Action OnCompleteMission;
        public System.Action OnCompleteDay;
        public System.Action OnCompleteChapter;
        public System.Action OnUpdateWarningSign;
        public System.Action OnFinishTutorialDialogue;
        public System.Action OnStepCompleted;

        private StoryConfig storyConfig;
        public StoryConfig StoryConfig {  get { return storyConfig; } }

        /// <summary>
        /// Missions of the current day that are neither active nor completed. Their requirement
        /// lists shrink as prerequisite missions or narratives finish.
        /// </summary>
        private List<MissionConfig> _dayAvailableMissions;
        private List<NarrativeConfig> _dayAvailableNarratives;
        /// <summary>
        /// Saved as "id=completed/total" entries, for example "4=2/5,7=0/-1".
        /// </summary>
        private List<MissionStatus> _dayActiveMissions;
        /// <summary>
        /// Ids of missions completed today. Its Count is mirrored into PlayerStatus total completed
        /// missions, and IsDayCompleted compares that total.
        /// </summary>
        private List<int> _dayCompletedMissions;
        private List<int> _dayCompletedNarratives;
        private bool _warningSignActive = false;
        /// <summary>
        /// This PlayerPrefs key is used without the save profile prefix, unlike the tutorial key
        /// built in HandleTutorial.
        /// </summary>
        private static readonly string INTRO_WATCHED = "_HasWatchedIntro";
        public bool WarningSignActive {
            get { return this._warningSignActive; }
            // The setter raises OnUpdateWarningSign on every assignment, even when the value does
            // not change.
            set {
                this._warningSignActive = value;
                if (OnUpdateWarningSign != null) {
                    OnUpdateWarningSign();
                }
            }
        }

        public List<MissionStatus> ActiveMissions {
            get {
                // The list is created lazily, so callers that read it before any load get an empty
                // list instead of null.
                if (this._dayActiveMissions == null) {
                    this._dayActiveMissions = new List<MissionStatus>(6);
                }
                return this._dayActiveMissions;
            }
        }

        /// <summary>
        /// Returns a percentage. For example, 2 completed of 5 missions in the day gives 40. A day
        /// with no missions gives 0, which avoids dividing by zero.
        /// </summary>
        public float GetDayProgress(){
            int chapterNumber = PlayerStatus.GetCurrentChapter();
            int currentDay = PlayerStatus.GetCurrentDay();
            int completedMissions = this._dayCompletedMissions.Count;
            int totalMissions = storyConfig.GetNumberOfMissionInDay(chapterNumber, currentDay);
            float progress = (totalMissions == 0) ? 0f : (float)completedMissions / (float)totalMissions;
            return 100f * progress;
        }

        /// <summary>
        /// Wipes the saved day state first and then the in-memory lists. The asserts expect
        /// LoadMissionsAndNarratives to have created every list already. Empty saved strings make
        /// the next load treat the day as fresh.
        /// </summary>
        public void ClearDataForNextDay(){
            PlayerStatus.SetTotalCompletedMissions(0);
            PlayerStatus.SetActiveMissions(string.Empty);
            PlayerStatus.SetCompletedMissions(string.Empty);
            PlayerStatus.SetCompletedNarratives(string.Empty);

            FenleLix.Assert(this._dayActiveMissions != null, "MissionManager: _dayActiveMission is null");
            _dayActiveMissions.Clear();

            FenleLix.Assert(this._dayAvailableMissions != null, "MissionManager: _dayAvailableMissions is null");
            _dayAvailableMissions.Clear();

            FenleLix.Assert(this._dayAvailableNarratives != null, "MissionManager: _dayAvailableNarratives is null");
            _dayAvailableNarratives.Clear();

            FenleLix.Assert(this._dayCompletedMissions != null, "MissionManager: _dayCompletedMissions is null");
            _dayCompletedMissions.Clear();

            FenleLix.Assert(this._dayCompletedNarratives != null, "MissionManager: _dayCompletedNarratives is null");
            _dayCompletedNarratives.Clear();
        }

        /// <summary>
        /// Builds the StoryConfig in memory, with one chapter per loaded package. Chapter indices
        /// therefore follow the order of StoryDLCManager.LoadedDLCs. Each package's character pool
        /// is registered alongside its chapter.
        /// </summary>
        private void LoadStoryConfg(){
            List<IStoryPackage> availablePackages = StoryDLCManager.Instance.LoadedDLCs;

            this.storyConfig = ScriptableObject.CreateInstance<StoryConfig>();
            this.storyConfig.chapters = new List<ChapterConfig>();

            foreach(IStoryPackage package in availablePackages) {
                ChapterDLCConfig chapter = package.GetChapterDlcConfig();
                ChapterConfig chapterConfig = new ChapterConfig();
                // Copies the package's day list into a new list, so later changes to the chapter's
                // list do not alter the package's list.
                chapterConfig.days = new List<DayConfig>(chapter.days);
                this.storyConfig.chapters.Add(chapterConfig);

                CharacterPoolConfig characterPool = package.GetCharacterPoolConfig();
                CharacterPool.AddConfig(characterPool);
            }
        }

        /// <summary>
        /// A negative argument means "use the saved value", so day or chapter 0 can still be passed
        /// explicitly.
        /// </summary>
        public void LoadMissionsAndNarratives(int currentDay = -1, int currentChapter = -1){
            // only load missions if player hasn't finished the story
            if(!GetPlayerFinishedStory()){
                currentDay = (currentDay >= 0) ? currentDay : PlayerStatus.GetCurrentDay();
                currentChapter = (currentChapter >= 0) ? currentChapter : PlayerStatus.GetCurrentChapter();

                // StoryConfig.GetMissions and StoryConfig.GetNarratives supply the day's lists,
                // which the loaders below trim in place.
                this._dayAvailableMissions = this.storyConfig.GetMissions(currentChapter, currentDay);
                this._dayAvailableNarratives = this.storyConfig.GetNarratives(currentChapter, currentDay);

                // Completed missions and narratives load before active missions. They remove
                // finished entries and satisfied requirements from the available lists, and
                // LoadActiveMissions then relies on the completed count and on what remains
                // available.
                LoadCompletedMissions();
                LoadCompletedNarratives();

                LoadActiveMissions();
            } else {
                // Once the story is finished, empty lists keep the other methods working without
                // null checks.
                this._dayAvailableMissions = new List<MissionConfig>(6);
                this._dayAvailableNarratives = new List<NarrativeConfig>(6);
                this._dayCompletedMissions = new List<int>(6);
                this._dayCompletedNarratives = new List<int>(6);
                this._dayActiveMissions = new List<MissionStatus>(6);
            }
        }

        /// <summary>
        /// Activates every available mission that has no requirements. It goes through the static
        /// Instance rather than this.
        /// </summary>
        public void LoadInitialActiveMissions(){
            MissionConfig[] starterMissions = Instance.GetStartMissions();
            for (int i = 0; i < starterMissions.Length; ++i) {
                AddNewActiveMission(starterMissions[i]);
            }
        }

        /// <summary>
        /// OnStepCompleted fires before validation, so it fires even when the mission is not
        /// active. The return value is a narrative unlocked by finishing every step, or null.
        /// </summary>
        public NarrativeConfig StepComplete(MissionStatus newStatus){
            if (OnStepCompleted != null) {
                OnStepCompleted();
            }
            if(UpdateTargetMissionStatus(newStatus)){
                this.WarningSignActive = true;

                // check if mission's all steps are done to unloackabled narrative progression
                if(newStatus.totalSteps == newStatus.completedSteps){
                    return UpdateNarrativeProgression(newStatus.id);
                }
            } else {
                FenleLix.LogError("MissionManager: completed step from mission (id: " + newStatus.id + ") that does not exist?");
            }
            return null;
        }

        /// <summary>
        /// Advances only when the next chapter is loaded, and then resets the day to 0. With 3
        /// chapters loaded, chapter 1 moves to chapter 2. Chapter 2 stays put with its day past the
        /// end, so GetPlayerFinishedStory reports true.
        /// </summary>
        public void UpdateChapterIfPossible(){
            int nextChapterCandidate = PlayerStatus.GetCurrentChapter() + 1;

            if(nextChapterCandidate < storyConfig.chapters.Count){
                PlayerStatus.SetCurrentDay(0);
                PlayerStatus.SetCurrentChapter(nextChapterCandidate);
            }
        }

        /// <summary>
        /// Returns the missions that became active as a result: either the whole next day's active
        /// list, or the missions unlocked by this completion.
        /// </summary>
        public MissionStatus[] MissionComplete(MissionStatus completedMission){
            this.WarningSignActive = false;

            int id = completedMission.id;
            // Removal depends on the equality of MissionStatus values, so the passed status should
            // match the stored one.
            this._dayActiveMissions.Remove(completedMission);
            this._dayCompletedMissions.Add(id);

            // Analytics
            if (logAnalytics) {
                // The analytics report the last completed step. With completedSteps 3, it reads
                // steps[2] and its cost.
                int stepID = completedMission.completedSteps - 1;
                MissionConfig thisMissionConfig = completedMission.missionConfig;
                FenleLix.Assert(stepID < thisMissionConfig.steps.Count);
                MissionStep currentStep = thisMissionConfig.steps[stepID];
                MissionFinishedEvent analytics = new MissionFinishedEvent(completedMission.id,
                    currentStep.description,
                    thisMissionConfig.GetStepCost(stepID));
                analytics.Submit();
            }

            // The saved total must be updated before IsDayCompleted, which reads it back from
            // PlayerStatus.
            PlayerStatus.SetTotalCompletedMissions(this._dayCompletedMissions.Count);
            if(OnCompleteMission != null){
                OnCompleteMission();
            }

            // Check whether we completed the day
            if(IsDayCompleted()){
                // Chapter completion is evaluated before the day is incremented, because
                // IsChapterCompleted reads the current day.
                bool chapterCompleted = IsChapterCompleted();
                PlayerStatus.SetCurrentDay(PlayerStatus.GetCurrentDay() + 1);

                if(chapterCompleted) {
                    // When there is no next chapter, the day stays incremented past the chapter's
                    // end, which marks the story finished.
                    UpdateChapterIfPossible();
                    if (OnCompleteChapter != null) {
                        OnCompleteChapter();
                    }
                } else {
                    if(OnCompleteDay != null) {
                        OnCompleteDay();
                    }
                }

                // The warning sign is set after the clear, and LoadMissionsAndNarratives then
                // rebuilds the new day's lists from the now-empty saved strings.
                this.ClearDataForNextDay();
                this.WarningSignActive = true;

                LoadMissionsAndNarratives();

                // This may be empty when the new day starts with a narrative, because
                // LoadActiveMissions leaves the active list empty so that the narrative plays
                // first.
                return this._dayActiveMissions.ToArray();
            } else {
                // mission may uncock new missions so we must check it
                List<MissionConfig> availableMissionsResult = new List<MissionConfig>(this._dayAvailableMissions);
                List<MissionStatus> newMissions = new List<MissionStatus>();

                for(int i = 0; i < availableMissionsResult.Count; ++i) {
                    MissionConfig cachedMission = new MissionConfig(availableMissionsResult[i]);
                    List<int> requirements = cachedMission.requirements;

                    for(int j = 0; j < requirements.Count; ++j) {
                        if(requirements[j] == id) {
                            this._dayAvailableMissions[i].requirements.RemoveAt(j);

                            if(this._dayAvailableMissions[i].requirements.Count == 0){
                                newMissions.Add(AddNewActiveMission(cachedMission));
                            }
                        }
                    }
                }

                this.SaveMissionStatus();

                return newMissions.ToArray();
            }
        }

        /// <summary>
        /// Same test as IsNextChapterDownloaded, but for any chapter index. With 3 chapters,
        /// chapter 1 gives true and chapter 2 gives false.
        /// </summary>
        public bool IsNextChapterAvaliable(int chapter){
            return StoryConfig.chapters.Count > (chapter + 1);
        }

        #region Updates & Saves & Loads & net ops
        /// <summary>
        /// Matches the active mission through MissionUtils.GetMissionIndex and replaces the stored
        /// entry with the given status. Only the active list is saved, since the completed list is
        /// unchanged.
        /// </summary>
        public bool UpdateTargetMissionStatus(MissionStatus targetStatus){
            int targetIndex = Valroren.CityBuilding.MissionUtils.GetMissionIndex(this._dayActiveMissions, targetStatus);
            if(targetIndex > -1){
                this._dayActiveMissions[targetIndex] = targetStatus;
                this.SaveActiveMissions();
                return true;
            } else {
                Debug.LogError("Missions Manager: tried to update a mission that is not current (id:" + targetStatus.id + ")");
                return false;
            }
        }

        #region Loading and saving mission status
        /// <summary>
        /// Saves completed ids first, then active entries. Each save flushes PlayerPrefs.
        /// </summary>
        public void SaveMissionStatus(){
            this.SaveCompletedMissions();
            this.SaveActiveMissions();
        }
        #endregion Loading and saving mission status
        #endregion Updates & Saves & Loads & net ops

        #region Narrative specific
        /// <summary>
        /// Mission and narrative ids share the same requirement lists, so a narrative id unlocks
        /// missions exactly as a mission id does. The narrative is recorded and removed from the
        /// available list before the scan. Both mission and narrative state are saved afterwards.
        /// </summary>
        public MissionStatus[] NarrativeComplete(NarrativeConfig narrative){
            List<MissionConfig> availableMissionsResult = new List<MissionConfig>(this._dayAvailableMissions);
            List<MissionStatus> newMissions = new List<MissionStatus>();

            int narrativeId = narrative.id;
            this._dayCompletedNarratives.Add(narrativeId);
            this._dayAvailableNarratives.Remove(narrative);

            for(int i = 0; i < availableMissionsResult.Count; ++i) {
                MissionConfig cachedMission = new MissionConfig(availableMissionsResult[i]);
                List<int> requirements = cachedMission.requirements;

                for(int j = 0; j < requirements.Count; ++j) {
                    if(requirements[j] == narrativeId) {
                        this._dayAvailableMissions[i].requirements.RemoveAt(j);

                        if(this._dayAvailableMissions[i].requirements.Count == 0){
                            newMissions.Add(AddNewActiveMission(cachedMission));
                        }
                    }
                }
            }

            this.SaveMissionStatus();
            this.SaveCompletedNarratives();

            return newMissions.ToArray();
        }

        /// <summary>
        /// Only reads the lists and changes nothing. It returns the first available narrative that
        /// has no requirements, or whose single remaining requirement is id. For example,
        /// requirements [9] with id 9 match, and [9,4] does not.
        /// </summary>
        public NarrativeConfig GetNarrativeUnlockById(int id){
            for (int i = 0; i < _dayAvailableNarratives.Count; ++i) {
                List<int> requirements = _dayAvailableNarratives[i].requirements;
                if (_dayAvailableNarratives[i].requirements.Count == 0) {
                    return _dayAvailableNarratives[i];
                }
                for (int j = 0; j < _dayAvailableNarratives[i].requirements.Count; j++) {
                    if(requirements[j] == id && _dayAvailableNarratives[i].requirements.Count == 1) {
                        return _dayAvailableNarratives[i];
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// A start narrative takes precedence over the argument whenever HasNarrativeToPlay holds.
        /// The argument is used only when no start narrative applies.
        /// </summary>
        public void PlayInitialNarrative(NarrativeConfig narrative = null){
            // remote config should not affect tutorial
            SetupIntroNarrative();

            if(HasNarrativeToPlay() || narrative != null){
                if(HasNarrativeToPlay()){
                    narrative = GetStartNarrative();
                }
                Fungus.Flowchart flowchart = narrative.fungusAction.GetComponentInChildren<Fungus.Flowchart>();
                // A flowchart that defines the match-3 key variable is treated as the tutorial,
                // which is either run through HandleTutorial or completed outright when the debug
                // skip is on.
                if (flowchart.HasVariable(HAS_STARTED_MATCH3_ONCE_KEY))
                {
                    if(!ShouldSkipTutorial()){
                        HandleTutorial(flowchart, narrative);
                    } else {
                        NarrativeComplete(narrative);
                    }
                }
                else
                {
                    // Narratives flagged empty complete immediately without loading a dialog.
                    // Otherwise, completion runs in the dialog's finish callback, which unlocks
                    // the missions that wait on this narrative.
                    if (IsEmptyNarrative(narrative)) {
                        NarrativeComplete(narrative);
                    } else {
                        CityBuilding.Narrative.DialogManager.LoadDialogAndPlay(narrative.fungusAction,
                            delegate () {
                                this.NarrativeComplete(narrative);
                            }
                        );
                    }
                }
            }
        }

        /// <summary>
        /// If remote config SkipIntro converts to true through ToBool, marks the intro as watched.
        /// An existing flag is never cleared here.
        /// </summary>
        private void SetupIntroNarrative(){
            NarrativesRemoteConfig remoteConfig = GenericRemoteConfig<NarrativesRemoteConfig>.GetConfig();
            bool haveSeenIntro = false;

            string skipIntro = remoteConfig.SkipIntro;
            if (!string.IsNullOrEmpty(skipIntro) && skipIntro.ToBool()){
                haveSeenIntro = true;
            }
            if (haveSeenIntro && !PlayerPrefs.HasKey(INTRO_WATCHED)){
                PlayerPrefs.SetInt(INTRO_WATCHED, 1);
            }
        }

        /// <summary>
        /// Reads the Fungus boolean variable "IsEmpty" from the narrative's flowchart.
        /// </summary>
        public bool IsEmptyNarrative(NarrativeConfig narrative){
            Fungus.Flowchart flowchart = narrative.fungusAction.GetComponentInChildren<Fungus.Flowchart>();
            return flowchart.GetBooleanVariable("IsEmpty");
        }

        /// <summary>
        /// True only when a requirement-free narrative with a Fungus action exists and no mission
        /// is active. LoadActiveMissions leaves the active list empty exactly for this case.
        /// </summary>
        public bool HasNarrativeToPlay(){
            NarrativeConfig narrativeConfig = GetStartNarrative();
            return narrativeConfig != null &&
                    narrativeConfig.fungusAction != null &&
                    ActiveMissions.Count <= 0;
        }
        #endregion Narrative specific

        /// <summary>
        /// This function is called by narrative complete and search for potential missions stated as unlocked from completing the current narrative
        /// </summary>
        /// <returns>The narrative progression.</returns>
        /// <param name="id">Current Narrative Id.</param>
        public NarrativeConfig UpdateNarrativeProgression(int id){
            // Strips id from the requirement lists of the available narratives. If several
            // narratives empty out, the last one in list order is returned. The narrative stays in
            // the available list until NarrativeComplete removes it.
            List<NarrativeConfig> availableNarrativesResult = new List<NarrativeConfig>(this._dayAvailableNarratives);
            NarrativeConfig foundNarrative = null;

            for(int i = 0; i < availableNarrativesResult.Count; ++i) {
                NarrativeConfig cachedNarrative = new NarrativeConfig(availableNarrativesResult[i]);
                List<int> requirements = cachedNarrative.requirements;

                for(int j = 0; j < cachedNarrative.requirements.Count; ++j) {
                    if(requirements[j] == id) {
                        this._dayAvailableNarratives[i].requirements.RemoveAt(j);

                        if(this._dayAvailableNarratives[i].requirements.Count == 0){
                            foundNarrative = cachedNarrative;
                        }
                    }
                }
            }

            return foundNarrative;
        }
        #region booleans
        /// <summary>
        /// Scans every Block on the flowchart's GameObject and every command's child objects for a
        /// NewDay component. The first one found returns true.
        /// </summary>
        public bool IsNewDay(GameObject fungusAction){
            Flowchart narrativeAction = fungusAction.GetComponentInChildren<Flowchart>();
            List<Block> blocks = new List<Block>(narrativeAction.GetComponents<Block>());

            foreach(Block block in blocks) {
                foreach(Command command in block.CommandList) {
                    NewDay[] newDays = command.gameObject.GetComponentsInChildren<NewDay>();
                    if(newDays != null && newDays.Length > 0){
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Days are zero-based, so a chapter with 3 days has day 2 as its last.
        /// </summary>
        public bool IsLastDayOfChapter ()
        {
            int currentDay = PlayerStatus.GetCurrentDay();
            int currentChapter = PlayerStatus.GetCurrentChapter();
            List<DayConfig> chapterDays = storyConfig.chapters[currentChapter].days;

            return currentDay == chapterDays.Count - 1;
        }

        /// <summary>
        /// Static, and it reads Instance, so Setup must have run. For example, a chapter with 4
        /// days at saved day 4 reports finished. So does any chapter index past the loaded
        /// chapters.
        /// </summary>
        public static bool GetPlayerFinishedStory()
        {
            bool result = false;
            int currentChapter = PlayerStatus.GetCurrentChapter();
            int currentDay = PlayerStatus.GetCurrentDay();

            if(currentChapter >= Instance.StoryConfig.chapters.Count) {
                result = true;
            } else {
                int totalDays = Instance.StoryConfig.GetNumberOfDaysInChapter(currentChapter);
                result = currentDay >= totalDays;
            }

            return result;
        }

        /// <summary>
        /// Whether a chapter after the saved one is loaded, which is the same test
        /// UpdateChapterIfPossible applies before advancing.
        /// </summary>
        public bool IsNextChapterDownloaded(){
            int nextChapterCandidate = PlayerStatus.GetCurrentChapter() + 1;
            return nextChapterCandidate < storyConfig.chapters.Count;
        }
        #endregion

        #region Fungus related
        /// <summary>
        /// A day past the chapter's end counts as completed. Otherwise the saved total must equal
        /// the configured mission count exactly.
        /// </summary>
        private bool IsDayCompleted(){
            int currentChapter = PlayerStatus.GetCurrentChapter();
            int currentDay = PlayerStatus.GetCurrentDay();

            if(currentDay < storyConfig.GetNumberOfDaysInChapter(currentChapter)){
                int totalMissionsInDay = storyConfig.GetNumberOfMissionInDay(currentChapter, currentDay);
                return PlayerStatus.GetTotalCompletedMissions() == totalMissionsInDay;
            } else {
                return true;
            }
        }

        private bool IsChapterCompleted(){
            int currentChapter = PlayerStatus.GetCurrentChapter();
            int currentDay = PlayerStatus.GetCurrentDay();

            // True on the chapter's last day or later, once that day is completed. For 3 days, day
            // 2 with all missions done qualifies.
            return currentDay >= storyConfig.GetNumberOfDaysInChapter(currentChapter) - 1 && IsDayCompleted();
        }

        private void HandleTutorial(Flowchart flow, NarrativeConfig tutorialNarrative){
            // The key is scoped to the save profile, and any Fungus variable references in the
            // base name are substituted first.
            string key = SetSaveProfile.saveProfile + "_" + flow.SubstituteVariables(HAS_STARTED_MATCH3_ONCE_KEY);
            TutorialStatus status =  (TutorialStatus) PlayerPrefs.GetInt(key);
            switch(status) {
                case TutorialStatus.NotPlayed:
                    // This branch does not change the stored status. It only plays the dialog and
                    // then hands off to a match-3 game.
                    CityBuilding.Narrative.DialogManager.LoadDialogAndPlay(tutorialNarrative.fungusAction,
                        delegate () {
                            PreGameScreenFlow.instance.StartMatch3();
                        }
                    );
                    break;
                case TutorialStatus.PlayedFirstStep:
                    if (PlayerStatus.Instance.wonMatch3Stage){
                        CityBuilding.Narrative.DialogManager.LoadDialogAndPlay(tutorialNarrative.fungusAction,
                            delegate () {
                                this.NarrativeComplete(tutorialNarrative);
                                if (OnFinishTutorialDialogue != null)
                                    OnFinishTutorialDialogue();
                                this.WarningSignActive = true;
                                PlayerStatus.Instance.wonMatch3Stage = false;
                                CityBuildingHUDController.UnlockHUD();
                            }
                        );
                    } else {
                        // After a loss, the game is reset and the status rewound to NotPlayed. The
                        // recursive call then reads 0 and takes the NotPlayed branch, replaying
                        // the dialog.
                        PlayerStatus.ResetGame("tutorial_more_lives");
                        PlayerPrefs.SetInt(key, (int)TutorialStatus.NotPlayed);
                        HandleTutorial(flow, tutorialNarrative);
                    }
                    break;
                case TutorialStatus.PlayedSecondStep:
                    // At this stage the narrative is not completed here. Only the HUD is unlocked.
                    CityBuildingHUDController.UnlockHUD();
                    break;
                default:
                    FenleLix.LogError("MissionManager: this should never happen - Handling tutorial felt in default case");
                    break;
            }
        }

        private bool ShouldSkipTutorial(){
            BuildInfoData buildInfo = TPBuildInfo.GetBuildInfo();
            // All three flags must hold, so the skip only takes effect in debug builds with debug
            // tools, after the skip button was used.
            return buildInfo.debugTools && buildInfo.debug && SkipTutorialButton.skippedTutorial;
        }
        #endregion Fungus related

        #region Privates
        /// <summary>
        /// The order matters. Instance is set before GetPlayerFinishedStory reads it, and the story
        /// config is built before anything queries chapters.
        /// </summary>
        public void Setup () {
            // The manager is a singleton
            Instance = this;
            this.WarningSignActive = false;

            // Load the story table
            LoadStoryConfg();
            FenleLix.Assert(this.storyConfig != null, "MissionManager: could not load StoryConfig");

            // A save that sits past the end of its chapter moves to the next chapter if one is now
            // loaded, and stays finished otherwise.
            if(GetPlayerFinishedStory()){
                // fix potential issue with first day on new chapter being skipped
                UpdateChapterIfPossible();
            }

            this.LoadMissionsAndNarratives();
        }

        /// <summary>
        /// A new status starts with zero steps and totalSteps -1 until a caller supplies the real
        /// total. The config leaves the available list even when the mission is already active, and
        /// the returned status is the new one either way.
        /// </summary>
        private MissionStatus AddNewActiveMission(MissionConfig newMission){
            MissionStatus newStatus = new MissionStatus();
            newStatus.id = newMission.id;
            newStatus.increaseSteps = 0;
            newStatus.completedSteps = 0;
            newStatus.totalSteps = -1;
            newStatus.missionConfig = newMission;

            this._dayAvailableMissions.Remove(newMission);

            if(Valroren.CityBuilding.MissionUtils.GetMissionIndex(this._dayActiveMissions, newStatus) <= -1){
                this._dayActiveMissions.Add(newStatus);
                if (logAnalytics) {
                    int objectiveValue = 0;
                    // The unlock analytics report the step count and the sum of GetStepCost over
                    // every step.
                    for (int j = 0; j < newMission.steps.Count; ++j) {
                        MissionStep currentStep = newMission.steps[j];
                        objectiveValue += newMission.GetStepCost(j);
                    }
                    MissionUnlockedEvent analytics = new MissionUnlockedEvent(newMission.id, newMission.steps.Count, objectiveValue);
                    analytics.Submit();
                }
            } else {
                Debug.LogError("MissionManager: trying to duplicate current mission (" + newStatus.id + ")");
            }

            return newStatus;
        }

        /// <summary>
        /// Missions with no remaining requirements, in config order.
        /// </summary>
        private MissionConfig[] GetStartMissions(){
            List<MissionConfig> result = new List<MissionConfig>();

            foreach(MissionConfig availableConfig in this._dayAvailableMissions){
                if(availableConfig.requirements.Count <= 0){
                    result.Add(availableConfig);
                }
            }

            return result.ToArray();
        }

        /// <summary>
        /// Static and shared by every instance. It gates both the unlock and the finish analytics
        /// events.
        /// </summary>
        public static bool logAnalytics = true;

        #region loading the current missions
        /// <summary>
        /// Parses the saved "id=completed/total" list, so "4=2/5" becomes id 4 with 2 of 5 steps
        /// done. A malformed number makes int.Parse throw.
        /// </summary>
        private void ReadActiveMissionsFromPrefs(){
            string[] allCurrentMissions = PlayerStatus.GetActiveMissions().Split(',');

            if (allCurrentMissions != null && allCurrentMissions.Length > 0) {
                this._dayActiveMissions = new List<MissionStatus>(allCurrentMissions.Length);

                for (int i = 0; i < allCurrentMissions.Length; ++i) {
                    string[] perObjectiveSplit = allCurrentMissions[i].Split('=');
                    string[] progressSplit;

                    if (perObjectiveSplit.Length <= 0) {
                        Debug.LogError("MissionTabletPopup: mission info not properly formated!");
                    } else {
                        MissionStatus loadedMission = new MissionStatus();
                        loadedMission.id = int.Parse(perObjectiveSplit[0]);
                        loadedMission.increaseSteps = 0;

                        progressSplit = perObjectiveSplit[1].Split('/');
                        loadedMission.completedSteps = int.Parse(progressSplit[0]);
                        loadedMission.totalSteps = int.Parse(progressSplit[1]);

                        // must assign missionConfig to the mission Status
                        List<MissionConfig> availableMissionsResult = new List<MissionConfig>(this._dayAvailableMissions);
                        foreach(MissionConfig availableMission in availableMissionsResult){
                            if(availableMission.id == loadedMission.id &&
                                Valroren.CityBuilding.MissionUtils.GetMissionIndex(this._dayActiveMissions, loadedMission) <= -1){
                                loadedMission.missionConfig = availableMission;
                                this._dayAvailableMissions.Remove(availableMission);
                                break;
                            }
                        }

                        this._dayActiveMissions.Add(loadedMission);

                        // A mission whose steps are all done is waiting to be claimed, so the
                        // warning sign is raised.
                        if(loadedMission.completedSteps == loadedMission.totalSteps){
                            this.WarningSignActive = true;
                        }
                    }
                }
            } else {
                Debug.LogWarning("MissionManager: this shouldn't happened -> no current missions available!");
            }
        }

        /// <summary>
        /// With no saved active missions and no completed ones, the day is fresh. If a start
        /// narrative exists, the active list stays empty so it can play. Otherwise, the first
        /// available mission is activated and saved directly.
        /// </summary>
        private void LoadActiveMissions(){
            // if this is the first time being loaded then the playerpref this will be empty.
            // This way we use Starter missions.
            if (string.IsNullOrEmpty(PlayerStatus.GetActiveMissions())){
                if(this._dayCompletedMissions.Count <= 0){
                    this._dayActiveMissions = new List<MissionStatus>(6);
                    var narrativeInit = GetStartNarrative();

                    // The player has not played day 1 narrative or day 1 mission
                    if(narrativeInit == null || narrativeInit.fungusAction == null){
                        this.WarningSignActive = true;
                        MissionConfig missionInit = this._dayAvailableMissions[0];
                        this.AddNewActiveMission(missionInit);
                        this.SaveMissionStatus();
                    }
                }
            } else {
                this.ReadActiveMissionsFromPrefs();
                // Saved progress is adjusted only after it has been read, because the adjustment
                // inspects the loaded missions.
                UpdateNewChapterMissionStatus();
            }
        }

        // We need this because when playing a mission that has baseObjectiveValue != 0
        // Liek correspondence with baseObjectiveValue == 3
        // After completing it, it will go up to 3/10 cause of themte bar going down 3 steps
        // but when starting a new day, the progress should go back to 0/10 instead of 3/10
        private void UpdateNewChapterMissionStatus()
        {
            // The reset applies only on the chapter's last day when no next chapter is loaded. It
            // zeroes completedSteps for any active mission that has a step whose Fungus action
            // contains a NewDay command, and stores the changed value back at index i.
            if (IsLastDayOfChapter())
            {
                for (int i = 0; i < _dayActiveMissions.Count; i++)
                {
                    var activeMission = _dayActiveMissions[i];
                    foreach (var step in activeMission.missionConfig.steps)
                    {
                        if (IsNewDay(step.fungusAction) && !IsNextChapterDownloaded())
                        {
                            var temp = activeMission;
                            temp.completedSteps = 0;
                            _dayActiveMissions[i] = temp;
                        }
                    }
                }
            }
        }
        #endregion loading the current missions

        /// <summary>
        /// Writes entries joined by commas, with the trailing comma removed. An empty active list
        /// saves an empty string, which LoadActiveMissions later reads as a fresh day.
        /// </summary>
        private void SaveActiveMissions(){
            StringBuilder preferenceString = new StringBuilder(string.Empty);

            if(this._dayActiveMissions != null && this._dayActiveMissions.Count > 0){
                foreach(MissionStatus currentMission in this._dayActiveMissions) {
                    preferenceString.Append(currentMission.id + "=" + currentMission.completedSteps + "/" +
                                                currentMission.totalSteps + ",");
                }
            }

            if(!string.IsNullOrEmpty(preferenceString.ToString())){
                preferenceString = preferenceString.Remove(preferenceString.Length - 1 , 1);
            }

            PlayerStatus.SetActiveMissions(preferenceString.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Keeps only ids still found among the available missions and removes each found one from
        /// that list. Ids not found are dropped from the completed list.
        /// </summary>
        private void ReadCompletedMissionsFromPrefs(){
            string[] allCompletedMissions = PlayerStatus.GetCompletedMissions().Split(',');

            if (allCompletedMissions != null && allCompletedMissions.Length > 0) {
                this._dayCompletedMissions = new List<int>(allCompletedMissions.Length);

                int id = -1;
                for (int i = 0; i < allCompletedMissions.Length; ++i) {
                    id = int.Parse(allCompletedMissions[i]);
                    int missionIndex = Valroren.CityBuilding.MissionUtils.GetMissionIndex(this._dayAvailableMissions, id);
                    if(missionIndex > -1){
                        this._dayCompletedMissions.Add(id);
                        this._dayAvailableMissions.RemoveAt(missionIndex);
                    }
                }
            }
        }

        /// <summary>
        /// After the completed ids are read, their ids are stripped from the requirement lists of
        /// the remaining missions and narratives, so the day's unlocks are replayed after a reload.
        /// </summary>
        private void LoadCompletedMissions(){
            // First time loading this will be empty
            if (string.IsNullOrEmpty(PlayerStatus.GetCompletedMissions())){
                this._dayCompletedMissions = new List<int>();
            } else {
                ReadCompletedMissionsFromPrefs();

                List<MissionConfig> availableMissionsResult = new List<MissionConfig>(this._dayAvailableMissions);
                List<NarrativeConfig> availableNarrativesResult = new List<NarrativeConfig>(this._dayAvailableNarratives);

                foreach(int chcekMissionId in this._dayCompletedMissions) {
                    // remove the completed missions from the available missions
                    for(int i = 0; i < availableMissionsResult.Count; ++i) {
                        MissionConfig cachedMission = new MissionConfig(availableMissionsResult[i]);
                        List<int> requirements = cachedMission.requirements;

                        for(int j = 0; j < cachedMission.requirements.Count; ++j) {
                            if(requirements[j] == chcekMissionId) {
                                this._dayAvailableMissions[i].requirements.RemoveAt(j);
                            }
                        }
                    }

                    // add the completed narratives to the list as well
                    for(int k = 0; k < availableNarrativesResult.Count; ++k) {
                        NarrativeConfig cachedNarrative = new NarrativeConfig(availableNarrativesResult[k]);
                        List<int> requirements = cachedNarrative.requirements;

                        for(int r = 0; r < cachedNarrative.requirements.Count; r++) {
                            if(requirements[r] == chcekMissionId) {
                                this._dayAvailableNarratives[k].requirements.RemoveAt(r);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the completed ids as a comma-joined list such as "3,8,12", with an empty string
        /// when there are none.
        /// </summary>
        private void SaveCompletedMissions(){
            StringBuilder preferenceString = new StringBuilder(string.Empty);

            if(this._dayCompletedMissions != null && this._dayCompletedMissions.Count > 0){
                foreach(int currentMission in this._dayCompletedMissions) {
                    preferenceString.Append(currentMission + ",");
                }
            }

            if(!string.IsNullOrEmpty(preferenceString.ToString())){
                preferenceString = preferenceString.Remove(preferenceString.Length - 1 , 1);
            }

            PlayerStatus.SetCompletedMissions(preferenceString.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Returns the first requirement-free narrative in config order, or null. It does not check
        /// for a Fungus action.
        /// </summary>
        private NarrativeConfig GetStartNarrative(){
            NarrativeConfig result = null;

            foreach(NarrativeConfig dayAvailableNarrative in this._dayAvailableNarratives) {
                if(dayAvailableNarrative.requirements.Count <= 0){
                    result = dayAvailableNarrative;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Mirrors ReadCompletedMissionsFromPrefs for narratives, using
        /// MissionUtils.GetNarrativeIndex.
        /// </summary>
        private void ReadCompletedNarrativesFromPrefs(){
            string[] allCompletedNarratives = PlayerStatus.GetCompletedNarratives().Split(',');

            if(allCompletedNarratives != null && allCompletedNarratives.Length > 0) {
                this._dayCompletedNarratives = new List<int>(allCompletedNarratives.Length);

                int id = -1;
                for(int i = 0; i < allCompletedNarratives.Length; ++i) {
                    id = int.Parse(allCompletedNarratives[i]);
                    int narrativeIndex = Valroren.CityBuilding.MissionUtils.GetNarrativeIndex(this._dayAvailableNarratives, id);
                    if(narrativeIndex > -1){
                        this._dayCompletedNarratives.Add(id);
                        this._dayAvailableNarratives.RemoveAt(narrativeIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors LoadCompletedMissions. Each completed narrative id is stripped from the
        /// requirement lists of the remaining missions and narratives.
        /// </summary>
        private void LoadCompletedNarratives(){
            // First time loading this will be empty
            if (string.IsNullOrEmpty(PlayerStatus.GetCompletedNarratives())){
                this._dayCompletedNarratives = new List<int>();
            } else {
                ReadCompletedNarrativesFromPrefs();

                List<MissionConfig> availableMissionsResult = new List<MissionConfig>(this._dayAvailableMissions);
                List<NarrativeConfig> availableNarrativesResult = new List<NarrativeConfig>(this._dayAvailableNarratives);

                foreach(int chcekNarrativeId in this._dayCompletedNarratives) {
                    // add the completed narratives to the list as well
                    for(int i = 0; i < availableMissionsResult.Count; ++i) {
                        MissionConfig cachedMission = new MissionConfig(availableMissionsResult[i]);
                        List<int> requirements = cachedMission.requirements;

                        for(int j = 0; j < cachedMission.requirements.Count; ++j) {
                            if(requirements[j] == chcekNarrativeId) {
                                this._dayAvailableMissions[i].requirements.RemoveAt(j);
                            }
                        }
                    }

                    // remove the completed narratives from the available narratives
                    for(int k = 0; k < availableNarrativesResult.Count; ++k) {
                        NarrativeConfig cachedNarrative = new NarrativeConfig(availableNarrativesResult[k]);
                        List<int> requirements = cachedNarrative.requirements;

                        for(int r = 0; r < cachedNarrative.requirements.Count; r++) {
                            if(requirements[r] == chcekNarrativeId) {
                                this._dayAvailableNarratives[k].requirements.RemoveAt(r);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same comma-joined format as the completed missions, written to the narratives'
        /// PlayerStatus entry.
        /// </summary>
        private void SaveCompletedNarratives(){
            StringBuilder preferenceString = new StringBuilder(string.Empty);

            if(this._dayCompletedNarratives != null && this._dayCompletedNarratives.Count > 0){
                foreach(int currentMission in this._dayCompletedNarratives) {
                    preferenceString.Append(currentMission + ",");
                }
            }

            if(!string.IsNullOrEmpty(preferenceString.ToString())){
                preferenceString = preferenceString.Remove(preferenceString.Length - 1 , 1);
            }

            PlayerStatus.SetCompletedNarratives(preferenceString.ToString());
            PlayerPrefs.Save();
        }

        /// <summary>
        /// Skipped once the story is finished, because in that state the lists are left empty and
        /// no narrative is available.
        /// </summary>
        public void TryPlayIntro() {
            if (!GetPlayerFinishedStory()) {
                PlayInitialNarrative();
            }
        }

        #endregion privates
    }
}
