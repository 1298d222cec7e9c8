/*
 * Starts the app framework at startup. Start first moves the fixture version from PlayerPrefs into
 * TPPlayerPrefs. A missing GameFixVersion then marks a new install, which gets the provider's
 * target version and initial credits. TPApp.Initialize receives the fixtures, save and audio
 * providers along with the splash screen.
 */
using FendaDex;
using FendaDex.Persistence;
using FendaDex.InteractionAndInterface;
using FendaDex.Fixture;
using UnityEngine;

namespace Valroren
{
  public class ValrorenInitialization : TPSingleton<ValrorenInitialization>
  {
    #region Public and Exposed Methods

    public LoadingScreenBase SplashLoadingScreen;

    #endregion

    #region Internal Methods

    /// <summary>
    /// Copies the old value only when the old key exists and the new one does not. The old key is
    /// left in place.
    /// </summary>
    private static void MoveFixtureVersionToTPPlayerPrefs()
    {
      const string fixtureVersionKey = "FixtureVersion";
      const string fixtureVersionNewKey = "GameFixVersion";

      // If this key does not exist in PlayerPrefs, it means that we already moved it to TPPlayerPrefs.
      bool alreadyMoved = !PlayerPrefs.HasKey(fixtureVersionKey) || TPPlayerPrefs.Instance.HasKey(fixtureVersionNewKey);

      if (alreadyMoved)
      {
        return;
      }

      int oldVersion = PlayerPrefs.GetInt(fixtureVersionKey);
      TPPlayerPrefs.Instance.Set(fixtureVersionNewKey, oldVersion);
    }

    private IFixturesProvider GetFixturesProvider()
    {
      IFixturesProvider result = null;
      result = new Fixtures.FixtureProvider();
      return result;
    }

    #endregion

    #region Monobehaviour Methods

    private void Start()
    {
      // Must run before newInstall is checked. Otherwise a player who only has the old key would
      // count as new, have the version overwritten and get initial credits again.
      MoveFixtureVersionToTPPlayerPrefs();
      bool newInstall = !TPPlayerPrefs.Instance.HasKey("GameFixVersion");

      TPArguments args = new TPArguments();
      args.GameFixturesProvider = GetFixturesProvider();
      if (newInstall)
      {
        TPPlayerPrefs.Instance.Set("GameFixVersion", args.GameFixturesProvider.TargetVersion);
      }
      args.GameSaveManager = new ValrorenGameSaveContentProvider();
      args.PlayerAudioConfigProvider = new ValrorenPlayerAudioConfigProvider();
      TPApp.Initialize(args, SplashLoadingScreen);
      // Initial credits are set after TPApp.Initialize returns.
      if (newInstall)
      {
        Match3.PlayerStatus.SetInitialCredits();
      }
    }
    #endregion
  }
}
