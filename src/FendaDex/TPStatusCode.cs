/*
 * Status codes for an operation that failed, could not find a file, or was cancelled.
 */
namespace FendaDex
{
    public enum TPStatusCode
    {
        ERROR_OPERATION,
        FILE_NOT_FOUND,
        OPERATION_CANCELLED
    }
}
