using System;

namespace FendaDex.GarroNor.Time
{
	/// <summary>
	/// Provides a time service by using System.DateTime (DateTime.UtcNow). time related tasks should 
	/// always use this service and never DateTime.UtcNow explicitly, that way they may be tested with mock service
	/// </summary>
	public class NativeTimeService : ITimeService
	{
		public NativeTimeService() {
		}

		/// <see cref="ITimeService.UtcNow()"/>
		public DateTime UtcNow() {
			// UTC, so values do not shift with the device's time zone.
			return DateTime.UtcNow;
		}
	}
}
