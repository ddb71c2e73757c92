// Stand-in for the maker's framework: loading a picture from a URL into a texture.
using System;
using System.Net.Http;
using UnityEngine;

namespace MGS
{
    public static class Web
    {
        /// <summary>Gets a URL's bytes; the host may replace it. By default a plain HTTP GET.</summary>
        public static Func<string, byte[]> Fetch = HttpGet;

        public static byte[] HttpGet(string url)
        {
            using(HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) })
                return client.GetByteArrayAsync(url).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Fetches url and calls back synchronously, inside the call, with a texture of the
        /// image's size (PNG or JPEG), or with null if the fetch fails or the bytes are no image.
        /// </summary>
        public static void LoadTexture(string url, Action<Texture> callback)
        {
            Texture2D texture = null;
            try
            {
                int w, h;
                if(_ImageSize((Fetch ?? HttpGet)(url), out w, out h)) texture = new Texture2D(w, h);
                else Debug.LogWarning("[Web] not an image: " + url);
            }
            catch(Exception e)
            {
                Debug.LogWarning("[Web] could not load " + url + ": " + e.Message);
            }
            if(callback != null) callback(texture);
        }

        /// <summary>Size from a PNG's IHDR chunk or a JPEG's start-of-frame segment.</summary>
        private static bool _ImageSize(byte[] b, out int w, out int h)
        {
            w = h = 0;
            if(b == null) return false;
            if(b.Length >= 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                w = b[16] << 24 | b[17] << 16 | b[18] << 8 | b[19];
                h = b[20] << 24 | b[21] << 16 | b[22] << 8 | b[23];
                return w > 0 && h > 0;
            }
            if(b.Length < 4 || b[0] != 0xFF || b[1] != 0xD8) return false;
            for(int i = 2; i + 9 < b.Length && b[i] == 0xFF; i += 2 + (b[i + 2] << 8 | b[i + 3]))
            {
                int m = b[i + 1];
                if(m >= 0xC0 && m <= 0xCF && m != 0xC4 && m != 0xC8 && m != 0xCC)
                {
                    h = b[i + 5] << 8 | b[i + 6];
                    w = b[i + 7] << 8 | b[i + 8];
                    return w > 0 && h > 0;
                }
            }
            return false;
        }
    }
}
