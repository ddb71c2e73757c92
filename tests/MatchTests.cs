/*
 * Plays whole solo matches through menu commands and checks the lobby, fleet deployment, turn
 * timers, pause, disconnect popup, results and rewards screens. Because many needed values sit in
 * private fields, F reads them by reflection; Text, Shown, Flags and Compartments are built on top
 * of it. Solo, Lobby, Deploy and Play each extend the previous menu walk, and Forfeit and
 * RunRewards finish a match, so a test starts wherever it needs. The rewards test points player
 * prefs at a temp file and restarts the engine without wiping it, to check what persists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Battleship;
using Battleship.Audio;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Feedback;
using Battleship.Missions;
using Battleship.UI;
using Battleship.UI.MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class MatchTests : GameTest
{
    /// <summary>
    /// Covers private fields, since many of the checked labels and containers are non-public.
    /// </summary>
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
    static T F<T>(object o, string name)
    {
        var t = o.GetType();
        while (t.GetField(name, Any) == null) t = t.BaseType;
        return (T)t.GetField(name, Any).GetValue(o);
    }
    static string Text(object o, string name) => F<TextMeshProUGUI>(o, name).text;
    static string Name(object menu, string details) => Text(F<CommanderDetails>(menu, details), "m_NameLabel");
    static string Texts(Transform t) => string.Join(",", t.GetComponentsInChildren<TextMeshProUGUI>().Select(l => l.text));
    static bool Shown(object o, string name) => F<Component>(o, name).gameObject.activeInHierarchy;
    static Game Game => GameController.Instance.GetGame();
    /// <summary>
    /// The player's result label comes first, then the opponent's, as in "Defeat,Victory".
    /// </summary>
    static string Flags() => string.Join(",", new[] { "m_PlayerResults", "m_OpponentResults" }.Select(f => Text(F<PlayerResults>(Top, f), "m_ResultLabel")));
    /// <summary>
    /// Finds the first descendant named after the item and invokes its button's click, as a player
    /// would.
    /// </summary>
    static void Click(Component list, string item) => list.GetComponentsInChildren<Transform>().First(t => t.name == item).GetComponentInChildren<Button>().onClick.Invoke();
    static IEnumerable<Image> Compartments(Component m, string grid, bool all = true) =>
        F<Component>(m, grid).GetComponentsInChildren<Image>(all).Where(i => i.name == "Compartment");

    static void Run(params string[] lines) { foreach (var l in lines) Do(l); }
    static void Solo() { StartGame(); Run("key Escape", "MainMenu.OnSoloPlayClicked"); }
    static void Lobby(string mode = "Commanders") { Solo(); Run("GameModesMenu.On" + mode + "Clicked", "ArenaSelectionMenu.OnArenaSelectedClicked"); }
    /// <summary>
    /// The first Ready shows the difficulty choice, the second starts the game, and the wait lets
    /// the deployment screen open.
    /// </summary>
    static void Deploy(string mode = "Commanders") { Lobby(mode); Run("HeadToHeadMenu.OnReadyClicked", "HeadToHeadMenu.OnReadyClicked", "wait 1"); }
    static void Forfeit() => Run("GameplayMenu.OnPauseClicked", "PauseMenu.OnQuitPressed", "Prompt.OnYesClicked");

    static GameplayMenu Play(int first = 0)
    {
        Deploy();
        // Must be set on the pending game before deployment Ready, which starts the match with
        // this first-player index.
        F<MenuArgs>(Top, "m_MenuArgs").Game.GameModifiers.firstPlayerIdx = first;
        Do("FleetDeploymentMenu.OnReadyClicked");
        return (GameplayMenu)Top;
    }

    static RewardsMenu RunRewards(System.Func<bool> during = null)
    {
        Do("ResultsMenu.OnContinueClicked");
        var rewards = (RewardsMenu)Top;
        // Steps at most 900 frames (30 s) until the main menu button appears. The during callback
        // runs after each step, because it sits in the increment clause.
        for (int i = 0; i < 900 && !Shown(rewards, "m_MainMenuButton"); i++, during?.Invoke()) EngineHost.Step(1f / 30f);
        Assert.True(Shown(rewards, "m_MainMenuButton"));
        return rewards;
    }

    [Fact]
    public void LobbyShowsSidesEditsCommandersAndReadyBuildsCpuGame()
    {
        Lobby();
        var lobby = (HeadToHeadMenu)Top;
        var list = F<CommanderScrollView>(lobby, "m_CommanderScrollView");
        Assert.Equal("Strait of Gibraltar", Text(lobby, "m_ArenaNameLabel"));
        Assert.Equal("CPU", Text(F<PlayerPanel>(lobby, "m_OpponentPanel"), "m_PlayerNameLabel"));
        Assert.Equal(("England", "United States"), (Name(lobby, "m_PlayerCommanderDetails"), Name(lobby, "m_OpponentCommanderDetails")));
        // Commanders are listed as ENG, USA, JPN, with the local player defaulting to England and
        // the CPU to United States.
        Assert.Equal(new[] { "ENG", "USA", "JPN" }, list.GetComponentsInChildren<CommanderScrollItem>().Select(i => i.Item));

        Do("HeadToHeadMenu.OnReadyClicked");
        // The first Ready only reveals the difficulty choice.
        Assert.True(Shown(lobby, "m_DifficultyController"));
        foreach (var (side, pick) in new[] { ("Player", "USA"), ("Opponent", "ENG") })
        {
            // Each side is edited in turn: the player picks USA and the opponent ENG, each locked
            // before the next edit.
            Do("HeadToHeadMenu.OnCommanderEditClicked " + side);
            Click(list, pick);
            Do("HeadToHeadMenu.OnLockCommanderClicked");
        }
        Assert.Equal(("United States", "England"), (Name(lobby, "m_PlayerCommanderDetails"), Name(lobby, "m_OpponentCommanderDetails")));
        var toggles = F<Transform>(lobby, "m_DifficultyController").GetComponentsInChildren<Battleship.UI.Toggle>();
        // Easy is on by default; turning it off and the second toggle on should yield AIDiff 1.
        Assert.Equal(new[] { true, false, false }, toggles.Select(t => t.IsOn));
        (toggles[0].IsOn, toggles[1].IsOn) = (false, true);
        Do("HeadToHeadMenu.OnReadyClicked");
        // The second Ready stays on the lobby until the one-second wait below lets deployment
        // open.
        Assert.Same(lobby, Top);

        Do("wait 1");
        Assert.IsType<FleetDeploymentMenu>(Top);
        var game = F<MenuArgs>(Top, "m_MenuArgs").Game;
        var mods = game.GameModifiers;
        Assert.Equal((1, EGameMode.Commanders, EVariation.SinglePlayer, 10), (mods.AIDiff, mods.GameMode, mods.Variation, mods.GridSize));
        Assert.Equal(("USA", 5), (game.players[0].commanderId, game.players[0].Fleet.Count));
        // Commanders mode gives USA a fleet of 5 ships and ENG a fleet of 6.
        Assert.Equal(("ENG", 6), (game.players[1].commanderId, game.players[1].Fleet.Count));
        Assert.IsType<Battleship.GameLogic.Player.AIPlayerLogic>(game.players[1].Logic);
    }

    [Fact]
    public void LobbyBackLeavesStandbyThenAsksBeforeClosing()
    {
        Lobby();
        // After Ready, Escape only leaves the standby state, so the lobby stays on top.
        Run("HeadToHeadMenu.OnReadyClicked", "key Escape");
        Assert.IsType<HeadToHeadMenu>(Top);
        Run("key Escape", "Prompt.OnNoClicked");
        Assert.IsType<HeadToHeadMenu>(Top);
        Run("key Escape", "Prompt.OnYesClicked");
        // Only a confirmed prompt closes the lobby, which returns to arena selection.
        Assert.IsType<ArenaSelectionMenu>(Top);
    }

    [Theory]
    [InlineData("Classic", "StraitofGibraltarClassic", 5)]
    [InlineData("Commanders", "StraitofGibraltar", 6)]
    public void DeploymentPlacesModesFleetValidlyThenReadyPlays(string mode, string arena, int ships)
    {
        Deploy(mode);
        var player = F<MenuArgs>(Top, "m_MenuArgs").Game.GetLocalPlayer();
        // Loaded so each placed cell can be checked as free on the mode's own arena.
        var grid = DataStore.LoadArenaDesc(arena);
        var cells = player.Fleet.SelectMany(s => s.Compartments).Select(c => c.GetGridCoord()).ToList();

        Assert.Equal((arena, ships), (player.ArenaDescId, player.Fleet.Count));
        Assert.All(cells, c => Assert.True(grid.IsFree(c)));
        Assert.Equal(cells.Count, cells.Distinct().Count());
        // Every placed cell must have one visible compartment image whose parent is named "Cell
        // x,y", and the grid view must show no others.
        Assert.Equal(cells.Select(c => $"Cell {c.x},{c.y}").OrderBy(n => n), Compartments(Top, "m_GridView", false).Select(i => i.transform.parent.name).OrderBy(n => n));

        Do("FleetDeploymentMenu.OnReadyClicked");
        Assert.IsType<GameplayMenu>(Top);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void MatchStartsOnPlayersTurnAndEndTurnComesBackNextTurn(int first)
    {
        var menu = Play(first);
        var game = Game;
        var turn = game.UIGameView.TurnView;
        // In both first-player cases the test expects turn 1 to belong to the local player.
        Assert.Equal((1, game.GetLocalPlayer()), (game.currentTurn, game.GetCurrentPlayer()));
        // Every compartment of the local fleet is visible on the defence grid, while the offence
        // grid shows none yet.
        Assert.Equal(game.GetLocalPlayer().Fleet.Sum(s => s.Compartments.Count), Compartments(menu, "m_DefenseGridTransform").Count(i => i.gameObject.activeSelf));
        Assert.All(Compartments(menu, "m_OffenseGridTransform"), i => Assert.False(i.gameObject.activeSelf));
        Assert.Equal("Your turn", Text(turn, "m_TurnLabel"));

        Do("wait 10");
        // After 10 s the label shows 19 or 20 seconds left, allowing one second of rounding.
        Assert.Matches("^0:(19|20)$", Text(turn, "m_TimerLabel"));
        Assert.False(Shown(menu, "m_TimeWarningText"));
        Do("wait 15");
        Assert.True(Shown(menu, "m_TimeWarningText"));
        // By 25 s the warning is visible and counts 1 to 5 seconds left.
        Assert.Matches("^0:0[1-5]$", Text(menu, "m_TimeWarningText"));

        Do("GameplayMenu.OnEndTurn");
        Assert.Equal((2, game.GetLocalPlayer()), (game.currentTurn, game.GetCurrentPlayer()));
        Assert.False(Shown(menu, "m_TimeWarningMask"));
        Do("GameplayMenu.ToggleTimeWarning true");
        Assert.True(Shown(menu, "m_TimeWarningMask"));
        // With no action taken, the turn timer alone moves the game on to turn 3.
        Do("wait 30");
        Assert.Equal(3, game.currentTurn);
    }

    [Fact]
    public void PauseTogglesSaveSettingsAndForfeitAsksBeforeLosing()
    {
        Play();
        // Escape closes the pause menu, and the music toggle both updates the stored setting and
        // mutes the music source.
        Run("GameplayMenu.OnPauseClicked", "PauseMenu.m_MusicToggle", "key Escape");
        Assert.IsType<GameplayMenu>(Top);
        Assert.False(AppController.Instance.User.gameSettings.music);
        Assert.True(AudioSystem.Instance.MusicAudioSource.mute);

        Run("GameplayMenu.OnPauseClicked", "PauseMenu.OnQuitPressed", "Prompt.OnNoClicked");
        // Declining the prompt returns to the pause menu with no winner set.
        Assert.IsType<PauseMenu>(Top);
        Assert.Null(Game.winner);
        Run("PauseMenu.OnQuitPressed", "Prompt.OnYesClicked");
        Assert.IsType<ResultsMenu>(Top);
        // Forfeiting hands the win to the CPU, and the prompt is closed rather than left behind.
        Assert.Same(Game.players[1], Game.winner);
        Assert.Null(MenuManager.Instance.GetMenu<Prompt>());
    }

    [Fact]
    public void DisconnectPopupTimerRunsUntilHidden()
    {
        Play();
        // Runs an action, waits the given seconds, and reads the popup timer label.
        string Timer(System.Action act, int wait) { act(); Do("wait " + wait); return Text(MenuManager.Instance.GetMenu<DisconnectPopup>(), "m_TimerLabel"); }
        Assert.Equal("0:02", Timer(GameplayMenu.ShowDCPopup, 2));
        // Hiding the popup freezes its timer: two more seconds still read 0:02.
        Assert.Equal("0:02", Timer(GameplayMenu.HideDCPopup, 2));
        // Showing the popup again starts its count from zero.
        Assert.Equal("0:01", Timer(GameplayMenu.ShowDCPopup, 1));
        // Hiding the gameplay menu also stops the popup timer after one second.
        Assert.Equal("0:01", Timer(GameplayMenu.Hide, 2));
    }

    [Fact]
    public void ResultsShowTurnsRowsEachPlayersFiguresAndFadeIn()
    {
        Play();
        var me = Game.GetLocalPlayer().playerId;
        var taken = Game.players[1].Fleet.SelectMany(s => s.Compartments).Select(c => c.GetGridCoord()).ToList();
        // Takes the first cell of the 10 by 10 grid, in row order, that holds no enemy
        // compartment, so the second shot is a sure miss.
        var miss = Enumerable.Range(0, 100).Select(i => new Coord(i % 10, i / 10)).First(c => !taken.Contains(c));
        Game.ExecuteAction(new ActionSingleShot(me, taken[0]));
        Game.ExecuteAction(new ActionSingleShot(me, miss));
        // Two turn ends after the opening turn make three turns, which the turns label shows as
        // ">3<".
        Run("GameplayMenu.OnEndTurn", "GameplayMenu.OnEndTurn");
        Forfeit();

        var results = (ResultsMenu)Top;
        string Column(string f) => Texts(F<Transform>(F<PlayerResults>(results, f), "m_EntriesContainer"));
        Assert.Contains(">3<", Text(results, "m_TurnsLabel"));
        Assert.Equal("CPU", Text(F<PlayerPanel>(results, "m_OpponentPanel"), "m_PlayerNameLabel"));
        Assert.Equal("Shots Fired,Hits,Misses,Accuracy,Ships Sunk,,Score", Texts(F<Transform>(results, "m_ResultsLabelContainer")));
        // One hit and one miss give 2 shots, 50% accuracy, no ship sunk, and a score of 100.
        Assert.Equal("2,1,1,50%,0,,100", Column("m_PlayerResults"));
        Assert.Equal("0,0,0,0%,0,,0", Column("m_OpponentResults"));
        Assert.Equal("Defeat,Victory", Flags());
        Do("wait 1");
        // After a second, every label has faded fully in.
        Assert.All(F<List<TextMeshProUGUI>>(results, "m_AllLabels"), l => Assert.Equal(1f, l.color.a));

        Do("ResultsMenu.OnContinueClicked");
        Assert.IsType<RewardsMenu>(Top);
    }

    [Theory]
    [InlineData(false, "Defeat,Victory", 2, "Online1,Win1,Solo3")]
    [InlineData(true, "Victory,Defeat", 4, "Online1,SoloWin3,Solo3")]
    public void SkipToResultsEndsWithThatWinnerAndRewardsCountIt(bool win, string flags, int stars, string missions)
    {
        // The temp prefs file keeps saved data across the reset below, so persistence can be
        // checked.
        EngineHost.SetPlayerPrefsFile(Path.GetTempFileName());
        Play();
        Do("GameplayMenu.OnSkipToResults " + win);
        Assert.Equal(flags, Flags());
        var overlay = MenuManager.Instance.AnimationsOverlay.transform;
        bool badge = false;
        // Traced ranks: a loss leaves 2 stars and a win 4, giving badge rank 2 and 3 (stars/2+1).
        // The badge must appear on the overlay at some frame while rewards animate.
        var rewards = RunRewards(() => badge |= overlay.GetComponentsInChildren<PlayerBadge>().Any(b => b.RankLabel.text == (stars / 2 + 1).ToString()));

        Assert.True(badge);
        // The overlay has been emptied by the time the main menu button shows.
        Assert.Equal(0, overlay.childCount);
        Assert.Equal(stars, AppController.Instance.User.stars);
        Assert.Equal((stars / 2 + 1).ToString(), F<PlayerBadge>(rewards, "m_PlayerBadge").RankLabel.text);
        var bars = F<List<MissionProgressBar>>(rewards, "m_MissionProgressList");
        Assert.Equal(missions, string.Join(",", bars.Select(b => b.Mission.key)));
        Assert.Equal("1/3", Text(bars[2], "m_ProgressLabel"));
        Assert.True(Shown(rewards, "m_RematchButton"));

        FeedbackController.Instance.Play(new FeedbackWait(99));
        Do("RewardsMenu.OnMainMenuClicked");
        Assert.IsType<MainMenu>(Top);
        // Leaving for the main menu stops a long feedback that would otherwise still be playing.
        Assert.False(FeedbackController.Instance.IsPlaying);

        // The false argument keeps the prefs file, so the restart reloads the saved missions and
        // stats.
        EngineHost.Reset(false);
        StartGame();
        var kept = MissionSystem.Instance.GetMissions();
        Assert.Equal(missions, string.Join(",", kept.Select(m => m.key)));
        Assert.Equal(1, kept[2].progress);
        var user = AppController.Instance.User;
        // The win total is clamped at zero, so a loss compares as 0 games won.
        Assert.Equal((1, win ? 1 : 0), (user.GetStatTotal(UserStats.EUserStat.GamesPlayed), Math.Max(0, user.GetStatTotal(UserStats.EUserStat.GamesWon))));
    }

    [Fact]
    public void SimulatedOnlineMatchCountsAsOnlineAndOffersNoRematch()
    {
        Solo();
        ((GameModesMenu)Top).EnterFakeMPMatch("Rival", "BeringSea", 20f);
        Program.Settle();
        Assert.Equal("Rival", Text(F<PlayerPanel>(Top, "m_OpponentPanel"), "m_PlayerNameLabel"));
        Run("HeadToHeadMenu.OnReadyClicked", "wait 1", "FleetDeploymentMenu.OnReadyClicked");
        Assert.Equal(("Rival", 20f), (Game.players[1].playerdisplayName, Game.matchTimer.maxTime));
        Forfeit();
        var rewards = RunRewards();

        // The third mission gains no progress from this match, and no rematch is offered.
        Assert.Equal("0/3", Text(F<List<MissionProgressBar>>(rewards, "m_MissionProgressList")[2], "m_ProgressLabel"));
        Assert.False(Shown(rewards, "m_RematchButton"));
    }

    [Fact]
    public void ReplayRewardsCountNoMissionYetOfferTheButtons()
    {
        Play();
        Game.GameModifiers.IsReplay = true;
        Forfeit();
        RunRewards();
        // A replay awards no stars.
        Assert.Equal(0, AppController.Instance.User.stars);
    }

    [Fact]
    public void RematchReopensSameLobbyAndItsBackLeavesToMainMenu()
    {
        Play();
        Forfeit();
        RunRewards();
        Do("RewardsMenu.OnRematchClicked");

        var args = F<MenuArgs>(Top, "m_MenuArgs");
        Assert.IsType<HeadToHeadMenu>(Top);
        // The rematch lobby keeps the previous arena and commander and is marked as a rematch.
        Assert.Equal(("StraitofGibraltar", "ENG", true), (args.SelectedArenaId, args.SelectedCommanderId, args.IsRematch));
        Run("key Escape", "Prompt.OnYesClicked");
        // Leaving a rematch lobby goes back to the main menu, not to arena selection.
        Assert.IsType<MainMenu>(Top);
    }
}
