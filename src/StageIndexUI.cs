/*
 * Shows the player's current stage index in the Text on the same object; the index is read once in
 * Start, and SetStageIndex can update it later.
 */
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

public class StageIndexUI : MonoBehaviour {

    Text _text;

    void Awake()
    {
        _text = GetComponent<Text>();
        if (_text == null)
            FenleLix.LogError("StageIndexUI: could not find text component");
    }

    void Start()
    {
        SetStageIndex(Match3.PlayerStatus.GetCurrentStageIndex());
    }

    public void SetStageIndex(int newIndex)
    {
        // A negative index is replaced by a fixed value before it is shown.
        if (newIndex < 0)
        {
            newIndex = 129;
        }
        
        _text.text = newIndex.ToString();
    }
}
