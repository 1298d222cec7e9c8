/*
 * Facebook-specific social user whose only addition is a ToString listing Id, PictureUrl and Name
 * in bracketed, labeled form.
 */
namespace FendaDex.Social
{
    public class TPFacebookUser : TPSocialUser
    {
        public TPFacebookUser(string id, string pictureUrl, string name) : base(id, pictureUrl, name)
        {
        }

        #region implemented abstract members of TPSocialUser

        public override string ToString()
        {
            return string.Format("[TPFacebookUser: Id={0}, PictureUrl={1}, Name={2}]", Id, PictureUrl, Name);
        }

        #endregion
    }
}
