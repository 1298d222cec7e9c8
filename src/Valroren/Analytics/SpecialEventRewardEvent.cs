/*
 * Builds an analytics event for a collected special-event reward, adding the event id and then one
 * numbered parameter for each entry of the reward type, amount and unlock-state lists.
 */
using System.Collections.Generic;
using FendaDex;

namespace Valroren.Analytics
{
    public class SpecialEventRewardEvent : TPAnalyticsEvent
    {
        public SpecialEventRewardEvent( string eventId, 
        					List<string> rewardType,
							List<float> rewardAmount, 
							List<bool> rewardUnlocked) : base( 10 )
        {
            AddParameter("event_id", eventId);
            
            // Each list is numbered on its own from 0, so two rewards give reward_type_0 and
            // reward_type_1. Lists of unequal length produce unequal parameter counts.
            for( int i = 0; i < rewardType.Count; ++i )
            {
                AddParameter( string.Format( "reward_type_{0}", i ), rewardType[i] );
            }

            for( int i = 0; i < rewardAmount.Count; ++i )
            {
                AddParameter( string.Format( "reward_amount_{0}", i ), (double)rewardAmount[i] );
            }

            for( int i = 0; i < rewardUnlocked.Count; ++i )
            {
                AddParameter( string.Format( "reward_unlocked_{0}", i ), rewardUnlocked[i] );
            }

        }

        protected override string EventName
        {
            get { return "event_reward_collected"; }
        }
    }
}
