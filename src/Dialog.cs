/*
 * Component on each dialog prefab. Play shows it and blocks game input through DialogManager, and
 * Stop hands teardown back to the manager. When autoPlay is false, Start hides the dialog.
 */
using UnityEngine;
using CityBuilding.Narrative;

public class Dialog : MonoBehaviour
{
    private DialogManager _dialogManager;

    public bool autoPlay = true;

    public void Play()
    {
        gameObject.SetActive(true);
        DialogManager.SetInput(false);
    }

    public void Stop()
    {
        DialogManager.DestroyCurrentlyLoadedDialog();
    }

    private void Awake()
    {
        _dialogManager = DialogManager.instance;
    }

    void Start()
    {
        if (!autoPlay)
        {
            gameObject.SetActive(false);
        }
    }
}
