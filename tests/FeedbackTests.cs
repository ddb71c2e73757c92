/*
 * Checks timed UI feedback (pulses, waits, fades and queues), the coin-toss faces and glow,
 * blueprint rewards and purchases, and the sample menu. Timing tests advance the engine in fixed
 * 1/30 s steps and sample scales or alphas after each step, so every duration is asserted as a
 * frame range. Several tests drive feedback objects directly through OnStart, OnUpdate and OnEnd
 * rather than through FeedbackController. Blueprint tests use pieces worth 5 points and costing
 * 20, so duplicate counts turn directly into point totals.
 */
using System.Collections.Generic;
using Battleship;
using Battleship.Blueprints;
using Battleship.Data;
using Battleship.Data.Action;
using Battleship.Feedback;
using Battleship.UI.MenuSystem;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class FeedbackTests : GameTest
{
    /// <summary>
    /// One frame at 30 fps. The frame counts asserted below are derived from this step.
    /// </summary>
    const float Dt = 1f / 30f;

    static Game PlaySoloMatch()
    {
        StartGame();
        // The two Ready clicks and the five-second wait pass through the lobby before deployment;
        // the final Ready starts the match.
        foreach (var line in new[] { "MainMenu.OnSoloPlayClicked", "GameModesMenu.OnClassicClicked", "ArenaSelectionMenu.OnArenaSelectedClicked",
            "HeadToHeadMenu.OnReadyClicked", "HeadToHeadMenu.OnReadyClicked", "wait 5", "FleetDeploymentMenu.OnReadyClicked" })
            Do(line);
        return GameController.Instance.GetGame();
    }

    [Fact]
    public void LocalShotPulsesStateIcon()
    {
        var game = PlaySoloMatch();
        var icon = game.GetLocalPlayer().Logic.GetUIPlayerInterface().stateIcon;
        // A shot by the local player should pulse that player's state icon.
        FeedbackController.Instance.Play(new FeedbackActionPlayerPanel(game, new ActionSingleShot(game.GetLocalPlayer().playerId, new Coord(1, 1))));

        float peak = 0f, t = 0f;
        // Records the largest icon scale seen until the feedback stops; the 3 s bound ends the
        // loop even if it never does.
        for (; t < 3f && FeedbackController.Instance.IsPlaying; t += Dt) { EngineHost.Step(Dt); peak = Mathf.Max(peak, icon.rectTransform.localScale.x); }

        Assert.Equal(1.5f, peak, 2);
        Assert.Equal(1f, icon.rectTransform.localScale.x, 3);
        // The pulse up to 1.5 and back lasts about 0.7–0.85 s, which is roughly 21–26 frames.
        Assert.InRange(t, 0.7f, 0.85f);
    }

    [Fact]
    public void OpponentShotHoldsNothing()
    {
        var game = PlaySoloMatch();
        var icon = game.GetLocalPlayer().Logic.GetUIPlayerInterface().stateIcon;
        // players[1] fires here, so the panel has no reason to touch the local icon.
        var panel = new FeedbackActionPlayerPanel(game, new ActionSingleShot(game.players[1].playerId, new Coord(1, 1)));

        panel.OnStart();
        EngineHost.Run(0.5f);

        Assert.True(panel.IsFinished());
        // Within 0.5 s the panel finishes and the icon keeps its resting scale of 1.
        Assert.Equal(1f, icon.rectTransform.localScale.x);
    }

    [Fact]
    public void QueuePlaysWaitThenFade()
    {
        var group = new GameObject("G").AddComponent<CanvasGroup>();
        var queue = new FeedbackQueue();
        queue.Add(new FeedbackWait(0.5f));
        // Fades from 1 to 0.2 over 0.5 s, as the end alpha and frame count below bear out.
        queue.Add(new FeedbackFadeCanvasGroup(group, 1f, 0.2f, 0.5f));
        var alphas = new List<float>();

        queue.OnStart();
        // Time comes from the engine step, but the queue only advances when OnUpdate is called by
        // hand. The 60-frame cap stops a queue that never finishes.
        for (int i = 0; i < 60 && !queue.IsFinished(); i++) { EngineHost.Step(Dt); queue.OnUpdate(); alphas.Add(group.alpha); }

        Assert.True(queue.IsFinished());
        // The 0.5 s wait covers 14 whole frames (14/30 ≈ 0.47 s), so alpha stays exactly 1 through
        // them.
        Assert.All(alphas.GetRange(0, 14), a => Assert.Equal(1f, a));
        Assert.Contains(alphas, a => a > 0.3f && a < 0.9f);
        Assert.Equal(0.2f, group.alpha, 3);
        // 0.5 s of wait plus 0.5 s of fade is about 30 frames; the range allows a few frames of
        // step boundaries.
        Assert.InRange(alphas.Count, 30, 34);
    }

    [Fact]
    public void OnEndCancelsRunningTweensLeavingStepsUnfinished()
    {
        var image = Scenes.New("I").AddComponent<Image>();
        var group = new GameObject("G").AddComponent<CanvasGroup>();
        var pulse = new FeedbackPulseImage(image, 0.3f, 2f);
        var fade = new FeedbackFadeCanvasGroup(group, 1f, 0f, 0.6f);
        var queue = new FeedbackQueue();
        queue.Add(fade);
        // A zero-length wait after the fade, which the queue never reaches because OnEnd comes
        // first.
        queue.Add(new FeedbackWait(0f));

        pulse.OnStart();
        queue.OnStart();
        // At 0.4 s the pulse sits between 1.5 and 2. The fade from 1 to 0 over 0.6 s is near 0.33,
        // inside the asserted 0.2–0.5 range.
        EngineHost.Run(0.4f);
        pulse.OnEnd();
        queue.OnEnd();
        float scale = image.rectTransform.localScale.x, alpha = group.alpha;
        // A further second must change nothing, showing that OnEnd stopped both tweens where they
        // stood.
        EngineHost.Run(1f);

        Assert.InRange(scale, 1.5f, 2f);
        Assert.Equal(scale, image.rectTransform.localScale.x);
        Assert.InRange(alpha, 0.2f, 0.5f);
        Assert.Equal(alpha, group.alpha);
        Assert.False(pulse.IsFinished());
        Assert.False(fade.IsFinished());
        // Ending early leaves every step, and the queue itself, reporting unfinished.
        Assert.False(queue.IsFinished());
    }

    static Sprite Picture() => Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), Vector2.zero);

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void CoinShowsWinnerAndLoserByWhoWon(bool winnerIsLocal)
    {
        var coin = Object.Instantiate((CoinTossObject)Scenes.Prefab(typeof(CoinTossObject)));
        var materials = new[] { new Material(Shader.Find("A")), new Material(Shader.Find("B")) };
        // The private material array is replaced so the test can tell by reference which material
        // each face received.
        Scenes.Set(coin, "m_Materials", materials);
        // The face renderers are every mesh renderer on the coin except the background one.
        var faces = System.Array.FindAll(coin.GetComponentsInChildren<MeshRenderer>(), r => r != coin.bgRend);
        Sprite winner = Picture(), loser = Picture();

        coin.LoadFaces(winner, loser, winnerIsLocal);
        coin.ToggleFaces(false);

        // Material order follows who won: a local winner puts material 0 on face 0, otherwise the
        // two swap.
        Assert.Same(materials[winnerIsLocal ? 0 : 1], faces[0].sharedMaterial);
        Assert.Same(materials[winnerIsLocal ? 1 : 0], faces[1].sharedMaterial);
        // Regardless of who won, face 0 shows the loser's texture and face 1 the winner's.
        Assert.Same(loser.texture, faces[0].sharedMaterial.mainTexture);
        Assert.Same(winner.texture, faces[1].sharedMaterial.mainTexture);
        Assert.All(faces, f => Assert.False(f.gameObject.activeSelf));
        coin.ToggleFaces(true);
        Assert.All(faces, f => Assert.True(f.gameObject.activeSelf));
    }

    [Fact]
    public void CoinGlowAnimatorOffUntilStartGlow()
    {
        var go = new GameObject("Coin");
        var animator = go.AddComponent<Animator>();
        var glow = go.AddComponent<CoinGlow>();
        animator.Play("Glow");
        EngineHost.Run(0.5f);
        // Although Glow was requested, the animator does not advance until StartGlow runs.
        Assert.Equal(0f, animator.GetCurrentAnimatorStateInfo(0).normalizedTime);

        glow.StartGlow();
        EngineHost.Run(0.5f);
        Assert.True(animator.GetCurrentAnimatorStateInfo(0).normalizedTime > 0.4f);
    }

    /// <summary>
    /// Every test piece is worth 5 points when duplicated and costs 20 to buy.
    /// </summary>
    static Blueprint Bp(string id) => new Blueprint { id = id, points = 5, cost = 20 };
    static List<Blueprint> Bps(params string[] ids) => new List<Blueprint>(System.Array.ConvertAll(ids, Bp));

    [Fact]
    public void RewardAddsNewBlueprintsAndTurnsDuplicatesIntoPoints()
    {
        StartGame();
        var user = AppController.Instance.User;

        user.RewardBlueprintPieces(Bps("DEST_HULL", "SUBM_HULL", "DEST_HULL"));

        Assert.Equal(new[] { "DEST_HULL", "SUBM_HULL" }, user.blueprints.ConvertAll(b => b.id));
        // Of three pieces, the repeated DEST_HULL is not added again but yields 5 points.
        Assert.Equal(5, user.blueprintPoints);
    }

    [Fact]
    public void ShipUnlocksWhenEveryBlueprintOfItsIdIsOwned()
    {
        StartGame();
        var user = AppController.Instance.User;

        var partial = ConsoleOutput(() => user.RewardBlueprintPieces(Bps("DEST_HULL", "DEST_GUNS")));
        var full = ConsoleOutput(() => user.RewardBlueprintPieces(Bps("DEST_ENGINE")));

        // The console line reports the unlock state after each reward: DEST_GUNS alone is not
        // enough, and adding DEST_ENGINE completes the set.
        Assert.Contains("Is ship unlocked: DEST_GUNS False", partial);
        Assert.Contains("Is ship unlocked: DEST_ENGINE True", full);
    }

    [Fact]
    public void BuyBlueprintSpendsCostOnlyForOneNotOwned()
    {
        StartGame();
        var user = AppController.Instance.User;
        // Four copies give one owned piece and 15 points, which is below the 40 that SUBM_HULL
        // costs.
        user.RewardBlueprintPieces(Bps("DEST_HULL", "DEST_HULL", "DEST_HULL", "DEST_HULL"));
        Assert.False(user.BuyBlueprint(new Blueprint { id = "SUBM_HULL", cost = 40 }));

        user.RewardBlueprintPieces(Bps("DEST_HULL"));
        Assert.False(user.BuyBlueprint(Bp("DEST_HULL")));
        // A fifth copy raises the points to 20, and trying to buy an owned piece fails without
        // spending them.
        Assert.Equal(20, user.blueprintPoints);

        Assert.True(user.BuyBlueprint(Bp("DEST_GUNS")));
        // The 20 points exactly cover DEST_GUNS, which leaves 0.
        Assert.Equal(0, user.blueprintPoints);
        Assert.Contains(Bp("DEST_GUNS"), user.blueprints);
    }

    [Fact]
    public void SampleMenuShowsColourAndNumber()
    {
        StartGame();
        // The prefab is placed under the menu manager so Show can find an instance.
        Object.Instantiate(Scenes.Prefab(typeof(SampleMenu)), MenuManager.Instance.transform);

        var colour = new Color(1f, 0.5f, 0f);
        SampleMenu.Show(new SampleMenu.SampleArgs { color = colour, number = 7 });
        Program.Settle();

        Assert.Same(SampleMenu.Instance, Top);
        var label = SampleMenu.Instance.GetComponentInChildren<Text>();
        Assert.Contains("7", label.text);
        Assert.Contains(colour.ToString(), label.text);
        Assert.Equal(colour, SampleMenu.Instance.GetComponentInChildren<Image>().color);
        SampleMenu.Show();
        // Calling Show without arguments keeps the label from the last arguments.
        Assert.Contains("7", label.text);
    }
}
