/*
 * Supplies a numbered set of one-time data repairs for saved player data. GetFixturesByVersion
 * refills a static list with the fixture methods in a fixed order and keys each one by its
 * position plus one, so FixtureMethod0 is version 1 and FixtureMethod13 is version 14.
 * TargetVersion reads the wanted version from a TPFixtureInfo resource. The fixtures change
 * PlayerPrefs, PlayerStatus, files under the persistent data path, the serialized credit store and
 * the map database. Because the position in the list sets the version number, inserting a method
 * anywhere but the end would renumber every later fixture.
 */
using System.Collections.Generic;
using Match3;
using UnityEngine;
using FendaDex;
using FendaDex.Fixture;
using FendaDex.Persistence;
using Valroren.CityBuilding;
using Valroren.Utils;

namespace Valroren.Fixtures {
    public class FixtureProvider : IFixturesProvider {
        public int TargetVersion {
            // The resource is loaded again on every read, and 0 is returned when the asset is
            // missing.
            get {
                TPFixtureInfo fixtureInfoPref = Resources.Load<TPFixtureInfo>("Fixture/TPFixtureInfo");
                return fixtureInfoPref != null ? fixtureInfoPref.targetFixtureVersion : 0;
            }
        }
        /// <summary>
        /// Every method here returns true, and the Action wrapper built in GetFixturesByVersion
        /// discards the result.
        /// </summary>
        public delegate bool FixtureMethod();
        
        /// <summary>
        /// This list is static, so it is shared by all instances, and it is cleared and refilled on
        /// every GetFixturesByVersion call.
        /// </summary>
        static List<FixtureMethod> fixtureMethods = new List<FixtureMethod>();

        static bool FixtureMethod0() {
			// The stage index is reset to 61 only when it is above 130 and LAST_STAGE is below 75;
			// in every other case nothing changes.
			if( PlayerStatus.GetCurrentStageIndex() > 130 && Match3Constants.LAST_STAGE < 75 )
				ProgressionController.SetCurrentStageIndex(61);
			return true;
        }

        static bool FixtureMethod1() {
            // Remaps mission ids 19 to 45 through TreeFix.
            TreeFix.Apply100101Fixture();
			return true;
        }

		/// <summary>
		/// Does nothing, but it still holds version 3 so that the later numbering stays in place.
		/// </summary>
		static bool FixtureMethod2() {
			return true;
		}

		static bool FixtureMethod3() {
			// A player in chapter 3 is moved to chapter 2, day 3; any other chapter is left alone.
			if (PlayerStatus.GetCurrentChapter() == 3) {
				PlayerStatus.SetCurrentChapter(2);
				PlayerStatus.SetCurrentDay(3);
			}
			return true;
		}

		static bool FixtureMethod4() {
			string BUNDLE_END_TIME_KEY = "bundleEndTime";
			string FOURTH_OF_JULY_BOUNDLE_BOUGHT_KEY = "fourthOfJulyBundleBought2017";
			// The HasKey checks mean that keys which are already absent are skipped.
			if (PlayerPrefs.HasKey( BUNDLE_END_TIME_KEY ))			{
				PlayerPrefs.DeleteKey( BUNDLE_END_TIME_KEY );
			}
			if (PlayerPrefs.HasKey( FOURTH_OF_JULY_BOUNDLE_BOUGHT_KEY ))			{
				PlayerPrefs.DeleteKey( FOURTH_OF_JULY_BOUNDLE_BOUGHT_KEY );
			}
			return true;
		}

		static bool FixtureMethod5() {
			// Each raw int is read, its key is removed, and the value is passed to PlayerStatus
			// with the "fixture" string; a missing key is skipped.
			if( PlayerPrefs.HasKey( "playerLives" ) )
			{
				var currentlives = PlayerPrefs.GetInt( "playerLives" );
				PlayerPrefs.DeleteKey( "playerLives" );
				PlayerStatus.SetCurrentLives( currentlives, "fixture" );
			}
			if( PlayerPrefs.HasKey( "playerShells" ) )
			{
				var currentShells = PlayerPrefs.GetInt( "playerShells" );
				PlayerPrefs.DeleteKey( "playerShells" );
				PlayerStatus.SetCurrentShells( currentShells, "fixture" );
			}


			return true;
		}

		static bool FixtureMethod6() {
			// Deletes the Notifications and SavedClocks folders recursively and sets lives to 5 in
			// between. An IOException is logged and swallowed, so the fixture still returns true.
			string notificationsPath = Application.persistentDataPath + "/Notifications";
			if (System.IO.Directory.Exists(notificationsPath)) 			{
				try 				{
					System.IO.Directory.Delete (notificationsPath, true);
				} catch(System.IO.IOException) {
					FenleLix.LogError( string.Format ("FixtureMethods: IOException when deleting {0}", notificationsPath));
				}
			}

            PlayerStatus.SetCurrentLives(5, "fixture");
        	string rootPath = Application.persistentDataPath + "/SavedClocks";
			if (System.IO.Directory.Exists(rootPath)) 			{
				try 				{
					System.IO.Directory.Delete (rootPath, true);
				} catch(System.IO.IOException) {
					FenleLix.LogError( string.Format ("FixtureMethods: IOException when deleting {0}", rootPath));
				}
			}
			return true;
		}

        static bool FixtureMethod7() {
			// Remaps mission ids 250 to 267 through TreeFix.
			TreeFix.Apply110111Fixture();
			return true;
		}

		static bool FixtureMethod8() {
			// All boosters should create a string for them in TPCreditManager to check if they have been unlocked.
			// If a booster should be locked from the start store that booster as locked.
			// If it shouldn't set it to true from the start.
			foreach( Match3.BoosterInfo.InGameBoosters booster in System.Enum.GetValues( typeof( Match3.BoosterInfo.InGameBoosters ) ) )
			{
				if ( booster == BoosterInfo.InGameBoosters.NONE )
					continue;
				string fullKey = "inGameBooster_" + booster;
				// GetFloat without a default returns 0 for a missing key, so a booster with no
				// stored value also gets its locked flag set to 1. A value of -1 becomes 0, and
				// other negative values are left untouched.
				float val = PlayerPrefs.GetFloat( fullKey );
				if( val == -1f ) //inifinite
                    PlayerPrefs.SetFloat( fullKey, 0 );
                else if( val >= 0f ) //locked or unlocked object
                    PlayerPrefs.SetInt( "inGameBoosterLocked" + booster, 1 );
            }

            // Same pass for the pre-game boosters, which also skips ALL.
            foreach( Match3.BoosterInfo.PreGameBoosters booster in System.Enum.GetValues( typeof( Match3.BoosterInfo.PreGameBoosters ) ) )
			{
				if ( booster == BoosterInfo.PreGameBoosters.ALL || booster == BoosterInfo.PreGameBoosters.NONE )
					continue;
				string fullKey = "preGameBooster_" + booster;
				float val = PlayerPrefs.GetFloat( fullKey );
				if( val == -1f ) //inifinite
                    PlayerPrefs.SetFloat( fullKey, 0 );
                else if( val >= 0f ) //locked or unlocked object
                    PlayerPrefs.SetInt( "preGameBoosterLocked" + booster, 1 );
            }
			return true;
		}

		static bool FixtureMethod9() {
			// The -1 defaults mark keys that are missing, so only values that were really stored
			// are carried over.
			float lives = PlayerPrefs.GetFloat( "playerLives", -1f );
			float shells = PlayerPrefs.GetFloat( "playerShells", -1f );
			float starCoins = PlayerPrefs.GetFloat( "playerSC", -1f );
			TPObjectSerializer r_objSerializer = new TPObjectSerializer();
			// Merges the old pref values into the dictionary saved as "_TPCreditManager". An entry
			// already in the dictionary keeps its value over the pref.
			Dictionary<string, double> creditInfo = r_objSerializer.LoadAndDeserialize<Dictionary<string, double>>( "_TPCreditManager" );
			// A null load starts from an empty dictionary, so the save below still writes the
			// merged values.
			if( creditInfo == null )
				creditInfo = new Dictionary<string, double>();
			string livesKey = "playerLives";
			if ( lives >= 0 && !creditInfo.ContainsKey( livesKey ) )
				creditInfo.Add( livesKey, lives );
			string shellsKey = "playerShells";
			if ( shells >= 0 && !creditInfo.ContainsKey( shellsKey ) )
				creditInfo.Add( shellsKey, shells );
			string starCoinsKey = "playerSC";
			if ( starCoins >= 0 && !creditInfo.ContainsKey( starCoinsKey ) )
				creditInfo.Add( starCoinsKey, starCoins );
            foreach( Match3.BoosterInfo.InGameBoosters booster in System.Enum.GetValues( typeof( Match3.BoosterInfo.InGameBoosters ) ) ) {
				string fullKey = "inGameBooster_" + booster;
                float val = PlayerPrefs.GetFloat( fullKey, -1f );
                if( val >= 0f ) {
                    TPCreditType? boosterCreditType = null;
					// A booster is stored under its credit type's name only when BoosterUtils maps
					// it; unmapped boosters are skipped.
					if( BoosterUtils.TryGetInGameBoosterCreditType( booster, out boosterCreditType ) ) {
                        string creditTypeKey = boosterCreditType.Value.ToString();
                        if( !creditInfo.ContainsKey( creditTypeKey ) )
							creditInfo.Add( creditTypeKey, val );
                    }
                }
            }

            foreach( Match3.BoosterInfo.PreGameBoosters booster in System.Enum.GetValues( typeof( Match3.BoosterInfo.PreGameBoosters ) ) ) {
                string fullKey = "preGameBooster_" + booster;
                float val = PlayerPrefs.GetFloat( fullKey, -1f );
                if( val >= 0f ) {
                    TPCreditType? boosterCreditType = null;
                    if( BoosterUtils.TryGetPreGameBoosterCreditType( booster, out boosterCreditType ) ) {
                        string creditTypeKey = boosterCreditType.Value.ToString();
                        if( !creditInfo.ContainsKey( creditTypeKey ) )
							creditInfo.Add( creditTypeKey, val );
                    }
                }
            }
			r_objSerializer.SerializeAndSave( "_TPCreditManager", creditInfo );
			return true;
		}

		static bool FixtureMethod10() {
			// GetDB makes a new GameObject to host the database component. It is destroyed after
			// migrating, and Unity carries out the destruction at the end of the frame.
			var mapDB = MapDBMigration.GetDB();
			mapDB.MigrateMapDB();
			Object.Destroy( mapDB.gameObject );
			return true;
		}

		static bool FixtureMethod11() {
			// Writes the int flag "LegacyEconomy" with the value 1.
			TPPlayerPrefs.Instance.Set<int>("LegacyEconomy", 1);
			return true;
		}

		static bool FixtureMethod12() {
			// Identical to FixtureMethod13, so a player who runs both versions sets the rebuild
			// trigger twice.
			MapPersistenceRebuilder.SetRebuildTrigger();

			return true;
		}

		static bool FixtureMethod13() {
			MapPersistenceRebuilder.SetRebuildTrigger();
			return true;
		}

        private static void PrepareFixtureMethods() {
            // Clearing first stops repeated calls from adding the methods again and shifting the
            // version numbers.
            fixtureMethods.Clear();
            fixtureMethods.Add( FixtureMethod0 );
			fixtureMethods.Add( FixtureMethod1 );
			fixtureMethods.Add( FixtureMethod2 );
			fixtureMethods.Add( FixtureMethod3 );
			fixtureMethods.Add( FixtureMethod4 );
			fixtureMethods.Add( FixtureMethod5 );
			fixtureMethods.Add( FixtureMethod6 );
			fixtureMethods.Add( FixtureMethod7 );
            fixtureMethods.Add( FixtureMethod8 );
			fixtureMethods.Add( FixtureMethod9 );
			fixtureMethods.Add( FixtureMethod10 );
			fixtureMethods.Add( FixtureMethod11 );
			fixtureMethods.Add( FixtureMethod12 );
			fixtureMethods.Add( FixtureMethod13 );
        }

        /// <summary>
        /// Builds a version-to-action map: with 14 methods, keys 1 to 14 map to FixtureMethod0 to
        /// FixtureMethod13.
        /// </summary>
        public Dictionary<int, System.Action> GetFixturesByVersion() {
            PrepareFixtureMethods();
            Dictionary<int, System.Action> fixtures = new Dictionary<int, System.Action>();
            for( int i = 0; i < fixtureMethods.Count; ++i ) {
                // The delegate is copied into a variable declared inside the loop, so each lambda
                // captures its own method rather than a shared index.
                FixtureMethod fixtureMethod = fixtureMethods[i];
                fixtures.Add( i + 1, () => fixtureMethod() );
            }
            return fixtures;
        }
    }
}
