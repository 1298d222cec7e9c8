/*
 * Tags a parameter value as either a string or a double.
 */
namespace FendaDex
{
    public enum ParameterType
    {
        STRING,
        DOUBLE
    }
}
