/*
 * Fills a reward slot's text and icon from a SpecialEventReward. Boosters show the amount with an
 * x prefix, so 3 becomes "x3", while soft currency shows the bare amount, such as 500.
 */
using FendaDex;
using UnityEngine;
using UnityEngine.UI;

namespace Valroren.SpecialEvents
{
    public class SpecialEventRewardUI : MonoBehaviour
    {
        public Text rewardAmountText;
        public Image rewardIconImage;

        private SpecialEventReward _specialEventReward;

        public void Init( SpecialEventReward specialEventReward )
        {
            this._specialEventReward = specialEventReward;
            FenleLix.Assert( this.rewardAmountText != null, "Assertion Failed!" );
            FenleLix.Assert( this.rewardIconImage != null, "Assertion Failed!" );

            if ( this._specialEventReward.reward != SpecialEventReward.EventRewardType.SOFT_CURRENCY )
            {
                // float.ToString uses the current culture, so 2.5 can show as "2,5"; whole amounts
                // such as 3 print without decimals.
                this.rewardAmountText.text = "x" + this._specialEventReward.amount.ToString();
            }
            else
            {
                this.rewardAmountText.text = this._specialEventReward.amount.ToString();
            }
            
        
            this.rewardIconImage.sprite = this._specialEventReward.icon;
        }
    }
}
