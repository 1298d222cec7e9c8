/*
 * Keeps one ProgressionConfig per game context, loads each one on first use and caches it. Static
 * helpers read and move the player's stage, which is stored 1-based. Moving the stage goes through
 * an update strategy chosen by the active progression context, and that strategy clamps and saves
 * the final index.
 */
using System;
using System.Collections.Generic;
using Match3;
using FendaDex;
using UnityEngine;

public class ProgressionController : TPSingleton<ProgressionController>
{
  #region Constants

  private const string ERR_DUPLICATE_CONTEXT_PROGRESSION = "ProgressionController: trying to add duplicated progressions! Game Context: {0}";
  private const string ERR_INVALID_PROGRESSION_CONFIG = "ProgressionController: invalid (null) progression config! Game Context: {0}";
  private const string ERR_INVALID_GAME_CONTEXT_REMOVAL = "ProgressionController: trying to remove a progression from an invalid game context({0})!";
  private const string ERR_INVALID_CONTEXT_PROGRESSION = "ProgressionController: trying to load a progression from an invalid/inexistent game context({0})!";
  private const string ERR_INVALID_CONTEXT_UPDATE_STAGE = "ProgressionController: trying to get an update strategy from an invalid/inexistent game context({0})!";

  #endregion

  #region Attributes

  /// <summary>
  /// Filled lazily by GetProgressionConfig. DEFAULT is loaded in Init.
  /// </summary>
  private Dictionary<Valroren.GameContext, ProgressionConfig> _gameProgressions;

  #endregion

  #region Properties

  /// <summary>
  /// Config of the progression context that is active now. The first read of a new context loads it
  /// and adds it to the cache.
  /// </summary>
  public ProgressionConfig progressionConfig
  {
    get
    {
      var activeContext = Valroren.GameContextController.instance.progressionContext;
      return GetProgressionConfig(activeContext);
    }
  }

  #endregion

  #region Exposed Methods

  public static StageConfig GetCurrentStageAt(int index)
  {
    return TPSingleton<ProgressionController>.Instance.GetCurrentStageAtInternal(index);
  }

  /// <summary>
  /// PlayerStatus keeps a 1-based index while the stage list is 0-based. For example, a stored
  /// index of 5 reads the stage at list position 4.
  /// </summary>
  public static StageConfig GetCurrentStage(out int stageIndex)
  {
    stageIndex = PlayerStatus.GetCurrentStageIndex();
    return GetCurrentStageAt(stageIndex - 1);
  }

  /// <summary>
  /// Relative move. UpdateCurrentStageIndex(1) advances one stage after a win.
  /// </summary>
  public static void UpdateCurrentStageIndex(int amount)
  {
    TPSingleton<ProgressionController>.Instance.UpdateCurrentStageIndexInternal(amount);
  }

  public static void SetCurrentStageIndex(int newStageIndex)
  {
    TPSingleton<ProgressionController>.Instance.SetCurrentStageInternal(newStageIndex);
  }

  public int GetTotalNumberOfStages()
  {
    return progressionConfig.stages.Count;
  }

  public int GetTotalNumberOfStages(Valroren.GameContext context)
  {
    ProgressionConfig config = GetProgressionConfig(context);
    return config.stages.Count;
  }

  public int GetCurrentStageIndex(Valroren.GameContext context)
  {
    return PlayerStatus.GetCurrentStageIndex(context);
  }

  #endregion

  #region Internal Methods

  /// <summary>
  /// Returns null rather than throwing when the index is outside the active config's stage list.
  /// </summary>
  private StageConfig GetCurrentStageAtInternal(int index)
  {
    if (index >= 0 && index < progressionConfig.stages.Count)
    {
      return progressionConfig.GetStageAtIndex(index);
    }
    return null;
  }

  /// <summary>
  /// Clamps the target to 1..stage count, then turns it into a delta from the current index.
  /// Example: with 8 stages, current index 3 and a target of 10, the index is clamped to 8, so
  /// amount = 5. UpdateCurrentStageIndexInternal adds that back to get 8.
  /// </summary>
  private void SetCurrentStageInternal(int index)
  {
    if (index < 1)
    {
      index = 1;
    }
    else if (index > progressionConfig.stages.Count)
    {
      index = progressionConfig.stages.Count;
    }

    int amount = index - PlayerStatus.GetCurrentStageIndex();
    UpdateCurrentStageIndexInternal(amount);
  }

  private void UpdateCurrentStageIndexInternal(int stageAmount)
  {
    // Gives the absolute target. The strategy decides how to clamp it and which extra state to
    // update.
    int newStageIndex = PlayerStatus.GetCurrentStageIndex();
    newStageIndex += stageAmount;

    // Defining the stage
    IProgressionUpdateStage strategy = null;
    // Parallel progression uses its own strategy. DEFAULT and every other context use the default
    // one.
    var activeContext = Valroren.GameContextController.instance.progressionContext;
    switch (activeContext)
    {
      case Valroren.GameContext.EVENT_PARALLEL_PROGRESSION:
        strategy = new Valroren.ParallelProgressionUpdateStage(this);
        break;
      case Valroren.GameContext.DEFAULT:
      default:
        strategy = new Valroren.DefaultUpdateStage(this);
        break;
    }
    FenleLix.Assert(strategy != null, string.Format(ERR_INVALID_CONTEXT_UPDATE_STAGE, activeContext));

    strategy.UpdateCurrentStage(newStageIndex);
  }

  #endregion

  #region Internal Utils

  /// <summary>
  /// A cache miss loads and stores the config, so callers always get a config for the requested
  /// context.
  /// </summary>
  private ProgressionConfig GetProgressionConfig(Valroren.GameContext context)
  {
    ProgressionConfig config;
    if (!_gameProgressions.TryGetValue(context, out config))
    {
      return AddNewProgression(context);
    }

    return config;
  }

  /// <summary>
  /// The parallel progression config comes from the current parallel event's content. Every other
  /// context loads the same ProgressionConfig asset from Resources.
  /// </summary>
  private ProgressionConfig LoadProgressionConfig(Valroren.GameContext targetContext = Valroren.GameContext.DEFAULT)
  {
    switch (targetContext)
    {
      case Valroren.GameContext.EVENT_PARALLEL_PROGRESSION:
        return TPSingleton<Valroren.SpecialEvents.SpecialEventsManager>.Instance.CurrentParallelEventManager.dlc.GetEventProgressionConfig();
    }
    string progressionPath = FendaDex.Utils.MergePath("Configs/Match3/Progression", "ProgressionConfig");
    return Resources.Load<ProgressionConfig>(progressionPath);
  }

  /// <summary>
  /// If the context is already present, an error is logged and the cached config is returned
  /// unchanged, so no reload happens. A config that failed to load is still added after the
  /// assertion.
  /// </summary>
  private ProgressionConfig AddNewProgression(Valroren.GameContext newGameContext)
  {
    // Duplication validation
    if (_gameProgressions.ContainsKey(newGameContext))
    {
      FenleLix.LogError(string.Format(ERR_DUPLICATE_CONTEXT_PROGRESSION, newGameContext));
      return _gameProgressions[newGameContext];
    }
    ProgressionConfig config = LoadProgressionConfig(newGameContext);
    FenleLix.Assert(config != null, string.Format(ERR_INVALID_PROGRESSION_CONFIG, newGameContext));
    _gameProgressions.Add(newGameContext, config);
    return config;
  }

  /// <summary>
  /// Returns false and logs an error when the context was never added.
  /// </summary>
  private bool RemoveProgression(Valroren.GameContext targetGameContext)
  {
    if (!_gameProgressions.ContainsKey(targetGameContext))
    {
      FenleLix.LogError(string.Format(ERR_INVALID_GAME_CONTEXT_REMOVAL, targetGameContext));
      return false;
    }
    return _gameProgressions.Remove(targetGameContext);
  }

  private void Init()
  {
    // Starting capacity of 3. DEFAULT is loaded right away so that the default progression is
    // always cached.
    _gameProgressions = new Dictionary<Valroren.GameContext, ProgressionConfig>(3);
    AddNewProgression(Valroren.GameContext.DEFAULT);
  }
  #endregion

  #region Monbehaviour Methods

  private void Awake()
  {
    // The base singleton setup runs before the cache is built.
    base.Awake();
    Init();
  }

  #endregion
}
