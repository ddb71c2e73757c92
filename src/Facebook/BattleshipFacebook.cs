/*
 * Wraps the Facebook SDK for login, profile pictures and app invites. Init leads to
 * _OnInitComplete, which logs in automatically when the use_facebook PlayerPrefs flag is 1. A
 * login result starts two independent requests: loading the profile picture and authenticating
 * with GameSparks. The use_facebook flag is the shared state: it becomes 1 on the first successful
 * GameSparks authentication and 0 on cancel or Logout.
 */
using System;
using System.Collections.Generic;
using Battleship.Blueprints;
using Battleship.GameSparks;
using Facebook.Unity;
using GameSparks.Api.Responses;
using MGS;
using MGS.Debugging;
using MGS.Utils;
using UnityEngine;

namespace Battleship.Facebook
{
    public class BattleshipFacebook
    {
        private const string FB_ANDROID_LINK = "";
        private const string FB_IOS_LINK = "";
        private string m_FacebookAppLinkURL;
        /// <summary>
        /// Filled in when the picture arrives. It is handed to the User only if it has arrived by
        /// the time the GameSparks login callback runs.
        /// </summary>
        private Sprite m_FBUserSprite;

        public BattleshipFacebook()
        {
            m_FacebookAppLinkURL = string.Empty;
        }

        private void _OnHideUnity(bool isUnityShown)
        {

        }

        /// <summary>
        /// On resume, reactivates the app if the SDK is ready and initializes it otherwise.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if(!pauseStatus)
            {
                if(FB.IsInitialized)
                {
                    FB.ActivateApp();
                }
                else
                {
                    Init();
                }
            }
        }

        private void _OnInitComplete()
        {
            FB.ActivateApp();
            var log = string.Format("OnInitCompleteCalled IsLoggedIn='{0}' IsInitialized='{1}'", FB.IsLoggedIn, FB.IsInitialized);
            M.Log("Facebook", log);

            // Auto-login happens only for players who linked Facebook before; GetInt returns 0
            // when the flag was never set.
            if(FB.IsInitialized && !FB.IsLoggedIn && PlayerPrefs.GetInt("use_facebook") == 1)
            {
                Login();
            }
        }

        public void ClickApplink()
        {
            Application.OpenURL(m_FacebookAppLinkURL);
        }

        /// <summary>
        /// A login with an access token starts the picture request and the GameSparks
        /// authentication in parallel. A cancelled login clears the flag, so the next start does
        /// not log in automatically.
        /// </summary>
        private void _HandleResult(ILoginResult result)
        {
            M.Log("Facebook", "Login response: " + result.RawResult);

            if(result.AccessToken != null)
            {
                var id = result.ResultDictionary["user_id"] as string;
                GetFBPicture(id, _OnGetUserPicture);

                GameSparksService.Instance.gsAuth.AuthenticateFacebook(result.AccessToken.TokenString, _OnFBLogin);
            }

            if(result.Cancelled)
            {
                PlayerPrefs.SetInt("use_facebook", 0);
            }
        }

        /// <summary>
        /// Also reached when the picture was too small or the download failed; then the event
        /// carries null.
        /// </summary>
        private void _OnGetUserPicture(object obj)
        {
            M.Log("Facebook", "Got user picture");
            m_FBUserSprite = obj as Sprite;
            EventManager.Instance.SendEvent("OnGetFBUserPicture", m_FBUserSprite);
        }


        private void _OnFBLogin(int retCode, object[] r)
        {
            var response = r[0] as AuthenticationResponse;
            M.Log("Facebook", "_OnFBLogin " + response.JSONString);

            // On the first link the server profile is loaded and the picture is given to the User.
            // Later logins only log the response.
            var first = PlayerPrefs.GetInt("use_facebook") == 0;

            if(first)
            {
                PlayerPrefs.SetInt("use_facebook", 1);
                GSMisc.LoadUserGS();

                if(m_FBUserSprite != null)
                    AppController.Instance.User.SetPicture(m_FBUserSprite);
            }
        }

        public void Init()
        {
            FB.Init(_OnInitComplete, _OnHideUnity);
        }

        public void Logout()
        {
            PlayerPrefs.SetInt("use_facebook", 0);
            FB.LogOut();
        }

        /// <summary>
        /// Asks only for the user_friends read permission. The outcome goes to _HandleResult.
        /// </summary>
        public void Login()
        {
            var perms = new List<string>();
            perms.Add("user_friends");
            FB.LogInWithReadPermissions(perms, _HandleResult);
        }

        public bool IsLoggedIn()
        {
            return FB.IsLoggedIn;
        }

        public void GetFriendsList()
        {
            FB.API("/me/friends", HttpMethod.GET, _OnGetFriendsList);
        }

        private void _OnGetFriendsList(IGraphResult result)
        {
            M.LogError("Facebook", "_OnGetFriendsList callback not implemented");
        }

        public void InviteFriendsInstall()
        {
            FB.Mobile.FetchDeferredAppLinkData(_OnFetchDeepLink);
        }

        private void _OnFetchDeepLink(IAppLinkResult result)
        {
            M.Log("Facebook", "app link: " + result.TargetUrl);
            // An install not made through a link has none, and an invite needs one.
            if(string.IsNullOrEmpty(result.TargetUrl))
            {
                M.LogError("Facebook", "no app link to invite with");
                return;
            }
            FB.Mobile.AppInvite(new Uri(result.TargetUrl), null, _OnInviteFriendsInstall);
        }

        private void _OnInviteFriendsInstall(IAppInviteResult result)
        {
            M.LogError("Facebook", "_OnInviteFriends callback not implemented");
        }

        private const int kFacebookPictureWidth = 150;
        private const int kFacebookPictureHeight = 150;

        /// <summary>
        /// An empty or null id does nothing at all, and the callback is not called. Otherwise the
        /// callback always runs, with null when the texture height is 99 or less.
        /// </summary>
        public void GetFBPicture(string facebookId, Action<object> callback = null)
        {
            if(!string.IsNullOrEmpty(facebookId))
            {
                string url = _GetPictureUrl(facebookId);

                Web.LoadTexture(url, texture =>
                {
                    Sprite sprite = null;

                    if(texture.height > 99)
                    {													 
                        sprite = _GetPictureSprite(texture);
                    }

                    if(callback != null)
                    {
                        callback(sprite);
                    }
                });
            }
        }

        /// <summary>
        /// Builds the Graph API picture address for this id, requesting a square image of 150 by
        /// 150.
        /// </summary>
        private string _GetPictureUrl(string facebookId)
        {
            return "http://graph.facebook.com/"
            + facebookId
            + "/picture?type=square&width=" + kFacebookPictureWidth + "&height=" + kFacebookPictureHeight;
        }

        /// <summary>
        /// Caps the sprite rectangle at 150 on each side. For example, a 200×180 texture gives a
        /// 150×150 rectangle from its bottom-left corner, with the pivot also at the bottom-left.
        /// </summary>
        private Sprite _GetPictureSprite(Texture texture)
        {
            // Sprite.Create needs a Texture2D, so the cast throws if the loaded texture is of
            // another type.
            Texture2D tex = (Texture2D)texture;
            float width = texture.width < kFacebookPictureWidth ? texture.width : kFacebookPictureWidth;
            float height = texture.height < kFacebookPictureHeight ? texture.height : kFacebookPictureHeight;
            Rect rect = new Rect(0, 0, width, height);

            return Sprite.Create(tex, rect, Vector2.zero);
        }
    }
}
