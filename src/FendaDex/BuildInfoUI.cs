/*
 * Shows the build name and a remote config value in a Text component. Awake caches the Text, fills
 * it, and schedules VerboseMode to be switched off after a delay through TPTimer, which refreshes
 * the text again; it then keeps the parent object alive across scene loads.
 */
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace FendaDex
{
    [RequireComponent(typeof(Text))]
    public class BuildInfoUI : MonoBehaviour
    {
        public bool VerboseMode = true;

        public float VerboseTimeout = 5f;

        private const string BUILD_INFO_FORMAT = "{0} | {1}";

        private Text text;

        public void SetVerboseMode(bool verbose)
        {
            VerboseMode = verbose;
            text.text = GetVersionText();
        }

        private void TimeOutVerbose()
        {
            SetVerboseMode(false);
        }

        private static string GetVersionText()
        {
            // Until remote config is available, the label is left empty.
            if (TPApp.RemoteConfig == null)
            {
                return string.Empty;
            }

            var buildInfo = TPBuildInfo.GetBuildInfo();

            return BUILD_INFO_FORMAT.FormatInvariant(buildInfo.buildName, TPApp.RemoteConfig.GetValue("remoteStringTeste"));
        }

        private void Awake()
        {
            text = GetComponent<Text>();
            text.ThrowIfNull("text");

            SetVerboseMode(VerboseMode);

            // The timeout is scheduled only when the label starts verbose and VerboseTimeout is
            // positive, so zero or a negative value keeps verbose mode on.
            if (VerboseMode && VerboseTimeout > float.Epsilon)
            {
                TPTimer.RunWithDelay(VerboseTimeout, TimeOutVerbose, 0);
            }

            // The parent transform, not this object, is the one kept across scene loads.
            DontDestroyOnLoad(transform.parent);
        }
    }
}
