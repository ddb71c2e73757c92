/*
 * Covers start-up and the menu system: splash and loading screens, first-run defaults and
 * restoring the save, the main menu's name, rank badge and missions, one-time popups such as the
 * commanders lesson and the rate prompt, and how menus open, fade, stack and close. Time is
 * advanced with EngineHost in 1/30 second steps or in longer runs. Program.Settle lets pending
 * transitions finish before the asserts. Private fields of menus and widgets are read through F,
 * which also searches base classes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Battleship;
using Battleship.Blueprints;
using Battleship.Data;
using Battleship.FTUE;
using Battleship.Missions;
using Battleship.UI;
using Battleship.UI.MenuSystem;
using Facebook.Unity;
using GameSparks.Core;
using I2.Loc;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EUserStat = Battleship.Data.UserStats.EUserStat;

public class StartTests : GameTest
{
    const string Auth = "{\"userId\":\"u1\",\"displayName\":\"Ada\"}";

    /// <summary>
    /// Tries the runtime type first and then each base type, so inherited fields are found; throws
    /// MissingFieldException when no type in the chain declares the field.
    /// </summary>
    static T F<T>(object o, string name)
    {
        for (var t = o.GetType(); t != null; t = t.BaseType)
            if (t.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic) is FieldInfo f)
                return (T)f.GetValue(o);
        throw new MissingFieldException(name);
    }

    static string Text(object o, string name) => F<TextMeshProUGUI>(o, name).text;
    /// <summary>
    /// Null when the image has no sprite, which the splash logo case expects.
    /// </summary>
    static string Pic(object o, string name) => F<Image>(o, name).sprite?.name;
    static MenuArgs Args(Menu menu) => F<MenuArgs>(menu, "m_MenuArgs");
    /// <summary>
    /// One frame at 30 frames per second.
    /// </summary>
    static void Step() => EngineHost.Step(1f / 30f);
    /// <summary>
    /// Starts the game and presses Escape once; most tests here begin this way.
    /// </summary>
    static void Home() { StartGame(); Do("key Escape"); }
    static void ToMainMenu() { MenuManager.Instance.ResetToMainMenu(); Program.Settle(); }
    static SplashScreen Splash => UnityEngine.Object.FindObjectOfType<SplashScreen>();
    static bool Shown(Menu m) => m.gameObject.activeSelf;
    static int Order(Component m) => m.GetComponent<Canvas>().sortingOrder;

    [Fact]
    public void SplashesFadeThenLoadingShowsProgressAndOpensGame()
    {
        Scenes.Start();
        var splash = Splash;
        var group = F<CanvasGroup>(splash, "m_SplashCanvasGroup");
        var loading = F<Image>(splash, "m_LoadingScreen");
        var alphas = new List<float>();
        // Steps until the loading screen appears, for at most 300 frames (ten seconds), recording
        // the splash alpha each frame.
        do { Step(); alphas.Add(group.alpha); } while (!loading.gameObject.activeSelf && alphas.Count < 300);

        // A value between the ends shows a fade rather than a jump.
        Assert.Contains(alphas, x => x > 0.2f && x < 0.8f);
        var steps = alphas.Zip(alphas.Skip(1)).ToList();
        // Pairs each frame with the next: there must be two rises to full alpha and one drop to
        // zero.
        Assert.Equal((2, 1), (steps.Count(s => s.First < 1 && s.Second == 1), steps.Count(s => s.First > 0 && s.Second == 0)));
        // The first full-alpha hold lasts about one second, 28 to 32 frames.
        Assert.InRange(alphas.SkipWhile(x => x < 1).TakeWhile(x => x == 1).Count(), 28, 32);
        Assert.Equal("Loading1_77", loading.sprite.name);

        var shown = new List<(float, string)>();
        // Samples the slider and the percent text while scene 0 is loaded, for at most 30 frames.
        for (int i = 0; i < 30 && EngineHost.CurrentScene == 0; i++) { shown.Add((F<Slider>(splash, "m_LoadingSlider").value, Text(splash, "m_FillAmountText"))); Step(); }
        Assert.Contains((0.3f, "30%"), shown);
        Assert.Contains((0.6f, "60%"), shown);
        Program.Settle();
        // The splash object has been destroyed, so Unity's null comparison is true, and the main
        // menu exists.
        Assert.True(splash == null && MainMenu.Instance != null);
    }

    [Theory]
    [InlineData(2400, 1080, "en", "Splash2_16", "en_LOGO")]
    [InlineData(1600, 1200, "fr", "Splash1_77", null)]
    public void SplashPicksNearestRatioElse177AndLogoByLanguage(int width, int height, string language, string image, string logo)
    {
        // A 2400x1080 screen (ratio about 2.22) picks Splash2_16 with the English logo; 1600x1200
        // (about 1.33) falls back to Splash1_77, and French gets no logo.
        EngineHost.SetScreen(width, height);
        // The language is restored in finally so later tests see English texts.
        LocalizationManager.CurrentLanguageCode = language;
        try
        {
            Scenes.Start();
            Step();
            var splash = Splash;
            Assert.Equal((image, logo), (Pic(splash, "m_SplashImage"), Pic(splash, "m_Logo")));
        }
        finally { LocalizationManager.CurrentLanguageCode = "en"; }
    }

    [Fact]
    public void FirstRunDefaultsThenSaveComesBackOnRestart()
    {
        // A fresh PlayerPrefs file, so the first run starts with no save.
        EngineHost.SetPlayerPrefsFile(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json"));
        var requests = new List<string>();
        GSHost.SetHandler(r => { requests.Add(r); return Auth; });
        StartGame();
        var user = AppController.Instance.User;
        Assert.Equal(("ENG", "StraitofGibraltar", true, true), (user.equipedCommanderId, user.equipedArenaId, user.gameSettings.music, user.gameSettings.sfx));
        Assert.All(user.stats.UserStats, Assert.NotNull);
        Assert.True(AppController.Instance.FacebookClient != null && FB.IsInitialized);

        var missions = MissionSystem.Instance.GetMissions();
        missions[2].progress = 2;
        user.stars = 7;
        user.UpdateMissions(JsonConvert.SerializeObject(missions));
        // The same blueprint rewarded twice must yield one entry and 5 points, not 10.
        user.RewardBlueprintPieces(new List<Blueprint> { new Blueprint { id = "DEST_HULL", points = 5 }, new Blueprint { id = "DEST_HULL", points = 5 } });
        user.SetEquipedCommander("USA");
        Assert.Contains("\"USA\"", PlayerPrefs.GetString("user_save"));
        Assert.Contains(requests, r => r.Contains("SaveData") && r.Contains("USA"));

        // After the restart, everything set above must come back, and 7 stars give rank 4.
        EngineHost.Reset(false);
        StartGame();
        user = AppController.Instance.User;
        Assert.Equal(("USA", 7, 4, 2), (user.equipedCommanderId, user.stars, user.rank, MissionSystem.Instance.GetMissions()[2].progress));
        Assert.Equal(("DEST_HULL", 5), (user.blueprints.Single().id, user.blueprintPoints));
        Assert.Equal("USA_BASE", Pic(MainMenu.Instance, "m_Commander"));
    }

    [Fact]
    public void MainMenuShowsPlayerAndPollsNameEveryThreeSeconds()
    {
        GSHost.SetHandler(r => Auth);
        StartGame();
        var menu = MainMenu.Instance;
        var label = F<TextMeshProUGUI>(menu, "m_PlayerNameLabel");
        // The name label stays hidden, with a half-scale loading icon, until the name poll at
        // three seconds.
        Assert.False(label.enabled);
        Assert.Equal(0.5f, label.GetComponentInChildren<LoadingIcon>().transform.localScale.x);
        EngineHost.Run(2f);
        Assert.False(label.enabled);
        EngineHost.Run(1f);
        Assert.Equal((true, "Ada", null), (label.enabled, label.text, label.GetComponentInChildren<LoadingIcon>()));

        var badge = F<PlayerBadge>(menu, "m_PlayerBadge");
        // A fresh user shows the Ensign badge with one star and rank label 1.
        Assert.Equal(("Ensign", 1, "1"), (badge.Badge.sprite.name, badge.BadgeStars, badge.RankLabel.text));
        Assert.Equal("ENG_BASE", Pic(menu, "m_Commander"));
        var bars = F<Transform>(menu, "m_MissionsContainer").GetComponentsInChildren<MissionProgressBar>();
        Assert.Equal(new[] { "Play a match", "Win a match", "Play 3 solo matches" }, bars.Select(b => Text(b, "m_DescriptionLabel")));
        Assert.Equal("MainMenu", Pic(GameController.Instance, "m_Background"));
    }

    [Theory]
    [InlineData(7, "Ensign", 4, 1 / 3f)]
    [InlineData(12, "Lieutenant", 1, 0f)]
    [InlineData(200, "Admiral", 5, 1f)]
    public void RankBadgeStarsAndProgressFollowStars(int stars, string badgeName, int badgeStars, float fill)
    {
        Home();
        // 7 stars give Ensign, 4 stars and a third of the bar; 12 give Lieutenant, 1 star and an
        // empty bar; 200 give Admiral, 5 stars and a full bar.
        AppController.Instance.User.stars = stars;
        // Reloading the main menu applies the changed star count.
        MenuManager.Instance.ReloadMainMenu();
        var badge = F<PlayerBadge>(MainMenu.Instance, "m_PlayerBadge");
        Assert.Equal((badgeName, badgeStars), (badge.Badge.sprite.name, F<Image[]>(badge, "m_Stars").Count(s => s.gameObject.activeSelf)));
        Assert.Equal(fill, F<Slider>(F<RankProgressBar>(MainMenu.Instance, "m_PlayerRankProgress"), "m_Slider").value, 3);
    }

    [Fact]
    public void CommandersLessonShowsOnceUntilDismissedByEscape()
    {
        StartGame();
        // The commanders lesson popup appears within five seconds of start. Escape dismisses it
        // and clears the current lesson, and it does not come back on the next main menu.
        EngineHost.Run(5f);
        Assert.Equal("Commanders Mode", Text(Assert.IsType<InfoPopup>(Top), "m_Header"));
        Assert.Equal(EFTUEIds.CommandersMode, FTUEController.Instance.GetCurrentLesson());
        Do("key Escape");
        Assert.True(Top is MainMenu && FTUEController.Instance.GetCurrentLesson() == null);
        ToMainMenu();
        Assert.IsType<MainMenu>(Top);
    }

    [Theory]
    [InlineData("OnYesClicked", typeof(RateAppPopup), "OnRateClicked", "store://rate")]
    [InlineData("OnNoClicked", typeof(FeedbackPopup), "OnCloseClicked", null)]
    public void RatePromptAfterThreeGamesLeadsToRateOrFeedbackOnce(string answer, Type next, string close, string url)
    {
        Home();
        var stats = AppController.Instance.User.GetStats(EGameMode.Classic);
        // Two games played do not trigger the prompt; the third does on the next return to the
        // main menu.
        stats.SetStat("ENG", EUserStat.GamesPlayed, 2);
        ToMainMenu();
        Assert.IsType<MainMenu>(Top);
        stats.SetStat("ENG", EUserStat.GamesPlayed, 3);
        ToMainMenu();
        Assert.Equal("Enjoying the game?", Text(Assert.IsType<EnjoyingAppPopup>(Top), "m_Header"));
        Do("EnjoyingAppPopup." + answer);
        Assert.IsType(next, Top);
        // Gives the rate popup a known store URL; the feedback path must open no URL, so
        // LastOpenedUrl stays null.
        if (url != null) Scenes.Set(Top, "m_StoreUrl", url);
        Do(next.Name + "." + close);
        Assert.Equal(url, EngineHost.LastOpenedUrl);
        ToMainMenu();
        Assert.IsType<MainMenu>(Top);
    }

    [Fact]
    public void MainMenuButtonsOpenTheirMenus()
    {
        Home();
        // Each button must open the menu named after it, and ToMainMenu returns between them.
        foreach (var name in new[] { "CommanderSelection", "Profile", "Shop", "Settings" })
        {
            Do("MainMenu.On" + name + "Clicked");
            Assert.Equal(name + "Menu", Top.GetType().Name);
            ToMainMenu();
        }
        Do("MainMenu.OnSoloPlayClicked");
        Assert.Equal(EVariation.SinglePlayer, Args(Assert.IsType<GameModesMenu>(Top)).SelectedVariation);
    }

    [Theory]
    [InlineData("OnInviteFriendClicked", EVariation.InviteFriend)]
    [InlineData("OnMatchmakingClicked", EVariation.Matchmaking)]
    public void OnlineModesNeedAConnection(string handler, EVariation variation)
    {
        Home();
        // Without a backend handler both online modes show Connection lost; after a handler is
        // installed and settled, they open the modes menu with their variation.
        Do("MainMenu." + handler);
        Assert.Equal("Connection lost", Text(Assert.IsType<InfoPopup>(Top), "m_Header"));
        Do("InfoPopup.OnOkClicked");
        GSHost.SetHandler(r => Auth);
        Program.Settle();
        Do("MainMenu." + handler);
        Assert.Equal(variation, Args(Assert.IsType<GameModesMenu>(Top)).SelectedVariation);
    }

    [Fact]
    public void FadeOpensOneStepAboveTurnsOffMenusUnderneathAndBack()
    {
        Home();
        var main = MainMenu.Instance;
        Program.Do("MainMenu.OnProfileClicked");
        var profile = ProfileMenu.Instance;
        // A menu opens one sorting order above the one beneath it, and a popup over that goes one
        // order higher again.
        Assert.Equal(Order(main) + 1, Order(profile));
        EngineHost.Run(0.1f);
        // Shortly after the profile opens, the main menu is mid-fade.
        Assert.InRange(main.canvasGroup.alpha, 0.5f, 0.7f);
        // This Escape comes during the opening fade, yet the profile still ends fully shown and
        // the main menu turned off, so it does not close the profile.
        Program.Do("key Escape");
        EngineHost.Run(0.2f);
        Assert.Equal((0f, true), (main.canvasGroup.alpha, Shown(main)));
        Assert.InRange(profile.canvasGroup.alpha, 0.1f, 0.9f);
        Program.Settle();
        Assert.Equal((1f, false), (profile.canvasGroup.alpha, Shown(main)));
        int called = 0;
        InfoPopup.ShowPopup("H", "B", () => called++);
        Assert.Equal(Order(main) + 2, Order(InfoPopup.Instance));
        Do("InfoPopup.OnOkClicked");
        Do("key Escape");
        // OK runs the popup callback once; the next Escape closes the profile and brings the main
        // menu back at full alpha.
        Assert.Equal((1, true, 1f, true), (called, profile == null, main.canvasGroup.alpha, Shown(main)));
    }

    [Fact]
    public void NoneSwitchesAtOnceAndResetToMainMenuIsNoKeyOnADevice()
    {
        Home();
        // With no show animation the shop appears at full alpha and the main menu is turned off at
        // once.
        MenuManager.Instance.ShopPrefab.showAnimation = MenuAnimator.EAnimation.None;
        Program.Do("MainMenu.OnShopClicked");
        Assert.Equal((1f, false), (ShopMenu.Instance.canvasGroup.alpha, Shown(MainMenu.Instance)));
        MissionsMenu.Show();
        Program.Settle();
        // R does not reset to the main menu here; ToMainMenu then destroys both open menus.
        Do("key R");
        Assert.IsType<MissionsMenu>(Top);
        ToMainMenu();
        Assert.True(Top is MainMenu && ShopMenu.Instance == null && MissionsMenu.Instance == null && Shown(MainMenu.Instance));
        Do("key Escape");
        Assert.IsType<MainMenu>(Top);
    }

    [Theory]
    [InlineData("OnYesClicked", 1)]
    [InlineData("OnNoClicked", 0)]
    public void PromptShowsTextAndCallsBackOnYesOnly(string answer, int calls)
    {
        Home();
        int called = 0;
        // Yes runs the callback once and No not at all; both return to the main menu.
        Prompt.Show(new PopupArgs("Leave?", "Sure?")).onYesCallback = () => called++;
        Assert.Equal(("Leave?", "Sure?"), (Text(Top, "m_Header"), Text(Top, "m_Body")));
        Do("Prompt." + answer);
        Assert.Equal((calls, true), (called, Top is MainMenu));
    }

    [Fact]
    public void MatchmakingMenuKeepsItsArgsAndClosesOnBack()
    {
        Home();
        var args = new MenuArgs();
        MatchmakingMenu.Show(args);
        Program.Settle();
        // The menu keeps the exact args instance it was shown with.
        Assert.Same(args, Args(Top));
        Do("key Escape");
        Assert.True(MatchmakingMenu.Instance == null && Top is MainMenu);
    }

    [Theory]
    [InlineData("OnClassicModeSelected", EGameMode.Classic)]
    [InlineData("OnCommanderModeSelected", EGameMode.Commanders)]
    public void TitleMenuOpensMainMenuInChosenMode(string handler, EGameMode mode)
    {
        Home();
        // Starts the args with 1 - mode, so the handler must write the chosen mode into this same
        // args object, which the next menu then holds.
        var args = new MenuArgs { SelectedGameMode = 1 - mode };
        TitleMenu.Show(args);
        Do("TitleMenu." + handler);
        Assert.Equal((true, mode), (Args(Top) == args, args.SelectedGameMode));
    }
}
