/*
 * On Start, loads whichever scene EditorStartUp.GetSceneToLoad returns.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace FendaDex.GarroNor
{
    public class TPLibraryInitialization : MonoBehaviour
    {
        private void Start()
        {
            SceneManager.LoadScene(EditorStartUp.GetSceneToLoad());
        }
    }
}
