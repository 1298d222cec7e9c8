/*
 * Callback reporting a login or logout outcome, message and provider.
 */
namespace FendaDex
{
    public delegate void ITPLoginResult(bool success, string message, Providers provider);
}
