/*
 * Debug buttons that each open one popup directly through its screen flow singleton: lives, shop,
 * settings or pre-game.
 */
using UnityEngine;
using Match3;
using Valroren.ScreenFlow;

public class QAFlowTools : MonoBehaviour
{
    public void StartLivesFlow()
    {
        LivesScreenFlow.instance.ShowLivesPopup(false);
    }

    public void StartShopFlow()
    {
        ShopScreenFlow.instance.ShowShopPopup(null);
    }

    public void StartSettingsFlow()
    {
        SettingsScreenFlow.instance.ShowSettings();
    }

    public void StartPreGameFlow()
    {
        PreGameScreenFlow.instance.ShowPreGamePopup();
    }
}
