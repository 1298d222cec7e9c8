/*
 * Base for engine-driven tests. Each test gets its own temporary data directory, exported as
 * GAME_DATA_DIR, and starts from a reset engine with singleton statics cleared. Dispose resets the
 * engine and deletes the directory. Helpers boot the game to the map scene, step through story
 * dialogs and seed player state.
 */
using System;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Game.Tests
{
    public abstract class GameTest : IDisposable
    {
        protected readonly string DataDir;

        protected GameTest()
        {
            // A new GUID per instance keeps each test's files apart; format N drops the hyphens.
            DataDir = Path.Combine(Path.GetTempPath(), "valroren-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDir);
            Environment.SetEnvironmentVariable("GAME_DATA_DIR", DataDir);
            Engine.Reset();
            ForgetSingletons();
        }

        protected static void ForgetSingletons()
        {
            // DeclaredOnly visits each static field once, through the type that declares it.
            const BindingFlags flags = BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var type in typeof(FendaDex.TPApp).Assembly.GetTypes())
            {
                // Fields of an open generic type cannot be set without a type argument, so those
                // types are skipped.
                if (type.IsGenericTypeDefinition) continue;
                foreach (var field in type.GetFields(flags))
                {
                    // Only fields whose type is their own declaring type, the self-typed instance
                    // pattern, are set to null; constants and readonly fields are left alone.
                    if (field.IsLiteral || field.IsInitOnly || field.FieldType != type) continue;
                    field.SetValue(null, null);
                }
            }
        }

        protected static Player.Host StartToTheMap(TextWriter output = null)
        {
            // These two prefs are written only when absent, so values a test seeded first, or that
            // a restart finds already saved, are kept.
            if (!PlayerPrefs.HasKey("_HasPlayedMatch3"))
            {
                PlayerPrefs.SetInt("_HasPlayedMatch3", 2);
                PlayerPrefs.SetString("completedNarratives", "100");
            }
            var host = OpenTheMap(output);
            FinishTheDialog(host);
            return host;
        }

        protected static Player.Host OpenTheMap(TextWriter output = null)
        {
            // Without a writer, host output goes to a StringWriter that nobody reads.
            var host = new Player.Host(output ?? new StringWriter());
            UnityEngine.SceneManagement.SceneManager.LoadScene(0);
            // Scene 0 is loaded and frames are stepped, at most 60 * 30 = 1800 of them, until
            // MapScene is active.
            for (int i = 0; i < 60 * 30 && UnityEngine.SceneManagement.SceneManager.GetActiveScene().name != "MapScene"; i++) Engine.Frame();
            host.Run("wait 2");
            return host;
        }

        protected void ChapterTwoAlreadyDownloaded()
        {
            // The game reads this TPPlayerPrefs.json from DataDir, so MapTests calls it before
            // starting the map.
            File.WriteAllText(Path.Combine(DataDir, "TPPlayerPrefs.json"), "{\"LAST_DOWNLOADED_CHAPTER\": 1}");
        }

        protected static void UnlockTheBoosters()
        {
            // Each booster's key is its locked-prefix constant plus the enum member's name, set to
            // 1 for every in-game and pre-game booster.
            foreach (var booster in Enum.GetNames(typeof(Match3.BoosterInfo.InGameBoosters))) PlayerPrefs.SetInt(Match3.PlayerStatus.IN_GAME_BOOSTER_LOCKED_PREFIX_KEY + booster, 1);
            foreach (var booster in Enum.GetNames(typeof(Match3.BoosterInfo.PreGameBoosters))) PlayerPrefs.SetInt(Match3.PlayerStatus.PRE_GAME_BOOSTER_LOCKED_PREFIX_KEY + booster, 1);
        }

        protected static void FinishTheDialog(Player.Host host)
        {
            // Taps continue up to 20 times while the button exists, and returns at once if no
            // dialog is open.
            for (int i = 0; i < 20 && Player.Host.FindObject("SayDialog/ContinueButton") != null; i++)
            {
                host.Run("tap SayDialog/ContinueButton");
                host.Run("wait 1");
            }
        }

        public virtual void Dispose()
        {
            Engine.Reset();
            // An IOException while deleting is swallowed, so a file still held open does not fail
            // the test.
            try { Directory.Delete(DataDir, true); } catch (IOException) { }
        }
    }
}
