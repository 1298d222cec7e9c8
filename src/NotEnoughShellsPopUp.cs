/*
 * Popup type that adds nothing to PopupBase, so all of its behaviour comes from the base.
 */
using FendaDex;

public class NotEnoughShellsPopUp : PopupBase
{
}
