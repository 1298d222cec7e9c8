/*
 * Sets user properties to string values or increments them by an integer.
 */
namespace FendaDex
{
    public interface IUserPropertyManager
    {
        void SetUserProperty(string propertyName, string propertyValue);

        void IncrementUserProperty(string propertyName, int increment);
    }
}
