/*
 * Adapts two delegates to ITPResultListener, passing a success result to one and a status code
 * with a message to the other.
 */
using System;

namespace FendaDex {
	public class ActionResultListener<T> : ITPResultListener<T>
	{
		private readonly Action<T> successCallback;
		private readonly Action<TPStatusCode, string> errorCallback;

		public ActionResultListener(Action<T> successCallback, Action<TPStatusCode, string> errorCallback)
		{
			successCallback.ThrowIfNull("successCallback");
			errorCallback.ThrowIfNull("errorCallback");

			this.successCallback = successCallback;
			this.errorCallback = errorCallback;
		}

		public void OnSuccess(T result)
		{
			successCallback(result);
		}

		/// <summary>
		/// errorMessage defaults to null, and errorCallback receives it unchanged.
		/// </summary>
		public void OnFail(TPStatusCode result, string errorMessage = null)
		{
			errorCallback(result, errorMessage);
		}
	}
}
