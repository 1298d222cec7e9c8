/*
 * Tears down the currently loaded dialog and every pooled character instance, then has DOTween
 * check its active tweens.
 */
using Fungus;
using CityBuilding.Narrative;
using UnityEngine;
using DG.Tweening;

namespace Fungus
{
    [CommandInfo("Narrative",
                     "EndDialog",
                     "Dispose current dialog")]
    [AddComponentMenu("")]
    public class EndDialog : Command
    {
        readonly string defaultDescription = "Destroy currently loaded dialog object";
        readonly string noDialogManagerFoundDescription = "Error: Dialog Manager, instance not found";

        public override void OnEnter()
        {
            DialogManager.DestroyCurrentlyLoadedDialog();
            CharacterPool.DestroyInstances();
            // Validate drops active tweens whose targets no longer exist, such as tweens on the
            // objects destroyed just above.
            DOTween.Validate();
        }

        public override string GetSummary()
        {
            // The editor summary warns when no DialogManager instance exists at the moment it is
            // drawn.
            if (DialogManager.instance == null)
                return noDialogManagerFoundDescription;
            return defaultDescription;
        }

        public override Color GetButtonColor()
        {
            return new Color32(184, 210, 235, 255);
        }
    }
}
