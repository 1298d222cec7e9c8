/*
 * Serializable shapes for object migration: a list of entries, each giving an old and a new object
 * id, an initial state and state names.
 */
using System;
using System.Collections.Generic;

namespace Valroren.CityBuilding
{
	[Serializable]
	public class ChangeableObjectMigrationData
	{
		public List<ChangeableObjectMigrationEntry> Entries;

		public ChangeableObjectMigrationData ()
		{
			Entries = new List<ChangeableObjectMigrationEntry> ();
		}
	}

	[Serializable]
	public class ChangeableObjectMigrationEntry
	{
		public string 		OldId;
		public string 		NewId;
		public string 		InitialState;
		/// <summary>
		/// MapDBMigration indexes this list with an old integer state id to pick the new state
		/// name.
		/// </summary>
		public List<string> States;

		public ChangeableObjectMigrationEntry ()
		{
			
		}
	}
}
