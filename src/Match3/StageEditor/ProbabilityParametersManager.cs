/*
 * Builds the stage editor's spawn-probability controls, one PiecesRandomParameter per layer-1
 * tileset piece, and lets loaded stage data set their weights, on-board limits and multipliers by
 * piece id. Start creates the dictionary and fills it with defaults. It then asks
 * StageSerializerManager to load the stage named in PlayerPrefs "currentStage" ("new" if unset),
 * so the controls exist before loaded values are written into them. ResetProbabilities can run
 * again later: it reuses existing controls, restores the defaults and then tells TileEditorManager
 * to update its random parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using I2.Loc;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Match3.StageEditor
{
    [Serializable]
    public class ProbabilityParametersManager : MonoBehaviour
    {
        public static ProbabilityParametersManager instance;
        public GameObject probabilityParameterPrefab;
        public Dictionary<PieceConfigEntry, PiecesRandomParameter> parameters;

        void Awake()
        {
            instance = this;
        }

        void Start()
        {
            parameters = new Dictionary<PieceConfigEntry, PiecesRandomParameter>();
            
            ResetProbabilities();
            StageSerializerManager.instance.LoadStage(PlayerPrefs.GetString("currentStage", "new"));
        }

        public void ResetProbabilities()
        {
            var pieceConfig = TileEditorManager.instance.tilesetConfig;
            foreach (var piece in pieceConfig.entries.Where(piece => piece.layer == 1))
            {
                // Specifications: Stage editor only uses one bubble
                if(piece.isBubble && pieceConfig.generalBubbleId != piece.id) { continue; }

                PiecesRandomParameter ui;
                // Controls are created once per piece and reused on later resets.
                if (!parameters.ContainsKey(piece))
                {
                    var go = TPApp.InstanceManager.Instantiate(probabilityParameterPrefab, Vector3.zero, Quaternion.identity, transform);
                    ui = go.GetComponent<PiecesRandomParameter>();
                }
                else
                {
                    ui = parameters[piece];
                }

                var termId = TPLocalizationUtils.GetLocaleKey(piece.name);
                var translation = LocalizationManager.GetTermTranslation(termId);
                Text text = ui.GetComponentInChildren<Text>();
                text.text = !string.IsNullOrEmpty(translation) ? translation : piece.name;

                ui.tile = piece;

                parameters[piece] = ui;
                // Weight defaults to 50 only for plain pieces: default destroy method, gravity,
                // not vanishing, and matchable. Any other piece starts at 0.
                if (piece.destroyMethod != DestroyMethod.Default || !piece.gravity || piece.vanish || !piece.matchable)
                {
                    ui.weight.value = 0;
                }
                else
                {
                    ui.weight.value = 50;
                }
                
                // The limit and multiplier inputs are disabled unless the piece vanishes or is the
                // bubble.
                if (!piece.vanish && !piece.isBubble)
                {
                    ui.limitOnBoard.interactable = false;
                    ui.randomMultiplier.interactable = false;
                }

                ui.limitOnBoard.text = 0 + string.Empty;
                ui.randomMultiplier.text = 1 + string.Empty;
            }
            
            TileEditorManager.instance.UpdateRandomParameters();
        }

        public void SetProbability(int pieceId, int probability)
        {
            // Linear search by id. First throws InvalidOperationException when no control has that
            // id, for example a bubble other than the general one or a piece not on layer 1.
            var parameter = parameters.Where(pieceConfig => pieceConfig.Key.id == pieceId).First().Value;
            var slider = parameter.weight;
            slider.value = probability;
        }

        public void SetLimitOnBoard(int pieceId, int limit)
        {
            // Same lookup as SetProbability, so an unknown id throws here too.
            var parameter = parameters.Where(pieceConfig => pieceConfig.Key.id == pieceId).First().Value;
            var sliderText = parameter.limitOnBoard;
            sliderText.text = limit.ToString();
        }

        public void SetMultiplier(int pieceId, int multiplier)
        {
            // Same lookup as SetProbability, so an unknown id throws here too.
            var parameter = parameters.Where(pieceConfig => pieceConfig.Key.id == pieceId).First().Value;
            var inputText = parameter.randomMultiplier;
            inputText.text = multiplier.ToString();
        }
    }
}
