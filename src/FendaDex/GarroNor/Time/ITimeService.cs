/*
 * Supplies the current UTC time through an interface.
 */
using System;

namespace FendaDex.GarroNor.Time
{
    public interface ITimeService
    {
        DateTime UtcNow();
    }
}
