/*
 * Base for analytics events. A subclass constructor adds typed key-value parameters and names the
 * event. Submit then logs the event and hands its name and parameters to TPAnalytics.
 */
namespace FendaDex
{
	using System.Collections.Generic;

	public abstract class TPAnalyticsEvent
	{
		private readonly List<AnalyticsParameter> eventParameters;

		/// <summary>
		/// paramCount only sets the list's initial capacity; more parameters can still be added.
		/// </summary>
		protected TPAnalyticsEvent(int paramCount = 10)
		{
			this.eventParameters = new List<AnalyticsParameter>(paramCount);
		}

		protected abstract string EventName { get; }

		/// <summary>
		/// Writes "[name: p1, p2, ]" into the shared string builder, with a comma and space after
		/// each parameter.
		/// </summary>
		public override string ToString()
		{
			Utils.STRING_BUILDER.Clear();
			Utils.STRING_BUILDER.AppendFormat("[{0}: ", this.EventName);
			foreach (AnalyticsParameter eventParameter in eventParameters)
			{
				Utils.STRING_BUILDER.AppendFormat("{0}, ", eventParameter.ToString());
			}

			Utils.STRING_BUILDER.Append("]");
			return Utils.STRING_BUILDER.ToString();
		}

		public void Submit()
		{
			FenleLix.Log("Analytic Event: " + this);
			TPAnalytics.Instance.SendEvent(this.EventName, eventParameters);
		}
		protected void AddParameter(string key, bool value)
		{
			this.eventParameters.Add(new AnalyticsParameter(key, value));
		}

		protected void AddParameter(string key, double value)
		{
			this.eventParameters.Add(new AnalyticsParameter(key, value));
		}
		protected void AddParameter(string key, string value)
		{
			this.eventParameters.Add(new AnalyticsParameter(key, value));
		}
	}
}
