/*
 * Hooks the end-of-game win of the match-3 board to a strategy picked from the active game
 * contexts. Awake registers the singleton and picks the strategy, so it is set before Start
 * subscribes its CommitStageClear to Match3Controller's OnEndGameWin. OnDestroy removes that same
 * handler.
 */
using System;
using Valroren;
using Valroren.Analytics;
using FendaDex;
using UnityEngine;

namespace Match3
{
  public class InGameController : MonoBehaviour
  {
    #region Public and Exposed Methods

    public static InGameController instance { get; private set; }

    #endregion

    #region Private Methods

    IMatch3EndGameWin _endGameWinStrategy;

    void DefineStrategies()
    {
      // Contexts are visited in enum order and each active one overwrites the choice, so the last
      // active context decides the strategy. Any active context other than parallel progression
      // gets the default strategy.
      foreach (Valroren.GameContext context in Enum.GetValues(typeof(Valroren.GameContext)))
      {
        if (!Valroren.GameContextController.instance.IsContextActive(context))
        {
          continue;
        }

        switch (context)
        {
          case Valroren.GameContext.EVENT_PARALLEL_PROGRESSION:
            _endGameWinStrategy = new ParallelProgressionEndGameWin();
            break;
          default:
            _endGameWinStrategy = new DefaultEndGameWin();
            break;
        }
      }
    }

    void Init()
    {
      instance = this;

      DefineStrategies();
    }
    #endregion

    #region MonoBehaviour methods

    void Awake()
    {
      Init();
    }

    void Start()
    {
      var match3Controller = Match3Controller.instance;
      match3Controller.OnEndGameWin += _endGameWinStrategy.CommitStageClear;
    }

    void OnDestroy()
    {
      var match3Controller = Match3Controller.instance;
      match3Controller.OnEndGameWin -= _endGameWinStrategy.CommitStageClear;
    }

    #endregion
  }
}
