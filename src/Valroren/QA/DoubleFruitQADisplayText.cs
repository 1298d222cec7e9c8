/*
 * Shows whether double fruit is on in the Text component of the same object, rewriting it each
 * frame to "Double Fruit: ON" or "Double Fruit: OFF". The controller is read from
 * Match3Controller.instance once in Start, so it must exist by then.
 */
using Match3;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.QA
{
    public class DoubleFruitQADisplayText : MonoBehaviour
    {
        private Text displayText;
        private Match3Controller match3Controller;
        private const string PATTERN = "Double Fruit: ";
        private StringBuilder stringBuilder = new StringBuilder();

        private void Start()
        {
            displayText = GetComponent<Text>();
            match3Controller = Match3Controller.instance;
        }

        private void Update()
        {
            if(match3Controller.IsDoubleFruitOn())
            {
                displayText.text = string.Concat(PATTERN, "ON");
                return;
            }

            displayText.text = string.Concat(PATTERN, "OFF");
        }
    }
}
