/*
 * Runs two copies of the game against one shared test service. This process's game runs through
 * TestGame and EngineLoop. The second copy is a child dotnet process running the Host assembly
 * with its own prefs file, fed commands on standard input, and its output lines are gathered into
 * a list. Show gets a complete picture of that host's screen by sending "show" and then "wait 0",
 * and reading up to the echo of the second command. Meet and Fight bring both players into the
 * battle in a fixed order, so Alpha always holds slot 0 and Bravo slot 1. The tests then check
 * labels, timers and the gold and medal attributes that the service itself holds.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using GameService;
using UnityEngine;
using Xunit;

// A battle between two players, from the battle button to the score: Alpha is the game in this process (robot 88),
// Bravo a host process (robot 99) driven through its standard input and read through its log. Short DP settings.
public class BattleTests : IDisposable
{
    /// <summary>
    /// DP belongs to the shared service, so settings changed here outlast the test unless Dispose
    /// reloads them with LoadSettings.
    /// </summary>
    static DP DP { get { return TestService.Service.DP; } }
    /// <summary>
    /// A new GUID per test object means each prefs file starts out absent, so each FirstStart
    /// really is a first start; prefs2 belongs to the host process.
    /// </summary>
    readonly string prefs = Path.Combine(Path.GetTempPath(), "xbot-" + Guid.NewGuid().ToString("N") + ".prefs");
    readonly string prefs2 = Path.Combine(Path.GetTempPath(), "xbot-" + Guid.NewGuid().ToString("N") + ".prefs");
    OtherHost other;

    public BattleTests()
    {
        // These values are read from the shared service. Tests that need other values (MatchWait
        // 2, BattleLength 2) change them after this constructor has run.
        DP.MatchSize = 2;
        DP.MatchWait = 10;
        DP.ReadyCountdown = 4;
        DP.BattleLength = 60;
    }

    public void Dispose()
    {
        TestGame.Quit();
        // other stays null in tests that never start a host, such as the gold test.
        if (other != null)
        {
            other.Dispose();
        }
        DP.LoadSettings();
        // File.Delete does not throw for a file that was never written, so tests without a second
        // player still clean up.
        File.Delete(prefs);
        File.Delete(prefs2);
    }

    // The other player: the host as a process, its commands written as they go, its log read as it comes.
    sealed class OtherHost : IDisposable
    {
        readonly Process process;
        readonly List<string> log = new List<string>();
        internal string Userid;

        // A first start as TestGame.FirstStart (robot 99), its tips answered from a thread while this process's game runs.
        internal OtherHost(string prefs, string nickname)
        {
            // The child gets the same service URL, so both players meet in one service, but its
            // own prefs path, so it gets its own account.
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            foreach (string arg in new[] { typeof(Host).Assembly.Location, "--api", TestService.Service.ApiUrl, "--prefs", prefs })
            {
                start.ArgumentList.Add(arg);
            }
            process = Process.Start(start);
            // Each line is added under the log lock, and PulseAll wakes a Show that is blocked in
            // Monitor.Wait on the same object. Null Data marks the end of the stream and is
            // dropped.
            process.OutputDataReceived += (s, e) => { if (e.Data != null) { lock (log) { log.Add(e.Data); Monitor.PulseAll(log); } } };
            process.BeginOutputReadLine();
            new Thread(() =>
            {
                // The three tips are answered in order: nickname, robot button btn_2, then the
                // gold award. For each one, the host's show is polled up to 100 times 300 ms
                // apart; the thread stops quietly if that runs out or the process exits. The "\n"
                // after the name means only a whole line with that name matches.
                foreach (string[] tip in new[] { new[] { "SetNickname(Clone)", "type input " + nickname, "click SetNickname(Clone) MainButton btn_done" },
                    new[] { "Select Robot(Clone)", "click Select Robot(Clone) MainButton btn_2" }, new[] { "GoldCoinAward(Clone)", "click GoldCoinAward(Clone) MainButton btn_done" } })
                {
                    for (int i = 0; !Show().Contains(tip[0] + "\n"); i++)
                    {
                        if (i == 100 || process.HasExited)
                        {
                            return;
                        }
                        Thread.Sleep(300);
                    }
                    // A "wait 0.5" goes ahead of the tip's commands, so the host pauses before
                    // typing or clicking.
                    Run(new[] { "wait 0.5" }.Concat(tip.Skip(1)).ToArray());
                }
            }) { IsBackground = true }.Start();
        }

        internal void Run(params string[] commands)
        {
            // The tip thread and the test thread both write commands, so the lock keeps one batch
            // from being interleaved with another.
            lock (process)
            {
                foreach (string command in commands)
                {
                    process.StandardInput.WriteLine(command);
                }
                process.StandardInput.Flush();
            }
        }

        internal string Log(int from = 0)
        {
            lock (log)
            {
                // from skips earlier lines, so Until(text, n) is not satisfied by output logged
                // before line n.
                return string.Join("\n", log.Skip(from));
            }
        }

        // Runs this process's game until the host has logged text (after line from).
        internal void Until(string text, int from = 0)
        {
            // On a timeout, the whole host log goes into the failure message.
            Assert.True(EngineLoop.RunUntil(() => Log(from).Contains(text), 40f), "host never logged " + text + ":\n" + Log());
        }

        // The host's show (this process's game waits the few frames it takes).
        internal string Show()
        {
            lock (log)
            {
                // The log length is taken before sending. Everything the host writes after that,
                // up to its echo "> wait 0", is the output of "show". Monitor.Wait releases the
                // lock so the output handler can add lines. Each wait gives up after 10 seconds
                // without a pulse, and then whatever has arrived is returned.
                int from = log.Count;
                Run("show", "wait 0");
                while (!log.Skip(from).Any(l => l == "> wait 0") && Monitor.Wait(log, 10000))
                {
                }
                return string.Join("\n", log.Skip(from));
            }
        }

        // Polls the host's show (while this game runs) until it holds every text; what it showed last.
        internal string Shows(params string[] texts)
        {
            string shown = Show();
            // Every retry runs this game for "wait 0.3" so both sides move on. The test fails
            // after 60 retries. All texts must appear in the same show.
            for (int i = 0; !texts.All(shown.Contains); i++, shown = Show())
            {
                Assert.True(i < 60, "host shows no " + string.Join(", ", texts) + ":\n" + shown);
                TestGame.Run("wait 0.3");
            }
            return shown;
        }

        internal void AtMenu()
        {
            Until("LoginFinished");
            string log = Log();
            // The userid is the text after "Get New Account: " up to the end of that line,
            // trimmed. "Get New Account: u7\n" gives "u7".
            int at = log.IndexOf("Get New Account: ") + "Get New Account: ".Length;
            Userid = log.Substring(at, log.IndexOf('\n', at) - at).Trim();
        }

        public void Dispose()
        {
            // The host is asked to quit first and is killed if it has not exited within 10
            // seconds. The Process is disposed in every case.
            if (!process.HasExited)
            {
                Run("quit");
                if (!process.WaitForExit(10000))
                {
                    process.Kill();
                }
            }
            process.Dispose();
        }
    }

    void Wait(Func<bool> done, string what)
    {
        // The host log is added only when a host was started.
        Assert.True(EngineLoop.RunUntil(done, 40f), what + (other == null ? "" : "\n--- host log ---\n" + other.Log()));
    }

    static AGCC Agcc { get { return Host.Find("AGCC").GetComponent<AGCC>(); } }
    static GameManager Game { get { return Host.Find("GameManager").GetComponent<GameManager>(); } }

    /// <summary>
    /// True once the match screen exists and the nickname label at that slot shows the name. A slot
    /// is given by the order in which the players ask.
    /// </summary>
    static bool Lists(int slot, string nickname)
    {
        Match screen = Agcc.effe.match;
        return screen != null && screen.nickname[slot].text == nickname;
    }

    // An attribute of a player's item, as the service holds it.
    static string Held(string userid, string name)
    {
        State state = TestService.Service.State;
        int poid = state.FindAccount(userid).Poid;
        return state.GetItemAttribute(poid, state.FindItem(poid, DP.ItemIguid), name);
    }

    // Both players on new accounts at the main menu; Alpha asks for a match first (slot 0), then Bravo (slot 1).
    void Meet()
    {
        // The host starts first and boots while Alpha's first start runs. Alpha must be listed in
        // slot 0 before Bravo clicks Battle, which fixes the slots.
        other = new OtherHost(prefs2, "Bravo");
        TestGame.FirstStart(prefs, "Alpha");
        other.AtMenu();
        TestGame.Run("click MainMenu MenuButton Battle");
        Wait(() => Lists(0, "Alpha"), "no match screen");
        other.Run("click MainMenu MenuButton Battle");
        // A live GameManager means the battle scene has loaded in this process.
        Wait(() => TestGame.Live("GameManager"), "no battle scene");
    }

    void Fight()
    {
        Meet();
        // Fight returns only when Alpha can move and the host has logged dp_play, so both sides
        // are in play.
        Wait(() => Game.canControll, "no fight");
        other.Until("dp_play");
    }

    [Fact]
    public void BattleButtonWantsGoldElseOpensTheMatch()
    {
        // A new account can afford a battle, so Battle opens the match screen straight away and
        // hides the main buttons.
        TestGame.FirstStart(prefs, "Poor");
        TestGame.Run("click MainMenu MenuButton Battle");
        Wait(() => TestGame.Live("Scene Translator(Clone)") && Lists(0, "Poor"), "no match screen");
        Assert.False(Agcc.menu.mainButtons.activeSelf);
        Assert.NotEqual("", Agcc.effe.match.timer.text);
        string userid = Agcc.ag.gameUserid;
        TestGame.Quit();

        State state = TestService.Service.State;
        int poid = state.FindAccount(userid).Poid;
        // Gold is set to 50 in the service between two runs. Booting again with the same prefs
        // returns to the same account, and the gold label shows the new 50.
        state.SetItemAttribute(poid, state.FindItem(poid, DP.ItemIguid), "gold", "50");
        TestGame.Boot(prefs);
        TestGame.Until(() => TestGame.Label("guide") == "WELCOME TO X-BOT WAR");
        Assert.Equal("50", TestGame.Label("gold"));
        TestGame.Run("click MainMenu MenuButton Battle");
        // With too little gold, Battle brings up the InsufficientGold tip and no Match. Its done
        // button leads on to the Shop tip and closes itself.
        TestGame.Tip("InsufficientGold(Clone)");
        Assert.False(TestGame.Live("Match(Clone)"));
        TestGame.Run("click InsufficientGold(Clone) MainButton btn_done");
        TestGame.Tip("Shop(Clone)");
        TestGame.Until(() => !TestGame.Live("InsufficientGold(Clone)"));
    }

    [Fact]
    public void MatchScreenListsBothPlayersAndAloneFails()
    {
        other = new OtherHost(prefs2, "Bravo");
        // MatchWait 2 lets Alpha, alone, time out quickly, so the timer starts at 1 or 2. The
        // failure returns the game to MainMenu with the operation lock released.
        DP.MatchWait = 2;
        TestGame.FirstStart(prefs, "Alpha");
        TestGame.Run("click MainMenu MenuButton Battle");
        Wait(() => Lists(0, "Alpha"), "no match screen");
        Assert.InRange(int.Parse(Agcc.effe.match.timer.text), 1, 2);
        TestGame.Tip("MatchFailed(Clone)");
        Wait(() => !Agcc.bar.lockOpration && !TestGame.Live("Match(Clone)") && !TestGame.Live("Scene Translator(Clone)"), "no menu");
        Assert.Equal("MainMenu", Application.loadedLevelName);
        TestGame.Run("click MatchFailed(Clone) MainButton btn_done");
        Wait(() => !TestGame.Live("MatchFailed(Clone)"), "the tip stays");

        // The longer wait is restored before the second round, so the match can fill with Bravo.
        DP.MatchWait = 10;
        other.AtMenu();
        TestGame.Run("click MainMenu MenuButton Battle");
        Wait(() => Lists(0, "Alpha"), "no match screen");
        other.Run("click MainMenu MenuButton Battle");
        Wait(() => Lists(1, "Bravo"), "Bravo not listed");
        Match screen = Agcc.effe.match;
        // The string joins medal 0, medal 1, robot sprite 0 and robot sprite 1. Both accounts are
        // new, so they have no medals, and the sprites are the robots chosen at the first starts.
        Assert.Equal("0/0/88/99", screen.medal[0].text + "/" + screen.medal[1].text + "/" + screen.robot[0].spriteName + "/" + screen.robot[1].spriteName);
        Assert.InRange(int.Parse(screen.timer.text), 1, 10);
        string shown = other.Shows("Match(Clone)/nickname \"Alpha\"\n", "Match(Clone)/nickname \"Bravo\"\n");
        // The host sees the same screen, with a timer from 1 to 10.
        Assert.Matches("Match\\(Clone\\)/timer \"([1-9]|10)\"\n", shown);
    }

    [Fact]
    public void StartLoadsTheBattleCountsDownChargesAndTimes()
    {
        Meet();
        Assert.Equal("XBotGame_01", Application.loadedLevelName);
        // The countdown starts at sprite "3". By then this game has its own Bot_88 and Bravo's
        // Remote_99, and player 0 is the local one.
        Wait(() => Game.ready.text.spriteName == "3", "no 3");
        Assert.True(TestGame.Live("Bot_88(Clone)") && TestGame.Live("Remote_99(Clone)"));
        Assert.Equal("Alpha/Bravo/True", Game.players.player[0].nickName + "/" + Game.players.player[1].nickName + "/" + Game.players.player[0].isLocal);
        // The label shows the gold with a thousands separator, "1,900", while the service stores
        // the plain "1900" checked at the end of this test.
        Assert.Equal("1,900", Agcc.bar.gold.text);
        lock (TestService.Service.State.Sync)
        {
            Assert.Equal(2, TestService.Service.State.Scenes[Agcc.match.sid].Members.Count);
        }
        foreach (string count in new[] { "2", "1", "fight" })
        {
            Wait(() => Game.ready.text.spriteName == count, "no " + count);
        }
        Wait(() => Game.state == GameState.Play && Game.timer.runTimer, "no timer");
        float left = Game.timer.remainingTime;
        // The remaining time starts between 110 and 120. After "wait 1" it must have dropped by
        // about one second (plus or minus 0.5), and the label still begins with "11".
        Assert.InRange(left, 110f, 120f);
        TestGame.Run("wait 1");
        Assert.InRange(Game.timer.remainingTime, left - 1.5f, left - 0.5f);
        Assert.StartsWith("11", Game.timer.timer.text);

        other.Until("dp_play");
        // The host sees the mirror image: its own Bot_99 and a Remote_88.
        other.Shows("Bot_99(Clone)\n", "Remote_88(Clone)\n", "AGCC/gold \"1,900\"", "GameManager/timer \"11");
        Assert.Equal("1900", Held(Agcc.ag.gameUserid, "gold"));
        Assert.Equal("1900", Held(other.Userid, "gold"));
    }

    [Fact]
    public void PlayMovesFiresHitsKillsAndRespawns()
    {
        Fight();
        GamePlayerInfos alpha = Game.players.player[0], bravo = Game.players.player[1];
        GameObject remote = Host.Find("Remote_99(Clone)");
        // Bravo moves right and holds fire on the host. The test waits until Bravo's copy here has
        // passed x 2, a Bullet exists and its Animator sets Attack.
        other.Run("axis Horizontal 1", "hold mouse 0");
        Wait(() => remote.transform.position.x > 2f && TestGame.Live("Bullet") && remote.GetComponent<Animator>().GetBool("Attack"), "Bravo neither moves nor fires here");
        other.Run("axis Horizontal 0");

        // Each hit triggers a live Bullet against Bot_88 directly. Energy drops by 100 from 1000,
        // so hit 3 leaves 700 and hit 10 leaves 0. The dead flag also counts, for the last hit.
        for (int hit = 1; hit <= 10; hit++)
        {
            Wait(() => TestGame.Live("Bullet"), "no bullet");
            TestGame.Run("trigger Bullet Bot_88(Clone)");
            Wait(() => alpha.energy == 1000 - 100 * hit || alpha.dead == 1, "hit " + hit + " lost");
            if (hit == 1)
            {
                // After one hit the energy bar's x scale is 900/1000 = 0.9, and the host has
                // logged the hit as dp_hit:100/0.
                Assert.Equal(0.9f, alpha.spr_energy.transform.localScale.x, 3);
                other.Until("dp_hit:100/0");
            }
        }
        other.Run("release mouse 0");
        // After the death, the kill feed reads Bravo over Alpha, Alpha's line shows 2nd with no
        // kills and one death, and Alpha loses control until the countdown ends.
        Assert.Equal("Bravo/Alpha", Game.kill.child[0].kill.text + "/" + Game.kill.child[0].dead.text);
        Assert.Equal("2nd    KILL-00    DEAD-01", Game.players.info.text);
        Assert.Equal("1st/2nd", bravo.lb_rank.text + "/" + alpha.lb_rank.text);
        Assert.False(Game.canControll);
        // The respawn countdown runs 3, 2, 1, go. Control then comes back with the energy bar at
        // full scale.
        foreach (string count in new[] { "3", "2", "1", "go" })
        {
            Wait(() => Game.ready.text.spriteName == count, "no " + count);
        }
        Wait(() => Game.canControll, "no respawn");
        Assert.Equal(Vector3.one, Game.ui.UIs[0].energy.transform.localScale);

        other.Until("respawn:0");
        // The host shows the same kill feed and its own line, 1st with one kill. An exception
        // anywhere in its log fails the test.
        other.Shows("GameManager/kill \"Bravo\"\nGameManager/dead \"Alpha\"\n", "GameManager/info \"1st    KILL-01    DEAD-00\"");
        Assert.DoesNotContain("Exception", other.Log());

        // A third player in the battle; kills that leave the list high, low, middle still rank each one by kills, then deaths.
        Agcc.GameMsgIn(DP.Encrypt("dp_info:2/Charlie/3/0/0/1"), 0, null);
        Game.players.gameList.Add(Game.players.player[2]);
        foreach (string kill in new[] { "0/1", "0/1", "2/1" })
        {
            Agcc.GameMsgIn(DP.Encrypt("dp_kill:" + kill), 0, null);
        }
        // After the three kill messages, the expected order is Alpha 1st, Charlie 2nd, Bravo 3rd.
        Assert.Equal("1st/2nd/3rd", alpha.lb_rank.text + "/" + Game.players.player[2].lb_rank.text + "/" + bravo.lb_rank.text);
    }

    [Fact]
    public void LeavingRemovesThePlayer()
    {
        Fight();
        other.Run("quit");
        // Once the host quits, player 1 is marked leave and Remote_99 is removed. UI slot 1 stays
        // visible, Alpha keeps control, and the service scene keeps only Alpha's poid.
        Wait(() => Game.players.player[1].leave && !TestGame.Live("Remote_99(Clone)"), "Bravo stays");
        Assert.False(Game.ui.UIs[1].inVisible);
        Assert.True(Game.canControll);
        State state = TestService.Service.State;
        lock (state.Sync)
        {
            Assert.Equal(Agcc.ag.poid.ToString(), string.Join(",", state.Scenes[Agcc.match.sid].Members));
        }
    }

    [Fact]
    public void TheEndScoresPaysAndRematches()
    {
        // BattleLength 2 ends the battle before anyone fires, so both rows show 0 kills and 0
        // deaths.
        DP.BattleLength = 2;
        Meet();
        Wait(() => TestGame.Live("RunScore(Clone)") && Host.Find("RunScore(Clone)").GetComponent<RunScore>().score[1].onUsed, "no score");
        RunScore run = Host.Find("RunScore(Clone)").GetComponent<RunScore>();
        // A row joins nickname, kills, deaths, gold added, medals added and win text. The loser's
        // empty win text leaves a trailing space.
        Func<Score, string> row = s => string.Join(" ", s.nickname.text, s.kill.text, s.dead.text, s.goldAdd.text, s.medalAdd.text, s.win.text);
        Assert.Equal("Alpha 0 0 -1,000 -5 ", row(run.score[0]));
        Assert.Equal("Bravo 0 0 1,000 5 WINNER", row(run.score[1]));
        // The gold label counts up or down to its end value. Alpha goes from 1900 to 900 and Bravo
        // from 1900 to 2900. Alpha's medals stay at 0 despite the -5, while Bravo's are 5.
        Wait(() => Agcc.bar.gold.text + "/" + Agcc.bar.medal.text == "900/0", "Alpha's gold never ran to 900");
        other.Shows("AGCC/gold \"2,900\"\n", "AGCC/medal \"5\"\n");
        string alpha = Agcc.ag.gameUserid;
        Assert.Equal("900/0", Held(alpha, "gold") + "/" + Held(alpha, "medal"));
        Assert.Equal("2900/5", Held(other.Userid, "gold") + "/" + Held(other.Userid, "medal"));
        // Bravo's medals also appear as a score of 5 under DP.MedalLguid for Bravo's poid.
        Assert.Equal(5, TestService.Service.State.GetScore(DP.MedalLguid, TestService.Service.State.FindAccount(other.Userid).Poid));

        // btn_play puts Alpha straight back on a match screen in slot 0, while Bravo's btn_menu
        // returns to MainMenu with the welcome guide.
        TestGame.Run("click RunScore(Clone) MainButton btn_play");
        Wait(() => Lists(0, "Alpha"), "no new match");
        other.Run("click RunScore(Clone) MainButton btn_menu");
        other.Shows("MainMenu\n", "AGCC/guide \"WELCOME TO X-BOT WAR\"\n");
    }
}
