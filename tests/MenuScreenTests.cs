/*
 * Runs the main-menu screens in the host by clicks, typing and key presses, and checks labels,
 * tips, the captured log, the prefs file and the service's state. Console output is redirected
 * into a synchronized StringWriter so Logged can search what the host printed, and Dispose
 * restores the console and echoes the log. Most tests begin with FirstStart and a nickname, then
 * use Open, Click and Close to wait out button and window timing. Tests that seed or change shared
 * service data clean up in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;
using GameService;
using UnityEngine;
using Xunit;

// The main menu's screens in the host: each job driven by host commands as a person does on a phone, checked by what the
// person sees (labels, tips, the log), the prefs file and the service's state.
public class MenuScreenTests : IDisposable
{
    readonly string prefs = Path.Combine(Path.GetTempPath(), "xbot-" + Guid.NewGuid().ToString("N") + ".prefs");
    readonly TextWriter console = Console.Out;
    readonly StringWriter log = new StringWriter();

    public MenuScreenTests()
    {
        // Host and service threads write to the console too, so the writer is wrapped to serialize
        // writes.
        Console.SetOut(TextWriter.Synchronized(log));
    }

    public void Dispose()
    {
        TestGame.Quit();
        Console.SetOut(console);
        console.Write(log.ToString());
        File.Delete(prefs);
    }

    static State State { get { return TestService.Service.State; } }
    /// <summary>
    /// Looked up on every access, because a test may quit and reboot the host.
    /// </summary>
    static Sys_MainBar Bar { get { return Host.Find("AGCC").GetComponent<Sys_MainBar>(); } }

    static bool Online()
    {
        // Online means the game reports online mode and the bar is not locked by an open screen.
        return Host.Find("AGCC").GetComponent<AGCC>().OnlineMode() && !Bar.lockOpration;
    }

    bool Logged(string text)
    {
        return log.ToString().Contains(text);
    }

    // A button of a screen or tip, then the time its press (0.2 s) or its window's tween (1 s) takes.
    static void Click(string target, string button, float seconds = 1.5f)
    {
        // The invariant culture keeps "0.5" from becoming "0,5" under other locales.
        TestGame.Run("click " + target + " MainButton " + button, "wait " + seconds.ToString(CultureInfo.InvariantCulture));
    }

    // A bar button (Option, Diamond, Gold, Ranking, Medal) until its screen shows.
    static void Open(string button, string screen)
    {
        TestGame.Run("click AGCC MainButton " + button);
        TestGame.Tip(screen);
    }

    // A tip's button until the tip is gone.
    static void Close(string tip, string button = "btn_done")
    {
        TestGame.Run("click " + tip + " MainButton " + button);
        TestGame.Until(() => !TestGame.Live(tip));
        // A short pause after the tip is gone, before the next command.
        TestGame.Run("wait 0.1");
    }

    string Pref(string key)
    {
        // The prefs file maps each key to a string array; element 1 holds the value.
        return JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(prefs))[key][1];
    }

    static Account Player()
    {
        // The service account matching the userid the game saved.
        return State.FindAccount(PlayerPrefs.GetString("xbot_userid"));
    }

    // An attribute of the player's item (gold, upgrade, ...) as the service keeps it.
    static string Item(string name)
    {
        int poid = Player().Poid;
        // Read from the service's state, not from the game.
        return State.GetItemAttribute(poid, State.FindItem(poid, TestService.Service.DP.ItemIguid), name);
    }

    [Fact]
    public void OptionsSwitchSoundNicknameAndAccounts()
    {
        TestGame.FirstStart(prefs, "Opty");
        AudioSource music = Host.Find("AGCC").GetComponent<AudioSource>();
        Open("Option", "Options(Clone)");
        Click("Options(Clone)", "btn_bgm", 0.5f);
        Click("Options(Clone)", "btn_se", 0.5f);
        // One click each turns the music and sound effects off in the labels, the prefs and the
        // audio; a second click turns them back on.
        Assert.Equal(new[] { "OFF", "OFF", "0", "0" }, new[] { TestGame.Label("lb_bgm"), TestGame.Label("lb_se"), Pref("xbot_bgm"), Pref("xbot_se") });
        Assert.False(music.isPlaying);
        Assert.False(XBOT.setting.useSE);
        Click("Options(Clone)", "btn_bgm", 0.5f);
        Click("Options(Clone)", "btn_se", 0.5f);
        Assert.Equal(new[] { "ON", "ON", "1", "1" }, new[] { TestGame.Label("lb_bgm"), TestGame.Label("lb_se"), Pref("xbot_bgm"), Pref("xbot_se") });
        Assert.True(music.isPlaying);
        Assert.True(XBOT.setting.useSE);

        // "a b" is refused with the nickname error tip; "Nick2" is then saved both on the bar and
        // in the service.
        TestGame.Run("type nickname a b");
        Click("Options(Clone)", "btn_nickname", 0.5f);
        TestGame.Tip("ErrorNickname(Clone)");
        Close("ErrorNickname(Clone)");
        TestGame.Run("type nickname Nick2");
        Click("Options(Clone)", "btn_nickname", 0.5f);
        TestGame.Tip("OprationComplet(Clone)");
        Assert.Equal("Nick2", Bar.nickname.text);
        Assert.Equal("Nick2", Player().Nickname);
        Close("OprationComplet(Clone)");

        Click("Options(Clone)", "btn_help", 0.5f);
        TestGame.Run("click Options(Clone) ByName agreement");
        Click("Options(Clone)", "btn_account");
        Assert.Equal("ACCOUNT", TestGame.Label("title"));
        Assert.Equal("UPGRADE ACCOUNT", TestGame.Label("newAcc"));
        Click("Options(Clone)", "btn_forgetpw", 0.5f);
        // The help and account links are opened through OpenURL, which the host logs.
        Assert.True(Logged("OpenURL: https://www.facebook.com/") && Logged("OpenURL: http://www.arcalet.com/mobile/join.asp")
            && Logged("OpenURL: http://www.arcalet.com/mobile/gameset/gameedit.asp"));
        Click("Options(Clone)", "btn_login", 0.5f);
        TestGame.Tip("ErrorLogin(Clone)");
        Close("ErrorLogin(Clone)");

        // the guest account upgraded: mismatched passwords, a name the service refuses, then a good one
        int poid = Player().Poid;
        string name = "op" + Guid.NewGuid().ToString("N").Substring(0, 8);
        Click("Options(Clone)", "btn_newacc");
        Assert.Equal("UPGRADE ACCOUNT", TestGame.Label("title"));
        TestGame.Run("type acc " + name, "type pw secret1", "type pw2 secret2", "type mail op@example.com");
        Click("Options(Clone)", "btn_register", 0.5f);
        TestGame.Tip("ErrorRegistor(Clone)");
        // The passwords are checked before the username: the first error is the mismatch, even
        // though the name is valid.
        Assert.Equal("The password and confirm p.w are not matched, please check again.", TestGame.Label("lb_text"));
        Close("ErrorRegistor(Clone)");
        TestGame.Run("type acc o", "type pw2 secret1");
        Click("Options(Clone)", "btn_register", 0.5f);
        TestGame.Tip("ErrorRegistor(Clone)");
        Assert.StartsWith("The username could only contain letters, numbers, dashes and dots", TestGame.Label("lb_text"));
        Close("ErrorRegistor(Clone)");
        TestGame.Run("type acc " + name);
        Click("Options(Clone)", "btn_register", 0.5f);
        // Waits for the login log line with the new name but the old poid: the guest account is
        // upgraded in place.
        TestGame.Until(() => !TestGame.Live("Options(Clone)") && Logged("login " + name + " poid " + poid));
        TestGame.Until(Online);
        Assert.Equal(name, Pref("xbot_userid"));
        // Grade 1 marks the upgraded account.
        Assert.Equal(1, Player().Grade);
        Assert.Equal(poid, Player().Poid);

        // logging in with another account: a wrong password first, then the other account's own
        string[] other = TestService.NewAccount();
        Open("Option", "Options(Clone)");
        Click("Options(Clone)", "btn_account");
        // The account field is filled with the upgraded name when the screen opens.
        Assert.Equal(name, Host.Find("account").GetComponent<UIInput>().value);
        TestGame.Run("type account " + other[0], "type password wrong1");
        Click("Options(Clone)", "btn_login", 0.5f);
        TestGame.Tip("ErrorLogin(Clone)");
        Close("ErrorLogin(Clone)");
        TestGame.Run("type password " + other[1]);
        Click("Options(Clone)", "btn_login", 0.5f);
        // The other account has no nickname yet, so the game asks for one, and the prefs now hold
        // its userid.
        TestGame.Tip("SetNickname(Clone)");
        Assert.Equal(other[0], Pref("xbot_userid"));
    }

    [Fact]
    public void ShopAsksTheUnpaidBillingAndAPendingPurchaseFailsOnAndroid()
    {
        TestGame.FirstStart(prefs, "Shoppy");
        string gold = Item("gold");
        Open("Gold", "Shop(Clone)");
        TestGame.Run("click Shop(Clone) ByName Item02", "wait 1");
        // On the default platform the purchase is cancelled, and the gold stays the same in both
        // the service and the bar.
        Assert.True(Logged("purchase cancelled"));
        Assert.Equal(gold, Item("gold"));
        Assert.Equal("2,000", Bar.gold.text);
        TestGame.Run("click Shop(Clone) ByName btn_close");
        TestGame.Until(() => !TestGame.Live("Shop(Clone)") && !Bar.lockOpration);
        TestGame.Quit();

        // A pending billing saved in PlayerPrefs is sent again when the game boots on Android.
        PlayerPrefs.SetInt("iab_id", 2);
        PlayerPrefs.SetString("iab_receipt", "{\"orderId\":\"1\"}");
        PlayerPrefs.SetString("iab_signature", "signature");
        PlayerPrefs.SetString("iab_msg", "gold_250");
        TestGame.Boot(prefs, RuntimePlatform.Android);
        TestGame.Tip("OprationError(Clone)");
        // The service refuses it: the log shows NoRetry and the purchase is consumed, the error
        // tip shows, and the gold is unchanged.
        Assert.True(Logged("CB_InAppBilling NoRetry") && Logged("iabConsume gold_250"));
        Assert.Equal("2", Pref("iab_id"));
        Assert.Equal(gold, Item("gold"));
    }

    [Fact]
    public void PresentTakesDiamondsAndClosingUnlocksTheBar()
    {
        TestGame.FirstStart(prefs, "Gifty");
        Open("Diamond", "Present(Clone)");
        TestGame.Run("click Present(Clone) ByName gift");
        TestGame.Tip("PresentComplet(Clone)");
        // The first 30 characters are the 20 of "OPRATION COMPLETED\r\n" and a 10-character date
        // seven days ahead.
        Assert.Equal("OPRATION COMPLETED\r\n" + DateTime.Now.AddDays(7).ToString("yyyy-MM-dd"), TestGame.Label("content").Substring(0, 30));
        Assert.Equal("149,500", Bar.diamond.text);
        Close("PresentComplet(Clone)");
        Click("Present(Clone)", "btn_close", 0.5f);
        TestGame.Until(() => !TestGame.Live("Present(Clone)"));
        // Opening again works only because closing the screen unlocked the bar.
        Open("Diamond", "Present(Clone)");
    }

    [Fact]
    public void RankingListsTheMedalBoardAndKeepsItForAnHour()
    {
        string lguid = TestService.Service.DP.MedalLguid;
        string prefix = "rk" + Guid.NewGuid().ToString("N").Substring(0, 6);
        List<int> seeded = new List<int>();
        // Seeds 100 accounts scoring 10000 down to 9901, so Ranker0 is first and Ranker99 is last
        // with 9901.
        for (int i = 0; i < 100; i++)
        {
            Account a = State.NewAccount(prefix + i, "secret", "", 1);
            a.Nickname = "Ranker" + i;
            State.CommitScore(lguid, a.Poid, 0, 10000 - i, "");
            seeded.Add(a.Poid);
        }
        try
        {
            TestGame.FirstStart(prefs, "Ranky");
            Open("Ranking", "Ranking(Clone)");
            Ranking board = Host.Find("Ranking(Clone)").GetComponent<Ranking>();
            TestGame.Until(() => board.child[0].t_name.text != "");
            Assert.Equal(new[] { "Ranker0", "10000", "Ranker99", "9901" },
                new[] { board.child[0].t_name.text, board.child[0].t_medal.text, board.child[99].t_name.text, board.child[99].t_medal.text });
            // The time to the next update reads like "1Day 2Hr 3Min".
            Assert.Matches(@"^\d+Day \d+Hr \d+Min$", board.nextUpdateTime.text);
            TestGame.Run("click Ranking(Clone) ByName btn_close");
            TestGame.Until(() => !TestGame.Live("Ranking(Clone)") && !Bar.lockOpration);

            // Ranker50 takes the lead: within the hour the board kept in the prefs shows, after it the service's with the move
            State.CommitScore(lguid, seeded[50], 0, 20000, "");
            Open("Medal", "Ranking(Clone)");
            board = Host.Find("Ranking(Clone)").GetComponent<Ranking>();
            // Within the hour the cached board is shown, so Ranker0 still leads; SetLocalInfo is
            // logged when the cache is used.
            Assert.Equal("Ranker0", board.child[0].t_name.text);
            Assert.True(Logged("SetLocalInfo"));
            TestGame.Run("click Ranking(Clone) ByName btn_close");
            TestGame.Until(() => !TestGame.Live("Ranking(Clone)") && !Bar.lockOpration);
            // Moving the saved rank time two hours back makes the cache stale, so the board is
            // fetched again.
            PlayerPrefs.SetString("xbot_ranktime", DateTime.Now.AddHours(-2).ToString("yyyy-MM-dd HH:mm:ss"));
            Open("Ranking", "Ranking(Clone)");
            board = Host.Find("Ranking(Clone)").GetComponent<Ranking>();
            TestGame.Until(() => board.child[0].t_name.text != "");
            // Ranker50 moves from 51st to 1st, a change of 50; Ranker0 drops one place and shows
            // the down arrow.
            Assert.Equal(new[] { "Ranker50", "20000", "50", "Ranker0", "1", "down" },
                new[] { board.child[0].t_name.text, board.child[0].t_medal.text, board.child[0].t_change.text,
                    board.child[1].t_name.text, board.child[1].t_change.text, board.child[1].Arrow.spriteName });
        }
        finally
        {
            lock (State.Sync)
            {
                // The board is shared service state, so the seeded entries are removed under its
                // lock even if an assertion failed.
                State.Boards[lguid].RemoveAll(e => seeded.Contains(e.Poid));
            }
        }
    }

    [Fact]
    public void RobotCardShowsTheRobotAndUpgradesWithEnoughGold()
    {
        TestGame.FirstStart(prefs, "Upgr");
        TestGame.Run("click MainMenu MenuButton Robot");
        TestGame.Tip("RobotCard(Clone)");
        // The robot's attack 80 and speed 150; after the upgrade the attack shows 96.
        Assert.Equal(new[] { "80", "150" }, new[] { TestGame.Label("lb_atk"), TestGame.Label("lb_speed") });
        Click("RobotCard(Clone)", "upgrade", 0.5f);
        TestGame.Tip("Upgrade(Clone)");
        Assert.Equal("50,000", TestGame.Label("price"));
        Click("Upgrade(Clone)", "btn_normal", 0.5f);
        TestGame.Tip("InsufficientGold(Clone)");
        Close("InsufficientGold(Clone)", "btn_close");
        TestGame.Quit();

        int poid = Player().Poid;
        // The gold is changed while the game is stopped, so the next boot reads 60,000.
        State.SetItemAttribute(poid, State.FindItem(poid, TestService.Service.DP.ItemIguid), "gold", "60000");
        TestGame.Boot(prefs);
        TestGame.Until(Online);
        Assert.Equal("60,000", Bar.gold.text);
        TestGame.Run("click MainMenu MenuButton Robot");
        TestGame.Tip("RobotCard(Clone)");
        Click("RobotCard(Clone)", "upgrade", 0.5f);
        TestGame.Tip("Upgrade(Clone)");
        Click("Upgrade(Clone)", "btn_normal", 0.5f);
        // The upgrade costs 50,000, leaving 10,000 on the bar and in the service.
        TestGame.Until(() => Bar.gold.text == "10,000");
        Assert.Equal("96", TestGame.Label("lb_atk"));
        Assert.Equal(new[] { "10000", "1" }, new[] { Item("gold"), Item("upgrade") });
    }

    [Fact]
    public void EscapeShowsTheQuitTip()
    {
        TestGame.FirstStart(prefs, "Quitter");
        TestGame.Run("key escape");
        TestGame.Tip("QuitGame(Clone)");
        Click("QuitGame(Clone)", "btn_cancel", 0.5f);
        TestGame.Until(() => !TestGame.Live("QuitGame(Clone)"));
        // Cancel closes the tip without requesting quit; only the done button sets QuitRequested.
        Assert.False(EngineLoop.QuitRequested);
        TestGame.Run("key escape");
        TestGame.Tip("QuitGame(Clone)");
        Click("QuitGame(Clone)", "btn_done", 0.5f);
        TestGame.Until(() => EngineLoop.QuitRequested);
        Assert.True(Logged("[host] quit"));
    }

    [Fact]
    public void OperatorCommandsDisconnectAndRelogin()
    {
        TestGame.FirstStart(prefs, "Opera");
        int poid = Player().Poid;
        // Reads the poid's current session number under the state lock; 0 means no session.
        Func<int> session = () => { lock (State.Sync) { Session s; return State.Sessions.TryGetValue(poid, out s) ? s.Ssn : 0; } };

        // dpquit ends the session at once and the disconnection tip appears; its button logs in
        // again with a new session.
        Assert.True(TestService.Service.Command("dpquit"));
        TestGame.Tip("Disconnection(Clone)");
        Assert.Equal(0, session());
        Click("Disconnection(Clone)", "btn_done", 0.5f);
        TestGame.Until(() => Online() && session() != 0);

        // dp_relogin waits for the next return to the menu: here a match nobody joins
        int first = session();
        // relogin takes effect only on the next return to the menu, so the session is unchanged
        // one second later.
        Assert.True(TestService.Service.Command("relogin"));
        TestGame.Run("wait 1");
        Assert.Equal(first, session());
        try
        {
            // With MatchWait 1, the battle's match fails soon, the game returns to the menu, and
            // the relogin makes a new session; the settings are reloaded afterwards.
            TestService.Service.DP.MatchWait = 1;
            TestGame.Run("click MainMenu MenuButton Battle");
            TestGame.Until(() => session() != first && session() != 0 && Online());
        }
        finally
        {
            TestService.Service.DP.LoadSettings();
        }

        // a message its handler cannot read: the exception goes to the DP
        State.SendPrivate(TestService.Service.DP.Poid, poid, DP.Encrypt("dp_upgrade:x/1"));
        TestGame.Until(() => Logged("DP ### from " + poid + ": PrivaMsgIn{dp_upgrade:x/1}#"));
    }
}
