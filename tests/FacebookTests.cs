/*
 * Tests the game's Facebook client from the start-up log-in through picture download, backend
 * sign-in and sharing. The constructor routes web fetches and backend requests into m_Urls and
 * m_GS, and Answer routes SDK calls into m_FB. So each test can assert which calls were made and
 * with what text. SDK calls are only recorded once Answer has installed its handler. Fetched
 * pictures are sized by m_PicW and m_PicH, and LoadData replies carry m_Save, so a test sets those
 * fields before it triggers a login.
 */
using System;
using System.Collections.Generic;
using Battleship;
using Battleship.Facebook;
using Facebook.Unity;
using GameSparks.Core;
using MGS;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FacebookTests : GameTest, IDisposable
{
    readonly List<string> m_FB = new List<string>(), m_GS = new List<string>(), m_Urls = new List<string>();
    /// <summary>
    /// Width and height written into every fetched picture. The default 200 by 180 is the case that
    /// comes out cropped to 150 by 150.
    /// </summary>
    int m_PicW = 200, m_PicH = 180;
    /// <summary>
    /// Save text returned inside scriptData.save for LoadData requests. JsonConvert.ToString quotes
    /// and escapes it so the reply stays valid JSON.
    /// </summary>
    string m_Save = "{}";

    public FacebookTests()
    {
        Web.Fetch = url => { m_Urls.Add(url); return Png(m_PicW, m_PicH); };
        GSHost.SetHandler(req =>
        {
            m_GS.Add(req);
            // Any request other than LoadData gets user u1 named Ann, which is why the login test
            // expects playerId "u1".
            return req.Contains("LoadData") ? "{\"scriptData\":{\"save\":" + Newtonsoft.Json.JsonConvert.ToString(m_Save) + "}}" : "{\"userId\":\"u1\",\"displayName\":\"Ann\"}";
        });
        NativeShare.LastShared = null;
    }

    void IDisposable.Dispose()
    {
        // The real fetch is restored first, so later tests get it back even if the base assertion
        // below throws.
        Web.Fetch = Web.HttpGet;
        // This binds to the base class's public Dispose, because an explicit interface
        // implementation cannot be called by its simple name.
        Dispose();
    }

    static byte[] Png(int w, int h)
    {
        var b = new byte[24];
        new byte[] { 0x89, (byte)'P', (byte)'N', (byte)'G', 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R' }.CopyTo(b, 0);
        // Only the low 16 bits of each size are written, big-endian, at offsets 18–19 and 22–23;
        // the other size bytes stay zero. For example, w=200 gives b[18]=0 and b[19]=200.
        b[18] = (byte)(w >> 8); b[19] = (byte)w; b[22] = (byte)(h >> 8); b[23] = (byte)h;
        return b;
    }

    void Answer(string login = "{\"access_token\":\"TOKEN-42\",\"user_id\":\"1001\"}") =>
        FBHost.Handler = (kind, detail) =>
        {
            m_FB.Add(kind + " " + detail);
            // Only login and applink get real payloads; every other kind, such as graph or
            // appinvite, gets an empty object.
            return kind == "login" ? login : kind == "applink" ? "{\"target_url\":\"https://example.org/app\"}" : "{}";
        };

    static BattleshipFacebook Client => AppController.Instance.FacebookClient;
    static Sprite Shown => UnityEngine.Object.FindObjectOfType<DebugImageFB>().GetComponent<Image>().sprite;
    static int OptIn => PlayerPrefs.GetInt("use_facebook");
    /// <summary>
    /// Matches by substring, so it counts every backend request whose text contains the given name.
    /// </summary>
    int Sent(string what) => m_GS.FindAll(r => r.Contains(what)).Count;

    [Theory]
    [InlineData(1, false, 1)]
    [InlineData(0, false, 0)]
    [InlineData(1, true, 0)]
    public void StartLogsBackInOnlyAnOptedInPlayerNotLoggedIn(int optedIn, bool loggedIn, int logins)
    {
        Answer();
        PlayerPrefs.SetInt("use_facebook", optedIn);
        if (loggedIn) FB.LogInWithReadPermissions(null, null);
        // Clears the log so the pre-login above is not counted and only start-up calls remain.
        m_FB.Clear();

        StartGame();

        Assert.True(FB.IsInitialized);
        Assert.Equal(logins, m_FB.Count);
        Assert.Equal(logins, Sent("FacebookConnectRequest"));
        // The client ends logged in either through the start-up login or through the one made
        // before start.
        Assert.Equal(logins == 1 || loggedIn, Client.IsLoggedIn());
    }

    [Fact]
    public void LoginSignsInWithTokenAndShowsPicture()
    {
        StartGame();
        Answer();
        var before = AppController.Instance.User;
        before.stars = 7;
        // The save is captured with 7 stars and then zeroed, so reading 7 after login proves the
        // user was reloaded from the LoadData reply.
        m_Save = before.GetSave();
        before.stars = 0;

        Client.Login();

        // Exactly one SDK call is recorded, a login asking only for user_friends.
        Assert.Equal(new[] { "login user_friends" }, m_FB);
        Assert.Contains("\"accessToken\":\"TOKEN-42\"", m_GS.Find(r => r.Contains("FacebookConnectRequest")));
        // The picture URL is built from user_id 1001 in the login reply and always asks for a 150
        // square.
        Assert.Equal("http://graph.facebook.com/1001/picture?type=square&width=150&height=150", Assert.Single(m_Urls));
        Assert.Equal(1, OptIn);
        Assert.Equal(1, Sent("LoadData"));
        Assert.Equal(7, AppController.Instance.User.stars);
        Assert.NotNull(Shown);
        Assert.Same(Shown, AppController.Instance.User.picture);
        Assert.Equal("u1", Battleship.GameSparks.GameSparksService.Instance.playerId);
    }

    [Fact]
    public void LaterSignInNeitherReloadsUserNorGivesPicture()
    {
        PlayerPrefs.SetInt("use_facebook", 1);
        Answer();

        StartGame();

        // With the opt-in already stored, the start-up login still connects to the backend, but it
        // loads no save and leaves the user's picture unset.
        Assert.Equal(1, Sent("FacebookConnectRequest"));
        Assert.Equal(0, Sent("LoadData"));
        Assert.NotNull(Shown);
        Assert.Null(AppController.Instance.User.picture);
    }

    [Fact]
    public void CancelledLoginClearsOptIn()
    {
        // No Answer is installed here, so whatever the SDK replies by default is what this test
        // treats as a cancelled login.
        PlayerPrefs.SetInt("use_facebook", 1);

        StartGame();

        Assert.Equal(0, OptIn);
        Assert.False(Client.IsLoggedIn());
        Assert.Equal(0, Sent("FacebookConnectRequest"));
        Assert.Empty(m_Urls);
        Assert.Null(Shown);
    }

    [Theory]
    [InlineData(200, 180, 150, 150)]
    [InlineData(120, 100, 120, 100)]
    [InlineData(300, 99, 0, 0)]
    public void PictureOver99HighIsCroppedTo150ElseNull(int w, int h, int sw, int sh)
    {
        StartGame();
        Answer();
        (m_PicW, m_PicH) = (w, h);

        // Traced cases: 200×180 gives a 150×150 sprite on the full-size texture, 120×100 is shown
        // whole, and 300×99 shows nothing; the last assert still holds then because both are null.
        Client.Login();

        Assert.Equal(sw == 0, Shown == null);
        if (sw > 0) Assert.Equal((sw, sh, w, h), ((int)Shown.rect.width, (int)Shown.rect.height, Shown.texture.width, Shown.texture.height));
        Assert.Same(Shown, AppController.Instance.User.picture);
    }

    [Fact]
    public void ClientCallsReachTheSdk()
    {
        StartGame();
        // Made before Answer, so this invite leaves no entry in m_FB.
        Client.InviteFriendsInstall();
        Answer();

        Client.Login();
        Assert.True(Client.IsLoggedIn());
        Client.Logout();
        Assert.False(Client.IsLoggedIn());
        Assert.Equal(0, OptIn);
        Client.ClickApplink();
        Assert.Equal("", EngineHost.LastOpenedUrl);
        Client.GetFriendsList();
        Client.InviteFriendsInstall();

        // Logout adds no SDK entry, and the invite carries the target_url returned by the earlier
        // applink reply.
        Assert.Equal(new[] { "login user_friends", "graph /me/friends", "applink ", "appinvite https://example.org/app " }, m_FB);
    }

    [Fact]
    public void LobbyShareButtonSharesLobbyText()
    {
        StartGame();
        Do("key Escape");
        Do("MainMenu.OnSoloPlayClicked");
        Do("GameModesMenu.OnClassicClicked");
        Do("ArenaSelectionMenu.OnArenaSelectedClicked");

        Do("HeadToHeadMenu.OnShareButtonClicked");

        // The walk stops at the lobby, whose share text ends with its code.
        Assert.EndsWith("lobby with the code: 1234", NativeShare.LastShared);
    }
}
