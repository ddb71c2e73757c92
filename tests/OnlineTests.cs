/*
 * Drives the game against an in-process fake of the GameSparks backend. Server is installed as the
 * GSHost handler: it records every request as parsed JSON and answers from per-key scripts set
 * with Answer, or else from built-in defaults. Tests read what was sent through Sent, S and Json,
 * and push server-initiated messages through Deliver and Push. Online, Lobby, Deployment and
 * DeployReady each call the previous helper and then step one stage further through matchmaking,
 * lobby and fleet deployment, so a test can start at any of these points.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Battleship;
using Battleship.Data;
using Battleship.GameSparks;
using Battleship.UI.MenuSystem;
using GameSparks.Api.Messages;
using GameSparks.Core;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class OnlineTests : GameTest
{
    /// <summary>
    /// Every request the fake server received, in arrival order; Sent, S and Json filter and read
    /// this list.
    /// </summary>
    readonly List<JObject> m_Sent = new List<JObject>();
    /// <summary>
    /// Scripted replies per request key; each array is a sequence indexed by how many requests of
    /// that key have been sent so far.
    /// </summary>
    readonly Dictionary<string, string[]> m_Answers = new Dictionary<string, string[]>();

    /// <summary>
    /// Records the request before choosing a reply, so the count used to pick a scripted answer
    /// includes this request. Without a script it falls back to a signed-in user p1/Ada for device
    /// authentication, to an empty matchmaking reply echoing the action for action requests, and to
    /// an empty object for anything else.
    /// </summary>
    string Server(string request)
    {
        var o = JObject.Parse(request);
        m_Sent.Add(o);
        string key = Key(o);
        // The n-th request of a key gets answer n-1, and the last answer repeats once the list
        // runs out: with two answers, requests 1, 2 and 3 get answers 0, 1 and 1.
        if (m_Answers.TryGetValue(key, out var a)) return a[System.Math.Min(Sent(key).Length, a.Length) - 1];
        if (key == ".DeviceAuthenticationRequest") return Q("{'userId':'p1','displayName':'Ada'}");
        return o["action"] != null ? MatchmakingAnswer("'action':'" + key + "'") : "{}";
    }

    /// <summary>
    /// Lets JSON be written with single quotes inside C# strings; an apostrophe inside a value
    /// would also become a double quote.
    /// </summary>
    static string Q(string json) => json.Replace('\'', '"');
    static string Key(JObject o) => (string)(o["action"] ?? o["eventKey"] ?? o["@class"]);
    /// <summary>
    /// Wraps a matchmaking payload in scriptData.json, the shape every scripted matchmaking reply
    /// here uses.
    /// </summary>
    static string MatchmakingAnswer(string json) => Q("{'scriptData':{'json':{" + json + "}}}");
    /// <summary>
    /// Result 2 means an opponent was found, which Lobby relies on; result 0 keeps the search
    /// going, as the retry test shows.
    /// </summary>
    static string Find(int result) => MatchmakingAnswer("'action':'find_opp','result':" + result + ",'oppId':'p2','oppName':'Bo','oppRank':7,'arena':'BeringSea'");
    /// <summary>
    /// Reply for lobby_ready and deploy_ready: 1 moves on, 0 makes the client retry, and 2 for
    /// deploy_ready reports that the opponent left. The 45000 timer shows up as a 45 second match
    /// timer.
    /// </summary>
    static string Result(string action, int result) => MatchmakingAnswer("'action':'" + action + "','result':" + result + ",'timer':45000");
    /// <summary>
    /// Replaces any earlier script for the key, but the index still counts every request of that
    /// key sent so far, including requests sent before this call.
    /// </summary>
    void Answer(string key, params string[] answers) => m_Answers[key] = answers;
    JObject[] Sent(string key) => m_Sent.Where(o => Key(o) == key).ToArray();
    string S(string key, params string[] path) => (string)Json(key, path);
    /// <summary>
    /// Walks the path from the latest request of the key. Each string value met along the way is
    /// parsed as JSON before the next key is applied, so paths can reach into JSON that was sent
    /// encoded inside strings. Throws if no request of the key was sent.
    /// </summary>
    JToken Json(string key, params string[] path) => path.Aggregate((JToken)Sent(key).Last(), (t, p) => t is JValue ? JObject.Parse((string)t)[p] : t[p]);

    /// <summary>
    /// Looks up an instance field, public or not, on the runtime type only; an inherited field is
    /// not found, and GetValue on the null FieldInfo then throws.
    /// </summary>
    static T F<T>(object o, string field) => (T)o.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
    static string Text(object o, string field) => F<TextMeshProUGUI>(o, field).text;
    /// <summary>
    /// True when the GameObject behind the top menu's field is itself active, whatever the state of
    /// its parents.
    /// </summary>
    static bool Shows(string field) => F<Component>(Top, field).gameObject.activeSelf;
    static GameSparksService Service => GameSparksService.Instance;
    static GSChallenges Challenges => Service.gsChallengesHandler;
    /// <summary>
    /// The name label is enabled only once a name is known; the sign-in tests treat this as the
    /// name being shown.
    /// </summary>
    static bool NameShown => F<TextMeshProUGUI>(Top, "m_PlayerNameLabel").enabled;
    static MenuArgs Args => F<MenuArgs>(Top, "m_MenuArgs");
    static Game CurrentGame => GameController.Instance.GetGame();

    /// <summary>
    /// Asserts that the host accepted the message, then settles so its effects are visible to the
    /// next assertion.
    /// </summary>
    static void Deliver(string json) { Assert.True(GSHost.Deliver(Q(json))); Program.Settle(); }

    /// <summary>
    /// Sends a server-initiated script message with the given extCode, with the payload placed
    /// under data.data.
    /// </summary>
    static void Push(string ext, string data) => Deliver("{'@class':'.ScriptMessage','extCode':'" + ext + "','data':{'data':" + data + "}}");

    /// <summary>
    /// Installs the fake server before StartGame so the sign-in at start already goes through
    /// Server.
    /// </summary>
    void Online()
    {
        GSHost.SetHandler(Server);
        StartGame();
        Do("key Escape");
    }

    /// <summary>
    /// The mode name must match a GameModesMenu On...Clicked handler.
    /// </summary>
    void Matchmake(string mode = "Classic") { Do("MainMenu.OnMatchmakingClicked"); Do("GameModesMenu.On" + mode + "Clicked"); }

    /// <summary>
    /// Ends in the lobby, with opponent p2 found on the first find_opp request.
    /// </summary>
    void Lobby()
    {
        Online();
        Answer("find_opp", Find(2));
        Matchmake();
        Assert.IsType<HeadToHeadMenu>(Top);
    }

    /// <summary>
    /// Continues from the lobby: an immediate lobby_ready success and a one second wait reach fleet
    /// deployment.
    /// </summary>
    void Deployment()
    {
        Lobby();
        Answer("lobby_ready", Result("lobby_ready", 1));
        Do("HeadToHeadMenu.OnReadyClicked");
        Do("wait 1");
        Assert.IsType<FleetDeploymentMenu>(Top);
    }

    /// <summary>
    /// Continues from deployment and presses ready, with the given deploy_ready result as the
    /// reply.
    /// </summary>
    void DeployReady(int result)
    {
        Deployment();
        Answer("deploy_ready", Result("deploy_ready", result));
        Do("FleetDeploymentMenu.OnReadyClicked");
    }

    const string CreateChallenge = ".CreateChallengeRequest";
    /// <summary>
    /// Challenge start for id c1; delivering it after deploy ready opens gameplay.
    /// </summary>
    const string Started = "{'@class':'.ChallengeStartedMessage','challenge':{'challengeId':'c1','scriptData':{'game':{}}}}";

    [Fact]
    public void SignInAtStartNamesPlayerAndConnects()
    {
        Online();
        // Gives the startup sign-in time to finish.
        Do("wait 4");
        Assert.NotEmpty(S(".DeviceAuthenticationRequest", "deviceId"));
        Assert.Equal(("p1", "Ada"), (Service.playerId, Service.playerDisplayName));
        Assert.True(GS.Authenticated && NameShown);
        Assert.Equal("Ada", Text(Top, "m_PlayerNameLabel"));
        Assert.True(ConnectionManager.Instance.connected);
        // Removing the handler drops the connection, so online matchmaking then shows an info
        // popup instead of the modes menu.
        GSHost.SetHandler(null);
        Do("wait 0.1");
        Assert.False(ConnectionManager.Instance.connected);
        Do("MainMenu.OnMatchmakingClicked");
        Assert.IsType<InfoPopup>(Top);
    }

    [Fact]
    public void RefusedSignInLeavesPlayerUnknownAndSavesNothingToBackend()
    {
        // An error reply to authentication must leave no player id, and saving the user must then
        // send no SaveData event.
        Answer(".DeviceAuthenticationRequest", Q("{'error':{'DETAILS':'UNRECOGNISED'}}"));
        Online();
        Do("wait 4");
        Assert.Null(Service.playerId);
        Assert.False(GS.Authenticated || NameShown);
        AppController.Instance.User.Save();
        Assert.Empty(Sent("SaveData"));
    }

    [Fact]
    public void MatchmakingRetriesUntilAnOpponentIsFound()
    {
        Online();
        // The first reply keeps searching and the second finds p2, so the client must send a
        // second find_opp within three seconds.
        Answer("find_opp", Find(0), Find(2));
        Matchmake("Commanders");
        Assert.IsType<MatchmakingPopup>(Top);
        Assert.Equal("p1", S("find_opp", "json", "json", "playerId"));
        Assert.Equal(Utils.GetAvailableArenas(), Json("find_opp", "json", "arenas").ToObject<string[]>());
        // The first search request carries reset true.
        Assert.Equal(("Commanders", true), (S("find_opp", "json", "gameMode"), (bool)Json("find_opp", "json", "reset")));
        Do("wait 3");
        Assert.Equal(2, Sent("find_opp").Length);
        // Json reads the latest find_opp, so this checks that the retry carries reset false.
        Assert.False((bool)Json("find_opp", "json", "reset"));
        Assert.IsType<HeadToHeadMenu>(Top);
        Assert.Equal(("p2", "Bo", 7, "BeringSea"), (Args.OpponentInfo.Id, Args.OpponentInfo.DisplayName, Args.OpponentInfo.Rank, Args.SelectedArenaId));
        Assert.Equal("Bo", Text(F<Component>(Top, "m_OpponentPanel"), "m_PlayerNameLabel"));
    }

    [Fact]
    public void FakeOpponentGetsReadyByItselfAndPlaysOnTurnTimeGiven()
    {
        Online();
        // Result 1 with fakeOpp sets up a local match against a fake opponent; timer 20000 becomes
        // a 20 second turn time.
        Answer("find_opp", MatchmakingAnswer("'action':'find_opp','result':1,'fakeOpp':'Carl','arena':'CoralSea','timer':20000"));
        // Seeds Unity's random generator so that random choices during the fake match repeat the
        // same way on every run; the opponent must be ready within 15 seconds.
        Random.InitState(1);
        Matchmake();
        Assert.IsType<HeadToHeadMenu>(Top);
        Assert.Equal(("Carl", true, EVariation.SinglePlayer, "CoralSea", 20f), (Args.OpponentInfo.DisplayName, Args.OpponentInfo.IsFakeMPMatch, Args.SelectedVariation, Args.SelectedArenaId, Args.TurnTime));
        Do("wait 15");
        Assert.True(Shows("m_OpponentReadyTransform"));
        Do("HeadToHeadMenu.OnReadyClicked");
        Do("wait 1");
        Do("FleetDeploymentMenu.OnReadyClicked");
        Assert.IsType<GameplayMenu>(Top);
        Assert.Equal(20f, CurrentGame.matchTimer.maxTime);
        // A fake match must not send commander or deployment requests to the backend.
        Assert.Empty(Sent("change_commander").Concat(Sent("deploy_ready")));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CancelOrServerErrorStopsSearch(bool cancel)
    {
        Online();
        // The cancel case keeps searching with result 0 until the user cancels; the other case
        // ends the search with an error reply.
        Answer("find_opp", cancel ? Find(0) : Q("{'error':{'timeout':true}}"));
        Matchmake();
        if (cancel) Do("MatchmakingPopup.OnCancelClicked");
        Do("wait 10");
        // Cancelling sends cancel_matchmaking for the local player and clears the matchmaking
        // flag.
        if (cancel) Assert.Equal(("p1", false), (S("cancel_matchmaking", "json", "player1", "playerId"), Challenges.IsMatchmaking()));
        // In both cases the search stops after its first request, even over ten seconds.
        Assert.Single(Sent("find_opp"));
        Assert.IsType<GameModesMenu>(Top);
    }

    [Fact]
    public void LobbyTradesCommandersReadiesAndHandsArgsOn()
    {
        Lobby();
        // Entering the lobby announces the equipped commander ENG to opponent p2.
        Assert.Equal(("ENG", "p2"), (S("change_commander", "json", "commander"), S("change_commander", "json", "oppId")));
        Push("ChangeCommander", "{'commander':'USA','playerId':'p2'}");
        // A commander change that names the local player must leave the opponent panel alone; it
        // still shows the USA commander afterwards.
        Push("ChangeCommander", "{'commander':'JPN','playerId':'p1'}");
        Assert.Equal("United States", Text(F<Component>(Top, "m_OpponentCommanderDetails"), "m_NameLabel"));
        Push("LobbyReady", "{'ready':true,'playerId':'p2'}");
        Assert.True(Shows("m_OpponentReadyTransform"));
        // The first lobby_ready reply is 0, so the menu stays; the retry within four seconds
        // succeeds.
        Answer("lobby_ready", Result("lobby_ready", 0), Result("lobby_ready", 1));
        Do("HeadToHeadMenu.OnReadyClicked");
        Assert.IsType<HeadToHeadMenu>(Top);
        Do("wait 4");
        Assert.Equal(2, Sent("lobby_ready").Length);
        Assert.IsType<FleetDeploymentMenu>(Top);
        // The opponent's commander from the push ends up on the game's second player.
        Assert.Equal("USA", Args.Game.players[1].commanderId);
        var args = Args;
        // Reopening matchmaking with the lobby's args goes to deployment with the same args
        // instance.
        MatchmakingMenu.Show(args);
        Do("MatchmakingMenu.OnMatchmakingClicked");
        Assert.Same(args, F<MenuArgs>(Assert.IsType<FleetDeploymentMenu>(Top), "m_MenuArgs"));
    }

    [Theory]
    [InlineData("HeadToHeadMenu.OnCancelReady")]
    [InlineData("key Escape")]
    public void CancelReadyStopsReadyRetries(string cancel)
    {
        Lobby();
        // A 0 reply would make the client retry, and cancelling must stop those retries.
        Answer("lobby_ready", Result("lobby_ready", 0));
        Do("HeadToHeadMenu.OnReadyClicked");
        Do(cancel);
        Do("wait 10");
        // Both the button and Escape send exactly one cancel and no second ready, and leave the
        // menu in Standby.
        Assert.Single(Sent("lobby_cancel_ready"));
        Assert.Single(Sent("lobby_ready"));
        Assert.Equal(HeadToHeadMenu.State.Standby, F<HeadToHeadMenu.State>(Top, "m_State"));
    }

    [Fact]
    public void BackLeavesLobbyAndLaterExitMessagesAreIgnored()
    {
        Lobby();
        // Escape asks for confirmation, and yes sends exit_lobby once.
        Do("key Escape");
        Do("Prompt.OnYesClicked");
        Assert.Single(Sent("exit_lobby"));
        Assert.IsType<GameModesMenu>(Top);
        // An ExitLobby push that arrives after leaving must not change the menu.
        Push("ExitLobby", "{}");
        Assert.IsType<GameModesMenu>(Top);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void OpponentLeavingReturnsToMainMenu(bool atDeployment)
    {
        // A deploy_ready result of 2 and an ExitLobby push in the lobby both mean the opponent
        // left; each sends one cancel_matchmaking and shows the info popup.
        if (atDeployment) DeployReady(2);
        else
        {
            Lobby();
            Push("ExitLobby", "{}");
        }
        Assert.Single(Sent("cancel_matchmaking"));
        Assert.Equal("Opponent left match.", Text(Top, "m_Body"));
        Do("InfoPopup.OnOkClicked");
        Assert.IsType<MainMenu>(Top);
    }

    [Fact]
    public void DeployReadyIsRetriedAndChallengeStartsMatch()
    {
        Deployment();
        // The first deploy_ready fails and the retry within three seconds succeeds.
        Answer("deploy_ready", Result("deploy_ready", 0), Result("deploy_ready", 1));
        Do("FleetDeploymentMenu.OnReadyClicked");
        // player1 is the local player serialised with JsonUtility and sent as a string.
        string player = S("deploy_ready", "json", "player1");
        Assert.Equal(JsonUtility.ToJson(CurrentGame.GetLocalPlayer()), player);
        Assert.Contains(Q("'playerId':'p1','playerdisplayName':'Ada'"), player);
        Assert.Equal(("BeringSea", "ENG"), (S("deploy_ready", "json", "modifiers", "arenaDesc"), S("deploy_ready", "json", "modifiers", "commanderId")));
        // Set from the 45000 timer in the reply.
        Assert.Equal(45f, CurrentGame.matchTimer.maxTime);
        Do("wait 3");
        Assert.Equal(2, Sent("deploy_ready").Length);
        Push("DeployReady", "{'ready':true,'playerId':'p2'}");
        // An opponent DeployReady push shows the ready mark; the challenge start then opens
        // gameplay and records c1.
        Assert.True(F<GameObject>(Top, "m_OppReadyMark").activeSelf);
        Deliver(Started);
        Assert.IsType<GameplayMenu>(Top);
        Assert.Equal("c1", Challenges.currentChallengeId);
    }

    [Fact]
    public void LostConnectionInOnlineMatchShowsDisconnectPopupUntilBack()
    {
        DeployReady(1);
        Deliver(Started);
        // Dropping the handler mid-match shows the disconnect popup within two seconds, and
        // restoring it closes the popup.
        GSHost.SetHandler(null);
        Do("wait 2");
        Assert.IsType<DisconnectPopup>(Top);
        GSHost.SetHandler(Server);
        Do("wait 0.1");
        Assert.IsType<GameplayMenu>(Top);
    }

    [Fact]
    public void ServerMessagesInMatchResetTimerEndLocalTurnAndAcceptChallenge()
    {
        DeployReady(1);
        Deliver(Started);
        var game = CurrentGame;
        // Makes the local player current so the out-of-time messages below end the local turn.
        if (game.GetCurrentPlayer() != game.GetLocalPlayer()) game.EndTurn();
        Do("wait 5");
        Push("ResetTimer", "{}");
        // After five seconds of play, ResetTimer must refill the timer to within one second of its
        // maximum.
        Assert.True(game.matchTimer.timeLeft > game.matchTimer.maxTime - 1);
        Push("OutOfTime", "{'timer':0}");
        Assert.Same(game.players[1], game.GetCurrentPlayer());
        // A second OutOfTime while the opponent is current must not pass the turn back.
        Push("OutOfTime", "{'timer':0}");
        Assert.Same(game.players[1], game.GetCurrentPlayer());
        // An issued challenge is accepted at once, with the local player sent as player2.
        Deliver("{'@class':'.ChallengeIssuedMessage','challenge':{'challengeId':'c7'}}");
        Assert.Equal("c7", S(".AcceptChallengeRequest", "challengeInstanceId"));
        Assert.Equal("p1", S(".AcceptChallengeRequest", "scriptData", "json", "player2", "playerId"));
    }

    [Fact]
    public void ChallengeRequestsAndActionsCarryData()
    {
        Online();
        // Before any challenge exists, an update sends nothing.
        Challenges.UpdateChallenge(null);
        Assert.Empty(Sent("GameUpdate"));
        // The reply's challengeInstanceId becomes the current challenge id, which later GameUpdate
        // events carry as cid.
        Answer(CreateChallenge, Q("{'challengeInstanceId':'c9'}"));
        Challenges.CreateChallenge(new GameModifiers { GridSize = 10 }, new PlayerModifiers { commanderId = "USA" });
        Assert.Equal(("StandardChallenge", "PUBLIC", 1), (S(CreateChallenge, "challengeShortCode"), S(CreateChallenge, "accessType"), Sent(CreateChallenge).Length));
        Assert.Equal(10, (int)Json(CreateChallenge, "scriptData", "modifiers", "GridSize"));
        Assert.Equal("USA", S(CreateChallenge, "scriptData", "player1", "commanderId"));
        Assert.Equal("c9", Challenges.currentChallengeId);
        Challenges.UpdateChallenge(null);
        Assert.Equal("c9", S("GameUpdate", "cid"));
        int code = -1;
        // The default {} reply reaches the callback as code 0.
        Challenges.DoActionRequest("c1", "a1", "{}", (c, r) => code = c);
        var action = Sent("ActionRequest").Single();
        Assert.Equal(("c1", "a1", "{}", 0), ((string)action["cid"], (string)action["actionId"], (string)action["json"], code));
        GSMessage got = null;
        // An incoming ActionRequest push is handed to the callback and acknowledged with an
        // ActionAck that echoes cid, mid and midx.
        Challenges.SetOnActionRequestCallback(m => got = m);
        Push("ActionRequest", "{'cid':'c1','mid':'m5','midx':3}");
        Assert.Equal("m5", got.Data.GetGSData("data").GetString("mid"));
        var ack = Sent("ActionAck").Single();
        Assert.Equal(("c1", "m5", 3), ((string)ack["cid"], (string)ack["mid"], (int)ack["midx"]));
    }

    [Fact]
    public void BackendSaveIsLoadedIntoUserSavedAndShown()
    {
        Online();
        var user = AppController.Instance.User;
        // An empty saved object leaves the defaults and is not written back to the backend.
        Answer("LoadData", Q("{'scriptData':{'save':'{}'}}"));
        GSMisc.LoadUserGS();
        Assert.Equal(0, user.stars);
        Assert.Empty(Sent("SaveData"));
        // Builds the next backend save from the user's own current save with two fields changed.
        var save = JObject.Parse(user.GetSave());
        save["stars"] = 12;
        save["equipedCommanderId"] = "USA";
        Answer("LoadData", new JObject { ["scriptData"] = new JObject { ["save"] = save.ToString() } }.ToString());
        GSMisc.LoadUserGS();
        // A loaded save replaces the user's data, is saved back, and refreshes the commander
        // picture on the main menu.
        Assert.Equal((12, "USA"), (user.stars, user.equipedCommanderId));
        Assert.Contains(Q("'stars':12"), S("SaveData", "save"));
        Assert.Equal("USA_BASE", F<Image>(Top, "m_Commander").sprite.name);
    }

    [Fact]
    public void InviteFriendMenuKeepsArgs()
    {
        Online();
        Do("MainMenu.OnInviteFriendClicked");
        Do("GameModesMenu.OnClassicClicked");
        Assert.IsType<InviteFriendMenu>(Top);
        Assert.Equal((EVariation.InviteFriend, EGameMode.Classic), (Args.SelectedVariation, Args.SelectedGameMode));
        // Inviting a friend sends no matchmaking action to the backend.
        Assert.DoesNotContain(m_Sent, o => o["action"] != null);
    }
}
