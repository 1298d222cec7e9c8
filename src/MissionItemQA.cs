/*
 * Shows one mission row in the QA list: an icon, the numeric id as text, and a description.
 */
using UnityEngine;
using UnityEngine.UI;
public class MissionItemQA : MonoBehaviour
{
    public Image icon;
    public Text id;
    public Text description;

    public void SetDisplay(Sprite spriteIcon, int textId, string textDescription)
    {
        icon.sprite = spriteIcon;
        id.text = textId.ToString();
        description.text = textDescription;
    }
}
