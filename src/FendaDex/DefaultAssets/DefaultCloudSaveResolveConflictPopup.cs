/*
 * Shows the local and remote saves side by side, each as its header's timestamp; subclasses can
 * override SetInformation to show more.
 */
using System.Globalization;
using FendaDex.SaveArchive;
using UnityEngine;
using UnityEngine.UI;

namespace FendaDex.DefaultAssets
{
    public class DefaultCloudSaveResolveConflictPopup : MonoBehaviour
    {
        public Text LocalInformation;

        public Text RemoteInformation;

        public void ShowInformation(ISaveFileHeader local, ISaveFileHeader remote)
        {
            LocalInformation.text = SetInformation(local);
            RemoteInformation.text = SetInformation(remote);
        }

        public void Show()
        {
            gameObject.SetActive(true);
        }

        public void Hide()
        {
            gameObject.SetActive(false);
        }

        protected virtual string SetInformation(ISaveFileHeader saveHeader)
        {
            var dateTime = saveHeader.UtcTimestamp;
            // Only builds and returns the text, which ShowInformation assigns. The UTC time is
            // shown in local time and the current culture's format.
            return dateTime.ToLocalTime().ToString(CultureInfo.CurrentCulture);
        }
    }
}
