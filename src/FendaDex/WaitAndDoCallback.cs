/*
 * Parameterless callback that a stopwatch invokes when its timer fires.
 */
namespace FendaDex
{
    public delegate void WaitAndDoCallback();
}
