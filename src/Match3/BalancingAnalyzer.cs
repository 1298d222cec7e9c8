/*
 * Decides, each time it is given the moves left, whether the spawner should enter or leave its
 * easy zone. The constructor runs Init, which reads the stage's dynamic balancing config and works
 * out how much collect-goal progress is expected per move. TryActivateDynamicBalancing then
 * compares the progression reported by Match3Statistics against that rate once the stage nears its
 * end.
 */
using System.Collections.Generic;
using UnityEngine;
using Match3.Config;
using System;
using Valroren.Analytics;

namespace Match3
{
	public class BalancingAnalyzer
	{

		private readonly LogicalBoard logicalBoard;
		private readonly GoalsManager goalsManager;
		
		private SpawnerManager spawnerManager;

		/// <summary>
		/// Goal total divided by the stage's move count, set once in Init and used as the expected
		/// gain per move.
		/// </summary>
		private double progressionRatio;
		private int delayedMovesThreshold;
		private int movesThreshold;
		private List<GoalCollectPieceEntry> collectGoals;
		private double piecesCollectedGoal;

		private DynamicBalancingConfig dynamicBalancingConfig;
		

		public BalancingAnalyzer(LogicalBoard logicalBoard, GoalsManager goalsManager,SpawnerManager spawnerManager)
		{
			this.goalsManager = goalsManager;
			this.logicalBoard = logicalBoard;
			this.spawnerManager = spawnerManager;

			Init();
		}


		public bool IsBalancingEnabled { get; set; }

		public double GetProgressionRatio()
		{
			// A stage with zero moves has no per-move rate, so this throws instead of dividing.
			if (logicalBoard.stageConfig.numberOfMoves == 0)
			{
				throw new DivideByZeroException();
			}
			return piecesCollectedGoal / logicalBoard.stageConfig.numberOfMoves;
		}

		public double GetCurrentProgression()
		{
			return Match3Statistics.Instance.CalculateProgression(collectGoals);
		}

		/// <summary>
		/// Returns true only when the easy zone was entered; an enabled analyzer that is not under
		/// the limits also exits the easy zone on each call.
		/// </summary>
		public bool TryActivateDynamicBalancing(int remainingMoves)
		{
			if (IsBalancingEnabled)
			{
				if (IsProgressionOnActivationLimits(remainingMoves))
				{
					spawnerManager.EnterEasyZone();
					return true;				
				}
				else
				{
					spawnerManager.ExitEasyZone();
				}
			}
			return false;
		}

		private bool IsProgressionOnActivationLimits(int remainingMoves)
		{
			int movesExecuted = logicalBoard.stageConfig.numberOfMoves - remainingMoves;
			if (remainingMoves <= dynamicBalancingConfig.MovesThreshold)
			{
				// With 20 moves, a goal of 40 (ratio 2), MovesThreshold 5, DelayedMovesThreshold 3
				// and 5 moves left: executed is 15 and expected is 2 × (15 − 3) = 24, so a
				// progression of 20 triggers the easy zone.
				var expectedProgression = progressionRatio * (movesExecuted - dynamicBalancingConfig.DelayedMovesThreshold);

				if (GetCurrentProgression() < expectedProgression)
				{
					return true;
				}
			}
			return false;

		}

		private void Init()
		{
			dynamicBalancingConfig = this.logicalBoard.stageConfig.DynamicBalancing;
			if (dynamicBalancingConfig != null)
			{
				// Balancing turns on if either mode is enabled; with no config, the flag keeps its
				// default false.
				IsBalancingEnabled = dynamicBalancingConfig.DoubleFruitEnabled || dynamicBalancingConfig.MissingFruitEnabled;
				movesThreshold = dynamicBalancingConfig.MovesThreshold;
				delayedMovesThreshold = dynamicBalancingConfig.DelayedMovesThreshold;

				var collectGoals = this.logicalBoard.stageConfig.collectGoals;
				// Only goals with a positive amount count toward progress.
				this.collectGoals = collectGoals.FindAll((x) => x.amount > 0);
				this.piecesCollectedGoal = Match3Statistics.Instance.GetGoals(this.collectGoals);
				this.progressionRatio = GetProgressionRatio();
			}
		}
	} 
}
