/*
 * Receives either a typed result or a status code with an optional message.
 */
namespace FendaDex
{
    public interface ITPResultListener<T>
    {
        void OnSuccess(T result);

        void OnFail(TPStatusCode result, string errorMessage = null);
    }
}
