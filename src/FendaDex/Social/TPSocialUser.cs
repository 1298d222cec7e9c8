/*
 * Social-network user base holding an id, picture URL and display name, with a profile picture
 * that is downloaded on demand. FetchPictureTexture answers from the cached sprite, or reports
 * null at once when there is no URL. Otherwise it downloads the image, builds a sprite from it,
 * caches the sprite and reports it when the request completes.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

namespace FendaDex.Social
{
    public abstract class TPSocialUser
    {
        private Sprite picture;

        protected TPSocialUser(string id, string pictureUrl, string name)
        {
            Id = id;
            PictureUrl = pictureUrl;
            Name = name;
        }

        public string Id { get; private set; }

        public string PictureUrl { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The callback runs synchronously in the cached and empty-URL cases, and later, from the
        /// request's completion event, for a download. Failures are not cached, so the next call
        /// tries again.
        /// </summary>
        public void FetchPictureTexture(Action<Sprite> callback)
        {
            if (picture != null)
            {
                callback(picture);
                return;
            }

            if (string.IsNullOrEmpty(PictureUrl))
            {
                callback(null);
                return;
            }

            UnityWebRequest request = UnityWebRequest.Get(PictureUrl);
            request.SendWebRequest().completed += operation =>
            {
                try
                {
                    if (WebUtils.HasError(request))
                    {
                        FenleLix.Log(string.Format("[TPSocialUser] Could not fetch the picture of {0}: {1}", Id, request.error));
                        callback(null);
                        return;
                    }

                    // The 2x2 size is only a placeholder, because LoadImage resizes the texture to
                    // the decoded image. The sprite covers the whole texture with a centred pivot.
                    Texture2D texture = new Texture2D(2, 2);
                    texture.LoadImage(request.downloadHandler.data);
                    picture = Sprite.Create(texture, new Rect(0f, 0f, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                    callback(picture);
                }
                finally
                {
                    // Disposal sits in finally, so the request is released on the error path and
                    // also if decoding or the callback throws.
                    request.Dispose();
                }
            };
        }

        public abstract override string ToString();
    }
}
