/*
 * Social user that also carries the access token string and user id returned by a social login, on
 * top of the id, picture URL and name held by the base type.
 */
namespace FendaDex.Social
{
    public class TPLoginUser : TPSocialUser
    {
        public TPLoginUser(string id, string pictureUrl, string name, string accessTokenString, string userId) : base(id, pictureUrl, name)
        {
            AccessTokenString = accessTokenString;
            UserId = userId;
        }

        public string UserId { get; private set; }

        public string AccessTokenString { get; private set; }

        #region implemented abstract members of TPSocialUser

        /// <summary>
        /// The access token is left out of this text.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[TPLoginUser: UserId={0}, Id={1}, PictureUrl={2}, Name={3}]",
                UserId, Id, PictureUrl, Name);
        }

        #endregion
    }
}
