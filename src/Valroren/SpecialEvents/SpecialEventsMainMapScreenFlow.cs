/*
 * Main-map controller that decides whether to show the parallel progression end-of-event popup or
 * the event start popup. It also ends the current event when no event is active and the player
 * never opened it, both on load and on regaining focus. Awake registers the single instance and
 * runs that check. Start queues ParallelEventFlow behind a condition that no dialog is loaded and
 * no screen is active. The flow compares the event id saved in ParallelProgressionPersistence with
 * the event SpecialEventsManager reports as active. Popup configs from the current manager's dlc
 * are added to ScreenManager when missing, before each popup is scheduled.
 */
using System;
using CityBuilding.Narrative;
using Valroren.HUD;
using Valroren.ScreenFlow;
using FendaDex;
using UnityEngine;

namespace Valroren.SpecialEvents
{
	public class SpecialEventsMainMapScreenFlow : MonoBehaviour
	{
		#region constants

		private const string CLASS_NAME = "SpecialEventsMainMapScreenFlow";
		private const string ERR_SPECIAL_EVENTS_SCREEN_FLOW_NULL = "{0}: is null!";
		private const string ERR_DUPLICATE_INSTANCE = "{0}: Should not create another instance";
		private const string LOG_NO_CURRENT_PARALLEL_EVENT = "[SpecialEventsMainMapScreenFlow] No current parallel event manager to load";

		#endregion

		#region privates
		private static SpecialEventsMainMapScreenFlow _instance;
		#endregion

		#region publics
		/// <summary>
		/// The getter creates a GameObject with this component when none exists. AddComponent runs
		/// Awake at once, so that object also registers itself and checks the event.
		/// </summary>
		public static SpecialEventsMainMapScreenFlow instance {
			get {
				if ( _instance == null ) {
					GameObject go = new GameObject (CLASS_NAME);
					_instance = go.AddComponent<SpecialEventsMainMapScreenFlow> ();
					FenleLix.Assert (_instance != null, string.Format (ERR_SPECIAL_EVENTS_SCREEN_FLOW_NULL, CLASS_NAME));
				}
				return _instance;
			}
			set {
				// A second instance logs an error and leaves the first one registered; the
				// duplicate object itself is not removed.
				if ( _instance != null ) {
					FenleLix.LogError (string.Format (ERR_DUPLICATE_INSTANCE, CLASS_NAME));
					return;
				}

				_instance = value;
			}
		}

		public const string PARALLEL_PROGRESSION_START_EVENT_POPUP_ID = "parallelEventStartPopup";
		public const string PARALLEL_PROGRESSION_END_OF_EVENT_POPUP_ID = "parallelProgressionEndOfEvent";
		#endregion

		#region public methods

		public void EndOfEventFlow()
		{
			// The map HUD element is hidden when the popup shows. EndEvent is hooked to the
			// popup's OnHide, so the event ends only after the player closes the popup.
			ShowEndOfEventPopup(delegate(TPScreenBase endOfEventPopup) {
				ParallelProgressionEventManager parallelEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
				HUDElement HUDElementMiniGameMap = HUDController.instance.GetInstantiatedElement( "ParallelProgressionMap" );
				HUDElementMiniGameMap.gameObject.SetActive(false);
				endOfEventPopup.OnHide += parallelEventManager.EndEvent;
			});
		}

		#endregion

		#region private methods

		public void ShowEndOfEventPopup( Action<TPScreenBase> onShow )
		{
			ParallelProgressionEventManager parallelEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
			parallelEventManager.LoadAudioConfigs();
			
			ScreenConfig endOfEventPopupConfig = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager.dlc.GetEndOfEventPopupConfig();
			// The config is added only when missing, so repeated popups don't register it twice.
			if( !ScreenManager.instance.HasConfig ( endOfEventPopupConfig ) ) {
				ScreenManager.instance.AddConfig( endOfEventPopupConfig );
			}

			ScreenManager.instance.SchedulePopup( PARALLEL_PROGRESSION_END_OF_EVENT_POPUP_ID, null, onShow );
		}

		public void ShowParallelEventStartPopup()
		{
			ParallelProgressionEventManager parallelEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;
			parallelEventManager.LoadAudioConfigs();
			
			ScreenConfig eventStartPopupConfig = parallelEventManager.dlc.GetEventStartPopupConfig();
			if( !ScreenManager.instance.HasConfig( eventStartPopupConfig ) ) {
				ScreenManager.instance.AddConfig( eventStartPopupConfig );
			}

			ScreenManager.instance.SchedulePopup( PARALLEL_PROGRESSION_START_EVENT_POPUP_ID );
		}

		private bool IsEventAlreadyPlayed( string eventId )
		{
			bool isEventAlreadyPlayed = false;
			
			ParallelProgressionEventData eventData =  ParallelProgressionPersistence.GetParallelProgressionData( eventId );
			if( eventData != null )
			{
				// An event whose stored data has IsEventOver set, as EndCurrentEvent leaves it, is
				// not started again.
				isEventAlreadyPlayed = eventData.IsEventOver;
			}

			return isEventAlreadyPlayed;
		}
		
		private void ParallelEventFlow()
		{
			string playerStartedEventId = string.Empty;

			ParallelProgressionEvent miniGameEventActive = TPSingleton<SpecialEventsManager>.Instance.GetActiveEvent<ParallelProgressionEvent>();
			bool isNextMiniGameEventIdAvailable = miniGameEventActive != null;

			if ( ParallelProgressionPersistence.GetEventStarted() )
			{
				playerStartedEventId = ParallelProgressionPersistence.GetCurrentEventId();
			}
			
			bool isShowingEndOfEvenPopup = false;
			// The end-of-event branch needs a stored current id that the player has opened. With
			// stored "evt1", each of these shows the end popup: "evt2" active, "evt1" active and
			// won, or no active event at all.
			if( string.IsNullOrEmpty( playerStartedEventId ) == false && ParallelProgressionPersistence.GetPlayerAccessedEvent() == true )
			{
				if( isNextMiniGameEventIdAvailable )
				{
					bool resetEvent = false;

					// End a different event, or the same event once the player won it
					if( playerStartedEventId.Equals( miniGameEventActive.id ) == false ||
					    ( ParallelProgressionPersistence.GetPlayerWon() == true && resetEvent == false ) )
					{
						EndOfEventFlow();
						isShowingEndOfEvenPopup = true;
					}
				}
				else // End event and there are no more events
				{
					EndOfEventFlow();
					isShowingEndOfEvenPopup = true;
				}
			}
			
			// Start new event
			if( isShowingEndOfEvenPopup == false && ParallelProgressionPersistence.GetEventStarted() == false && isNextMiniGameEventIdAvailable && !IsEventAlreadyPlayed( miniGameEventActive.id ) )
			{
				ShowParallelEventStartPopup();
			}
		}
		
		private void CheckForParallelEvent()
		{
			// Gate for the flow: no loaded dialog and no active screen.
			ConditionCheckCallback condition = () => DialogManager.instance.CurrentlyLoadedDialog == null && !ScreenManager.instance.HasActiveScreen();

			WaitAndDoCallback action = () =>
			{
				// The manager is read when the action runs, not when it was queued.
				if( TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager != null )
				{
					ParallelEventFlow();
				}
			};
				
			TPTimer.RunWhenCondition( condition, action );
		}

		private void InitParallelEvent()
		{
			ParallelProgressionEventManager parallelEventManager = TPSingleton<SpecialEventsManager>.Instance.CurrentParallelEventManager;

			if( parallelEventManager == null )
			{
				FenleLix.Log( LOG_NO_CURRENT_PARALLEL_EVENT );
				return;
			}

			bool isEventActive = TPSingleton<SpecialEventsManager>.Instance.IsEventActive<ParallelProgressionEvent>( string.Empty );
			bool isGameStarted = string.IsNullOrEmpty( ParallelProgressionPersistence.GetCurrentEventId() ) == false;
			bool playerAccessedMiniGame = ParallelProgressionPersistence.GetPlayerAccessedEvent();
			bool isGameInProgressOrPlayerAccessed = isGameStarted && playerAccessedMiniGame;
			
			// Ends the event only when none is active, data exists for the current id and the
			// player never opened it.
			if (!isEventActive && !isGameInProgressOrPlayerAccessed && ParallelProgressionPersistence.GetEventStarted() && !playerAccessedMiniGame )
			{
				parallelEventManager.EndEvent();
			}
		}

		private void Init()
		{
			instance = this;
			InitParallelEvent();
		}
		
		private void Awake()
		{
			Init();
		}

		private void Start()
		{
			CheckForParallelEvent();
		}

		private void OnApplicationFocus( bool focus )
		{
			// Regaining focus reruns only this end check, not the popup flow.
			if( focus )
			{
				InitParallelEvent();
			}
		}

		#endregion
	}
}
