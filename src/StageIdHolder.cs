/*
 * Provides a singleton label that shows baseText followed by a stage id. The last instance to run
 * Awake becomes instance, and the Text component is looked up the first time it is needed.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class StageIdHolder : MonoBehaviour
{
    public string baseText = "Stage id: ";

    public static StageIdHolder instance { get; private set; }

    Text _text;
    public Text text
    {
        get
        {
            if (_text == null)
            {
                _text = this.GetComponent<Text>();
            }

            return _text;
        }
    }

    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// For example, id "12" shows "Stage id: 12".
    /// </summary>
    public void SetIdText(string id)
    {
        text.text = baseText + id;
    }
}
