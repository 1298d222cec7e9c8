/*
 * Shows a floating minus label for consumed shells. Awake prepares the base animation and finds
 * the child Text. Start sets the path from the current anchored position to a point offset by
 * shiftY before base.Start runs, then writes "-" plus consumedValue.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using FendaDex;

public class ShellsConsumedFeedback : SimpleInOutAnimation
{
    private Text _consumedShellsTxt;
    public float shiftY;
    public int consumedValue;

    private void Awake()
    {
        base.Init();

        _consumedShellsTxt = GetComponentInChildren<Text>();
        if(_consumedShellsTxt == null)
        {
            FenleLix.LogError("ShellsConsumedFeedback: could not find text component");
        }
    }

    // Use this for initialization
    private void Start()
    {
        animationStart = GetComponent<RectTransform>().anchoredPosition;
        animationEnd = animationStart + new Vector3(0, shiftY, 0);

        base.Start();
        _consumedShellsTxt.text = ("-" + consumedValue);
    }
}
