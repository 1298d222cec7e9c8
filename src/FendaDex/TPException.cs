/*
 * Exception that carries a TPStatusCode alongside its message.
 */
using System;

namespace FendaDex
{
    public class TPException : Exception
    {
        public TPException(string message, TPStatusCode errorCode) : base(message)
        {
            ErrorCode = errorCode;
        }

        public TPStatusCode ErrorCode { get; private set; }
    }
}
