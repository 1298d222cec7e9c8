/*
 * Debug button that opens a fresh copy of a chosen popup prefab on a given canvas on each click,
 * and destroys that copy when it hides.
 */
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ShowPopupQAButton : MonoBehaviour
{
    public PopupBase popupPrefab;
    public Canvas screenCanvas;
    
    private Button _button;

    void Awake()
    {
        // RequireComponent guarantees the Button exists, and caching it in Awake makes it ready
        // before Start adds the listener.
        _button = GetComponent<Button>();
    }


    // Use this for initialization
    void Start()
    {
        _button.onClick.AddListener(() =>
        {
            PopupBase popup = PopupBase.InstantiatePopUp(popupPrefab, screenCanvas);
            // The handler is subscribed before Show, so a copy that hides right away is still
            // destroyed.
            popup.OnHide += () => { TPApp.InstanceManager.Destroy(popup.gameObject); };
            popup.Show();
        });
    }
}
