/*
 * Drives the match-partner runtime from the game's side, so the DP's private, scene and
 * main-channel replies can be checked the way the game would read them. Each test builds one or
 * more Game objects. Each one logs in, sets a nickname, registers with the DP and collects every
 * decrypted message it hears in an inbox. Wait searches held and incoming messages by prefix, so
 * replies may arrive in any order. The constructor shrinks the DP's timings so matches and battles
 * finish within the Wait timeouts. Dispose reloads the settings, because the DP object is shared
 * by every test through TestService.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

// The match partner stand-in as the game meets it: each test plays the game's side through the runtime, with messages
// encrypted as AGCC does, and reads back what the game would read. Short DP settings; the data file's are restored after.
public class DPTests : IDisposable
{
    /// <summary>
    /// A static property over one shared service instance: any setting changed here is seen by
    /// every later test until Dispose reloads it.
    /// </summary>
    static GameService.DP DP { get { return TestService.Service.DP; } }

    /// <summary>
    /// xUnit creates a fresh instance per test, so these values are set before each test; with them
    /// a lone player's match fails inside the 3000 ms the lone-match wait allows.
    /// </summary>
    public DPTests()
    {
        DP.MatchSize = 2;
        DP.MatchWait = 1;
        DP.ReadyCountdown = 0.2;
        DP.BattleLength = 3;
    }

    public void Dispose()
    {
        // Undoes both the constructor's values and any change made inside a test, such as
        // MatchSize = 3 in the battle test.
        DP.LoadSettings();
    }

    // AGCC.EncryptString / DecryptString: TripleDES, ECB, PKCS7, key 1..24, IV 1..8, Base64.
    static string Crypt(string text, bool encrypt)
    {
        // The same key and IV are used on every call, so equal plaintexts encrypt to equal text;
        // in ECB mode the IV takes no part.
        SymmetricAlgorithm csp = TripleDES.Create();
        csp.Key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();
        csp.IV = new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 };
        csp.Mode = CipherMode.ECB;
        csp.Padding = PaddingMode.PKCS7;
        // Decrypting text that is not Base64 throws FormatException, and a wrong key or padding
        // throws CryptographicException; Hear relies on these throwing to drop messages it cannot
        // read.
        byte[] input = encrypt ? Encoding.UTF8.GetBytes(text) : Convert.FromBase64String(text);
        MemoryStream ms = new MemoryStream();
        CryptoStream cs = new CryptoStream(ms, encrypt ? csp.CreateEncryptor() : csp.CreateDecryptor(), CryptoStreamMode.Write);
        cs.Write(input, 0, input.Length);
        // Writes the last PKCS7-padded block; without it a message whose length is not a multiple
        // of 8 bytes would lose its tail.
        cs.FlushFinalBlock();
        return encrypt ? Convert.ToBase64String(ms.ToArray()) : Encoding.UTF8.GetString(ms.ToArray());
    }

    // One game: logged in, named, its quit left on close and registered with the DP (as AGCC.DP_Connect); what it hears,
    // decrypted, is "p ..." (private), "s ..." (battle scene) or "m ..." (main channel), in any order.
    class Game
    {
        /// <summary>
        /// Runs at field initialization, before the constructor body, so ag is logged in when the
        /// callbacks are attached.
        /// </summary>
        internal readonly NorvefenGame ag = TestService.Login();
        internal NorvefenScene sn;
        internal int itemID, dailyGift;
        /// <summary>
        /// Filled from service callback threads; the blocking collection lets Wait block with a
        /// timeout instead of polling.
        /// </summary>
        readonly BlockingCollection<string> inbox = new BlockingCollection<string>();
        /// <summary>
        /// Messages already taken from the inbox that did not match an earlier Wait; only the test
        /// thread touches this list.
        /// </summary>
        readonly List<string> held = new List<string>();

        /// <summary>
        /// The order matters. The callbacks are attached before anything is sent, so no reply is
        /// missed, and the nickname must succeed before registering. The quit message queued by
        /// SendOnClose is what makes the DP see a player leave when a test disposes ag.
        /// </summary>
        internal Game()
        {
            ag.onPrivateMessageIn = (m, d, g) => Hear("p ", m);
            ag.onMessageIn = (m, d, g) => Hear("m ", m);
            BlockingCollection<int> done = new BlockingCollection<int>();
            ag.SetPlayerNickname("Bot" + ag.poid, (code, t) => done.Add(code), null);
            Assert.Equal(0, TestService.Take(done));
            ag.SendOnClose(Crypt("quit:" + ag.gameUserid + "/" + ag.poid, true), DP.Poid);
            ToDP("reg:" + ag.gameUserid + "/" + ag.poid);
            ToDP("device:" + ag.gameUserid + "#Google#1.0.0#test#800x480");
            // For example, a reply of "dp_reg:12/1000/0" yields itemID 12, dailyGift 1000, and a
            // third field that must be "0".
            string[] reg = Wait("p dp_reg:").Split('/');
            itemID = int.Parse(reg[0]);
            dailyGift = int.Parse(reg[1]);
            Assert.Equal("0", reg[2]);
        }

        /// <summary>
        /// Tags each message with its channel letter; messages that fail to decrypt are dropped so
        /// plain traffic on a channel never reaches the inbox and no exception escapes into the
        /// callback.
        /// </summary>
        void Hear(string channel, string m)
        {
            try
            {
                inbox.Add(channel + Crypt(m, false));
            }
            catch (Exception)
            {
            }
        }

        internal void ToDP(string m)
        {
            // Every DP request goes as an encrypted private message addressed to the DP's poid.
            ag.PrivacySend(Crypt(m, true), DP.Poid);
        }

        internal void ToScene(string m)
        {
            sn.Send(Crypt(m, true));
        }

        // As Sys_Match.EnterScene, then "enter".
        internal void EnterScene(int sid)
        {
            BlockingCollection<int> done = new BlockingCollection<int>();
            // The scene must be assigned here before ToScene can be used; the scene's replies are
            // tagged "s ".
            sn = new NorvefenScene(ag, "00000000-0000-0000-0000-000000000000", sid);
            sn.onMessageIn = (m, d, s) => Hear("s ", m);
            sn.onCompletion = (code, s) => done.Add(code);
            sn.Launch();
            // "enter" is sent only after Launch reports code 0.
            Assert.Equal(0, TestService.Take(done));
            ToScene("enter:" + ag.poid);
        }

        // The first message heard that starts with the prefix; what it carries after the prefix.
        internal string Wait(string prefix, int ms = 10000)
        {
            // Messages kept by earlier Waits are checked first, so a reply that arrived while
            // waiting for another prefix is not lost.
            string found = held.FirstOrDefault(m => m.StartsWith(prefix));
            DateTime end = DateTime.UtcNow.AddMilliseconds(ms);
            string m;
            // The remaining time is recomputed on every pass; Math.Max keeps it from going
            // negative, since TryTake accepts -1 only as "infinite" and rejects other negatives.
            while (found == null && inbox.TryTake(out m, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)))
            {
                held.Add(m);
                // A message that does not match stays in held for a later Wait.
                found = m.StartsWith(prefix) ? m : null;
            }
            // On a timeout, the failure text lists everything heard, which shows which reply came
            // instead.
            Assert.True(found != null, ag.poid + " heard no " + prefix + " but: " + string.Join(" | ", held));
            // Only the matched message is removed, so a second Wait with the same prefix needs a
            // new message.
            held.Remove(found);
            return found.Substring(prefix.Length);
        }

        // The item's attributes as AGCC.CB_GetPlayerInfo reads them.
        internal Dictionary<string, string> Item()
        {
            BlockingCollection<object> got = new BlockingCollection<object>();
            // On success the data is queued, otherwise the int code; the cast below then throws if
            // the call failed.
            NorvefenItem.GetItemInstance(ag, DP.ItemIguid, (code, data, t) => got.Add(code == 0 ? data : code), null);
            List<Hashtable> list = (List<Hashtable>)TestService.Take(got);
            // The first instance must be the item this game registered with.
            Assert.Equal(itemID.ToString(), list[0]["id"]);
            return ((List<Hashtable>)list[0]["attr"]).ToDictionary(a => (string)a["name"], a => (string)a["value"]);
        }

        // One attribute as AGCC.UpdatePlayerGold reads it.
        internal string Attribute(string name)
        {
            BlockingCollection<object> got = new BlockingCollection<object>();
            // Queues the attribute's value on success, or the int code, which makes the string
            // cast fail.
            NorvefenItem.GetItemInstanceAttribute(ag, DP.ItemIguid, itemID, name, (code, data, t) => got.Add(code == 0 ? ((Hashtable)data)["value"] : code), null);
            return (string)TestService.Take(got);
        }

        internal void Match()
        {
            // The match request carries userid, nickname, poid and item id, in that order.
            ToDP("match:" + ag.gameUserid + "/" + ag.nickname + "/" + ag.poid + "/" + itemID);
        }
    }

    [Fact]
    public void RegisterGivesTheItemAndTheDailyGiftOnce()
    {
        Game g = new Game();
        // Registration gives the class's starting gold plus the daily gift; a second "reg" returns
        // the same item id, a gift of 0 and leaves the gold as it was.
        Assert.Equal(DP.DailyGift, g.dailyGift);
        Dictionary<string, string> item = g.Item();
        int classGold = int.Parse(TestService.Service.State.Classes[DP.ItemIguid].Attributes["gold"]);
        Assert.Equal((classGold + DP.DailyGift).ToString(), item["gold"]);
        Assert.Equal(new[] { "0", "0", "0" }, new[] { item["medal"], item["robot"], item["upgrade"] });

        g.ToDP("reg:" + g.ag.gameUserid + "/" + g.ag.poid);
        Assert.Equal(g.itemID + "/0/0", g.Wait("p dp_reg:"));
        Assert.Equal((classGold + DP.DailyGift).ToString(), g.Attribute("gold"));
        g.ag.Dispose();
    }

    [Fact]
    public void RobotIsChosen()
    {
        Game g = new Game();
        // Fields are userid/poid/itemID/robot; the reply echoes the robot number, and the item's
        // "robot" attribute stores it.
        g.ToDP("robot:" + g.ag.gameUserid + "/" + g.ag.poid + "/" + g.itemID + "/2");
        Assert.Equal("2", g.Wait("p dp_robot:"));
        Assert.Equal("2", g.Item()["robot"]);
        g.ag.Dispose();
    }

    [Fact]
    public void UpgradeCostsGoldOrChangesNothing()
    {
        Game g = new Game();
        // A fresh item's gold is below the upgrade price, so the first upgrade answers "gold/0"
        // and changes nothing.
        string gold = g.Attribute("gold");
        string upgrade = "upgrade:" + g.ag.gameUserid + "/" + g.ag.poid + "/" + g.itemID;
        g.ToDP(upgrade);
        Assert.Equal(gold + "/0", g.Wait("p dp_upgrade:"));
        Assert.Equal(gold, g.Attribute("gold"));

        BlockingCollection<int> done = new BlockingCollection<int>();
        NorvefenItem.SetItemInstanceAttribute(g.ag, DP.ItemIguid, g.itemID, "gold", "60000", (code, t) => done.Add(code), null);
        Assert.Equal(0, TestService.Take(done));
        g.ToDP(upgrade);
        // With 60000 gold the upgrade answers "10000/1": 60000 - 50000 leaves 10000, and upgrade
        // becomes 1.
        Assert.Equal("10000/1", g.Wait("p dp_upgrade:"));
        Assert.Equal("10000", g.Attribute("gold"));
        Assert.Equal("1", g.Attribute("upgrade"));
        g.ag.Dispose();
    }

    [Fact]
    public void MatchPairsPlayersRemovesTheOneWhoQuitsAndFailsAlone()
    {
        // Each Match is answered with a ready time in 1..1000; both players then hear slot 0 for a
        // and slot 1 for b, and the same "sid/1" reply.
        Game a = new Game(), b = new Game();
        a.Match();
        Assert.InRange(int.Parse(a.Wait("p dp_readyTime:")), 1, 1000);
        b.Match();
        Assert.InRange(int.Parse(b.Wait("p dp_readyTime:")), 1, 1000);
        foreach (Game g in new[] { a, b })
        {
            Assert.Equal(a.ag.nickname + "/" + a.ag.poid + "/0/0", g.Wait("p dp_add:0/"));
            Assert.Equal(b.ag.nickname + "/" + b.ag.poid + "/0/0", g.Wait("p dp_add:1/"));
        }
        string sid = a.Wait("p dp_sid:");
        Assert.Equal(sid, b.Wait("p dp_sid:"));
        Assert.EndsWith("/1", sid);

        // Only a enters the scene; disposing b sends its queued quit, so the scene reports slot 1
        // removed and a's match fails with one player left.
        a.EnterScene(int.Parse(sid.Split('/')[0]));
        b.ag.Dispose();
        Assert.Equal("1/" + b.ag.poid, a.Wait("s dp_remove:"));
        a.Wait("p dp_matchfail");

        // With MatchWait 1, a lone player hears its own slot 0 and then matchfail within 3
        // seconds.
        Game alone = new Game();
        alone.Match();
        alone.Wait("p dp_add:0/");
        alone.Wait("p dp_matchfail", 3000);
        a.ag.Dispose();
        alone.ag.Dispose();
    }

    [Fact]
    public void BattleRunsFromEnterToGameOver()
    {
        // A three-player match; Dispose restores the size.
        DP.MatchSize = 3;
        Game a = new Game(), b = new Game(), c = new Game();
        a.ToDP("robot:" + a.ag.gameUserid + "/" + a.ag.poid + "/" + a.itemID + "/2");
        b.ToDP("robot:" + b.ag.gameUserid + "/" + b.ag.poid + "/" + b.itemID + "/1");
        a.Wait("p dp_robot:");
        b.Wait("p dp_robot:");
        Game[] all = { a, b, c };
        foreach (Game g in all)
        {
            g.Match();
            g.Wait("p dp_readyTime:");
        }
        foreach (Game g in all)
        {
            g.EnterScene(int.Parse(g.Wait("p dp_sid:").Split('/')[0]));
        }
        foreach (Game g in all)
        {
            g.Wait("s dp_ready");
            g.ToScene("info:" + g.ag.poid);
        }
        // dp_info: slot/nickname/poid/gold/medal/robot, for every player (AGCC.DP_Info, Game_Players.SetPlayerInfo).
        string[] infoA = a.Wait("s dp_info:0/").Split('/'), infoB = a.Wait("s dp_info:1/").Split('/');
        // After Wait strips "slot/", the fields are [0] nickname, [1] poid, [2] gold, [3] medal,
        // [4] robot; gold is compared separately.
        Assert.Equal(a.ag.nickname + "/" + a.ag.poid + "/0/2", infoA[0] + "/" + infoA[1] + "/" + infoA[3] + "/" + infoA[4]);
        Assert.Equal(b.ag.nickname + "/" + b.ag.poid + "/0/1", infoB[0] + "/" + infoB[1] + "/" + infoB[3] + "/" + infoB[4]);
        Assert.Equal(c.ag.poid.ToString(), c.Wait("s dp_info:2/").Split('/')[1]);
        int goldA = int.Parse(infoA[2]), goldB = int.Parse(infoB[2]);
        foreach (Game g in all)
        {
            g.Wait("s dp_start");
            g.Wait("s dp_play");
        }
        // Starting play costs 100 gold: a's stored gold is the gold shown in dp_info minus 100.
        Assert.Equal((goldA - 100).ToString(), a.Attribute("gold"));

        // hit:shooter/target comes from the target's game; robot 1 hits for 80, robot 2 for 100; 10 hits of 100 kill.
        a.ToScene("hit:1/0");
        // b is the shooter with robot 1, and the hit comes from a's game as the target; b hears
        // "80/0".
        Assert.Equal("80/0", b.Wait("s dp_hit:"));
        for (int i = 0; i < 10; i++)
        {
            b.ToScene("hit:0/1");
            // a's robot 2 deals 100 per hit; the tenth hit reaches 1000 and kills b.
            Assert.Equal("1", a.Wait("s dp_hit:100/"));
        }
        // c, a bystander, hears killer slot 0 and victim slot 1.
        Assert.Equal("0/1", c.Wait("s dp_kill:"));
        b.ToScene("respawn:1");
        // respawn and move are relayed to the others without a "dp_" prefix; move arrives
        // unchanged.
        Assert.Equal("1", a.Wait("s respawn:"));
        a.ToScene("move:0/1.0/0.2/3.0/0.0/90.0/1.0/6/0");
        Assert.Equal("0/1.0/0.2/3.0/0.0/90.0/1.0/6/0", b.Wait("s move:"));
        b.ToScene("fire:1/0/1.00/0.50/2.00/45.00");
        Assert.StartsWith("1/", a.Wait("s fire:"));

        c.ag.Dispose();
        // c leaving during the battle is reported as "dp_leave:2/poid", not dp_remove as in the
        // lobby.
        Assert.Equal("2/" + c.ag.poid, a.Wait("s dp_leave:"));
        // dp_gameover: winnerSlot/num/writeMedal/resets (RunScore.SetInfo, Score.SetInfo).
        Assert.Equal("0/2/True/0-0-0-0", a.Wait("s dp_gameover:", 10000));
        // Both remaining players get the same result: winner slot 0, and 2 players.
        Assert.Equal("0/2/True/0-0-0-0", b.Wait("s dp_gameover:"));
        // The winner gets 2000 gold and 10 medals; the loser ends 1100 below the gold it started
        // with, but not below zero.
        Assert.Equal((goldA - 100 + 2000).ToString(), a.Attribute("gold"));
        Assert.Equal("10", a.Attribute("medal"));
        Assert.Equal(Math.Max(0, goldB - 1100).ToString(), b.Attribute("gold"));
        Assert.Equal("0", b.Attribute("medal"));

        BlockingCollection<object> got = new BlockingCollection<object>();
        // Read through a's own game: a's medal score of 10 is already on the board.
        NorvefenScore.GetLeaderBoard(a.ag, DP.MedalLguid, 2, 0, (code, data, t) => got.Add(data), null, 100);
        List<Hashtable> board = (List<Hashtable>)TestService.Take(got);
        Assert.Equal("10", board.First(e => (string)e["userid"] == a.ag.gameUserid)["score"]);
        a.ag.Dispose();
        b.ag.Dispose();
    }

    [Fact]
    public void OperatorReachesEveryGameOnTheMainChannel()
    {
        Game a = new Game(), b = new Game();
        // Both commands return true; each reaches every registered game on the main channel,
        // relogin first and quit second.
        Assert.True(TestService.Service.Command("relogin"));
        Assert.True(TestService.Service.Command("dpquit"));
        foreach (Game g in new[] { a, b })
        {
            // AGCC.MainMsgIn: connectCode:dp_poid:command.
            g.Wait("m " + DP.ConnectCode + ":" + DP.Poid + ":dp_relogin");
            g.Wait("m " + DP.ConnectCode + ":" + DP.Poid + ":dp_quit");
            g.ag.Dispose();
        }
    }
}
