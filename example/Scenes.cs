// The host's part: builds what the game's two scenes and its prefabs hold, as the engine's
// scene and asset files would. Each serialized field gets an object of its type.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Battleship;
using Battleship.Audio;
using Battleship.GameSparks;
using Battleship.UI;
using Battleship.View;
using Battleship.UI.MenuSystem;
using MGS.Purchasing;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Start registers BuildSplash as scene 0 and BuildGame as scene 1, then loads scene 0. The
/// builders create objects and fill their serialized fields through Wire, Prefab, Child and
/// Furnish, which call one another recursively.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// DeclaredOnly returns only the fields that one class level declares, so Wire and Set climb
    /// BaseType themselves to reach private fields of base classes.
    /// </summary>
    const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

    /// Registers both scenes and loads the splash scene.
    public static void Start()
    {
        EngineHost.RegisterScene(0, BuildSplash);
        EngineHost.RegisterScene(1, BuildGame);
        EngineHost.LoadScene(0);
    }

    public static void BuildSplash()
    {
        var splash = New("SplashScreen").AddComponent<SplashScreen>();
        // m_Splashes holds a struct array, not Components, so Wire leaves it empty and it is
        // filled by hand below.
        Wire(splash, null, 0);
        // SplashStruct is a private nested type, so its two entries are built through reflection,
        // each named Splash in black.
        var entry = typeof(SplashScreen).GetNestedType("SplashStruct", BindingFlags.NonPublic);
        var splashes = Array.CreateInstance(entry, 2);
        for (int i = 0; i < 2; i++)
        {
            // s stays boxed as object so the field setters change that box; the array then takes a
            // copy of the filled value.
            object s = Activator.CreateInstance(entry);
            entry.GetField("name").SetValue(s, "Splash");
            entry.GetField("color").SetValue(s, Color.black);
            splashes.SetValue(s, i);
        }
        Set(splash, "m_Splashes", splashes);
        Set(splash, "m_LoadingScreenName", "Loading");
        Set(splash, "m_SplashIdleTime", 1f);
        Set(splash, "m_SplashTransitionTime", 0.5f);
    }

    public static void BuildGame()
    {
        // The catalogue is set before any of the scene's components are added, so both products
        // and their prices are in place first.
        StoreHost.SetCatalogue(
            new ProductMetadata { product_id = "commander_jpn", price = "$1.99" },
            new ProductMetadata { product_id = "arena_coralsea", price = "$0.99" });
        // The Image is added first so that Program.Describe's GetComponent<Image> on DebugImageFB
        // finds the sprite.
        New("DebugImageFB").AddComponent<Image>().gameObject.AddComponent<DebugImageFB>();
        New("GameSparksService").AddComponent<GameSparksService>();
        New("AppController").AddComponent<AppController>();
        // Only GameController and AudioSystem are wired here; the other services get no serialized
        // fields filled.
        Wire(New("GameController").AddComponent<GameController>(), null, 0);
        New("ConnectionManager").AddComponent<ConnectionManager>();
        var audio = New("AudioSystem").AddComponent<AudioSystem>();
        Wire(audio, null, 0);
        // There is one SAudioFile per EAudioFile value, each a 4410-sample mono clip at 44100 Hz
        // (0.1 s) named after its id. So AudioSystem.GetAudioFile finds exactly one variant for
        // every id, and index 0 is always valid.
        Set(audio, "m_AudioFiles", Enum.GetValues(typeof(EAudioFile)).Cast<EAudioFile>()
            .Select(id => new SAudioFile { id = id, Clip = AudioClip.Create(id.ToString(), 4410, 1, 44100, false) }).ToList());
        // The badge prefab is registered before the MenuManager and its menu prefabs exist.
        RegisterPrefabs();

        var manager = New("MenuManager").AddComponent<MenuManager>();
        Set(manager, "m_TransitionDuration", 0.25f);
        Set(manager, "m_TranslationEasing", new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)));
        // Every public Component-typed field that MenuManager declares gets its own prefab, which
        // is how ResultsPrefab has a value on the next line.
        foreach (var field in typeof(MenuManager).GetFields(Fields).Where(f => f.IsPublic && typeof(Component).IsAssignableFrom(f.FieldType)))
            field.SetValue(manager, Prefab(field.FieldType));
        // The results screen's clip plays when it opens: its events show who won and fade the labels in.
        manager.ResultsPrefab.gameObject.AddComponent<Animator>().Play("Results");
        // The three events fire at 0.1, 0.2 and 0.3 s into the Results clip, each naming a method
        // and passing no argument.
        EngineHost.SetClipEvents("Results", (0.1f, "PlaySoundEffect", null), (0.2f, "CheckWinner", null), (0.3f, "FadeLabels", null));
    }

    /// Prefabs the game loads by path from Resources.
    public static void RegisterPrefabs()
    {
        // The prefab root holds an Image and a Badge child carrying an Animator, a
        // PlayerBadgeAnimated and a wired PlayerBadge.
        var badgeAnimation = EngineHost.MakePrefab(New("PlayerBadgeRankAnimation"));
        badgeAnimation.AddComponent<Image>();
        var badge = New("Badge", badgeAnimation.transform);
        badge.AddComponent<Animator>();
        badge.AddComponent<PlayerBadgeAnimated>();
        Wire(badge.AddComponent<PlayerBadge>(), null, 0);
        // The badge clip, 1196 frames: each stretch that RewardsMenu plays switches the badge, the label, then adds a star.
        EngineHost.SetClipLength("BadgeAnimation", 5f);
        // For each stretch start f, event i (badge, label, star) falls on frame f + 60 * (i + 1),
        // turned into seconds by 5 / 1196. For example, the star of the stretch at f = 240 is
        // frame 420, which is 2100 / 1196, about 1.76 s. That gives fifteen events in all.
        EngineHost.SetClipEvents("BadgeAnimation", new[] { 0, 240, 480, 720, 950 }.SelectMany(f => new[] { "badge", "label", "star" }
            .Select((e, i) => (5f * (f + 60 * (i + 1)) / 1196, "AnimationEvent", e))).ToArray());
        EngineHost.RegisterPrefab("Animation/PlayerBadgeRankAnimation", badgeAnimation);
    }

    /// Components found by type on what a scene field points at, by the field's name.
    static readonly Dictionary<string, Type> s_Views = new Dictionary<string, Type>
    {
        { "m_PlayerViewTransform", typeof(UIPlayerView) }, { "m_OpponentViewTransform", typeof(UIOpponentView) },
        { "m_OffenseGridTransform", typeof(UIGridView) }, { "m_DefenseGridTransform", typeof(UIGridView) },
        { "m_TurnViewTransform", typeof(UITurnView) }, { "m_InterfaceTransform", typeof(UIPlayerInterface) },
        { "m_FeedbackTransform", typeof(UIPlayerFeedback) }, { "m_DifficultyController", typeof(Battleship.UI.Toggle) },
    };

    /// The children and components that the game finds by name or type rather than through a field.
    static void Furnish(Component c, string field)
    {
        // Only the first branch that matches applies, so a component gets at most one kind of
        // furnishing.
        if (c is ScrollRect scroll)
        {
            // Content is created under Viewport, not under the scroll rect itself.
            scroll.viewport = (RectTransform)New("Viewport", c.transform).transform;
            scroll.content = (RectTransform)New("Content", scroll.viewport).transform;
        }
        else if (c is IScrollItem)
        {
            // A scroll item gets Thumb, Lock and Check images and a Button child whose own Image
            // becomes its target graphic.
            c.gameObject.AddComponent<LayoutElement>();
            foreach (var name in new[] { "Thumb", "Lock", "Check" }) New(name, c.transform).AddComponent<Image>();
            var button = New("Button", c.transform).AddComponent<Button>();
            button.image = button.gameObject.AddComponent<Image>();
        }
        else if (c.GetType() == typeof(RectTransform) && field.Contains("Prefab"))
        {
            // The exact type test excludes subclasses of RectTransform. A plain RectTransform
            // prefab reaches this branch because Prefab passes "RectTransformPrefab".
            c.gameObject.AddComponent<LayoutElement>();
            New("Label", c.transform).AddComponent<TMPro.TextMeshProUGUI>();
        }
        else if (c is Button && field.Contains("Purchase"))
            New("Price", c.transform).AddComponent<TMPro.TextMeshProUGUI>();
        else if (c is Button && field.EndsWith("LockButton"))
            c.transform.SetParent(New("LockPanel", c.transform.parent).transform);
        else if (field.EndsWith("ReadyTransform") || field.EndsWith("ReadyMark"))
            c.gameObject.AddComponent<Image>().sprite = Sprite.Create(new Texture2D(1, 1) { name = "Ready" }, new Rect(0, 0, 1, 1), Vector2.zero);
        else if (s_Views.TryGetValue(field, out var view))
        {
            if (view == typeof(UIGridView)) New("Placeholder", c.transform);
            // The difficulty field gets three Toggle children, Difficulty0 to Difficulty2, with
            // only the first on. Every other view is added to the object the field points at.
            int count = view == typeof(Battleship.UI.Toggle) ? 3 : 1;
            for (int i = 0; i < count; i++)
            {
                var v = count == 1 ? c.gameObject.AddComponent(view) : New("Difficulty" + i, c.transform).AddComponent(view);
                // Depth 1 leaves these views three more levels of child creation before Wire
                // stops.
                Wire(v, null, 1);
                if (v is Battleship.UI.Toggle toggle) toggle.IsOn = i == 0;
            }
        }
    }

    /// A prefab asset holding a component of the given type, its fields filled.
    public static Component Prefab(Type type)
    {
        // The root is created with a RectTransform, so asking for RectTransform returns that one
        // instead of adding another.
        var root = EngineHost.MakePrefab(new GameObject(type.Name, typeof(RectTransform)));
        var c = root.GetComponent(type) ?? root.AddComponent(type);
        if (c is Menu menu)
        {
            menu.canvasGroup = root.AddComponent<CanvasGroup>();
            root.AddComponent<Canvas>();
            root.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1920, 1080);
            menu.graphicRaycaster = root.AddComponent<GraphicRaycaster>();
            menu.contentRectTransform = (RectTransform)New("Content", root.transform).transform;
            menu.showAnimation = menu.hideAnimation = MenuAnimator.EAnimation.Fade;
            // Types whose names end in Popup, plus Prompt and PauseMenu, leave the menus under
            // them enabled; every other menu disables them.
            menu.DisableMenusUnderneath = !type.Name.EndsWith("Popup") && type != typeof(Prompt) && type != typeof(PauseMenu);
        }
        // The key is the type name plus Prefab, so the name-based branches of Furnish see it as a
        // prefab field.
        Furnish(c, type.Name + "Prefab");
        // Passing the root makes the root the parent of the children of every unfilled field.
        Wire(c, root.transform, 0);
        return c;
    }

    /// Gives each empty serialized field of a component an object of its type: a child, or a
    /// prefab for fields named as prefabs.
    public static void Wire(Component c, Transform under, int depth)
    {
        // A null under puts the children under the component's own transform.
        under = under ?? c.transform;
        // The walk stops at the first type from the engine's assembly, so fields of engine base
        // classes are never filled.
        for (var t = c.GetType(); t != null && t.Assembly != typeof(GameObject).Assembly; t = t.BaseType)
            foreach (var f in t.GetFields(Fields))
            {
                // Only fields the engine would serialize are kept: public or [SerializeField], and
                // neither hidden nor [NonSerialized].
                if (!(f.IsPublic || f.IsDefined(typeof(SerializeField))) || f.IsDefined(typeof(HideInInspector)) || f.Attributes.HasFlag(FieldAttributes.NotSerialized)) continue;
                var type = f.FieldType;
                var element = type.IsArray ? type.GetElementType() : type;
                // Abstract types are skipped because they cannot be added as components.
                if (!(element == typeof(GameObject) || typeof(Component).IsAssignableFrom(element)) || element.IsAbstract) continue;
                // Fields already holding a live object or a non-empty array keep their value. A
                // destroyed object compares equal to null under UnityEngine.Object's equality, so
                // it is refilled.
                if (f.GetValue(c) is UnityEngine.Object o && o != null || f.GetValue(c) is Array a && a.Length > 0) continue;
                if (f.Name.Contains("Prefab"))
                {
                    // Prefab-named fields get a new prefab asset at any depth, so the depth limit
                    // below does not apply to them.
                    f.SetValue(c, Prefab(element));
                    continue;
                }
                // Depths 0 to 3 create children that are wired one level deeper, so objects nest
                // at most four levels below the first component, and deeper fields stay null.
                if (depth > 3) continue;
                if (!type.IsArray)
                {
                    f.SetValue(c, Child(f.Name, element, under, depth));
                    continue;
                }
                // Arrays get five children named after the field plus an index; for example,
                // m_Slots gives m_Slots0 to m_Slots4.
                var items = Array.CreateInstance(element, 5);
                for (int i = 0; i < items.Length; i++) items.SetValue(Child(f.Name + i, element, under, depth), i);
                f.SetValue(c, items);
            }
    }

    /// <summary>
    /// A GameObject field receives the new object itself. Any other type receives the component,
    /// furnished and then wired under its own transform at depth + 1.
    /// </summary>
    static object Child(string name, Type type, Transform under, int depth)
    {
        var go = New(name, under);
        if (type == typeof(GameObject)) { Furnish(go.transform, name); return go; }
        var c = go.GetComponent(type) ?? go.AddComponent(type);
        Furnish(c, name);
        Wire(c, null, depth + 1);
        return c;
    }

    public static GameObject New(string name, Transform parent = null)
    {
        // Every object carries a RectTransform, so casting its transform to RectTransform always
        // works.
        var go = new GameObject(name, typeof(RectTransform));
        if (parent != null) go.transform.SetParent(parent);
        return go;
    }

    public static void Set(object target, string field, object value)
    {
        // The loop climbs BaseType because Fields is DeclaredOnly; if no level declares the name,
        // MissingFieldException is thrown.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(field, Fields);
            if (f != null) { f.SetValue(target, value); return; }
        }
        throw new MissingFieldException(target.GetType().Name, field);
    }
}
