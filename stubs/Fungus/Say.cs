// Stand-in for Fungus's Say command (Fungus): writes its text (an I2 term or plain text, with {$key} variables) in the active Say Dialog and waits for a tap.
using System;
using UnityEngine;

namespace Fungus
{
    [CommandInfo("Narrative", "Say", "Writes text in a dialog box.")]
    [AddComponentMenu("")]
    public class Say : Command
    {
        [TextArea(5, 10)]
        [SerializeField] protected string storyText = "";
        [SerializeField] protected string description = "";
        [SerializeField] protected Character character;
        [SerializeField] protected Sprite portrait;
        [SerializeField] protected AudioClip voiceOverClip;
        [SerializeField] protected bool showAlways = true;
        [SerializeField] protected int showCount = 1;
        [SerializeField] protected bool extendPrevious;
        [SerializeField] protected bool fadeWhenDone = true;
        [SerializeField] protected bool waitForClick = true;
        [SerializeField] protected bool stopVoiceover = true;
        [SerializeField] protected SayDialog setSayDialog;

        [NonSerialized] public int executionCount;

        public override void OnEnter()
        {
            if (!showAlways && executionCount >= showCount)
            {
                Continue();
                return;
            }
            executionCount++;
            if (character != null && character.SetSayDialog != null)
            {
                SayDialog.ActiveSayDialog = character.SetSayDialog;
            }
            if (setSayDialog != null)
            {
                SayDialog.ActiveSayDialog = setSayDialog;
            }
            var sayDialog = SayDialog.GetSayDialog();
            if (sayDialog == null)
            {
                Continue();
                return;
            }
            sayDialog.SetActive(true);
            sayDialog.SetCharacter(character);
            sayDialog.SetCharacterImage(portrait);
            string text = SayDialog.Localized(storyText);
            var flowchart = GetFlowchart();
            if (flowchart != null)
            {
                text = flowchart.SubstituteVariables(text);
            }
            sayDialog.Say(text, !extendPrevious, waitForClick, fadeWhenDone, stopVoiceover, voiceOverClip, delegate
            {
                if (IsExecuting)
                {
                    Continue();
                }
            });
        }

        public override void OnStopExecuting()
        {
            var sayDialog = SayDialog.ActiveSayDialog;
            if (sayDialog != null)
            {
                sayDialog.Stop();
            }
        }
    }
}
