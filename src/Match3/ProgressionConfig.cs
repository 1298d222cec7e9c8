/*
 * Resolves the stage to play at a progression index, preferring a remote-config override and
 * otherwise using the local stages list. An override names a local stage by its game level config
 * id among the StageConfig assets loaded from Resources. It is validated against that stage and
 * then applied to a new copy, replacing moves, dynamic balancing values, the hard level flag and
 * collect goal amounts. Problems along the way are reported as remote-config issue analytics
 * events, and the caller then gets the local stage. The loaded stage assets and the remote config
 * object are cached after first use.
 */
using System.Collections.Generic;
using UnityEngine;
using Valroren.RemoteConfig;
using Valroren.Analytics;

namespace Match3
{
    [CreateAssetMenu]
    public class ProgressionConfig : ScriptableObject
    {
        [Tooltip("Folder name used to autopopulate this list. Keep it empty to avoid this.")]
        public string targetFolder;
        public List<StageConfig> stages;
        
        /// <summary>
        /// Virtual, so a subclass can supply its own stage set; the base version loads every
        /// StageConfig under this Resources path once and keeps the array.
        /// </summary>
        protected virtual Object[] _allLocalStages
        {
            get
            {
                if (_internalLocalStages == null)
                {
                    _internalLocalStages = Resources.LoadAll("Configs/Match3/Stages/", typeof(StageConfig));
                }
                return _internalLocalStages;
            }
        }

        private Object[] _internalLocalStages;

        /// <summary>
        /// The value is cached only once it is non-null, so a missing remote config is requested
        /// again on the next access.
        /// </summary>
        protected virtual ProgressionRemoteConfig _progressionRemoteConfig
        {
            get
            {
                if (_internalProgressionRemoteConfig == null)
                {
                    _internalProgressionRemoteConfig = GenericRemoteConfig<ProgressionRemoteConfig>.GetConfig();
                }
                return _internalProgressionRemoteConfig;
            }
        }

        private ProgressionRemoteConfig _internalProgressionRemoteConfig;
		
        /// <summary>
        /// The stages list is indexed only when no override applies, so in that case index must
        /// also be valid for stages.
        /// </summary>
        public StageConfig GetStageAtIndex(int index)
        {
            var stageConfig = GetStageDefinedByRemoteConfig(index);
            return stageConfig != null ? stageConfig : stages[index];
        }

        private StageConfig GetStageDefinedByRemoteConfig(int index)
        {
            // Remote progression keys are 1-based strings: index 0 looks up "1".
            string position = (index + 1).ToString();
            // Returning null here means the local stage is used: there is no remote config, no
            // progression map, or no entry for this position.
            if (_progressionRemoteConfig == null || _progressionRemoteConfig.progression == null || !_progressionRemoteConfig.progression.ContainsKey(position))
            {
                return null;
            }

            var progressionEntry = _progressionRemoteConfig.progression[position];

            foreach (var localConfigObj in _allLocalStages)
            {
                var localConfig = (StageConfig)localConfigObj;
                // The first local stage with a matching id is used; if none matches, the loop ends
                // and the not-found issue below is reported.
                if (localConfig.GetGameLevelConfigId() == progressionEntry.gameLevelConfigId)
                {
                    var remoteConfigIssue = progressionEntry.ValidateStage(localConfig);
                    
                    // A validation message rejects the whole override, so none of its values are
                    // applied.
                    if (remoteConfigIssue != null)
                    {
                        SendRemoteConfigIssueAnalytics(string.Format("ProgressionRemoteConfig (position {0}): {1}", position, remoteConfigIssue));
                        return null;
                    }

                    // Instantiate makes a new StageConfig, and every override below is written to
                    // it rather than to localConfig.
                    StageConfig stageConfig = Instantiate(localConfig);
                    var remoteUpdated = false;
                    if (progressionEntry.stageConfig != null)
                    {
                        var remoteStageConfig = progressionEntry.stageConfig;
                        
                        // A remote move count of 0 or less leaves the local move count in place.
                        if (remoteStageConfig.numberOfMoves > 0 && stageConfig.numberOfMoves != remoteStageConfig.numberOfMoves)
                        {
                            stageConfig.numberOfMoves = remoteStageConfig.numberOfMoves;
                            remoteUpdated = true;
                        }

                        if (remoteStageConfig.MovesThreshold != null)
                        {
                            int movesThreshold;
                            // Thresholds arrive as strings, and a value that fails to parse is
                            // skipped without any report.
                            var success = int.TryParse(remoteStageConfig.MovesThreshold, out movesThreshold);
                            if (success && movesThreshold != stageConfig.DynamicBalancing.MovesThreshold)
                            {
                                stageConfig.DynamicBalancing.MovesThreshold = movesThreshold;
                                remoteUpdated = true;
                            }
                        }

                        if (remoteStageConfig.DelayedMovesThreshold != null)
                        {
                            int delayedMovesThreshold;
                            var success = int.TryParse(remoteStageConfig.DelayedMovesThreshold, out delayedMovesThreshold);
                            if (success && delayedMovesThreshold != stageConfig.DynamicBalancing.DelayedMovesThreshold)
                            {
                                stageConfig.DynamicBalancing.DelayedMovesThreshold = delayedMovesThreshold;
                                remoteUpdated = true;
                            }
                        }

                        if (remoteStageConfig.MinimumDropProbability != null)
                        {
                            int minimumDropProbability;
                            var success = int.TryParse(remoteStageConfig.MinimumDropProbability, out minimumDropProbability);
                            if (success && minimumDropProbability != stageConfig.DynamicBalancing.MinimumDropProbability)
                            {
                                stageConfig.DynamicBalancing.MinimumDropProbability = minimumDropProbability;
                                remoteUpdated = true;
                            }
                        }
                        
                        if (remoteStageConfig.DoubleFruitEnabled != null)
                        {
                            // ToBool decides the flag; the setter runs and remoteUpdated is set
                            // only when the value actually changes.
                            if (StringUtils.ToBool(remoteStageConfig.DoubleFruitEnabled))
                            {
                                if (!stageConfig.DynamicBalancing.DoubleFruitEnabled)
                                {
                                    stageConfig.SetDoubleFruit(true);
                                    remoteUpdated = true;
                                }
                            }
                            else if (!StringUtils.ToBool(remoteStageConfig.DoubleFruitEnabled))
                            {
                                if (stageConfig.DynamicBalancing.DoubleFruitEnabled)
                                {
                                    stageConfig.SetDoubleFruit(false);
                                    remoteUpdated = true;
                                }
                            }
                        }

                        if (remoteStageConfig.MissingFruitEnabled != null)
                        {
                            if (StringUtils.ToBool(remoteStageConfig.MissingFruitEnabled))
                            {
                                if (!stageConfig.DynamicBalancing.MissingFruitEnabled)
                                {
                                    stageConfig.SetMissingFruit(true);
                                    remoteUpdated = true;
                                }
                            }
                            else if (!StringUtils.ToBool(remoteStageConfig.MissingFruitEnabled))
                            {
                                if (stageConfig.DynamicBalancing.MissingFruitEnabled)
                                {
                                    stageConfig.SetMissingFruit(false);
                                    remoteUpdated = true;
                                }
                            }
                        }

                        // The hard level flag follows the same change-only rule as the fruit
                        // flags.
                        if (remoteStageConfig.hardLevel != null)
                        {
                            if (StringUtils.ToBool(remoteStageConfig.hardLevel))
                            {
                                if (!stageConfig.IsHardLevel())
                                {
                                    stageConfig.SetHardLevel(true);
                                    remoteUpdated = true;
                                }
                            }
                            else if (!StringUtils.ToBool(remoteStageConfig.hardLevel))
                            {
                                if (stageConfig.IsHardLevel())
                                {
                                    stageConfig.SetHardLevel(false);
                                    remoteUpdated = true;
                                }
                            }
                            else
                            {
                                string errorMessage = "ProgressionRemoteConfig (position {0}): ";
                                errorMessage += "invalid hardLevel parameter '{1}'";
                                SendRemoteConfigIssueAnalytics(string.Format(errorMessage, position, remoteStageConfig.hardLevel));
                            }
                        }

                        if (remoteStageConfig.collectGoals != null)
                        {
                            // Each remote goal overwrites the amount of the first local goal with
                            // the same pieceId. Remote goals with no local match are ignored, and
                            // a match marks the stage updated even when the amount is unchanged.
                            foreach (GoalCollectPieceEntry remoteCollectGoal in remoteStageConfig.collectGoals)
                            {
                                foreach (GoalCollectPieceEntry collectGoal in stageConfig.collectGoals)
                                {
                                    if (collectGoal.pieceId == remoteCollectGoal.pieceId)
                                    {
                                        collectGoal.amount = remoteCollectGoal.amount;
                                        remoteUpdated = true;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    
                    // Forcing regeneration rebuilds the JSON and the id from the changed values.
                    // The returned stage's id then reflects the overrides, not the id it was found
                    // by.
                    if (remoteUpdated)
                    {
                        stageConfig.GetGameLevelConfigId(true);
                    }

                    return stageConfig;
                }
            }

            // This is reached only when no loaded stage has the requested id.
            string issue = string.Format("game_level_config_id '{0}' not found", progressionEntry.gameLevelConfigId);
            SendRemoteConfigIssueAnalytics(string.Format("ProgressionRemoteConfig (position {0}): {1}", position, issue));
            return null;
        }

        /// <summary>
        /// Creates one analytics event carrying the message and submits it.
        /// </summary>
        private void SendRemoteConfigIssueAnalytics(string issue)
        {
            RemoteConfigIssueEvent e = new RemoteConfigIssueEvent(issue);
            e.Submit();
        }
    }
}
