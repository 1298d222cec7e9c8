/*
 * Boots the whole game from build scene 0 and checks the state once it reaches the map: the app is
 * initialised, the save fixes are applied, and the session counter and starting wallet are set.
 * One test first fills PlayerPrefs with an old-format save to check that fixtures move it, then
 * restarts to check that they do not run again.
 */
using FendaDex;
using FendaDex.Persistence;
using Match3;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
    [Collection("Engine")]
    public class StartTests : GameTest
    {
        static void StartFromSceneZero()
        {
            SceneManager.LoadScene(0);
            // Steps frames until the map is active, and stops after 60 * 20 = 1200 frames; the
            // assertions then catch a start that never arrived.
            for (int i = 0; i < 60 * 20 && SceneManager.GetActiveScene().name != "MapScene"; i++) Engine.Frame();
        }

        [Fact]
        public void TheGameStartsFromSceneZeroAndEndsInTheMapScene()
        {
            StartFromSceneZero();
            Assert.True(TPApp.IsInitialized);
            Assert.Equal("MapScene", SceneManager.GetActiveScene().name);
            // The start must take at least four seconds of real time.
            Assert.True(Time.realtimeSinceStartup >= 4f);
            Assert.Equal(14, TPPlayerPrefs.Get<int>("GameFixVersion"));
            // A fresh install counts from session 0.
            Assert.Equal(0, PlayerPrefs.GetInt("CurrentSession"));
        }

        [Fact]
        public void ANewGameRunsNoFixtureAndStartsWithFullLivesAndTheBoostersLocked()
        {
            StartFromSceneZero();
            Assert.False(TPPlayerPrefs.HasKey("LegacyEconomy"));
            Assert.True(PlayerStatus.IsBoosterLocked(BoosterInfo.PreGameBoosters.MORE_MOVES));
            Assert.True(PlayerStatus.IsBoosterLocked(BoosterInfo.InGameBoosters.POPSICLE));
            Assert.Equal(5, PlayerStatus.GetCurrentLives());
        }

        [Fact]
        public void FixturesMoveAnOldSaveOnceAndTheSessionCountGoesOn()
        {
            // An old save at FixtureVersion 4, written straight into PlayerPrefs under its old
            // keys.
            PlayerPrefs.SetInt("FixtureVersion", 4);
            PlayerPrefs.SetInt("playerShells", 7);
            PlayerPrefs.SetInt("playerLives", 2);
            PlayerPrefs.SetString("bundleEndTime", "2017-07-04");
            PlayerPrefs.SetInt("CurrentSession", 3);
            StartFromSceneZero();
            // The 7 shells survive the move even though their old key is gone, lives come back as
            // 5, and the session counter goes on from 3 to 4.
            Assert.Equal(7, PlayerStatus.GetCurrentShells());
            Assert.Equal(5, PlayerStatus.GetCurrentLives());
            Assert.False(PlayerPrefs.HasKey("playerShells"));
            Assert.False(PlayerPrefs.HasKey("bundleEndTime"));
            Assert.Equal(14, TPPlayerPrefs.Get<int>("GameFixVersion"));
            Assert.Equal(4, PlayerPrefs.GetInt("CurrentSession"));

            // Changing the shells and then restarting shows the fixture does not run again: the
            // value stays 3 instead of going back to 7, and the session count reaches 5.
            PlayerStatus.SetCurrentShells(3, "test");
            Engine.Reset();
            StartFromSceneZero();
            Assert.Equal(3, PlayerStatus.GetCurrentShells());
            Assert.Equal(5, PlayerPrefs.GetInt("CurrentSession"));
        }
    }
}
