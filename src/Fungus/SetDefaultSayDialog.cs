using Fungus;
using UnityEngine;
using CityBuilding.Narrative;

namespace Fungus
{
    /// <summary>
    /// Use the default say dialog
    /// </summary>
    [CommandInfo("Narrative",
                 "Use Default Say Dialog",
                 "Sets the manager default say dialog to use when displaying story text")]
    [AddComponentMenu("")]
    public class SetDefaultSayDialog : Command
    {
        public override void OnEnter()
        {
            // Needs DialogManager.instance at run time. The null checks in GetSummary only affect
            // the summary text.
            SayDialog.ActiveSayDialog = DialogManager.instance.defaultSayDialog;
            Continue();
        }
            
        /// <summary>
        /// Shows the default say dialog's name, or an error text when the manager or its dialog is
        /// missing.
        /// </summary>
        public override string GetSummary()
        {
            if (DialogManager.instance == null)
            {
                return "Error: Dialog Manager, instance not found";
            }

            if (DialogManager.instance.defaultSayDialog == null)
            {
                return "Error: No default dialog Set";
            }

            return (DialogManager.instance.defaultSayDialog).name;
        }

        public override Color GetButtonColor()
        {
            return new Color32(184, 210, 235, 255);
        }
    }
}
