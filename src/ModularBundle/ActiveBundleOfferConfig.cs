/*
 * Tracks the time window of a running bundle offer. StartOffer fixes a start time, stores it as
 * text in startTimeString and sets the end to start plus duration hours, and ResumeOffer rebuilds
 * both times from that text. Until one of them runs, the StartTime and EndTime getters log an
 * error and return the default DateTime.
 */
using System;
using System.Text;
using FendaDex;
using Match3;
using UnityEngine;

namespace ModularBundle {
    public class ActiveBundleOfferConfig {
        // Start Time of ModularBundle
		public string startTimeString { get; set; }

		public System.DateTime StartTime {
			get {
				if (!HasStarted()) {
                    FenleLix.LogError("ActiveBundleOfferConfig: offer has not been started! Start Time Value is not right!", null);
				}
				return _startTime;
			}
		}
		private System.DateTime _startTime;

		public System.DateTime EndTime {
			get {
				if (!HasStarted()) {
                    FenleLix.LogError("ActiveBundleOfferConfig: offer has not been started! End Time Value is not right!", null);
				}
				return _endTime;
			}
		}
		private System.DateTime _endTime;

		public ModularBundleConfig bundle;

		public float duration;

        /// <summary>
        /// startTimeString and duration must already be set. The string holds the time as written
        /// by DateTime.ToString, so sub-second precision is not restored.
        /// </summary>
        public void ResumeOffer() {
            _startTime = System.DateTime.Parse(startTimeString);
            _endTime = _startTime.AddHours(duration);
        }

		public void StartOffer(DateTime dateTime) {
            _startTime = dateTime;
			startTimeString = _startTime.ToString();
			// Example: a start at 10:00 with a duration of 24 gives an end at 10:00 the next day.
			_endTime = _startTime.AddHours(duration);
		}

		public void StartOffer() {
			StartOffer(System.DateTime.Now);
		}

		public bool HasStarted() {
            return !_startTime.Equals(default(System.DateTime));
		}

		#region OVERRIDES

		public override string ToString() {
			StringBuilder stringBuilder = new StringBuilder(bundle.ToString());
			return stringBuilder.Append("\n START TIME:" + StartTime + " , DURATION: " + duration + " hours").ToString();
		}

		/// <summary>
		/// Reads StartTime and EndTime through their getters, so comparing unstarted offers logs
		/// errors, and bundle must be non-null.
		/// </summary>
		public override bool Equals(object obj) {
			//Check for null and compare run-time types.
			if ((obj == null) || GetType() != obj.GetType()) {
				return false;
			} else {
				ActiveBundleOfferConfig activeBundleOfferConfig = (ActiveBundleOfferConfig)obj;
				return (activeBundleOfferConfig.EndTime == EndTime) &&
									  (activeBundleOfferConfig.StartTime == StartTime) &&
									  (activeBundleOfferConfig.bundle.Equals(bundle)) &&
									  (activeBundleOfferConfig.duration == duration) &&
                      (activeBundleOfferConfig.startTimeString == startTimeString);
			}
		}

		#endregion
	}
}
