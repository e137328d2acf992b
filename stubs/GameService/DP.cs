// Stand-in for the game's match partner (DP): a client of the service with its own poid (the one in ChannelA), answering
// the game's private messages (register, robot, upgrade, match) and running its battles through the battle scene.
// Messages are TripleDES (ECB, PKCS7, AGCC's key) + Base64 as in AGCC. Every reply is computed from the state: gold,
// medal, robot and upgrade live in the player's iguid_pr item, medals also on the medal leaderboard.
// Settings: <dp .../> in service-data.xml, also public fields here (tests make them short).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml;

namespace GameService
{
    public partial class Service
    {
        public DP DP { get; private set; }

        partial void StartDP()
        {
            DP = new DP(State);
            DP.Start();
        }

        partial void StopDP()
        {
            if (DP != null)
            {
                DP.Stop();
            }
        }

        partial void OperatorCommand(string line, ref bool handled)
        {
            handled = DP != null && DP.Command(line);
        }
    }

    public class DP
    {
        const string SystemIguid = "ff887939-fa68-0740-b6d2-fefdc67d1908";
        const string BattleSguid = "00000000-0000-0000-0000-000000000000";   // Sys_Match.sguid_game
        const int EntryFee = 100;                                            // AGCC.DP_Start
        static readonly int[] UpgradeCost = { 50000, 150000, 350000, 750000, 1500000 };  // Upgrade.SetInfo
        static readonly byte[] Key = Enumerable.Range(1, 24).Select(i => (byte)i).ToArray();

        // Settings (seconds for the waits): players a battle starts with at once; the wait for them (alone at its end:
        // dp_matchfail, two or more: the battle starts); dp_start to dp_play; dp_play to dp_gameover; daily and event gifts in gold.
        public int MatchSize;
        public double MatchWait, ReadyCountdown, BattleLength;
        public int DailyGift, EventGift;

        public readonly string ConnectCode;
        public readonly int Poid;
        public readonly string ItemIguid;
        public readonly string MedalLguid;

        class Player
        {
            public int Slot, Poid, ItemId, Energy = 1000, Kills, Deaths;
            public string Nickname;
            public bool Entered, Informed, Dead, Left;
        }

        enum Phase { Entering, Informing, Started, Playing }

        class Battle
        {
            public int Sid;
            public List<Player> Players;
            public Phase Phase;
            public DateTime PlayAt, EndAt;
        }

        readonly State state;
        readonly object sync = new object();
        List<Player> waiting = new List<Player>();
        DateTime waitEnd;
        readonly Dictionary<int, Battle> battles = new Dictionary<int, Battle>();
        Timer timer;

        public DP(State state)
        {
            this.state = state;
            string[] channel = state.Classes[SystemIguid].Attributes["ChannelA"].Split('/');
            ConnectCode = channel[0];
            Poid = int.Parse(channel[1]);
            // AGCC: connect code "0" uses the other player item class and medal leaderboard.
            ItemIguid = ConnectCode == "0" ? "dcb3271d-05ec-6342-8d52-06de15048ec1" : "50a5247c-c1ee-104b-86e6-ab230a89f3be";
            MedalLguid = ConnectCode == "0" ? "5181b960-d8cb-3a44-bcad-bc1ed16f7021" : "14ff1c8f-eb91-c740-b6cc-9817aa115187";
            LoadSettings();
        }

        // The settings as the data file has them.
        public void LoadSettings()
        {
            XmlElement e = state.Data["dp"];
            MatchSize = (int)Setting(e, "matchSize", 2);
            MatchWait = Setting(e, "matchWait", 20);
            ReadyCountdown = Setting(e, "readyCountdown", 4);
            BattleLength = Setting(e, "battle", 120);
            DailyGift = (int)Setting(e, "dailyGift", 1000);
            EventGift = (int)Setting(e, "eventGift", 0);
        }

        static double Setting(XmlElement e, string name, double fallback)
        {
            return e == null || !e.HasAttribute(name) ? fallback : double.Parse(e.GetAttribute(name), CultureInfo.InvariantCulture);
        }

        public void Start()
        {
            state.ListenPrivate(Poid, OnPrivate);
            state.SceneMessage += OnScene;
            state.SessionEnded += Leave;
            timer = new Timer(_ => Tick(), null, 50, 50);
            state.Log("DP poid " + Poid + " connect code " + ConnectCode);
        }

        public void Stop()
        {
            state.SceneMessage -= OnScene;
            state.SessionEnded -= Leave;
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        // Operator commands: relogin, dpquit (to every logged-in game on the main channel). False if not one of them.
        public bool Command(string line)
        {
            string what = line == "relogin" ? "dp_relogin" : line == "dpquit" ? "dp_quit" : null;
            if (what == null)
            {
                return false;
            }
            state.BroadcastMain(Encrypt(ConnectCode + ":" + Poid + ":" + what));
            state.Log("DP main: " + what);
            return true;
        }

        // ---- messages ----

        public static string Encrypt(string text)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = Key;
                return Convert.ToBase64String(des.EncryptEcb(Encoding.UTF8.GetBytes(text), PaddingMode.PKCS7));
            }
        }

        public static string Decrypt(string text)
        {
            using (TripleDES des = TripleDES.Create())
            {
                des.Key = Key;
                return Encoding.UTF8.GetString(des.DecryptEcb(Convert.FromBase64String(text), PaddingMode.PKCS7));
            }
        }

        static bool Split(string raw, out string cmd, out string[] args)
        {
            cmd = null;
            args = null;
            string text;
            try
            {
                text = Decrypt(raw);
            }
            catch (Exception)
            {
                return false;
            }
            int colon = text.IndexOf(':');
            cmd = colon < 0 ? text : text.Substring(0, colon);
            args = colon < 0 ? new string[0] : text.Substring(colon + 1).Split('/');
            return true;
        }

        void Private(int poid, string msg)
        {
            state.SendPrivate(Poid, poid, Encrypt(msg));
        }

        void Scene(Battle b, string msg)
        {
            state.SendScene(b.Sid, Encrypt(msg));
        }

        int Get(int poid, int itemId, string name)
        {
            int value;
            return int.TryParse(state.GetItemAttribute(poid, itemId, name), out value) ? value : 0;
        }

        void Set(int poid, int itemId, string name, int value)
        {
            state.SetItemAttribute(poid, itemId, name, value.ToString(CultureInfo.InvariantCulture));
        }

        // Private messages from the game (the sender's poid is the player's; its item is found, not taken from the message).
        void OnPrivate(int from, string raw)
        {
            string cmd;
            string[] a;
            if (!Split(raw, out cmd, out a))
            {
                return;
            }
            if (cmd == "device" || cmd == "###")
            {
                state.Log("DP " + cmd + " from " + from + ": " + string.Join("/", a));
                return;
            }
            lock (sync)
            {
                int item = state.FindItem(from, ItemIguid);
                if (item == 0 && cmd != "reg" && cmd != "quit")
                {
                    return;
                }
                state.Log("DP <- " + from + " " + cmd + ":" + string.Join("/", a));
                switch (cmd)
                {
                    case "reg":
                        Register(from, item);
                        break;
                    case "robot":
                        if (a.Length > 3 && (a[3] == "1" || a[3] == "2"))
                        {
                            Set(from, item, "robot", int.Parse(a[3]));
                        }
                        Private(from, "dp_robot:" + Get(from, item, "robot"));
                        break;
                    case "upgrade":
                        Upgrade(from, item);
                        break;
                    case "match":
                        Match(from, item);
                        break;
                    case "quit":
                        Leave(from);
                        break;
                }
            }
        }

        // reg: the player's item (made on the first one), the daily gift once a day and the event gift once (added to the item's gold).
        void Register(int poid, int item)
        {
            if (item == 0)
            {
                item = state.NewItem(poid, ItemIguid);
                if (item == 0)
                {
                    return;
                }
            }
            string today = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            int gift = Gift(poid, item, DailyGift, "giftDay", today);
            int eventGift = Gift(poid, item, EventGift, "eventGift", "given");
            state.Log("DP reg poid " + poid + " item " + item + " gift " + gift + " event gift " + eventGift);
            Private(poid, "dp_reg:" + item + "/" + gift + "/" + eventGift);
        }

        // A gift of gold, given when the item's mark attribute isn't yet the mark; the gold given.
        int Gift(int poid, int item, int gold, string mark, string value)
        {
            if (gold <= 0 || state.GetItemAttribute(poid, item, mark) == value)
            {
                return 0;
            }
            Set(poid, item, "gold", Get(poid, item, "gold") + gold);
            state.SetItemAttribute(poid, item, mark, value);
            return gold;
        }

        // upgrade: with the gold for the next level, pay and level up; always answer with the item's gold and level.
        void Upgrade(int poid, int item)
        {
            int gold = Get(poid, item, "gold"), level = Get(poid, item, "upgrade");
            if (level < UpgradeCost.Length && gold >= UpgradeCost[level])
            {
                gold -= UpgradeCost[level];
                level++;
                Set(poid, item, "gold", gold);
                Set(poid, item, "upgrade", level);
            }
            Private(poid, "dp_upgrade:" + gold + "/" + level);
        }

        // ---- matching (private: the players are in no scene yet) ----

        int Size()
        {
            return Math.Max(2, Math.Min(MatchSize, Math.Min(4, state.SceneMax)));
        }

        string Add(Player p)
        {
            return "dp_add:" + p.Slot + "/" + p.Nickname + "/" + p.Poid + "/" + Get(p.Poid, p.ItemId, "robot") + "/" + Get(p.Poid, p.ItemId, "medal");
        }

        void Match(int poid, int item)
        {
            if (waiting.Any(p => p.Poid == poid) || battles.Values.Any(b => b.Players.Any(p => p.Poid == poid && !p.Left)))
            {
                return;
            }
            if (waiting.Count == 0)
            {
                waitEnd = DateTime.UtcNow.AddSeconds(MatchWait);
            }
            Account account = state.FindAccount(poid);
            Player me = new Player { Poid = poid, ItemId = item, Nickname = account == null ? "" : account.Nickname };
            me.Slot = Enumerable.Range(0, 4).First(s => waiting.All(p => p.Slot != s));
            waiting.Add(me);
            Private(poid, "dp_readyTime:" + (int)Math.Max(0, (waitEnd - DateTime.UtcNow).TotalMilliseconds));
            foreach (Player p in waiting)
            {
                Private(poid, Add(p));
                if (p != me)
                {
                    Private(p.Poid, Add(me));
                }
            }
            if (waiting.Count >= Size())
            {
                StartBattle();
            }
        }

        void StartBattle()
        {
            Battle b = new Battle { Players = waiting, Phase = Phase.Entering };
            waiting = new List<Player>();
            b.Sid = state.CreateScene(BattleSguid, Poid, true);
            battles[b.Sid] = b;
            state.Log("DP battle " + b.Sid + ": " + string.Join(", ", b.Players.Select(p => p.Poid)));
            foreach (Player p in b.Players)
            {
                Private(p.Poid, "dp_sid:" + b.Sid + "/1");
            }
        }

        // A player's quit (sent on close) or the end of its session: out of the waiting list or its battle.
        void Leave(int poid)
        {
            lock (sync)
            {
                Player me = waiting.FirstOrDefault(p => p.Poid == poid);
                if (me != null)
                {
                    waiting.Remove(me);
                    foreach (Player p in waiting)
                    {
                        Private(p.Poid, "dp_remove:" + me.Slot + "/" + poid);
                    }
                    return;
                }
                foreach (Battle b in battles.Values.ToList())
                {
                    me = b.Players.FirstOrDefault(p => p.Poid == poid && !p.Left);
                    if (me == null)
                    {
                        continue;
                    }
                    me.Left = true;
                    if (b.Phase >= Phase.Started)
                    {
                        Scene(b, "dp_leave:" + me.Slot + "/" + poid);
                        continue;
                    }
                    // Before dp_start the others still show the match screen: removed there, nothing charged.
                    b.Players.Remove(me);
                    Scene(b, "dp_remove:" + me.Slot + "/" + poid);
                    if (b.Players.Count < 2)
                    {
                        foreach (Player p in b.Players)
                        {
                            Private(p.Poid, "dp_matchfail");
                        }
                        battles.Remove(b.Sid);
                    }
                    else
                    {
                        Progress(b);
                    }
                }
            }
        }

        // ---- battles (scene messages; the service relays move, fire, respawn, hit to the other members itself) ----

        void OnScene(int sid, int from, string raw)
        {
            string cmd;
            string[] a;
            lock (sync)
            {
                Battle b;
                if (!battles.TryGetValue(sid, out b) || !Split(raw, out cmd, out a))
                {
                    return;
                }
                Player me = b.Players.FirstOrDefault(p => p.Poid == from && !p.Left);
                if (me == null)
                {
                    return;
                }
                switch (cmd)
                {
                    case "enter":
                        me.Entered = true;
                        break;
                    case "info":
                        me.Informed = b.Phase == Phase.Informing;
                        break;
                    case "hit":
                        Hit(b, me, a);
                        break;
                    case "respawn":
                        me.Dead = false;
                        break;
                }
                Progress(b);
            }
        }

        // Every present player entered: dp_ready. Every one asked for info: dp_info for each, the entry fee, dp_start.
        void Progress(Battle b)
        {
            if (b.Phase == Phase.Entering && b.Players.All(p => p.Entered))
            {
                b.Phase = Phase.Informing;
                Scene(b, "dp_ready");
            }
            else if (b.Phase == Phase.Informing && b.Players.All(p => p.Informed))
            {
                foreach (Player p in b.Players)
                {
                    Scene(b, "dp_info:" + p.Slot + "/" + p.Nickname + "/" + p.Poid + "/" + Get(p.Poid, p.ItemId, "gold") + "/"
                        + Get(p.Poid, p.ItemId, "medal") + "/" + Get(p.Poid, p.ItemId, "robot"));
                }
                foreach (Player p in b.Players)
                {
                    Set(p.Poid, p.ItemId, "gold", Get(p.Poid, p.ItemId, "gold") - EntryFee);
                }
                b.Phase = Phase.Started;
                b.PlayAt = DateTime.UtcNow.AddSeconds(ReadyCountdown);
                Scene(b, "dp_start");
            }
        }

        // hit:shooter/target, sent by the target's game: damage by the shooter's robot and upgrade (RobotCard), energy
        // 1000; at 0 a kill (the target's energy back to 1000, as GamePlayerInfos.AddDead), no more hits until respawn.
        void Hit(Battle b, Player target, string[] a)
        {
            int shot, slot;
            if (b.Phase < Phase.Started || a.Length < 2 || !int.TryParse(a[0], out shot) || !int.TryParse(a[1], out slot)
                || slot != target.Slot || target.Dead)
            {
                return;
            }
            Player shooter = b.Players.FirstOrDefault(p => p.Slot == shot);
            if (shooter == null || shooter == target)
            {
                return;
            }
            int upgrade = Get(shooter.Poid, shooter.ItemId, "upgrade");
            int damage = Get(shooter.Poid, shooter.ItemId, "robot") == 1 ? 80 + 16 * upgrade : 100 + 20 * upgrade;
            target.Energy -= damage;
            Scene(b, "dp_hit:" + damage + "/" + target.Slot);
            if (target.Energy <= 0)
            {
                shooter.Kills++;
                target.Deaths++;
                target.Energy = 1000;
                target.Dead = true;
                Scene(b, "dp_kill:" + shooter.Slot + "/" + target.Slot);
            }
        }

        void Tick()
        {
            lock (sync)
            {
                DateTime now = DateTime.UtcNow;
                if (waiting.Count > 0 && now >= waitEnd)
                {
                    if (waiting.Count >= 2)
                    {
                        StartBattle();
                    }
                    else
                    {
                        Private(waiting[0].Poid, "dp_matchfail");
                        waiting.Clear();
                    }
                }
                foreach (Battle b in battles.Values.ToList())
                {
                    if (b.Phase == Phase.Started && now >= b.PlayAt)
                    {
                        b.Phase = Phase.Playing;
                        b.EndAt = now.AddSeconds(BattleLength);
                        Scene(b, "dp_play");
                    }
                    else if (b.Phase == Phase.Playing && now >= b.EndAt)
                    {
                        GameOver(b);
                    }
                }
            }
        }

        // The winner ranks first as Game_Players.SetRank ranks (kills, then fewer deaths, then energy; a tie goes to the
        // later slot); it gets 1000 gold and 5 medals per other player, the others lose 1000 and 5 (Score.SetInfo), never
        // below 0. Medals count only if two or more played to the end. Written to the items and leaderboard, then sent.
        void GameOver(Battle b)
        {
            battles.Remove(b.Sid);
            Player winner = null;
            foreach (Player p in b.Players.Where(p => !p.Left))
            {
                if (winner == null || p.Kills > winner.Kills || (p.Kills == winner.Kills
                    && (p.Deaths < winner.Deaths || (p.Deaths == winner.Deaths && p.Energy >= winner.Energy))))
                {
                    winner = p;
                }
            }
            int num = b.Players.Count - 1;
            bool writeMedal = b.Players.Count(p => !p.Left) >= 2;
            foreach (Player p in b.Players)
            {
                int gold = Math.Max(0, Get(p.Poid, p.ItemId, "gold") + (p == winner ? 1000 * num : -1000));
                int medal = Math.Max(0, Get(p.Poid, p.ItemId, "medal") + (!writeMedal ? 0 : p == winner ? 5 * num : -5));
                Set(p.Poid, p.ItemId, "gold", gold);
                Set(p.Poid, p.ItemId, "medal", medal);
                state.CommitScore(MedalLguid, p.Poid, 0, medal, "");
            }
            string over = "dp_gameover:" + (winner == null ? -1 : winner.Slot) + "/" + num + "/" + writeMedal + "/0-0-0-0";
            state.Log("DP battle " + b.Sid + " " + over);
            Scene(b, over);
        }
    }
}
