// Stand-in for the Facebook sign-in service, written for this project: Use sets Answer as FBHost's
// handler and serves the service's profile pictures through MGS.Web.Fetch as a blank 150 by 150 PNG.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Facebook.Unity
{
    public class FBService
    {
        const string PictureHost = "graph.facebook.com";

        readonly string m_UserId;

        public FBService()
        {
            // A user made for this device: the same on every start on this machine.
            m_UserId = BitConverter.ToUInt32(MD5.HashData(Encoding.UTF8.GetBytes(Environment.MachineName)), 0).ToString();
        }

        public void Use()
        {
            FBHost.Handler = Answer;
            Func<string, byte[]> network = MGS.Web.Fetch ?? MGS.Web.HttpGet;
            MGS.Web.Fetch = url => _IsPicture(url) ? _Picture() : network(url);
        }

        /// <summary>The raw result for a call, as FBHost.Handler takes it.</summary>
        public string Answer(string kind, string detail)
        {
            switch(kind)
            {
                case "login":
                    return new JObject { ["access_token"] = "token-" + m_UserId, ["user_id"] = m_UserId }.ToString();
                case "graph":
                    return detail == "/me/friends" ? "{\"data\":[],\"summary\":{\"total_count\":0}}" : "{\"error\":\"unknown query " + detail + "\"}";
                case "applink":
                    return new JObject { ["target_url"] = "https://applink.invalid/" + m_UserId }.ToString();
                case "appinvite":
                    return "{\"success\":true}";
            }
            return "{\"error\":\"unknown call\"}";
        }

        static bool _IsPicture(string url)
        {
            Uri uri;
            return Uri.TryCreate(url, UriKind.Absolute, out uri) && uri.Host == PictureHost && uri.AbsolutePath.EndsWith("/picture");
        }

        static byte[] _Picture()
        {
            using(Stream s = typeof(FBService).Assembly.GetManifestResourceStream("Facebook.picture.png"))
            using(MemoryStream m = new MemoryStream())
            {
                s.CopyTo(m);
                return m.ToArray();
            }
        }
    }
}
