/*
 * Save header exposing only the save's timestamp in UTC.
 */
using System;

namespace FendaDex.SaveArchive
{
    public interface ISaveFileHeader
    {
        DateTime UtcTimestamp { get; }
    }
}
