/*
 * Shows the result of a shop purchase: the product image and a localized title and text for
 * success or failure. On failure the image is also tinted gray.
 */
using DG.Tweening;
using FendaDex;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace Match3 {

    public class ShopFeedbackPopup : PopupBase {

        [Header("ShopTransaction")]
        public Color unsuccessGrayColor;
        public Image productImage;

        public Localize titleLocalize;
        public Localize textLocalize;

        private const string UNSUCCESS_TITLE_LOCALE_KEY = "purchase_failure_title";
        private const string UNSUCCESS_TEXT_LOCALE_KEY = "purchase_failure_text";
        private const string SUCCESS_TITLE_LOCALE_KEY = "purchase_success_title";
        private const string SUCCESS_TEXT_LOCALE_KEY = "purchase_success_text";

        public void SetFeedbackType(bool successfulTransaction, Sprite productSprite)
        {
            // A null sprite keeps whatever image the popup already shows.
            if (productSprite != null)
            {
                productImage.sprite = productSprite;
            }

            if (successfulTransaction)
            {
                titleLocalize.SetTerm(SUCCESS_TITLE_LOCALE_KEY);
                textLocalize.SetTerm(SUCCESS_TEXT_LOCALE_KEY);
            }
            else
            {
                // The gray tint is applied only here; the success branch leaves the image color as
                // it is.
                productImage.color = unsuccessGrayColor;
                titleLocalize.SetTerm(UNSUCCESS_TITLE_LOCALE_KEY);
                textLocalize.SetTerm(UNSUCCESS_TEXT_LOCALE_KEY);
            }
        }
    }
}
