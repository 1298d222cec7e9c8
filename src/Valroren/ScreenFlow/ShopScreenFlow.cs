/*
 * Lazily created plain-object singleton that opens the shop and shop-feedback popups through the
 * screen manager. The shop call can attach a hide callback. The feedback call sets the purchase
 * result and product image on the popup after the screen manager has begun showing it.
 */
using Match3;

namespace Valroren.ScreenFlow
{
    /// <summary>
    /// Class responsible for showing the shop popups of the game.
    /// </summary>
    public class ShopScreenFlow
    {
        private static ShopScreenFlow _instance;

        public const string SHOP_POPUP_ID = "shop";
        public const string SHOP_FEEDBACK_POPUP_ID = "shopFeedback";

        private System.Action _shopOnHideAction;
        
        public static ShopScreenFlow instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new ShopScreenFlow();
                }

                return _instance;
            }
        }
        
        public ShopPopup ShowShopPopup(System.Action doOnHide = null)
        {
            ShopPopup shopPopup = ScreenManager.instance.ShowPopup<ShopPopup>(SHOP_POPUP_ID);
            FendaDex.FenleLix.Assert(shopPopup != null, "ShopScreenFlow: Failed to instantiate shop popup");
            _shopOnHideAction = doOnHide;
            if (doOnHide != null)
            {
                // If the shop is already shown, ShowPopup returns that same instance, so each call
                // adds one more handler to its OnHide.
                shopPopup.OnHide += doOnHide;    
            }

            return shopPopup;
        }
        
        public ShopFeedbackPopup ShowShopFeedback(bool isPurchaseSuccessful, UnityEngine.Sprite productSprite)
        {
            ShopFeedbackPopup shopFeedbackPopup = ScreenManager.instance.ShowPopup<ShopFeedbackPopup>(SHOP_FEEDBACK_POPUP_ID);
            FendaDex.FenleLix.Assert(shopFeedbackPopup != null, "ShopScreenFlow: Failed to instantiate shop feedback popup");
            // Runs after ShowPopup has already started showing the popup.
            shopFeedbackPopup.SetFeedbackType(isPurchaseSuccessful, productSprite);
            return shopFeedbackPopup;
        }        
    }
}
