/*
 * Popup with no members of its own. All behaviour comes from PopupBase.
 */
using FendaDex;
using UnityEngine;
using TMPro;

public class WatchWholeVideoPopup : PopupBase
{
}
