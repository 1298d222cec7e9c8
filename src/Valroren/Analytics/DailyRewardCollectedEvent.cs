/*
 * Defines the daily_reward_collected event: callers set the step counters, fill the prize name and
 * amount lists and call Submit, which flattens each list into indexed parameters before
 * submitting.
 */
using System.Collections.Generic;
using FendaDex;

namespace Valroren.Analytics {
    public class DailyRewardCollectedEvent : TPAnalyticsEvent {
        public double rewardStep;
        public double totalSteps;
        public List<string> rewardPrizeList;
        public List<double> rewardPrizeAmountList;
        public bool wasSequenceReset;
        public bool wasSequenceContinued;

        public DailyRewardCollectedEvent() : base(10) {
            rewardPrizeAmountList = new List<double>();
            rewardPrizeList = new List<string>();
        }

        protected override string EventName {
            get { return "daily_reward_collected"; }
        }

        public void Submit() {
            AddParameter("reward_step", rewardStep);
            AddParameter("total_steps", totalSteps);
            // Each list element becomes its own key, e.g. prizes ["coins", "life"] give
            // reward_prize_0 and reward_prize_1; an empty list adds none, and the two lists are
            // indexed independently.
            for (int i = 0; i < rewardPrizeList.Count; i++) {
                AddParameter(string.Format("reward_prize_{0}", i), rewardPrizeList[i]);
            }
            for (int i = 0; i < rewardPrizeAmountList.Count; i++) {
                AddParameter(string.Format("reward_prize_amount_{0}", i), rewardPrizeAmountList[i]);
            }
            AddParameter("was_sequence_reset", wasSequenceReset);
            AddParameter("was_sequence_continued", wasSequenceContinued);
            base.Submit();

            // Both lists are emptied after submission; the step and flag fields keep their values.
            rewardPrizeList.Clear();
            rewardPrizeAmountList.Clear();
        }
    }
}
