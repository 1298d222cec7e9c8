/*
 * Requires a Button on the same object and makes it non-interactable in Start, so it cannot be
 * clicked.
 */
using UnityEngine.UI;
using UnityEngine;

[RequireComponent(typeof(Button))]
public class ResaveStagesButton : MonoBehaviour
{
    Button button;
    
    void Start()
    {
        button = GetComponent<Button>();
        button.interactable = false;
    }
}
