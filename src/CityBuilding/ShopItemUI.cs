/*
 * Fills one shop entry's widgets: price text, formatted amount, sprite, and the best-offer and
 * popular badges, each shown or hidden as a tag-and-holder pair.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using FendaDex;

namespace CityBuilding
{
    public class ShopItemUI : MonoBehaviour
    {
        public Text ValueText;
        public Text AmountText;
        public Image ItemSprite;

        public Image BestOfferTag;
        public Image BestOfferHolder;
        public Image PopularTag;
        public Image PopularHolder;

        public string productKey;

        public Button GreenBt;

        public void SetValueText(string text)
        {
            ValueText.text = text;
        }

        public void SetAmountText(int amount)
        {
            AmountText.text = StringUtils.GetFormattedIntString(amount);
        }

        public void SetBestOffer(bool enabled)
        {
            BestOfferTag.gameObject.SetActive(enabled);
            BestOfferHolder.gameObject.SetActive(enabled);
        }

        public void SetPopular(bool enabled)
        {
            PopularTag.gameObject.SetActive(enabled);
            PopularHolder.gameObject.SetActive(enabled);
        }

        public void SetItemSprite(Sprite sprite)
        {
            ItemSprite.sprite = sprite;
        }

        /// <summary>
        /// Adds the callback both to the item's own Button, which must exist on this GameObject,
        /// and to GreenBt, so either click buys. Each call adds another listener, so calling it
        /// twice runs the callback twice per click.
        /// </summary>
        public void SetBuyCallback(UnityAction callback)
        {
            Button bt = GetComponent<Button>();
            bt.onClick.AddListener(callback);
            GreenBt.onClick.AddListener(callback);
        }
    }
}
