/*
 * Starts a scene load through the screen manager and logs whether the next active scene is the
 * requested one. A flag ignores new requests until that scene change arrives.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using UnityEngine.SceneManagement;

public class SceneLoaderButton : MonoBehaviour
{
	public FendaDex.LoadingScreenBase LoadingScreenPrefab;
	private bool _openingScene;
	public float loadingTime = 2f;
	
	private string _targetSceneName = String.Empty;

	public void OpenScene(string sceneName)
	{
		if (!_openingScene)
		{
			_targetSceneName = sceneName;
			_openingScene = true;
			// Subscribed per request and removed once the change fires, so repeated requests never
			// stack handlers.
			SceneManager.activeSceneChanged += OnActiveSceneChanged;

			Valroren.ScreenFlow.ScreenManager.instance.LoadScene(sceneName, loadingTime, LoadingScreenPrefab);
		}
	}

	void OnActiveSceneChanged(Scene prevScene, Scene nextScene)
	{
		// Any scene change ends the request, even an unexpected one.
		_openingScene = false;
		
		if (nextScene.name == _targetSceneName)
		{
			FendaDex.FenleLix.Log("SceneLoaderButton: succesfully loaded new scene - " + _targetSceneName);
		}
		else
		{
			FendaDex.FenleLix.Log("SCeneLoaderButton: loaded unexpected scene - " + nextScene.name);
		}

		_targetSceneName = String.Empty;
		SceneManager.activeSceneChanged -= OnActiveSceneChanged;
	}
}
