// The host: stands in for the Unity player that starts X-BOT WAR. It builds the first scene (object "AGCC"),
// loads "MainMenu", and runs the frame loop while it reads commands, one a line, from standard input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Host
{
    /// <summary>
    /// Options come in pairs; a trailing word with no value is skipped by the loop, and an unknown
    /// option prints usage and returns 2. Platform and market names are matched without regard to
    /// case.
    /// </summary>
    public static int Main(string[] args)
    {
        string api = Environment.GetEnvironmentVariable("NORVEFEN_API") ?? "http://127.0.0.1:8931";
        string prefs = "xbot.prefs";
        RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
        MarketType market = MarketType.iOS;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            switch (args[i])
            {
                case "--api": api = args[i + 1]; break;
                case "--prefs": prefs = args[i + 1]; break;
                case "--platform": platform = (RuntimePlatform)Enum.Parse(typeof(RuntimePlatform), args[i + 1], true); break;
                case "--market": market = (MarketType)Enum.Parse(typeof(MarketType), args[i + 1], true); break;
                default: Console.Error.WriteLine("usage: Host [--api URL] [--prefs FILE] [--platform NAME] [--market NAME]"); return 2;
            }
        }
        // The resolved URL is written back, so later reads of NORVEFEN_API in this process see the
        // default or the --api value.
        Environment.SetEnvironmentVariable("NORVEFEN_API", api);
        Start(prefs, platform, market);

        // Standard input is read on a background thread so frames keep running while no line is
        // typed; end of input completes the collection.
        BlockingCollection<string> commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                commands.Add(line);
            }
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        while (!EngineLoop.QuitRequested)
        {
            string line;
            // Waits at most one frame's time, e.g. 33 ms at 30 frames a second; a command taken in
            // an iteration replaces that iteration's frame, so back-to-back commands run with no
            // frames between them.
            if (commands.TryTake(out line, 1000 / EngineLoop.FramesPerSecond))
            {
                try
                {
                    // quit returns false and ends the loop; a failing command prints its message
                    // and the loop goes on.
                    if (!Command(line))
                    {
                        break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("[host] " + e.Message);
                }
            }
            else if (commands.IsCompleted)
            {
                // Input has ended and no command is left, so the host stops.
                break;
            }
            else
            {
                EngineLoop.Frame();
            }
        }
        // Reached by quit, by end of input or by EngineLoop.QuitRequested; each of them returns 0.
        Application.Quit();
        return 0;
    }

    // Unity's part: the scene and prefab tables, the settings, the first scene, then "MainMenu".
    public static void Start(string prefs, RuntimePlatform platform, MarketType market)
    {
        // The scene and prefab tables must be registered before the first scene is built and
        // MainMenu is loaded.
        EngineLoop.Reset();
        EngineLoop.PrefsPath = prefs;
        EngineLoop.Platform = platform;
        EngineLoop.QuitHook = () => Console.WriteLine("[host] quit");
        Tables();
        EngineLoop.Build(() =>
        {
            // MenuManager.Start looks this object up by type, so it must exist before MainMenu
            // loads.
            GameObject go = new GameObject("AGCC");
            go.AddComponent<AudioSource>();
            go.AddComponent<AGCC>().app.market = market;
            go.AddComponent<Sys_MainBar>();
            go.AddComponent<Sys_Effects>();
            go.AddComponent<Sys_Tips>();
            go.AddComponent<Sys_Match>();
        });
        EngineLoop.Frame();
        Application.LoadLevel("MainMenu");
        EngineLoop.Frame();
    }

    static void Tables()
    {
        // Registered by the scene name that Application.LoadLevel is given.
        EngineLoop.RegisterScene("MainMenu", () => new GameObject("MainMenu").AddComponent<MenuManager>());
        EngineLoop.RegisterScene("XBotGame_01", () =>
        {
            GameObject go = new GameObject("GameManager");
            GameManager manager = go.AddComponent<GameManager>();
            go.AddComponent<Game_Players>();
            go.AddComponent<KillSystem>();
            go.AddComponent<PlayerUIs>();
            manager.bullet_ready = new List<Bullet>();
            // A pool of 30 inactive bullets, parented under manager.bullets.
            for (int i = 0; i < 30; i++)
            {
                GameObject b = new GameObject("Bullet");
                b.AddComponent<SphereCollider>();
                manager.bullet_ready.Add(b.AddComponent<Bullet>());
                b.transform.parent = manager.bullets;
                b.SetActive(false);
            }
            manager.hitEffe = new[] { new GameObject("Hit Effect").AddComponent<ParticleSystem>() };
            GameObject cam = new GameObject("Main Camera");
            cam.AddComponent<Camera>();
            cam.AddComponent<XBotCam>();
            cam.AddComponent<CameraFit>();
        });

        // Five tips share OprationTip with type None; MatchFailed gets its own type.
        foreach (string tip in new[] { "OprationComplet", "OprationError", "ErrorNickname", "ErrorLogin", "ErrorRegistor" })
        {
            Tip(tip, OprationTip.TipType.None);
        }
        Tip("MatchFailed", OprationTip.TipType.MatchFailed);
        Prefab<Tip_GoldCoinAward>("Tips/GoldCoinAward");
        Prefab<QuitGame>("Tips/QuitGame");
        Prefab<Tip_ServerClosed>("Tips/ServerClosed");
        Prefab<Tip_NewVersion>("Tips/NewVersion");
        Prefab<Tip_Nickname>("Tips/SetNickname");
        Prefab<Tip_SelectRobot>("Tips/Select Robot");
        Prefab<Tip_AD>("Tips/AD");
        Prefab<Tip_LoginFailed>("Tips/LoginFailed");
        Prefab<Tip_Disconnection>("Tips/Disconnection");
        Prefab<Upgrade>("Tips/Upgrade");
        // The same path MenuManager passes to Resources.Load for the gold tip.
        Prefab<NotEnoughGold>("Tips/InsufficientGold");
        Prefab<PresentCompleted>("Tips/PresentComplet");
        EngineLoop.RegisterPrefab("Options", () =>
        {
            // the prefab's three pages (settings, account, register) that Options.Show switches between
            GameObject go = new GameObject("Options");
            go.AddComponent<Options>().page = new GameObject[3];
            return go;
        });
        Prefab<Present>("Present");
        Prefab<Shop>("Shop");
        Prefab<Ranking>("Ranking");
        Prefab<RobotCard>("RobotCard");
        Prefab<RunScore>("RunScore");
        Prefab<Translator>("Scene Translator");
        EngineLoop.RegisterPrefab("Match", () =>
        {
            GameObject go = new GameObject("Match");
            go.AddComponent<TweenAlpha>();
            go.AddComponent<Match>();
            return go;
        });
        // Bot prefabs are tagged Player and get a CharacterController and an Animator; the Bot_
        // entries take the local controller, the Remote_ entries the remote one.
        Bot<CharController_Local>("Bot/Bot_88");
        Bot<CharController_Local>("Bot/Bot_99");
        Bot<CharController_Remote>("Bot/Remote_88");
        Bot<CharController_Remote>("Bot/Remote_99");
        Prefab<iabWrapper>("AppPlugin/iabWrapper");
        Prefab<Admob>("AppPlugin/AdMob");
    }

    static void Prefab<T>(string path) where T : Component
    {
        EngineLoop.RegisterPrefab(path, () =>
        {
            // Named after the last path segment: "Tips/QuitGame" gives "QuitGame", while "Shop",
            // with no slash, stays whole.
            GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            go.AddComponent(typeof(T));
            return go;
        });
    }

    static void Tip(string name, OprationTip.TipType type)
    {
        // Registered under Tips/ plus the name, while the object itself carries the bare name.
        EngineLoop.RegisterPrefab("Tips/" + name, () =>
        {
            GameObject go = new GameObject(name);
            go.AddComponent<OprationTip>().type = type;
            return go;
        });
    }

    static void Bot<T>(string path) where T : Component
    {
        EngineLoop.RegisterPrefab(path, () =>
        {
            GameObject go = new GameObject(path.Substring(path.LastIndexOf('/') + 1));
            go.tag = "Player";
            go.AddComponent<CharacterController>();
            go.AddComponent<Animator>();
            go.AddComponent(typeof(T));
            return go;
        });
    }

    // One command a line: wait, click, type, key, axis, hold, release, trigger, show, quit. False ends the host.
    public static bool Command(string line)
    {
        // Empty entries are dropped, so runs of spaces count as one; blank lines and lines
        // starting with # are skipped without an echo.
        string[] w = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (w.Length == 0 || w[0].StartsWith("#"))
        {
            return true;
        }
        Console.WriteLine("> " + line.Trim());
        switch (w[0])
        {
            case "wait":
                // Parsed with the invariant culture, so 0.5 reads the same under any locale.
                EngineLoop.Run(float.Parse(w[1], CultureInfo.InvariantCulture));
                break;
            case "click":
                // The last two words are the button type and name, and everything between them is
                // the target, so target names may contain spaces: click A B T N targets "A B". Too
                // few words throw, and Main prints the message.
                Click(string.Join(" ", w, 1, w.Length - 3), (ButtonType)Enum.Parse(typeof(ButtonType), w[w.Length - 2]), w[w.Length - 1]);
                break;
            case "type":
                // The words after the object name are rejoined with single spaces; with no such
                // words the value becomes empty.
                Find(w[1]).GetComponent<UIInput>().value = w.Length > 2 ? string.Join(" ", w, 2, w.Length - 2) : "";
                break;
            case "key":
                Input.PressKey(w[1]);
                // One frame runs so the press is seen before the next command.
                EngineLoop.Frame();
                break;
            case "axis":
                Input.SetAxis(w[1], float.Parse(w[2], CultureInfo.InvariantCulture));
                break;
            case "hold":
                // The button number is the last word.
                Input.HoldMouseButton(int.Parse(w[w.Length - 1]));
                break;
            case "release":
                Input.ReleaseMouseButton(int.Parse(w[w.Length - 1]));
                break;
            case "trigger":
                EngineLoop.Trigger(Find(w[1]), Find(w[2]));
                break;
            case "show":
                Show();
                break;
            case "quit":
                return false;
            default:
                Console.WriteLine("unknown command: " + w[0]);
                break;
        }
        return true;
    }

    // NGUI's OnClick to a button named name (a UISprite and a ButtonClick of that type) whose target is the live object target.
    static void Click(string target, ButtonType type, string name)
    {
        // Each click adds a new child button under the target and sends it OnClick, the message
        // NGUI buttons receive.
        GameObject to = Find(target);
        GameObject button = new GameObject(name);
        button.transform.parent = to.transform;
        button.AddComponent<UISprite>();
        ButtonClick click = button.AddComponent<ButtonClick>();
        click.type = type;
        click.target = to.transform;
        button.SendMessage("OnClick");
    }

    // The newest live object of that name, active ones first.
    public static GameObject Find(string name)
    {
        GameObject found = null;
        foreach (GameObject go in EngineLoop.Objects())
        {
            // Later matches replace earlier ones unless that would swap an active object for an
            // inactive one: inactive A then active B gives B; active B then inactive C keeps B;
            // active B then active D gives D.
            if (go.name == name && (found == null || go.activeInHierarchy || !found.activeInHierarchy))
            {
                found = go;
            }
        }
        if (found == null)
        {
            // A missing name throws, and Main reports it as a failed command.
            throw new ArgumentException("no live object named " + name);
        }
        return found;
    }

    static void Show()
    {
        foreach (GameObject go in EngineLoop.Objects())
        {
            string text = "";
            foreach (UILabel label in go.GetComponents<UILabel>())
            {
                text += " \"" + label.text + "\"";
            }
            foreach (UIInput input in go.GetComponents<UIInput>())
            {
                text += " [" + input.value + "]";
            }
            // && binds tighter than ||, so inactive objects are always skipped, and placeholders
            // only when they have no text.
            if (!go.activeInHierarchy || EngineLoop.IsPlaceholder(go) && text == "")
            {
                continue;
            }
            Console.WriteLine(Path(go.transform) + text);
        }
    }

    static string Path(Transform t)
    {
        // Joins names from the root down with '/', e.g. Root/Panel/Label.
        return t.parent == null ? t.name : Path(t.parent) + "/" + t.name;
    }
}
