/*
 * Shows a tile's teleport marker as either the entry layout or the exit layout, and records which
 * one in Type.
 */
using System;
using UnityEngine;

namespace Match3.StageEditor
{
    public class TeleportTile : MonoBehaviour
    {
        public enum TeleportType
        {
            In,
            Out
        }

        public GameObject TeleportInLayout;
        public GameObject TeleportOutLayout;

        public TeleportType Type { get; private set; }

        /// <summary>
        /// Hides this object and both layouts. Type keeps its last value.
        /// </summary>
        public void DisableTeleport()
        {
            gameObject.SetActive(false);
            TeleportInLayout.SetActive(false);
            TeleportOutLayout.SetActive(false);
        }

        public void EnableTeleport(TeleportType teleportType)
        {
            gameObject.SetActive(true);
            // Only the layout named by the argument is shown.
            TeleportInLayout.SetActive(teleportType == TeleportType.In);
            TeleportOutLayout.SetActive(teleportType == TeleportType.Out);
            Type = teleportType;
        }
    }
}
