/*
 * Callback delegate receiving a TPAuthResult, used by the ID token requests.
 */
namespace FendaDex.Auth
{
    public delegate void ITPAuthResult(TPAuthResult result);
}
