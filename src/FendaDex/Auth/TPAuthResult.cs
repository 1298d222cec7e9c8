using UnityEngine;

namespace FendaDex.Auth
{
    /// <summary>
    /// TP Auth result.
    /// </summary>
    public class TPAuthResult
    {
		/// <summary>
		/// Initializes a new instance of the <see cref="FendaDex.Auth.TPAuthResult"/> class.
		/// </summary>
		/// <param name="success">See <see cref="T:FendaDex.Auth.TPAuthResult"/> [success].</param>
		/// <param name="message">See <see cref="T:FendaDex.Auth.TPAuthResult"/> [message].</param>
		/// <param name="token">See <see cref="T:FendaDex.Auth.TPAuthResult"/> [token].</param>
		/// <param name="userId">See <see cref="T:FendaDex.Auth.TPAuthResult"/> [userId].</param>
		/// <param name="providerId">See <see cref="T:FendaDex.Auth.TPAuthResult"/> [providerId].</param>
        public TPAuthResult(bool success, string message, string token = "", string userId = "", Providers providerId = Providers.Firebase)
        {
            // Only success and message are required. Token and user id default to empty strings
            // rather than null, and the provider defaults to Firebase.
            Success = success;
            Message = message;
            Token = token;
            UserId = userId;
            ProviderId = providerId;
        }

		/// <summary>
		/// Gets or sets the success.
		/// </summary>
		/// <value>The success.</value>
        public bool Success { get; set; }

		/// <summary>
		/// Gets or sets the token.
		/// </summary>
		/// <value>The token.</value>
        public string Token { get; set; }

		/// <summary>
		/// Gets or sets the message.
		/// </summary>
		/// <value>The message.</value>
		public string Message { get; set; }

		/// <summary>
		/// Gets or sets the user identifier.
		/// </summary>
		/// <value>The user identifier.</value>
		public string UserId { get; set; }


		/// <summary>
		/// Gets or sets the provider identifier.
		/// </summary>
		/// <value>The provider identifier.</value>
		public Providers ProviderId { get; set; }


        /// <summary>
        /// Create a TPAuthResult string representation
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // ProviderId is left out of this text. The token appears in full, so it goes wherever
            // this string is logged.
            return string.Format("[{0}: success={1}, message={2}, token={3}, userId={4}]", GetType().Name,
                Success, Message, Token, UserId);
        }

    }

}
