using System;
using Battleship.UI.MenuSystem;
using Facebook.Unity;
using GameSparks.Core;
using MGS.Purchasing;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// Each test starts on a new device: engine, backend, sign-in and store stand-ins reset.
public abstract class GameTest : IDisposable
{
    protected GameTest()
    {
        EngineHost.Reset();
        EngineHost.SetPlayerPrefsFile(null);
        GSHost.Reset();
        FBHost.Reset();
        StoreHost.Reset();
        UnityEngine.Random.InitState(3);
    }

    /// Builds the game scene as the loaded scene 1 would be, then lets transitions end.
    protected static void StartGame()
    {
        EngineHost.Build(Scenes.BuildGame);
        Program.Settle();
    }

    /// Calls a menu handler or clicks a field as the example's command line does.
    protected static void Do(string line)
    {
        Program.Do(line);
        Program.Settle();
    }

    protected static Menu Top => MenuManager.Instance.GetTopMenu();

    /// What the game logged while act ran.
    protected static string ConsoleOutput(Action act)
    {
        var was = Console.Out;
        var log = new System.IO.StringWriter();
        Console.SetOut(log);
        try { act(); } finally { Console.SetOut(was); }
        return log.ToString();
    }

    public void Dispose()
    {
        Assert.Empty(EngineHost.Exceptions);
        EngineHost.Reset();
    }
}
