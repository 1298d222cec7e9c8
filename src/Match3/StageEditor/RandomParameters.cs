/*
 * Holds one row of random-generation settings for a piece: a weight slider mirrored by a text
 * field, plus limit-on-board and random-multiplier fields. A change to any of the four controls
 * runs ValueChangeCheck. That method syncs the slider and the text, then has TileEditorManager
 * rebuild its probability tables from every row.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

namespace Match3.StageEditor
{
    public class PiecesRandomParameter : MonoBehaviour
    {
        public PieceConfigEntry tile;
        public Text label;
        public InputField WeightInput;
        public Slider weight;
        public InputField limitOnBoard;
        public InputField randomMultiplier;
        /// <summary>
        /// True only while a slider change is handled, so that ValueChangeCheck copies the slider
        /// into the text rather than the other way round.
        /// </summary>
        private bool updatingSlider;

        public void Start()
        {
            weight.onValueChanged.AddListener((float a) =>
            {
                updatingSlider = true;
                ValueChangeCheck();
                updatingSlider = false;
            });

            WeightInput.onValueChanged.AddListener((string a) =>
            {
                ValueChangeCheck();
            });

            limitOnBoard.onValueChanged.AddListener((string a) =>
            {
                ValueChangeCheck();
            });

            randomMultiplier.onValueChanged.AddListener((string a) =>
            {
                ValueChangeCheck();
            });

            // Uses the invariant culture, so the text written here parses back with the same
            // TryParse call in ValueChangeCheck.
            WeightInput.text = weight.value.ToString(CultureInfo.InvariantCulture);
        }

        void OnDestroy()
        {
            // Clears every listener that Start added on the four controls.
            weight.onValueChanged.RemoveAllListeners();
            WeightInput.onValueChanged.RemoveAllListeners();
            limitOnBoard.onValueChanged.RemoveAllListeners();
            randomMultiplier.onValueChanged.RemoveAllListeners();
        }

        public void ValueChangeCheck()
        {
            if (updatingSlider)
            {
                WeightInput.text = weight.value.ToString(CultureInfo.InvariantCulture);
            }

            float parsed;
            // Empty text sets the weight to 0. Text such as "2.5" sets the slider to 2.5, within
            // the slider's own range. Unparsable text such as "abc" leaves the slider unchanged.
            if (string.IsNullOrEmpty(WeightInput.text))
                weight.value = 0;
            else if (float.TryParse(WeightInput.text, NumberStyles.Float, CultureInfo.InvariantCulture, out parsed))
                weight.value = parsed;

            // Rebuilds the tables for all pieces, not only this row.
            TileEditorManager.instance.UpdateRandomParameters();
        }
    }
}
