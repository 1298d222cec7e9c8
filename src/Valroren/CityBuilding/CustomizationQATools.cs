/*
 * Debug actions for customization. They play an assigned narrative, wipe the saved bought options,
 * toggle the physics debug drawing on the main camera, and clear the saved tutorial progress keys.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using Fungus;

using Valroren.QA;
using FendaDex;
using FendaDex.Persistence;
using CityBuilding;
using CityBuilding.Narrative;
using Valroren.CityBuilding.ScreenFlow;

namespace Valroren.CityBuilding
{
    public class CustomizationQATools : MonoBehaviour
    {
        public GameObject Narrative;

        public void TriggerNarrativeCustomizationCall()
        {
            if (Narrative == null)
                return;

            DialogManager.LoadDialogAndPlay(Narrative);
        }

        public void ClearBoughtOptions()
        {
            // An empty dictionary is saved under the same key, replacing whatever bought options
            // were stored before.
            Dictionary<string, List<string>> boughts = new Dictionary<string, List<string>>();

            TPObjectSerializer.Instance.SerializeAndSave("CustomizationBoughtElements", boughts);
        }

        /// <summary>
        /// Acts as a toggle: if the camera already has the debug drawer it is removed, otherwise
        /// one is added with a new line material.
        /// </summary>
        public void ShowGizmos()
        {
            DebugDrawPhysics2D debugDraw = Camera.main.gameObject.GetComponent<DebugDrawPhysics2D>();
            if (debugDraw)
            {
                Destroy(debugDraw);
                return;
            }

            debugDraw = Camera.main.gameObject.AddComponent<DebugDrawPhysics2D>();
            debugDraw.lineMaterial = new Material(Shader.Find("Lines/Colored Blende"));
        }

        public void ClearTutorialTriggers()
        {
            // These three keys are deleted so the customization tutorial flow reads them as unset.
            TPPlayerPrefs.Instance.DeleteValue(CustomizationTutorialFlow.MAP_TUTORIAL_STEP);
            TPPlayerPrefs.Instance.DeleteValue(CustomizationTutorialFlow.NARRATIVE_TUTORIAL);
            TPPlayerPrefs.Instance.DeleteValue(CustomizationTutorialFlow.MAP_TUTORIAL);
        }
    }
}
