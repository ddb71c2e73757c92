// The program's start: plays the splash into the main menu, then reads lines
// `Menu.Handler [arg]` (calls that public handler on the open menu, as its button would; a
// static one such as Show also on a menu not open),
// `Menu.m_Field [child]` (clicks that Toggle or Button, or the Button of its child so named),
// `key Escape`, `wait <seconds>`, `server off|on` (removes or sets the backend handler) or
// `facebook <Call>` (calls that public method of the game's Facebook client, which no menu calls),
// and prints the open menus with the texts they show after each. `-- online` sets the plain server
// with its opponent and the sign-in service before the splash, `-- online fake` a server with no
// opponent; with no argument the game is offline.
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Battleship;
using Battleship.Facebook;
using Battleship.UI.MenuSystem;
using GameSparks.Core;
using UnityEngine;
using TMPro;

public static class Program
{
    const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

    static GSServer s_Server;

    public static void Main(string[] args)
    {
        if (args.Length > 0 && args[0] == "online")
        {
            GSHost.SetHandler((s_Server = new GSServer(args.Length < 2 || args[1] != "fake")).Handle);
            new Facebook.Unity.FBService().Use();
        }
        Scenes.Start();
        string shown = null;
        for (int i = 0; i < 3000 && (MenuManager.Instance == null || Animating()); i++)
        {
            EngineHost.Step(1f / 30f);
            var screen = DescribeSplash();
            if (screen != shown) Console.WriteLine(shown = screen);
        }
        Settle();
        Console.WriteLine(Describe());
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            line = line.Trim();
            if (line.Length == 0) continue;
            Console.WriteLine("> " + line);
            try { Do(line); }
            catch (Exception e) { Console.WriteLine("! " + (e.InnerException ?? e).Message); }
            Settle();
            Console.WriteLine(Describe());
        }
    }

    /// What the splash scene shows: the splash picture, or the loading screen's progress.
    static string DescribeSplash()
    {
        var splash = UnityEngine.Object.FindObjectOfType<Battleship.SplashScreen>();
        if (splash == null) return null;
        var texts = splash.GetComponentsInChildren<TextMeshProUGUI>().Where(t => t.gameObject.activeInHierarchy).Select(t => t.text);
        var images = splash.GetComponentsInChildren<UnityEngine.UI.Image>().Where(i => i.gameObject.activeInHierarchy && i.sprite != null).Select(i => i.sprite.name);
        return "[splash] " + string.Join(" ", images.Concat(texts));
    }

    public static void Do(string line)
    {
        var parts = line.Split(' ', 2);
        if (parts[0] == "wait") { EngineHost.Run(float.Parse(parts[1])); return; }
        if (parts[0] == "server") { GSHost.SetHandler(parts[1] == "on" ? (s_Server ??= new GSServer(true)).Handle : null); EngineHost.Step(1f / 30f); return; }
        if (parts[0] == "facebook") { typeof(BattleshipFacebook).GetMethod(parts[1]).Invoke(AppController.Instance.FacebookClient, null); return; }
        if (parts[0] == "key") { EngineHost.PressKey(Enum.Parse<KeyCode>(parts[1])); EngineHost.Step(1f / 30f); return; }
        var names = parts[0].Split('.');
        var menu = MenuManager.Instance.GetComponentsInChildren<Menu>().LastOrDefault(m => m.GetType().Name == names[0]);
        var type = menu?.GetType() ?? typeof(Menu).Assembly.GetTypes().FirstOrDefault(t => t.Name == names[0] && t.IsSubclassOf(typeof(Menu)));
        if (type == null || menu == null && (names[1].StartsWith("m_") || !type.GetMethods(Any).Any(m => m.Name == names[1] && m.IsStatic)))
            throw new ArgumentException(names[0] + " is not open");
        if (names[1].StartsWith("m_"))
        {
            object target = menu.GetType().GetField(names[1], Any)?.GetValue(menu) ?? throw new ArgumentException("no field " + names[1]);
            if (parts.Length > 1) target = ((Component)target).GetComponentsInChildren<Transform>().FirstOrDefault(t => t.name == parts[1])?.GetComponentInChildren<UnityEngine.UI.Button>()
                ?? throw new ArgumentException("no button in " + parts[1]);
            if (target is UnityEngine.UI.Button button) button.onClick.Invoke();
            else if (target is Battleship.UI.Toggle toggle) toggle.IsOn = !toggle.IsOn;
            return;
        }
        var method = type.GetMethods(Any).First(m => m.Name == names[1] && m.GetParameters().Length >= (parts.Length > 1 ? 1 : 0));
        var args = method.GetParameters().Select((p, i) => i == 0 && parts.Length > 1 ? Convert(parts[1], p.ParameterType) : p.DefaultValue).ToArray();
        method.Invoke(method.IsStatic ? null : menu, args);
    }

    static object Convert(string value, Type type) => type.IsEnum ? Enum.Parse(type, value) : System.Convert.ChangeType(value, type);

    static bool Animating()
    {
        var animator = typeof(MenuManager).GetField("m_MenuAnimator", Any).GetValue(MenuManager.Instance) as MenuAnimator;
        return animator.IsPlaying;
    }

    /// Steps frames until the menu transitions end.
    public static void Settle()
    {
        EngineHost.Run(0.5f);
        for (int i = 0; i < 900 && MenuManager.Instance != null && Animating(); i++) EngineHost.Step(1f / 30f);
    }

    /// The open menus, bottom to top, and what each shows: texts, pictures, toggles; then the Facebook picture, once loaded.
    public static string Describe()
    {
        var sb = new StringBuilder();
        foreach (var menu in MenuManager.Instance.GetComponentsInChildren<Menu>())
        {
            sb.AppendLine("== " + menu.GetType().Name);
            foreach (var c in menu.GetComponentsInChildren<Component>())
            {
                string shown = c switch
                {
                    TextMeshProUGUI t when t.enabled && !string.IsNullOrEmpty(t.text) => t.text.Replace("\n", " | "),
                    UnityEngine.UI.Image i when i.sprite != null => "[" + i.sprite.name + "]",
                    Battleship.UI.Toggle g => g.IsOn ? "(on)" : "(off)",
                    _ => null,
                };
                if (shown != null) sb.AppendLine("  " + c.name + ": " + shown);
            }
        }
        var picture = UnityEngine.Object.FindObjectOfType<DebugImageFB>()?.GetComponent<UnityEngine.UI.Image>().sprite;
        if (picture != null) sb.AppendLine("== DebugImageFB: " + picture.texture.width + "x" + picture.texture.height + " picture");
        return sb.ToString().TrimEnd();
    }
}
