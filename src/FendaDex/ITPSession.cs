/*
 * Exposes an event raised when a session starts.
 */
using System;

namespace FendaDex
{
    public interface ITPSession
    {
        event EventHandler SessionStart;
    }
}
