using Match3;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Text;

namespace Valroren.QA
{
    /// <summary>
    /// QA overlay that shows each frame whether the missing-fruit mechanic is on and, when it is,
    /// the name of the missing fruit. The name is looked up by id in the general pieces config.
    /// Start must run first to cache the Text component and the Match3Controller instance.
    /// </summary>
    public class MissingFruitQADisplayText : MonoBehaviour
    {

        Text displayText;
        const string PATTERN = "Missing Fruit: ";
        StringBuilder stringBuilder = new StringBuilder();
        Match3Controller match3Controller;
    
        private string GetMissingFruitName()
        {
            int missingFruitId = match3Controller.SpawnerManager.GetMissingFruit();
            // The pieces config is loaded again from Resources on every call, which is once per
            // frame while missing fruit is on.
            PieceConfig pieceConfigs = Resources.Load<PieceConfig>("Configs/Match3/General/PiecesConfig");
            Dictionary<int, PieceConfigEntry> knownPieces = pieceConfigs.knownPieces;

            PieceConfigEntry missingPieceEntry;
            bool pieceFound = knownPieces.TryGetValue(missingFruitId, out missingPieceEntry);
            if (pieceFound)
            {
                // A found but non-basic piece is still named, with a note that it is not basic.
                if (missingPieceEntry.isBasic)
                {
                    return missingPieceEntry.name;
                }
                else
                {
                    return string.Format("{0} piece is not basic", missingPieceEntry.name);
                }
            }
            else
            {
                // Shown when the mechanic is on but the id is not in the config.
                return "ON, although Piece Name Not Found";
            }
        }

        void Start()
        {
            displayText = GetComponent<Text>();
            match3Controller = Match3Controller.instance;
        }

        // Update is called once per frame
        void Update()
        {
            // Rebuilds the text every frame, so it follows changes without any event hook.
            bool missingFruitOn = match3Controller.IsMissingFruitOn();
            if (missingFruitOn)
            {
                displayText.text = PATTERN + GetMissingFruitName();
            }
            else
            {
                displayText.text = "Missing Fruit: OFF";
            }
        }
    }
}
