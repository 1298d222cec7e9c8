/*
 * Fills a shop panel with coin bundles and buys them through in-app purchase. Setup, run from
 * Start, gives each configured ShopItem a product key by its list position, picking one of two key
 * schemes from the stored LegacyEconomy value. It then creates one ShopItemUI per item, showing
 * its playerSC credits, localized price and sprite, plus best-offer and popular flags taken from
 * remote config. Each button calls Buy, whose purchase callback shows feedback through
 * OnTransactionFinished.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Events;
using FendaDex;
using UnityEngine.Purchasing;
using Valroren;
using Valroren.RemoteConfig;
using Valroren.ScreenFlow;
using Match3;
using CityBuilding;
using Valroren.MapAnimations;
using FendaDex.Shop.Internal;
using FendaDex.Persistence;

public class ShopPopup : PopupBase
{
    [Header("Shop Popup")]
    public GameObject holderPrefab;
    public GameObject shopPanel;
    public List<ShopItem> items;
    const string MAP_SCENE_NAME = "MapScene";
    const string MATCH3_SCENE_NAME = "Match3";
    
    /// <summary>
    /// Hides PopupBase.Setup with new, so only calls made through a ShopPopup reference also insert
    /// the items.
    /// </summary>
    public new void Setup()
    {
        base.Setup();
        InsertShopItems();
    }

    public void InsertShopItems()
    {
        ShopRemoteConfig shopConfig = ValrorenEconomyRemoteConfig.GetShopRemoteConfig();
        int moreExpensivePopularIndex = shopConfig.shopMorePopular;
        int bestOfferIndex = shopConfig.shopBestOffer;

        int legacyEconomy = TPPlayerPrefs.Instance.Get("LegacyEconomy", 0);

        // Keys are numbered from 1 by position. Three items give coinBundle1new to coinBundle3new,
        // or coinBundle1 to coinBundle3 when LegacyEconomy is 2.
        int coinBundleIndex = 1;
        if (legacyEconomy != 2)
        {
            for (int i = 0; i < items.Count; i++)
            {
                ShopItem item = items[i];

                item.key = "coinBundle" + coinBundleIndex + "new";

                coinBundleIndex++;
                // Writing the item back keeps the new key if ShopItem is a value type, where item
                // is only a copy.
                items[i] = item;
            }
        }
        else
        {
            for (int i = 0; i < items.Count; i++)
            {
                ShopItem item = items[i];

                item.key = "coinBundle" + coinBundleIndex;

                coinBundleIndex++;
                items[i] = item;
            }
        }

        for (int itemIndex = 0; itemIndex < items.Count; itemIndex++)
        {
            var item = items[itemIndex];
            var shopItemViewComponent = TPApp.InstanceManager.InstantiateAs<ShopItemUI>(holderPrefab, shopPanel.transform);

            var product = TPApp.Shop.GetProduct(item.key);
            FenleLix.Assert(product != null, $"ShopPopup: Could not find product config {item.key}");

            // Only the first playerSC entry counts and other credit types are ignored. The assert
            // below fires when no entry gives a positive amount.
            int credits = 0;
            foreach (var creditaux in product.CreditsToReceive)
            {
                if (creditaux.Key == TPCreditType.playerSC)
                {
                    credits = (int)creditaux.Value;
                    break;
                }
            }

            FenleLix.Assert(credits > 0, $"ShopPopup: Invalid SC credits for product {shopItemViewComponent.productKey}, credit key is potentially mistyped on the config!");

            shopItemViewComponent.SetAmountText(credits);

            string localized = TPApp.IAP.GetProductLocalizedPrice(product);

            shopItemViewComponent.SetValueText(localized);
            shopItemViewComponent.SetItemSprite(item.shopSprite);
            // Remote-config indices are compared with list position, so an index outside the list
            // flags no item.
            shopItemViewComponent.SetBestOffer(itemIndex == bestOfferIndex);
            shopItemViewComponent.SetPopular(itemIndex == moreExpensivePopularIndex);

            string key = string.Copy(item.key); //The item will be lost after this method returns, so we need to copy the variable to a new memory position

            // key is declared inside the loop, so each lambda captures its own value and each
            // button buys its own product.
            shopItemViewComponent.SetBuyCallback(() => Buy(key));
        }
    }

    private void OnTransactionFinished(TPProduct product, bool succeeded)
    {
        FenleLix.Assert(product != null, $"ShopPopup: product is null!");

        ShopItem item = items.Find(x => x.key == product.Name);

        ShopScreenFlow.instance.ShowShopFeedback(succeeded, item.shopSprite);
    }

    public void Buy(string productKey)
    {
        var product = TPApp.Shop.GetProduct(productKey);

        TPApp.Shop.BuyWithIAP(product, (bool succeeded, PurchaseFailureReason reason) =>
        {
            OnTransactionFinished(product, succeeded);

            PlayerStatus.NotifySCChanges();

            if (succeeded)
                return;

            // Declined payments and user cancellations count as normal outcomes and are not logged
            // as errors. Coin changes are notified after every outcome, including success.
            if (reason != PurchaseFailureReason.PaymentDeclined && reason != PurchaseFailureReason.UserCancelled)
            {
                string reasonString = reason.ToString();
                FenleLix.LogError($"ShopPopup: Failed IAP! {reasonString}");
            }
        });
    }

    new void Awake()
    {
        base.Awake();
    }

    void Start()
    {
        Setup();
    }
}
