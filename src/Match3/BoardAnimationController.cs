using System;
using System.Collections.Generic;
using DG.Tweening;
using FendaDex;
using UnityEngine;

namespace Match3
{
	/// <summary>
	/// Drives the Animator state machine. Each Configure/Do method gives a state behaviour its data
	/// and a completion callback, then sets a trigger; the callbacks set the next trigger.
	/// </summary>
	public class BoardAnimationController : MonoBehaviour
	{		
		public static BoardAnimationController instance {get; private set;}

		VisualBoard _visualBoard;

		// State machine animation controller
		Animator _stateMachine;

		// State machine behaviours
		HintState _hintState;
		ShuffleState _shuffleState;
		DoubleSwapState _doubleSwap;
		SwapState _swap;
		DestroyState _destroy;
		EndGameState _endGameState;
		GravityState _gravity;
		InstantiateState _instantiate;
		BonusState _bonusState;
		PreIdleState _preIdleState;

		Match3Controller _match3Controller;


		// State machine triggers
		const string STABILIZE_TRIGGER = "stabilize";
		const string HINT_TRIGGER = "hint";
		const string PRE_IDLE_TRIGGER = "preIdle";
		const string DOUBLE_SWAP_TRIGGER = "doubleSwap";
		const string SWAP_TRIGGER = "swap";
		const string DESTROY_TRIGGER = "destroy";
		const string GRAVITY_TRIGGER = "runGravity";
		const string CHECK_MATCH_TRIGGER = "checkMatch";
		const string SHUFFLE_TRIGGER = "shuffle";
		const string INSTANTIATE_TRIGGER = "instantiate";
		const string FORCE_CHECK_TRIGGER = "forceCheckMatch";
		const string FORCE_DESTROY_TRIGGER = "forceDestroy";
		const string END_GAME_TRIGGER = "endGame";
		const string BONUS_TRIGGER = "bonus";

		// internal attributes
		bool _canShowHints;
		TPStopWatch _hintTimer;

		// Hints attributes;
		public float hintDelay = 4f;

		public void DoDoubleSwap(Piece p1, Piece p2)
		{
			// The way that state machine communicates back and animations end is through callbacks
			_doubleSwap.SetupDoubleSwap(p1, p2, () => 
			{
				// Unlike DoSwap, completion goes straight to stabilize instead of destroy.
				_stateMachine.SetTrigger(STABILIZE_TRIGGER);
			});

			_stateMachine.SetTrigger(DOUBLE_SWAP_TRIGGER);
		}	
		
		public void DoSwap(Piece p1, Piece p2)
		{
			// The way that state machine communicates back and animations end is through callbacks
			_swap.SetupPieces(p1, p2, () => 
			{
				// 'Destroy' is actually the default trigger so we can keep the Idle flow following a swap
				_stateMachine.SetTrigger(DESTROY_TRIGGER);
			});

			_stateMachine.SetTrigger(SWAP_TRIGGER);
		}

		public void ConfigureHint(ref List<MatchHint> hints)
		{
			// Configure state hint 
			_canShowHints = hints.Count > 0;

			// Configure hints internally
			_hintState.SetupHintState(ref hints);
		}

		public void ConfigurePreIdle(ref PreIdleData data)
		{
			// The check-match trigger is set before CheckAllBoard runs, so the state machine is
			// already heading to match checking when the board is scanned.
			_preIdleState.SetupPreIdle(ref data, () => 
			{
				_stateMachine.SetTrigger(CHECK_MATCH_TRIGGER);
				_match3Controller.CheckAllBoard();
			});

			_stateMachine.SetTrigger(PRE_IDLE_TRIGGER);
		}

		public void ConfigureShuffle(ref List<ShuffleInfo> shuffleData)
		{
			_shuffleState.SetupShuffleState(ref shuffleData, () => 
			{
				_stateMachine.SetTrigger(CHECK_MATCH_TRIGGER);
				_match3Controller.CheckAllBoard();
			});

			_stateMachine.SetTrigger(SHUFFLE_TRIGGER);
		}

		public void ConfigureBonus(ref List<Piece> piecesToDestroy)
		{
			_bonusState.SetupBonusState(ref piecesToDestroy, () =>
			{
				TriggerForceDestroy();
			});

			_stateMachine.SetTrigger(BONUS_TRIGGER);
		}

		public void ConfigureDestroy(ref List<DestroyedPiece> destroyedPieces, ref List<Piece> instantiatePieces, 
		  	ref List<int> discoveredTreasures, bool waitSwapCallback = true, int comboSequenceCounter = 1)
		{
			// Copy taken before the list is passed by ref, so the callback destroys the pieces as
			// they were at this call even if the list is later changed or reassigned.
			List<DestroyedPiece> toDestroy = new List<DestroyedPiece>(destroyedPieces);
			
			// State Destroy will run the ParticleSystem before calling back to destroy the pieces 
			// and also configure next state - Instantiate
			_destroy.SetupDestroy(ref destroyedPieces, ref discoveredTreasures, comboSequenceCounter,() =>
			{
				_visualBoard.DestroyMultiplePieces(toDestroy);
				_stateMachine.SetTrigger(INSTANTIATE_TRIGGER);
			});	

			// If there is no new piece to instantiate, we can immediately go to next state - Gravity
			// from just a safety reasons, this override instantiation state settings if any is needed to instantiate
			if (instantiatePieces.Count > 0)
			{
				ConfigureInstantiation(ref instantiatePieces);
			}

			// Config gravity going to after instantiation
			ConfigureGravity();

			// Instantiation and gravity are both set up before this trigger, so their data and
			// callback are in place when those states start.
			_stateMachine.SetTrigger(GRAVITY_TRIGGER);

			if (!waitSwapCallback)
			{
				// For actions that don't depends on animations from 'DoSwap'
				// force destroy
				_stateMachine.SetTrigger(DESTROY_TRIGGER);
			}
		}
		
		public void ConfigureInstantiation(ref List<Piece> instantiatePieces)
		{
			// State instantiate can run callback after its done which will change back to state destroy
			// but is not needed now so we just config pieces and let animations run without callback
			_instantiate.SetupInstantiation(ref instantiatePieces);
		}
		
		public void ConfigureGravity()
		{
			_gravity.SetupGravity(() =>
			{
				// Going back to destroy beginning match3 check
				_stateMachine.SetTrigger(CHECK_MATCH_TRIGGER);
				_match3Controller.CheckAllBoard();
			});			
		}

		public void ConfigureStabilize()
		{
			_stateMachine.SetTrigger(STABILIZE_TRIGGER);
		}

		// Config end game state
		// This also must comunicate to Match3 manager that this state is ready and the UI for conclusion panel
		// could be showed
		public void ConfigureEndGame(Action callback)
		{
			_endGameState.SetupEndGameState(callback);
		}

		// This bypasses the current state and resume state machine checking matches on the board
		// This is also implemented in the Match3Controler CheckAllBoard() as state will change without subsequent calls
		public void TriggerForceCheck()
		{
			_stateMachine.SetTrigger(FORCE_CHECK_TRIGGER);
		}

		// This is similar to TriggerForceCheck but goes through state destroy
		// used to trigger special abilities
		public void TriggerForceDestroy()
		{
			// A stabilize trigger left pending from an earlier callback would stay set until
			// consumed; clearing it keeps it from firing after the forced destroy.
			_stateMachine.ResetTrigger(STABILIZE_TRIGGER);
			_stateMachine.SetTrigger(FORCE_DESTROY_TRIGGER);
		}

		// Maintains current logic flow for Idle state without restarting hint timer
		public void TriggerIdleFromHint()
		{
			// Goes through the static instance, which is the last controller to run Awake.
			if (instance.IsStateMachineInState(Match3AnimationState.Hint))
			{
				_stateMachine.SetTrigger(STABILIZE_TRIGGER);
			}
		}

		// Sets idle stopwatch to trigger hints
		public void TriggerMatchHintCheck()
		{
			// Only the newest delay can raise a hint; each call pauses the running timer and
			// starts a fresh one.
			if (_hintTimer != null && _hintTimer.IsActive)
			{
				_hintTimer.Pause();
			}
			// With no hints, the old timer is paused and no new one starts.
			if (_canShowHints)
			{
				_hintTimer = TPTimer.RunWithDelay(this, hintDelay, ()=>
				{
					// Checked when the delay ends, since the board may have left Idle in the
					// meantime.
					if (instance.IsStateMachineInState(Match3AnimationState.Idle)) 
					{
						_stateMachine.SetTrigger(HINT_TRIGGER);
					}
				});
			}
		}

		public void TriggerEndGame()
		{
			_stateMachine.ResetTrigger(STABILIZE_TRIGGER);
			_stateMachine.SetTrigger(END_GAME_TRIGGER);
		}

		public bool IsStateMachineInState(Match3AnimationState state)
		{
			// Layer 0 only. Animator state names must match the Match3AnimationState member names
			// exactly.
			return _stateMachine.GetCurrentAnimatorStateInfo(0).IsName(state.ToString());
		}

		public void GetMatch3AnimationState()
		{	
			// Logs the state's hash, not its name, and returns nothing.
			Debug.Log(_stateMachine.GetCurrentAnimatorStateInfo(0).shortNameHash);
		}

		public bool IsAnyAnimationRunning()
		{
			// Only the destroy state's animations are considered.
			return _destroy.IsAnyAnimationRunning();
		}
		
		public void Init()
		{
			// These singletons must already be assigned when Init runs.
			_visualBoard = VisualBoard.Instance;
			_match3Controller = Match3Controller.instance;
			_stateMachine = GetComponent<Animator>();

			// State machine behaviours
			_hintState = _stateMachine.GetBehaviour<HintState>();			
			_shuffleState = _stateMachine.GetBehaviour<ShuffleState>();			
			_doubleSwap = _stateMachine.GetBehaviour<DoubleSwapState>();
			_swap = _stateMachine.GetBehaviour<SwapState>();
			_destroy = _stateMachine.GetBehaviour<DestroyState>();
			_gravity = _stateMachine.GetBehaviour<GravityState>();
			_instantiate = _stateMachine.GetBehaviour<InstantiateState>();
			_endGameState = _stateMachine.GetBehaviour<EndGameState>();
			_bonusState = _stateMachine.GetBehaviour<BonusState>();
			_preIdleState = _stateMachine.GetBehaviour<PreIdleState>();
			
			// Effects used by the destroy state are pooled ahead: bombFx gets 20 instances, the
			// other two PrewarmPool's default count.
			TPApp.InstanceManager.PrewarmPool(_destroy.bombFx.gameObject, 20);
			TPApp.InstanceManager.PrewarmPool(_destroy.boltFx.gameObject);
			TPApp.InstanceManager.PrewarmPool(_destroy.destroyFx.gameObject);
			TPApp.Audio.Prewarm(30);
		}
		
		void Awake()
		{
			instance = this;
		}

	}
}
