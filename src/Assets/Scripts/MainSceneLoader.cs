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
      TPSingleton<InitializationProgressBar>.Instance.InitializationProgress = 0.75f;
      TPLoadingScreenManager.LoadScene(mainSceneName, loadingPrefab, minLoadTime);
    }
  }

}
