/*
 * Parameterless delegate returning whether a condition currently holds.
 */
namespace FendaDex
{
    public delegate bool ConditionCheckCallback();
}
