/*
 * RunSettings holds one run's configuration, and AutomaticPlayerRunner plays the stage that many
 * times in sequence through coroutines. Each attempt copies the stage asset, applies the balancing
 * values and pre-game boosters, spawns an AI controller, waits for its Play coroutine, records the
 * output and destroys the controller. An attempt that ends in an exception is logged, leaves no
 * output and is retried. Once the failure limit is reached the loop throws, and the handler given
 * to StartThrowingCoroutine reports -1 to the callback and rethrows.
 */
using Valroren.Analytics;
using Valroren.Utils;
using System;
using System.Collections;
using System.Collections.Generic;
using FendaDex;
using UnityEngine;

namespace Match3.StageEditor
{
    public class RunSettings
    {
        public StageConfig StageToTest;
        public int NumberOfAttempts;
        public AutomaticPlayerProfile PlayerProfile;

        // Pre Game Boosters
        public bool EnablePreGameAreaLine;
		public bool EnablePreGameMoreMoves;
		public bool EnablePreGameRainbow;

        // Dynamic Balancing
        public bool EnableDoubleFruit;
        public bool EnableMissingFruit;
        public bool UseMoreMoves;
        public int MovesThreshold;
        public int DelayedMovesThresold;
        public int MinimumDropProbability;

        // Testing Settings
        public float Intelligence;
        public float MaxIntelligence;
        public int NumberOfMovesToTest;
    }

    public class AutomaticPlayerRunner : MonoBehaviour
    {
        /// <summary>
        /// The failure counter is never reset between attempts, so the run stops at the second
        /// failure overall, or at the first when only one attempt is requested.
        /// </summary>
        const int ATTEMPT_FAIL_LIMIT = 2;

        public AIMatch3Controller AutomaticPlayer;

        /// <summary>
        /// A new list is created at the start of each run; the manager holds this reference and
        /// reads it after each callback.
        /// </summary>
        public List<AutomaticPlayerOutput> Outputs { get; private set; }

        public RunSettings settings;
        
        private AIMatch3Controller currentAIController;

        public void RunAutomaticPlayer(RunSettings settings, Action<int> finishAttemptCallback = null)
        {
	        this.settings = settings;
	        Action<Exception> onError = exception =>
	        {
		        if (exception == null) 
			        return;
		        
		        // Reports the -1 sentinel before rethrowing so the caller can restore its UI.
		        finishAttemptCallback(-1);
		        throw exception;
	        };

	        this.StartThrowingCoroutine(RunAllAttempts(settings, finishAttemptCallback), onError);
        }

        public void StopAutomaticPlayer()
        {
            // Destroys the controller of the attempt in progress; outputs already recorded stay in
            // the list.
            if (currentAIController != null)
            {
                currentAIController.StopAllCoroutines();
                TPApp.InstanceManager.Destroy(currentAIController.gameObject);
            }
            StopAllCoroutines();
        }

        public IEnumerator RunAllAttempts(RunSettings settings, Action<int> finishAttemptCallback)
        {
            int attemptFailCounter = 0;
            bool abortAttempts = false;

            // The argument only sets the capacity; the list starts empty.
            Outputs = new List<AutomaticPlayerOutput>(settings.NumberOfAttempts);

            /* Used when errors happen during a test attempt. It must be reset
            before each attempt. */
            bool successfullAttempt = true;

            // The lambda writes to the iterator's own locals, so the loop sees the flags once the
            // attempt's coroutine has finished.
            Action<Exception> finishAttempt = new Action<Exception>(exception =>
             {
                 if (exception != null)
                 {
                     successfullAttempt = false;

                     attemptFailCounter++;
                     // Reaching either limit sets the abort flag, which the loop checks after the
                     // attempt.
                     if (attemptFailCounter >= ATTEMPT_FAIL_LIMIT || attemptFailCounter >= settings.NumberOfAttempts)
                     {
                         abortAttempts = true;
                     }
                 }
             });

            for (int i = 0; i < settings.NumberOfAttempts; i++)
            {
                /* The flag for error during the attempt is reset before each new attempt */
                successfullAttempt = true;

                // Yielding the started coroutine makes the loop wait for the whole attempt,
                // cleanup included, before reading its flags.
                yield return StartCoroutine(RunAttempt(settings, finishAttempt));
                /* When an error happens during an attempt, the attempt is discarded and the runner 
                tries again. The maximum failed attempts is defined by the ATTEMPT_FAIL_LIMIT constant. 
                If the attempts reaches this limits a flag abortAttempts is set and the runner
                stops trying any futher attempt */
                if (!successfullAttempt)
                    i--;

                // Throwing ends the iterator, so no further attempts start.
                if (abortAttempts)
                    throw new Exception("Reached max failed attempts in AI player test!");

                /* After each attempt, if it was successfull  and a callback was defined the current test 
                progress is reported */
                if(successfullAttempt && finishAttemptCallback != null)
	                finishAttemptCallback(i + 1);
                
                // Waits one frame between attempts.
                yield return null;
            }
		}

		private IEnumerator RunAttempt(RunSettings settings, Action<Exception> done)
		{
			// Works on an instantiated copy so the settings below do not change the stage asset
			// being edited.
			StageConfig stageCopy = Instantiate(settings.StageToTest);
			stageCopy.numberOfMoves = settings.NumberOfMovesToTest;

			stageCopy.DynamicBalancing.DoubleFruitEnabled = settings.EnableDoubleFruit;
			stageCopy.DynamicBalancing.MissingFruitEnabled = settings.EnableMissingFruit;
			stageCopy.DynamicBalancing.DelayedMovesThreshold = settings.DelayedMovesThresold;
			stageCopy.DynamicBalancing.MovesThreshold = settings.MovesThreshold;
			stageCopy.DynamicBalancing.MinimumDropProbability = settings.MinimumDropProbability;

			// Boosters are set on the shared player status before every attempt, so each attempt
			// starts with the requested pre-game boosters.
			TPSingleton<PlayerStatus>.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.MORE_MOVES, settings.EnablePreGameMoreMoves);
			TPSingleton<PlayerStatus>.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.LINE_AREA, settings.EnablePreGameAreaLine);
			TPSingleton<PlayerStatus>.Instance.playerBoosters.TogglePreGameBooster(BoosterInfo.PreGameBoosters.RAINBOW, settings.EnablePreGameRainbow);

			currentAIController = TPApp.InstanceManager.InstantiateAs(AutomaticPlayer, null, false);
			currentAIController.Init(stageCopy, settings);
			
			Action<Exception> finishedGame = new Action<Exception>(exception =>
			{
				if (exception == null)
				{
					AutomaticPlayerOutput output = currentAIController.Output;
					// The comparison uses the stage asset's move count, not the copy's tested move
					// count; on a 30-move stage, a win in 34 moves is stored as WonWithMoreMoves
					// with won cleared.
					if(output.moves > settings.StageToTest.numberOfMoves && settings.UseMoreMoves)
					{
						output.WonWithMoreMoves = output.won;
						output.won = false;
					}

					Outputs.Add(output);
				}
				else
				{
					// A failed game is only logged and adds nothing to Outputs.
					FenleLix.LogError(exception.ToString());
				}

				done(exception);
			});

			yield return this.StartThrowingCoroutine(currentAIController.Play(), finishedGame);

			// The controller is destroyed and the shared statistics are cleared so the next
			// attempt starts fresh.
			TPApp.InstanceManager.Destroy(currentAIController.gameObject);
			Match3Statistics.Instance.Reset();

			yield return null;
		}
	}
}
