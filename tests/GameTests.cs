/*
 * Starts the game in the host against the service, and checks the first start, a restart with a
 * saved account, the web login page, login failures, and the effects of service-side class
 * settings. Each test instance uses its own temporary prefs file, and Dispose quits the game and
 * deletes that file, so no saved account leaks between tests. SetClassAttribute edits the shared
 * service state under its lock. The settings test puts the defaults back in a finally block,
 * because the state outlives the test.
 */
using System;
using System.IO;
using GameService;
using UnityEngine;
using Xunit;

// The game started by the host: first start, restart, login failures and the service's settings.
public class GameTests : IDisposable
{
    const string IguidSys = "ff887939-fa68-0740-b6d2-fefdc67d1908";
    const string IguidApp = "f191d463-5c12-1347-8c73-78310af03bb4";
    /// <summary>
    /// A unique file per test instance, so each boot starts without a saved account unless the test
    /// saves one.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "xbot-" + Guid.NewGuid().ToString("N") + ".prefs");

    public void Dispose()
    {
        TestGame.Quit();
        File.Delete(prefs);
    }

    static void SetClassAttribute(string iguid, string name, string value)
    {
        State state = TestService.Service.State;
        // The service reads the classes from other threads, so writes take the same lock.
        lock (state.Sync)
        {
            state.Classes[iguid].Attributes[name] = value;
        }
    }

    [Fact]
    public void FirstStartMakesAnAccountAndReachesTheMenu()
    {
        TestGame.Boot(prefs);
        TestGame.Tip("SetNickname(Clone)");
        Assert.Equal("SETUP YOUR NICKNAME", TestGame.Label("guide"));
        // Neither "ab" nor "a b" is accepted: the nickname screen is still live after both
        // attempts.
        TestGame.Run("type input ab", "click SetNickname(Clone) MainButton btn_done", "wait 1");
        TestGame.Run("type input a b", "click SetNickname(Clone) MainButton btn_done", "wait 1");
        Assert.True(TestGame.Live("SetNickname(Clone)"));
        TestGame.Run("type input Robo5", "click SetNickname(Clone) MainButton btn_done");
        TestGame.Tip("Select Robot(Clone)");
        TestGame.Run("click Select Robot(Clone) MainButton btn_2");
        TestGame.Tip("GoldCoinAward(Clone)");
        // The award shows 1,000 gold, and the menu then shows 2,000 in total.
        Assert.Equal("1,000", TestGame.Label("goldcoin"));
        TestGame.Run("click GoldCoinAward(Clone) MainButton btn_done");
        TestGame.Until(() => TestGame.Label("guide") == "WELCOME TO X-BOT WAR");

        Assert.Equal("Robo5", TestGame.Label("nickname"));
        Assert.Equal("2,000", TestGame.Label("gold"));
        Assert.Equal("0", TestGame.Label("medal"));
        // The rank label is filled in later, so the test waits until it is not empty; "---" means
        // no rank yet.
        TestGame.Until(() => TestGame.Label("rank") != "");
        Assert.Equal("---", TestGame.Label("rank"));
        Assert.Equal(2, XBOT.prInfo.robot);
        Assert.NotEqual("", PlayerPrefs.GetString("xbot_userid"));
    }

    [Fact]
    public void RestartLogsTheSavedAccountStraightIn()
    {
        TestGame.FirstStart(prefs, "Again");
        string userid = PlayerPrefs.GetString("xbot_userid");
        TestGame.Quit();

        TestGame.Boot(prefs);
        // Waits for any of the three screens, so a restart that wrongly asks for setup fails the
        // next assertion instead of timing out.
        TestGame.Until(() => TestGame.Label("guide") == "WELCOME TO X-BOT WAR" || TestGame.Live("SetNickname(Clone)") || TestGame.Live("Select Robot(Clone)"));
        Assert.Equal("WELCOME TO X-BOT WAR", TestGame.Label("guide"));
        Assert.Equal("Again", TestGame.Label("nickname"));
        Assert.Equal(userid, PlayerPrefs.GetString("xbot_userid"));
    }

    [Fact]
    public void WebMarketLogsInFromItsLoginPage()
    {
        string[] account = TestService.NewAccount();
        _ = TestService.Service;
        Host.Start(prefs, RuntimePlatform.WindowsWebPlayer, MarketType.Web);
        TestGame.Run("wait 3");
        Assert.True(TestGame.Live("webLoginPage"));
        // No game object exists until the web login form is submitted.
        Assert.Null(Host.Find("AGCC").GetComponent<AGCC>().ag);
        TestGame.Run("type webUserid " + account[0], "type webPasswd " + account[1], "click MainMenu MenuButton Login");
        TestGame.Tip("SetNickname(Clone)");
        Assert.False(TestGame.Live("webLoginPage"));
        Assert.Equal(account[0], PlayerPrefs.GetString("xbot_userid"));
    }

    [Fact]
    public void LoginFailuresShowTheirTip()
    {
        string[] account = TestService.NewAccount();
        // The password is saved with one extra character, so the boot's automatic login is
        // refused.
        TestGame.SavePrefs(prefs, account[0], account[1] + "x");
        TestGame.Boot(prefs);
        TestGame.Tip("LoginFailed(Clone)");
        Assert.Equal("USERID OR PASSWORD ERROR", TestGame.Label("discription"));
        Assert.Equal("LOGIN FAILED", TestGame.Label("guide"));
        TestGame.Quit();

        // Port 1 on the loopback address accepts no connection: the failure is logged once at boot
        // and again after the retry button.
        string output = TestGame.RunHost("http://127.0.0.1:1", prefs, "wait 6", "show", "click LoginFailed(Clone) MainButton btn_done", "wait 6", "show");
        Assert.Contains("\"SERVER CONNECTION FAILED\"", output);
        int first = output.IndexOf("Login Failed: 2");
        Assert.True(first >= 0 && output.IndexOf("Login Failed: 2", first + 1) > first, output);
    }

    [Fact]
    public void ServiceSettingsShowClosedServerNewVersionAndAd()
    {
        try
        {
            // PassGate "0" stops the game at the closed-server tip before any login.
            SetClassAttribute(IguidSys, "PassGate", "0");
            TestGame.Boot(prefs);
            TestGame.Tip("ServerClosed(Clone)");
            Assert.Equal("LOGIN FAILED", TestGame.Label("guide"));
            TestGame.Quit();

            SetClassAttribute(IguidSys, "PassGate", "1");
            // A "/1" suffix makes the new version required, with no close button; "/0" makes it
            // optional and closable.
            SetClassAttribute(IguidApp, "Ver", "9.0.0/1");
            TestGame.Boot(prefs);
            TestGame.Tip("NewVersion(Clone)");
            Assert.True(TestGame.Live("required"));
            Assert.False(TestGame.Live("btn_close"));
            TestGame.Quit();

            SetClassAttribute(IguidApp, "Ver", "9.0.0/0");
            SetClassAttribute(IguidApp, "Ad_PIC1", TestService.Service.ApiUrl + "/ad.png");
            SetClassAttribute(IguidApp, "Ad_URL1", "http://127.0.0.1/ad");
            TestGame.Boot(prefs);
            TestGame.Tip("NewVersion(Clone)");
            Assert.False(TestGame.Live("required"));
            TestGame.Run("click NewVersion(Clone) MainButton btn_close");
            TestGame.Tip("SetNickname(Clone)");
            TestGame.Run("type input Adman", "click SetNickname(Clone) MainButton btn_done");
            TestGame.Tip("Select Robot(Clone)");
            TestGame.Run("click Select Robot(Clone) MainButton btn_1");
            TestGame.Tip("GoldCoinAward(Clone)");
            TestGame.Run("click GoldCoinAward(Clone) MainButton btn_done");
            TestGame.Tip("AD(Clone)");
            // The ad picture is fetched from the service, and the test checks a width of 64.
            Assert.Equal(64, Host.Find("uiPic").GetComponent<UITexture>().mainTexture.width);
            TestGame.Run("click AD(Clone) MainButton btn_done");
            TestGame.Until(() => TestGame.Label("guide") == "WELCOME TO X-BOT WAR");
        }
        finally
        {
            // Restores the values the other tests expect, even after a failed assertion.
            SetClassAttribute(IguidSys, "PassGate", "1");
            SetClassAttribute(IguidApp, "Ver", "1.0.0/0");
            SetClassAttribute(IguidApp, "Ad_PIC1", "0");
            SetClassAttribute(IguidApp, "Ad_URL1", "0");
        }
    }
}
