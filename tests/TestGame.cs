using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// Boots the game as the host does (example/), in this process against the test service, or as a host process.
static class TestGame
{
    internal static void Boot(string prefs, RuntimePlatform platform = RuntimePlatform.WindowsPlayer)
    {
        // The service comes first, so NORVEFEN_API is set before the host starts.
        _ = TestService.Service;
        Host.Start(prefs, platform, MarketType.iOS);
    }

    // Host commands, one a line, as a person types them.
    internal static void Run(params string[] commands)
    {
        foreach (string command in commands)
        {
            Host.Command(command);
        }
    }

    internal static void Until(Func<bool> done, float seconds = 30f)
    {
        // RunUntil pumps the engine loop on this thread for up to 30 s.
        Assert.True(EngineLoop.RunUntil(done, seconds), "the game never got there");
    }

    // Waits for a tip to show, then for its Start, as a person would before pressing its button.
    internal static void Tip(string name)
    {
        Until(() => Live(name));
        // Half a second for the tip's Start to run before anything presses its buttons.
        Run("wait 0.5");
    }

    internal static bool Live(string name)
    {
        return EngineLoop.Objects().Any(go => go.name == name && go.activeInHierarchy);
    }

    internal static string Label(string name)
    {
        return Host.Find(name).GetComponents<UILabel>()[0].text;
    }

    // Ends the game as the player does (OnApplicationQuit disposes the session).
    internal static void Quit()
    {
        Application.Quit();
        // Cleared so the next Boot sets up the thread model from scratch.
        _ThreadModel_.instance.UsePSTA = false;
        _ThreadModel_.instance.IsComfirmed = false;
    }

    internal static void SavePrefs(string prefs, string userid, string passwd)
    {
        // The engine state is reset before PrefsPath is set, so both keys go to that file.
        EngineLoop.Reset();
        EngineLoop.PrefsPath = prefs;
        PlayerPrefs.SetString("xbot_userid", userid);
        PlayerPrefs.SetString("xbot_userpw", passwd);
    }

    // A first start on a new account, straight through the nickname, robot and gift tips to the main menu.
    internal static void FirstStart(string prefs, string nickname)
    {
        Boot(prefs);
        Tip("SetNickname(Clone)");
        Run("type input " + nickname, "click SetNickname(Clone) MainButton btn_done");
        Tip("Select Robot(Clone)");
        Run("click Select Robot(Clone) MainButton btn_1");
        Tip("GoldCoinAward(Clone)");
        Run("click GoldCoinAward(Clone) MainButton btn_done");
        // The welcome guide text marks arrival at the main menu.
        Until(() => Label("guide") == "WELCOME TO X-BOT WAR");
    }

    // A host process against api with these commands on its standard input; its output.
    internal static string RunHost(string api, string prefs, params string[] commands)
    {
        ProcessStartInfo start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            UseShellExecute = false,
        };
        foreach (string arg in new[] { typeof(Host).Assembly.Location, "--api", api, "--prefs", prefs })
        {
            start.ArgumentList.Add(arg);
        }
        using (Process host = Process.Start(start))
        {
            // All commands are written and then input is closed, so the host sees its end after
            // the last one. ReadToEnd returns when the host closes its output, and the exit gets
            // two minutes.
            host.StandardInput.Write(string.Join("\n", commands) + "\n");
            host.StandardInput.Close();
            string output = host.StandardOutput.ReadToEnd();
            Assert.True(host.WaitForExit(120000));
            return output;
        }
    }
}
