/*
 * Checks the settings menu and the audio system. Toggles are pressed through Program, and the
 * tests read the music AudioSource, the user_save string in PlayerPrefs and the names of analytics
 * events. Saving happens on each toggle, but an analytics event is expected only on leaving the
 * menu and only for a setting that ends switched off. Fades are checked by advancing EngineHost
 * time in steps and sampling the volume.
 */
using System.Collections.Generic;
using System.Linq;
using Battleship;
using Battleship.Audio;
using Battleship.UI.MenuSystem;
using GameSparks.Core;
using MGS.Analytics;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;

public class SettingsTests : GameTest
{
    static AudioSource Music => AudioSystem.Instance.MusicAudioSource;
    static string Save => PlayerPrefs.GetString("user_save");
    /// <summary>
    /// OpenSettings clears the event list, so each test sees only events from its own settings
    /// visit.
    /// </summary>
    static string[] Logged => AnalyticsSystem.Events.Select(e => e.Name).ToArray();

    /// <summary>
    /// Dismisses a popup on top if there is one, so that the settings button is pressed on the main
    /// menu.
    /// </summary>
    static void OpenSettings()
    {
        AnalyticsSystem.Events.Clear();
        if (Top is InfoPopup) Do("InfoPopup.OnOkClicked");
        Do("MainMenu.OnSettingsClicked");
    }

    /// <summary>
    /// Reads a private toggle field declared on SettingsMenu from Top, so Top must be a
    /// SettingsMenu.
    /// </summary>
    static Battleship.UI.Toggle Toggle(string field) =>
        (Battleship.UI.Toggle)typeof(SettingsMenu).GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(Top);

    [Fact]
    public void MusicOffInSettingsMutesMusicSavesAndLogsOnLeaving()
    {
        StartGame();
        OpenSettings();
        int raised = 0;
        AppController.Instance.User.OnSettingsChanged += () => raised++;
        Assert.True(Toggle("m_MusicToggle").IsOn);
        Assert.True(Toggle("m_SfxToggle").IsOn);

        // Setting a toggle to the value it already has must not raise OnSettingsChanged.
        Toggle("m_MusicToggle").IsOn = true;
        Assert.Equal(0, raised);

        Do("SettingsMenu.m_MusicToggle");

        Assert.Equal(1, raised);
        Assert.True(Music.mute);
        // The change is saved at once, but the MusicDisabled event waits until the menu is left.
        Assert.Contains("\"gameSettings\":{\"music\":false,\"sfx\":true}", Save);
        Assert.Empty(Logged);
        Do("key Escape");
        Assert.IsType<MainMenu>(Top);
        Assert.Equal(new[] { "MusicDisabled" }, Logged);
    }

    [Fact]
    public void OnlyASettingLeftOffIsLogged()
    {
        StartGame();
        OpenSettings();
        // Music off and on again, then sfx off: only the setting left off is logged, and music
        // ends unmuted.
        Do("SettingsMenu.m_MusicToggle");
        Do("SettingsMenu.m_MusicToggle");
        Do("SettingsMenu.m_SfxToggle");
        Do("key Escape");

        Assert.Equal(new[] { "SoundEffectsDisabled" }, Logged);
        Assert.False(Music.mute);
    }

    [Fact]
    public void SavedSettingsShowAfterRestartAndTurningOnLogsNothing()
    {
        StartGame();
        OpenSettings();
        Do("SettingsMenu.m_MusicToggle");
        string save = Save;
        // Resets the engine, then puts the saved string back so that the restart loads the muted
        // setting.
        EngineHost.Reset();
        PlayerPrefs.SetString("user_save", save);
        StartGame();

        Assert.True(Music.mute);
        OpenSettings();
        Assert.False(Toggle("m_MusicToggle").IsOn);
        Assert.True(Toggle("m_SfxToggle").IsOn);
        Do("SettingsMenu.m_MusicToggle");
        Do("key Escape");

        // Turning a setting back on logs no event.
        Assert.Empty(Logged);
        Assert.False(Music.mute);
        Assert.Contains("\"music\":true", Save);
    }

    [Fact]
    public void SignedInChangeIsSavedToBackend()
    {
        var saves = new List<string>();
        // Signs in u1 and collects the save payload of each SaveData event; the list is cleared
        // after settings opens, so only the toggle's save is checked.
        GSHost.SetHandler(json =>
        {
            var request = JObject.Parse(json);
            if ((string)request["eventKey"] == "SaveData") saves.Add((string)request["save"]);
            return (string)request["@class"] == ".DeviceAuthenticationRequest" ? "{\"userId\":\"u1\",\"displayName\":\"Ann\"}" : "{}";
        });
        StartGame();
        Assert.True(GS.Authenticated);
        OpenSettings();
        saves.Clear();

        Do("SettingsMenu.m_SfxToggle");

        Assert.Contains("\"sfx\":false", saves.First());
    }

    [Fact]
    public void RestoreFindingNothingShowsStoreErrorAndLinkOpens()
    {
        StartGame();
        OpenSettings();

        // With nothing to restore, the store error text appears in an info popup.
        Do("SettingsMenu.RestorePurchases");

        Assert.IsType<InfoPopup>(Top);
        Assert.Contains(Utils.GetTranslation("PopUp/Text/StoreError9", false), Program.Describe());
        Do("InfoPopup.OnOkClicked");
        // Opening a link records the URL and leaves settings on top.
        Do("SettingsMenu.OpenURL https://example.com/terms");
        Assert.IsType<SettingsMenu>(Top);
        Assert.Equal("https://example.com/terms", EngineHost.LastOpenedUrl);
    }

    [Fact]
    public void MatchStartFadesToInGameMusic()
    {
        StartGame();
        Do("InfoPopup.OnOkClicked");
        // Solo classic flow to fleet deployment; by then the music must have switched to the
        // in-game clip at full volume.
        foreach (var line in new[] { "MainMenu.OnSoloPlayClicked", "GameModesMenu.OnClassicClicked", "ArenaSelectionMenu.OnArenaSelectedClicked", "HeadToHeadMenu.OnReadyClicked", "HeadToHeadMenu.OnReadyClicked", "wait 2" })
            Do(line);

        Assert.IsType<FleetDeploymentMenu>(Top);
        Assert.Equal("MusicInGame", Music.clip.name);
        Assert.True(Music.isPlaying);
        Assert.Equal(1f, Music.volume);
    }

    [Fact]
    public void MusicLoopsFromStartAndEffectsFollowSfx()
    {
        StartGame();
        Assert.Equal("MusicMainMenu", Music.clip.name);
        Assert.True(Music.loop && Music.isPlaying && !Music.mute);
        var beep = AudioSystem.Instance.GetAudioFile(EAudioFile.SoundMissionBarIncreasing, false);
        Assert.Equal("SoundMissionBarIncreasing", beep.Clip.name);
        // An effect writes a play line to the console while sfx is on; once sfx is turned off
        // nothing plays, and music stays unmuted.
        Assert.Contains("play SoundMissionBarIncreasing", ConsoleOutput(() => AudioSystem.Instance.PlayAudioFile(beep)));

        OpenSettings();
        Do("SettingsMenu.m_SfxToggle");

        Assert.DoesNotContain("play ", ConsoleOutput(() => AudioSystem.Instance.PlayAudioFile(EAudioFile.SoundButtonGeneralPress, true)));
        Assert.False(Music.mute);
    }

    [Fact]
    public void MusicFadeMovesOverTimeAndANewFadeReplacesIt()
    {
        StartGame();
        // A quarter second into this 0.5 second fade the volume must lie between 0.5 and 0.75, and
        // after 0.55 seconds it must equal 0.25 exactly.
        AudioSystem.Instance.FadeMusicToValue(0.25f, 0.5f);
        EngineHost.Run(0.25f);
        Assert.InRange(Music.volume, 0.5f, 0.75f);
        EngineHost.Run(0.3f);
        Assert.Equal(0.25f, Music.volume);

        // The last fade started wins: the final volume is 0.8 from the last call, not 0 from the
        // call before it.
        AudioSystem.Instance.FadeMusicToValue(1f, 2f);
        EngineHost.Run(0.2f);
        AudioSystem.Instance.StopAllCoroutines();
        AudioSystem.Instance.FadeMusicToValue(0f, 2f);
        AudioSystem.Instance.FadeMusicToValue(0.8f, 0.5f);
        EngineHost.Run(2.5f);
        Assert.Equal(0.8f, Music.volume);
    }

    [Fact]
    public void FadeToMusicClipFadesOutSwitchesPausesAndFadesIn()
    {
        StartGame();
        // Expected timeline with these arguments: the old clip is still fading at 0.5 s, the new
        // clip is set at volume 0 by 1.1 s, it is still silent at 1.4 s, and it reaches 0.6 by 2.9
        // s.
        AudioSystem.Instance.FadeToMusicClip(EAudioFile.MusicInGame, 1f, 0.5f, 1f, 0.6f);

        EngineHost.Run(0.5f);
        Assert.Equal("MusicMainMenu", Music.clip.name);
        Assert.InRange(Music.volume, 0.3f, 0.7f);
        EngineHost.Run(0.6f);
        Assert.Equal("MusicInGame", Music.clip.name);
        Assert.Equal(0f, Music.volume);
        EngineHost.Run(0.3f);
        Assert.Equal(0f, Music.volume);
        EngineHost.Run(1.5f);
        Assert.Equal(0.6f, Music.volume, 3);
    }
}
