using System.Collections.Generic;
using System.Linq;
using FendaDex;

namespace Valroren.ScreenFlow
{
    /// <summary>
    /// Manages the popups transition, so many popups can be queued to be showed.
    /// </summary>
    public class ScreenScheduler
    {
        private const string NO_POPUP_TO_SHOW_ERROR = "[PopupQueueManager] no available popup to show!";
        
        private readonly SortedList<int, ScreenRequest> screenRequests;

        public ScreenScheduler()
        {
            // A plain SortedList throws on a duplicate key, so queuing several requests with equal
            // priority relies on this comparer.
            screenRequests = new SortedList<int, ScreenRequest>(new ArrayUtils.DuplicateKeyComparer<int>());
        }
        
        /// <summary>
        /// Returns if there are any popup queued to be showed.
        /// </summary>
        public bool HasPopupToShow ()
        {
            return screenRequests.Count > 0;
        }
        
        /// <summary>
        /// Obtains a popup requeste with the highest priority and then removes it from the list.
        /// </summary>
        public ScreenRequest GetNextPopupToShow()
        {
            ScreenRequest screenRequest = null;
            
            if (HasPopupToShow())
            {
                // Index 0 is the first key in the comparer's order, and RemoveAt(0) removes that
                // same entry.
                screenRequest = screenRequests.First().Value;
                screenRequests.RemoveAt(0);
            }
            
            // On an empty queue this asserts, and if execution continues the method returns null.
            FenleLix.Assert(screenRequest != null, NO_POPUP_TO_SHOW_ERROR);

            return screenRequest;
        }

        /// <summary>
        /// Removes a popup request from the queue, so it won't be shown.
        /// </summary>
        /// <param name="screenId">The popup identifier.</param>
        public void RemovePopupFromQueue(string screenId)
        {
            for (int i = 0; i < screenRequests.Count; ++i)
            {
                // Matching uses ordinal string equality; every request with this id is removed,
                // not just the first.
                if (screenRequests.ElementAt(i).Value.ScreenId.Equals(screenId))
                {
                    screenRequests.RemoveAt(i);
                    // Step back so the entry that shifted into index i is checked on the next
                    // pass.
                    --i;
                }
            }
        } 
        
        /// <summary>
        /// Inserts a popup in the queue.
        /// </summary>
        public void InsertPopupInQueue(string screenId, System.Action onBeginShowCallback = null, System.Action<TPScreenBase> requestCallback = null, int priority = 0)
        {
            ScreenRequest screenRequest = new ScreenRequest(screenId, onBeginShowCallback, requestCallback);
            // Requests inserted without a priority all share key 0.
            screenRequests.Add(priority, screenRequest);
        }
        
        /// <summary>
        /// Check if a popup with an specific id, is already scheduled.
        /// </summary>
        /// <param name="screenId">The popup identifier</param>
        public bool IsScheduled(string screenId)
        {
            return screenRequests.Any(screenRequest => screenRequest.Value.ScreenId.Equals(screenId));
        }
        
        /// <summary>
        /// Clears all popups from the schedule.
        /// </summary>
        public void CleanSchedule()
        {
            screenRequests.Clear();
        }
    }
}
