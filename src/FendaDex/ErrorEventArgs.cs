/*
 * Event data carrying a TPStatusCode and an optional error message, both settable after
 * construction.
 */
using System;

namespace FendaDex
{
    public class ErrorEventArgs : EventArgs
    {
		public ErrorEventArgs()
		{
		}

		/// <summary>
		/// ErrorMessage stays null when omitted.
		/// </summary>
		public ErrorEventArgs(TPStatusCode statusCode, string errorMessage = null) : this()
		{
			StatusCode = statusCode;
			ErrorMessage = errorMessage;
		}

		public TPStatusCode StatusCode { get; set; }

		public string ErrorMessage { get; set; }
    }
}
