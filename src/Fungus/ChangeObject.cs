/*
 * Asks the map's customization flow to switch one map element, found by UniqueId, to the state
 * StateId, with or without effects. OnEnter does not call Continue itself. It hands Continue to
 * the flow as the completion callback, so the flowchart waits until the flow reports that the
 * change is done.
 */
using Fungus;
using Valroren.CityBuilding;
using Valroren.CityBuilding.ScreenFlow;
using UnityEngine;

namespace Fungus
{
    [CommandInfo("Narrative",
                     "Change map object",
                     "Change sprite of map object")]
    [AddComponentMenu("")]
    public class ChangeObject : Command
    {
        [SerializeField]
        public string _objHash;

        [SerializeField]
        public int _stateCode;

        [SerializeField] public string UniqueId;
        [SerializeField] public string StateId;

        /// <summary>
        /// Read by OnEnter and passed on as the useFX flag of the state change.
        /// </summary>
        [SerializeField]
        bool PlayFx = true;

        readonly string defaultDescription = "Change {0} to state {1}";
        readonly string noDialogManagerFoundDescription = "Error: parameter not set";

        public void ChangeMapObject(bool useFX = true)
        {
            MapScreenFlowController instanceScreen = Valroren.CityBuilding.Map.ScreenFlowController;
            CustomizationFlow flow = instanceScreen.CustomizationFlow;
            // Only UniqueId and StateId are sent to the flow.
            var paramaters = new ChangeElementsParameters(UniqueId, StateId, useFX);

            flow.ChangeMapElementState(paramaters, CustomizationFlowContext.NARRATIVE, Continue);
        }

        public override void OnEnter()
        {
            ChangeMapObject(PlayFx);
        }

        public override string GetSummary()
        {
            var objHash = "none";
            var stateCode = "none";

            // Shows in the editor as, for example, "Change House01 to state Built".
            string desc = string.Format(defaultDescription, UniqueId, StateId);
            return desc;
        }

        public override Color GetButtonColor()
        {
            return new Color32((byte)184, (byte)210, (byte)235, 255);
        }
    }
}
