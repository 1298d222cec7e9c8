/*
 * A short-lived database component that converts old MapElement rows into MapElementState rows.
 * MigrateMapDB loads a JSON list of migration entries from Resources and indexes them by old id.
 * It reads any state rows already stored, builds one new state row per entry, and replaces the
 * whole MapElementState table in a single transaction. CreateDB creates only the MapElement table;
 * the state table is created during migration. GetDB hosts each instance on a new GameObject,
 * which the caller must destroy.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using SQLite4Unity3d;
using System.Linq;
using FendaDex;
using FendaDex.Persistence;
using Valroren.CityBuilding;
using Valroren.CityBuilding.Persistence;
using MapElementState = Valroren.CityBuilding.Persistence.MapElementState;

namespace Valroren.Fixtures
{
public class MapDBMigration : TPDatabase
{
	const string DB_GAMEOBJECT_NAME = "mapDB";
	const string MIGRATION_DATA_PATH = "Fixture/ChangeableObjectMigration/MigrationData";

	private Dictionary<string,ChangeableObjectMigrationEntry> 	migrationEntries;

	public MapDBMigration ()
	{
	}

	public static MapDBMigration GetDB ()
	{
		// Each call creates a separate unnamed GameObject.
		GameObject go = new GameObject ();

		return go.AddComponent<MapDBMigration> ();
	}

	public void MigrateMapDB ()
	{
		Debug.Log ("Started MapDB Migration");
		TextAsset migrationDataAsset = Resources.Load<TextAsset> (MIGRATION_DATA_PATH);
		string migrationDataString = migrationDataAsset.text;
		ChangeableObjectMigrationData migrationData = TPObjectSerializer.Instance.DeserializeFromJson<ChangeableObjectMigrationData> (migrationDataString); 
		migrationEntries = new Dictionary<string, ChangeableObjectMigrationEntry> ();

		foreach (var entry in migrationData.Entries) {
			// Dictionary.Add throws if two entries share the same OldId.
			migrationEntries.Add (entry.OldId, entry);
		}

		// SQLite-net's CreateTable does nothing when the table already exists, so the read below
		// also works on a database that has no state table yet.
		connection.CreateTable<MapElementState> ();
		var stateList = connection.Table<MapElementState> ().ToList ();
		var migratedObjectStates = new Dictionary<string, string>();
		foreach (MapElementState state in stateList) {
			migratedObjectStates.Add (state.ObjectId, state.CurrentStateId);
		}
			
		var mapElements = new List<MapElementState> ();

		foreach (var key in migrationEntries.Keys) {
			var entryQuery = connection.Table<MapElement> ().Where (x => x.objectId.Equals (key));
			var mapElementEntry = entryQuery.FirstOrDefault ();
			var migrationEntry = migrationEntries [key];
			// The state starts as InitialState. If an old row exists, its currentStateId picks a
			// name from States, so currentStateId 2 gives States[2]. If a stored state for NewId
			// exists and differs from InitialState, that stored value wins over both.
			var newStateId = migrationEntry.InitialState;

			var newMapElement = new MapElementState ();

			// if this ID was in DB before
			if (mapElementEntry != null && !String.IsNullOrEmpty(mapElementEntry.objectId)) {
				// currentStateId must be a valid index into States.
				newStateId = migrationEntry.States [mapElementEntry.currentStateId];
			}

			// if this object state is already on MapDBStates 
			if(migratedObjectStates.ContainsKey(migrationEntry.NewId)){
				var currentObjectStates = migratedObjectStates [migrationEntry.NewId];
				// A stored state that equals InitialState does not override the value taken from
				// the old table.
				if (!currentObjectStates.Equals (migrationEntry.InitialState)) {
					newStateId = currentObjectStates;
				}
			}

			newMapElement.CurrentStateId = newStateId;
			newMapElement.ObjectId = migrationEntry.NewId;
			mapElements.Add (newMapElement);
		}

		// Only the rows built above are inserted after DeleteAll, so state rows for object ids
		// that are not in the migration data are dropped.
		connection.BeginTransaction ();
		connection.DeleteAll<MapElementState> ();
		foreach (MapElementState mapElementState in mapElements) {
			connection.Insert (mapElementState);
		}
		connection.Commit ();
	}

	protected override string DatabaseName
	{
		get
		{
			return DB_GAMEOBJECT_NAME;
		}
	}

	/// <summary>
	/// Creates only the MapElement table, which the migration queries by objectId.
	/// </summary>
	protected override void CreateDB ()
	{
		connection.CreateTable<MapElement> ();
	}
}
}
