/*
 * Stores per-event progression state for parallel progression events in TPPlayerPrefs, with an
 * in-memory dictionary in front of it, plus the id of the event the player is currently in. Each
 * event's data object lives under a key built from its id. Most operations come in pairs: the
 * parameterless form resolves the current event id and calls the id form. Changes follow a read,
 * modify, write pattern: GetParallelProgressionData fetches the object, one field changes, and
 * SetParallelProgressionData writes it to prefs and the cache. Init must run before any write or
 * clear, because those index the cache directly.
 */
using System.Collections.Generic;
using FendaDex;
using UnityEngine;
using Match3;
using FendaDex.Persistence;

namespace Valroren.SpecialEvents
{
	public static class ParallelProgressionPersistence
	{
		#region constants

		/// <summary>
		/// The event id comes first, so "evt1" is stored under "evt1ParallelProgressionEventData".
		/// </summary>
		private const string EVENT_DATA_KEY_FORMAT = "{0}ParallelProgressionEventData";
		private const string CURRENT_EVENT_KEY = "ParallelProgressionCurrentEvent";
		private const string ERR_NULL_EVENT_DATA = "ParallelProgressionPersistence: event data is null!";
		
		#endregion

		#region privates
		
		/// <summary>
		/// Created by Init. It holds only entries written through SetParallelProgressionData, and
		/// ClearParallelProgressionData removes them.
		/// </summary>
		private static Dictionary<string, ParallelProgressionEventData> eventDataCache;
		private static bool initialized {get; set;}
		
		#endregion

		#region public methods

		public static void Init()
		{
			// Repeat calls return early, so an existing cache is kept rather than emptied.
			if( initialized == true ) return;

			eventDataCache = new Dictionary<string, ParallelProgressionEventData>();
			
			initialized = true;
		}

		public static ParallelProgressionEventData GetCurrentParallelProgressionData()
		{
			string currentEventId = GetCurrentEventId();
			
			return GetParallelProgressionData( currentEventId );
		}

		public static ParallelProgressionEventData GetParallelProgressionData( string eventId )
		{
			string eventDataKey = string.Format( EVENT_DATA_KEY_FORMAT, eventId );

			// Search on the RAM first
			if( eventDataCache != null && eventDataCache.ContainsKey( eventId ) ) 
			{
				return eventDataCache[eventId];
			}
			
			// After from disk
			if( TPPlayerPrefs.HasKey( eventDataKey ) )
			{
				return TPPlayerPrefs.Get<ParallelProgressionEventData>( eventDataKey );
			}
			
			// Null means the event was never started or was cleared; GetEventStarted relies on
			// this.
			return null;
		}

		public static string GetCurrentEventId()
		{
			// Returns an empty string when no current event is stored, for example after
			// EndCurrentEvent or ClearAllAvailableEventsData deleted the key.
			return TPPlayerPrefs.Get<string>( CURRENT_EVENT_KEY, string.Empty );
		}

		public static bool IsCurrentEventActive()
		{
			bool isActive = false;
			
			string currentEventId = GetCurrentEventId();
			// With no current id this returns false without asking SpecialEventsManager.
			if( string.IsNullOrEmpty( currentEventId ) == false )
			{
				isActive = TPSingleton<SpecialEventsManager>.Instance.IsEventActive<ParallelProgressionEvent>( currentEventId );
			}

			return isActive;
		}

		public static void SetCurrentEvent( string eventId )
		{
			TPPlayerPrefs.Set<string>( CURRENT_EVENT_KEY, eventId );
		}

		public static void SetParallelProgressionData( string eventId, ParallelProgressionEventData eventData )
		{
			string eventDataKey = string.Format( EVENT_DATA_KEY_FORMAT, eventId );
			
			TPPlayerPrefs.Set<ParallelProgressionEventData>( eventDataKey, eventData );
			
			// Prefs are written first, then the cache. Without Init the cache is null and this
			// line throws after the prefs write has already happened.
			eventDataCache[eventId] = eventData;
		}

		public static void ClearParallelProgressionData(string eventId)
		{
			string eventDataKey = string.Format( EVENT_DATA_KEY_FORMAT, eventId );
			
			// Indexing the cache here requires Init to have run.
			if( eventDataCache.ContainsKey( eventId ) )
			{
				eventDataCache.Remove( eventId );
			}
			
			TPPlayerPrefs.DeleteValue( eventDataKey );
		}

		public static void ClearEventData()
		{
			string currentMiniGameId = GetCurrentEventId();
			ClearParallelProgressionData( currentMiniGameId );
		}

		public static void ClearAllAvailableEventsData()
		{
			// ClearEventData reads the current id, so the current-event key can only be deleted
			// after it, at the end. Clearing the current id first covers it even when no manager
			// lists it.
			ClearEventData();

			List<ParallelProgressionEventManager> parallelEventManagers = TPSingleton<SpecialEventsManager>.Instance.GetParallelEventManagers();
			for( int i = 0; i < parallelEventManagers.Count; ++i )
			{
				ParallelProgressionEventManager parallelEventManager = parallelEventManagers[i];
				
				ClearParallelProgressionData( parallelEventManager.eventConfig.id );
			}
			
			TPPlayerPrefs.DeleteValue( CURRENT_EVENT_KEY );
		}

		public static void EndCurrentEvent()
		{
			string currentEventId = GetCurrentEventId();
			// Data must exist for the current event; a null result makes the next line throw.
			ParallelProgressionEventData eventData = GetParallelProgressionData( currentEventId );
			eventData.IsEventOver = true;
			SetParallelProgressionData( currentEventId, eventData );

			// The data stays with IsEventOver set while the current-event key is removed.
			// GetEventStarted() then turns false, but this id's IsEventOver stays readable, which
			// SpecialEventsMainMapScreenFlow uses to avoid starting a finished event again.
			TPPlayerPrefs.DeleteValue( CURRENT_EVENT_KEY );
		}

		public static void UpdateCurrentStage( int newCurrentStage )
		{
			string currentEventId = GetCurrentEventId();
			UpdateCurrentStage( newCurrentStage, currentEventId );
		}

		public static void UpdateCurrentStage( int newCurrentStage, string eventId )
		{
			// Every id-form setter below follows this read, modify, write pattern and throws if no
			// data exists for the id, so SetEventStarted must have run first.
			ParallelProgressionEventData eventData = GetParallelProgressionData( eventId );
			eventData.CurrentStage = newCurrentStage;
			SetParallelProgressionData( eventId, eventData );
		}

		public static int GetCurrentStage()
		{
			string currentEventId = GetCurrentEventId();
			return GetCurrentStage( currentEventId );
		}

		public static int GetCurrentStage( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			// Throws when the event has no stored data, unlike the boolean getters below, which
			// treat missing data as false.
			return eventData.CurrentStage;
		}

		public static void RegisterParallelProgressionReset()
		{
			string currentEventId = GetCurrentEventId();
			RegisterParallelProgressionReset( currentEventId );
		}

		public static void RegisterParallelProgressionReset( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			eventData.ShouldReset = true;
			SetParallelProgressionData( eventId, eventData );
		}

		public static void CheckResetParallelProgression()
		{
			string currentEventId = GetCurrentEventId();
			CheckResetParallelProgression( currentEventId );
		}
		
		public static void CheckResetParallelProgression( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );

			if( eventData.ShouldReset == true )
			{
				// The player's stage goes back to 1, then the flag is cleared and WonLastStage
				// reset. Each step rewrites the data, so one registration causes one reset.
				PlayerStatus.UpdateCurrentStage( 1 );
				
				UnregisterParallelProgressionReset( eventId );
				
				SetWonLastStage( false, eventId );
			}
		}

		public static void UnregisterParallelProgressionReset()
		{
			string currentEventId = GetCurrentEventId();
			UnregisterParallelProgressionReset( currentEventId );
		}

		public static void UnregisterParallelProgressionReset( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			eventData.ShouldReset = false;
			SetParallelProgressionData( eventId, eventData );
		}
		
		public static void SetFurthestStage( int newFurthestStage )
		{
			string currentEventId = GetCurrentEventId();
			SetFurthestStage( newFurthestStage, currentEventId );
		}

		public static void SetFurthestStage( int newFurthestStage, string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			eventData.FurthestStage = newFurthestStage;
			SetParallelProgressionData( eventId, eventData );
		}

		public static void SetEventStarted( string eventId, int totalStages )
		{
			// Replaces any earlier data for the id with a fresh object, discarding the previous
			// stage and flags.
			ParallelProgressionEventData eventData = new ParallelProgressionEventData( eventId, totalStages );
			SetParallelProgressionData( eventId, eventData );
		}

		public static bool GetEventStarted()
		{
			string currentEventId = GetCurrentEventId();
			
			// Short-circuits on an empty current id, so no prefs lookup is made for it.
			return 	string.IsNullOrEmpty( currentEventId ) == false &&
			        GetEventStarted( currentEventId );
		}

		public static bool GetEventStarted( string eventId )
		{
			return GetParallelProgressionData( eventId ) != null;
		}

		public static void SetPlayerAccessedEvent()
		{
			string currentEventId = GetCurrentEventId();
			SetPlayerAccessedEvent( currentEventId );
		}

		public static void SetPlayerAccessedEvent( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			eventData.PlayerAccessed = true;
			SetParallelProgressionData( eventId, eventData );
		}

		public static bool GetPlayerAccessedEvent()
		{
			string currentEventId = GetCurrentEventId();
			return GetPlayerAccessedEvent( currentEventId );
		}
		
		public static bool GetPlayerAccessedEvent( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			// Missing data counts as false, so these getters return false rather than throwing
			// before an event starts.
			return eventData != null && eventData.PlayerAccessed;
		}

		public static void SetPlayerWon( bool flag )
		{
			string currentEventId = GetCurrentEventId();
			SetPlayerWon( flag, currentEventId );
		}

		public static void SetPlayerWon( bool flag, string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			eventData.PlayerWon = flag;
			SetParallelProgressionData( eventId, eventData );
		}

		public static bool GetPlayerWon()
		{
			string currentEventId = GetCurrentEventId();
			return GetPlayerWon( currentEventId );
		}
		
		public static bool GetPlayerWon( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			return eventData != null && eventData.PlayerWon;
		}
		
		public static void SetIsEventOver( bool flag )
		{
			string currentEventId = GetCurrentEventId();
			SetIsEventOver( flag , currentEventId );
		}
		
		public static void SetIsEventOver( bool flag, string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			eventData.IsEventOver = flag;
			SetParallelProgressionData( eventId, eventData );
		}
		
		public static bool GetIsEventOver()
		{
			string currentEventId = GetCurrentEventId();
			return GetIsEventOver( currentEventId );
		}
		
		public static bool GetIsEventOver( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			return eventData != null && eventData.IsEventOver;
		}

		public static void SetWonLastStage( bool flag )
		{
			string currentEventId = GetCurrentEventId();
			SetWonLastStage( flag, currentEventId );
		}
		
		public static void SetWonLastStage( bool flag, string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			eventData.WonLastStage = flag;
			SetParallelProgressionData( eventId, eventData );
		}
		
		public static bool GetWonLastStage()
		{
			string currentEventId = GetCurrentEventId();
			return GetWonLastStage( currentEventId );
		}
		
		public static bool GetWonLastStage( string eventId )
		{
			ParallelProgressionEventData eventData =  GetParallelProgressionData( eventId );
			return eventData != null && eventData.WonLastStage;
		}
		
		#endregion
	}
}
