/*
 * Startup component that moves the bar to 0.75 and creates the DLC initialization whose callback
 * loads the main scene. Once TPApp is initialized, it logs the lives count and fills the bar.
 */
using UnityEngine;
using FendaDex;

namespace Valroren
{
  public class MainSceneLoader : MonoBehaviour
  {
    public LoadingScreen loadingPrefab;
    public string mainSceneName = "Match3";

    public float minLoadTime = 4;

    private void Start()
    {
      InitializationProgressBar progressBar = TPSingleton<InitializationProgressBar>.Instance;
      progressBar.InitializationProgress = 0.75f;
      // The manager is not stored; it stays reachable through the handler it registers on the
      // progress bar.
      new HomeInitializationManager(() => TPLoadingScreenManager.LoadScene(mainSceneName, loadingPrefab, minLoadTime));
      TPTimer.RunWhenCondition(() => TPApp.IsInitialized, () =>
      {
        FenleLix.Log("[MainSceneLoader] Lives: " + Match3.LivesManager.instance.CurrentLives);
        progressBar.InitializationProgress = 1;
      });
    }
  }

}
