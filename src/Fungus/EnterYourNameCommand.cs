/*
 * Shows the name-entry pop-up through the map screen flow and keeps the flowchart waiting until
 * the pop-up hides, then continues. If the command exits while the pop-up is still showing, the
 * pop-up's game object is destroyed.
 */
using Fungus;
using Match3;
using Valroren.CityBuilding.ScreenFlow;
using Valroren.HUD;
using FendaDex;
using UnityEngine;

namespace Fungus
{
    [CommandInfo("Narrative",
                     "Enter Your Name",
                     "Show 'EnterYourName' pop up")]
    [AddComponentMenu("")]
    public class EnterYourNameCommand : Command
    {
        private EnterYourNamePopUp enterYourNamePopup;
        private readonly string defaultDescription = "Show 'EnterYourName' pop up";

        public override void OnEnter()
        {
            enterYourNamePopup = MapScreenFlowController.Instance.ShowEnterYourNamePopUp();
            // Continue is called only from the pop-up's hide event, so the block stays on this
            // command while the player types.
            enterYourNamePopup.OnHide += () => 
            {
                Continue();
            };
        }

        public override void OnExit()
        {
            // Relies on OnEnter having stored the pop-up. A pop-up that has already hidden is left
            // alone.
            if (enterYourNamePopup.IsShowing)
            {
                TPApp.InstanceManager.Destroy(enterYourNamePopup.gameObject);
            }
        }

        public override string GetSummary()
        {
            return defaultDescription;
        }

        public override Color GetButtonColor()
        {
            return new Color32(184, 210, 235, 255);
        }
    }
}
