// Stand-in for the game service's server side: accounts, omis sessions, channels, scenes, item classes and
// instances, leaderboards. Everything lives in memory, seeded from service-data.xml.
// The methods under "DP seam" are what the match partner stand-in (DP.cs) uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Xml;

namespace GameService
{
    public class Account
    {
        public int Poid;
        public string Userid;
        public string Password;
        public string Email = "";
        public int Grade;
        public string Nickname = "";
        public Dictionary<string, string> Status = new Dictionary<string, string>();
        public List<Item> Items = new List<Item>();
        public List<ScoreEntry> Records = new List<ScoreEntry>();
    }

    public class Item
    {
        public int Id;
        public string Iguid;
        public int Status;
        public Dictionary<string, string> Values = new Dictionary<string, string>();
        public Dictionary<string, DateTime> Stamps = new Dictionary<string, DateTime>();
    }

    public class ItemClass
    {
        public string Iguid;
        public string Name;
        public string Description;
        public string Image;
        public int Type;
        public int Price;
        public Dictionary<string, string> Attributes = new Dictionary<string, string>();
    }

    public class ScoreEntry
    {
        public int Poid;
        public int Tag;
        public long Score;
        public string Note = "";
        public DateTime Time;
    }

    public class Scene
    {
        public int Sid;
        public string Sguid;
        public int CreatorPoid;
        public bool Locked;
        public List<int> Members = new List<int>();
        public Dictionary<string, string> Properties = new Dictionary<string, string>();
    }

    public class State
    {
        public const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        // One lock for all of the state. Events and DP handlers are called outside it.
        public readonly object Sync = new object();
        public readonly XmlElement Data;
        public readonly int Srv;
        public readonly int SceneMax;
        public int OmisPort;

        public readonly Dictionary<string, ItemClass> Classes = new Dictionary<string, ItemClass>();
        public readonly Dictionary<string, List<ScoreEntry>> Boards = new Dictionary<string, List<ScoreEntry>>();
        public readonly List<Account> Accounts = new List<Account>();
        public readonly Dictionary<int, Session> Sessions = new Dictionary<int, Session>();
        public readonly Dictionary<int, Scene> Scenes = new Dictionary<int, Scene>();
        readonly Dictionary<string, int> defaultChannels = new Dictionary<string, int>();
        readonly Dictionary<int, Action<int, string>> listeners = new Dictionary<int, Action<int, string>>();
        int nextPoid = 20001;
        int nextSsn = 1;
        int nextItemId = 1;
        int nextSid = 1001;

        // DP seam (c): every message sent on a scene channel: sid, sender poid, message.
        public event Action<int, int, string> SceneMessage;

        // DP seam (g): a player's session has ended (after its on-close messages went out): poid.
        public event Action<int> SessionEnded;

        public State(string dataPath)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(dataPath);
            Data = doc.DocumentElement;
            Srv = int.Parse(Data.GetAttribute("srv"));
            SceneMax = int.Parse(Data.GetAttribute("sceneMax"));
            foreach (XmlElement e in Data.GetElementsByTagName("class"))
            {
                ItemClass c = new ItemClass();
                c.Iguid = e.GetAttribute("iguid");
                c.Name = e.GetAttribute("name");
                c.Description = e.GetAttribute("description");
                c.Image = e.GetAttribute("image");
                c.Type = int.Parse("0" + e.GetAttribute("type"));
                c.Price = int.Parse("0" + e.GetAttribute("price"));
                foreach (XmlElement a in e.GetElementsByTagName("attribute"))
                {
                    c.Attributes[a.GetAttribute("name")] = a.GetAttribute("value");
                }
                Classes[c.Iguid] = c;
            }
            foreach (XmlElement e in Data.GetElementsByTagName("leaderboard"))
            {
                Boards[e.GetAttribute("lguid")] = new List<ScoreEntry>();
            }
        }

        public static string Now()
        {
            return DateTime.Now.ToString(TimeFormat, CultureInfo.InvariantCulture);
        }

        public static string Hex(int bytes)
        {
            return Convert.ToHexString(RandomNumberGenerator.GetBytes(bytes)).ToLowerInvariant();
        }

        public void Log(string line)
        {
            Console.WriteLine("[service " + DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + "] " + line);
        }

        // ---- accounts and sessions ----

        public Account FindAccount(string userid)
        {
            lock (Sync)
            {
                return Accounts.FirstOrDefault(a => string.Equals(a.Userid, userid, StringComparison.OrdinalIgnoreCase));
            }
        }

        // DP seam: a player's account (userid, nickname, grade) by poid; null if unknown.
        public Account FindAccount(int poid)
        {
            lock (Sync)
            {
                return Accounts.FirstOrDefault(a => a.Poid == poid);
            }
        }

        public Account NewAccount(string userid, string password, string email, int grade)
        {
            Account a = new Account();
            a.Poid = nextPoid++;
            a.Userid = userid ?? "g" + a.Poid;
            a.Password = password;
            a.Email = email;
            a.Grade = grade;
            Accounts.Add(a);
            return a;
        }

        // Login frame from a socket: 0 ok (the reply is written here, before anything else can reach the socket),
        // 103 wrong password, 199 unknown user, 102 the user already has a live session.
        public int Login(Session s, string gguid, string userid, string passwd)
        {
            lock (Sync)
            {
                Account a = FindAccount(userid);
                if (a == null)
                {
                    return 199;
                }
                if (a.Password != passwd)
                {
                    return 103;
                }
                if (Sessions.ContainsKey(a.Poid))
                {
                    return 102;
                }
                s.Account = a;
                s.Gguid = gguid;
                s.Ssn = nextSsn++;
                s.Ak = new string[] { Hex(4), Hex(4), Hex(4), Hex(4) };
                Sessions[a.Poid] = s;
                s.Write(1, 2, 0, a.Poid, Srv + "\n" + s.Ssn + "\n" + string.Join("\n", s.Ak) + "\n" + a.Grade + "\n");
                Log("login " + a.Userid + " poid " + a.Poid + " ssn " + s.Ssn);
                return 0;
            }
        }

        // The HTTP session parameters: the live session whose ak1+ak2+ak3+ak4 is ak, or null.
        public Session FindSession(string srv, string ssn, string ak)
        {
            lock (Sync)
            {
                foreach (Session s in Sessions.Values)
                {
                    if (srv == Srv.ToString() && ssn == s.Ssn.ToString() && ak == string.Concat(s.Ak))
                    {
                        return s;
                    }
                }
                return null;
            }
        }

        // However a session ends: it leaves its scenes, its on-close messages go out, SessionEnded is raised.
        public void EndSession(Session s)
        {
            List<KeyValuePair<int, string>> onClose;
            int poid;
            lock (Sync)
            {
                Session current;
                if (s.Account == null || !Sessions.TryGetValue(s.Account.Poid, out current) || current != s)
                {
                    return;
                }
                poid = s.Account.Poid;
                Sessions.Remove(poid);
                foreach (Scene scene in Scenes.Values.ToList())
                {
                    LeaveScene(scene.Sid, poid);
                }
                onClose = s.OnClose;
                s.OnClose = new List<KeyValuePair<int, string>>();
                Log("session end " + s.Account.Userid + " poid " + poid + " ssn " + s.Ssn);
            }
            foreach (KeyValuePair<int, string> m in onClose)
            {
                SendPrivate(poid, m.Key, m.Value, DateTime.UtcNow);
            }
            Action<int> ended = SessionEnded;
            if (ended != null)
            {
                ended(poid);
            }
        }

        // DP seam: close a player's socket (its session ends as for a lost connection).
        public void Drop(int poid)
        {
            Session s;
            lock (Sync)
            {
                Sessions.TryGetValue(poid, out s);
            }
            if (s != null)
            {
                s.Close();
            }
        }

        // ---- channels and messages ----

        public int DefaultChannel(string gguid)
        {
            lock (Sync)
            {
                int channel;
                if (!defaultChannels.TryGetValue(gguid, out channel))
                {
                    channel = defaultChannels.Count + 1;
                    defaultChannels[gguid] = channel;
                }
                return channel;
            }
        }

        // A default channel of any game, or a scene the player is a member of.
        public bool Subscribe(Session s, int channel)
        {
            lock (Sync)
            {
                Scene scene;
                bool ok = defaultChannels.ContainsValue(channel)
                    || (Scenes.TryGetValue(channel, out scene) && scene.Members.Contains(s.Account.Poid));
                if (ok)
                {
                    s.Channels.Add(channel);
                }
                return ok;
            }
        }

        // A channel message from a subscribed player goes to every other subscriber; a scene message to every member,
        // the sender too (the game handles its own respawn when it comes back), and to SceneMessage.
        public void ChannelSend(Session from, int channel, string msg, DateTime received)
        {
            List<Session> targets;
            bool isScene;
            lock (Sync)
            {
                if (!from.Channels.Contains(channel))
                {
                    return;
                }
                isScene = Scenes.ContainsKey(channel);
                targets = Sessions.Values.Where(t => (t != from || isScene) && t.Channels.Contains(channel)).ToList();
            }
            foreach (Session t in targets)
            {
                t.Write(2, 32, channel, Delay(received), msg);
            }
            Action<int, int, string> watch = SceneMessage;
            if (isScene && watch != null)
            {
                watch(channel, from.Account.Poid, msg);
            }
        }

        // DP seam (a): private messages (and on-close messages) addressed to this poid go to handler(fromPoid, message).
        public void ListenPrivate(int poid, Action<int, string> handler)
        {
            lock (Sync)
            {
                listeners[poid] = handler;
            }
        }

        // DP seam (b): a private message from one poid to another (a listener, else a live session, else dropped).
        public void SendPrivate(int fromPoid, int toPoid, string msg)
        {
            SendPrivate(fromPoid, toPoid, msg, DateTime.UtcNow);
        }

        public void SendPrivate(int fromPoid, int toPoid, string msg, DateTime received)
        {
            Action<int, string> handler;
            Session target;
            lock (Sync)
            {
                listeners.TryGetValue(toPoid, out handler);
                Sessions.TryGetValue(toPoid, out target);
            }
            if (handler != null)
            {
                handler(fromPoid, msg);
            }
            else if (target != null)
            {
                target.Write(2, 33, fromPoid, Delay(received), msg);
            }
        }

        // DP seam (c): a scene message to every member of the scene with a live session.
        public void SendScene(int sid, string msg)
        {
            List<Session> targets = new List<Session>();
            lock (Sync)
            {
                Scene scene;
                if (Scenes.TryGetValue(sid, out scene))
                {
                    foreach (int poid in scene.Members)
                    {
                        Session t;
                        if (Sessions.TryGetValue(poid, out t))
                        {
                            targets.Add(t);
                        }
                    }
                }
            }
            foreach (Session t in targets)
            {
                t.Write(2, 32, sid, 0, msg);
            }
        }

        // DP seam (f): a message on the main channel, to every session subscribed to a default channel.
        public void BroadcastMain(string msg)
        {
            List<KeyValuePair<Session, int>> targets = new List<KeyValuePair<Session, int>>();
            lock (Sync)
            {
                foreach (Session t in Sessions.Values)
                {
                    foreach (int channel in defaultChannels.Values)
                    {
                        if (t.Channels.Contains(channel))
                        {
                            targets.Add(new KeyValuePair<Session, int>(t, channel));
                        }
                    }
                }
            }
            foreach (KeyValuePair<Session, int> t in targets)
            {
                t.Key.Write(2, 32, t.Value, 0, msg);
            }
        }

        static int Delay(DateTime received)
        {
            return (int)(DateTime.UtcNow - received).TotalMilliseconds;
        }

        // ---- scenes ----

        // DP seam (d): a new scene; players join it through 011 with its sid. Returns the sid.
        public int CreateScene(string sguid, int creatorPoid, bool locked)
        {
            lock (Sync)
            {
                Scene scene = new Scene();
                scene.Sid = nextSid++;
                scene.Sguid = sguid;
                scene.CreatorPoid = creatorPoid;
                scene.Locked = locked;
                Scenes[scene.Sid] = scene;
                return scene.Sid;
            }
        }

        // A member leaves (and stops hearing the channel); an emptied scene is removed. False if not a member.
        public bool LeaveScene(int sid, int poid)
        {
            lock (Sync)
            {
                Scene scene;
                if (!Scenes.TryGetValue(sid, out scene) || !scene.Members.Remove(poid))
                {
                    return false;
                }
                Session s;
                if (Sessions.TryGetValue(poid, out s))
                {
                    s.Channels.Remove(sid);
                }
                if (scene.Members.Count == 0)
                {
                    Scenes.Remove(sid);
                }
                return true;
            }
        }

        // ---- items and scores ----

        public Item NewItem(Account a, ItemClass c)
        {
            lock (Sync)
            {
                Item item = new Item();
                item.Id = nextItemId++;
                item.Iguid = c.Iguid;
                foreach (KeyValuePair<string, string> kv in c.Attributes)
                {
                    item.Values[kv.Key] = kv.Value;
                    item.Stamps[kv.Key] = DateTime.Now;
                }
                a.Items.Add(item);
                return item;
            }
        }

        // DP seam (e): a new instance of a class for a player, made from the class's attributes; its itemid (0: no such player or class).
        public int NewItem(int poid, string iguid)
        {
            lock (Sync)
            {
                Account a = FindAccount(poid);
                ItemClass c;
                if (a == null || !Classes.TryGetValue(iguid, out c))
                {
                    return 0;
                }
                return NewItem(a, c).Id;
            }
        }

        // DP seam (e): the itemid of the player's first instance of a class, 0 if none.
        public int FindItem(int poid, string iguid)
        {
            lock (Sync)
            {
                Account a = FindAccount(poid);
                Item item = a == null ? null : a.Items.FirstOrDefault(i => i.Iguid == iguid);
                return item == null ? 0 : item.Id;
            }
        }

        Item GetItem(int poid, int itemId)
        {
            Account a = FindAccount(poid);
            return a == null ? null : a.Items.FirstOrDefault(i => i.Id == itemId);
        }

        // DP seam (e): an attribute of a player's item instance, null if there is none.
        public string GetItemAttribute(int poid, int itemId, string name)
        {
            lock (Sync)
            {
                Item item = GetItem(poid, itemId);
                string value;
                return item != null && item.Values.TryGetValue(name, out value) ? value : null;
            }
        }

        // DP seam (e): set an attribute of a player's item instance; false if there is no such instance.
        public bool SetItemAttribute(int poid, int itemId, string name, string value)
        {
            lock (Sync)
            {
                Item item = GetItem(poid, itemId);
                if (item == null)
                {
                    return false;
                }
                item.Values[name] = value;
                item.Stamps[name] = DateTime.Now;
                return true;
            }
        }

        // DP seam (e): a player's score on a leaderboard (one entry per player, the last one committed); false if no such board.
        public bool CommitScore(string lguid, int poid, int tag, long score, string note)
        {
            lock (Sync)
            {
                List<ScoreEntry> board;
                if (!Boards.TryGetValue(lguid, out board))
                {
                    return false;
                }
                board.RemoveAll(e => e.Poid == poid);
                ScoreEntry entry = new ScoreEntry();
                entry.Poid = poid;
                entry.Tag = tag;
                entry.Score = score;
                entry.Note = note ?? "";
                entry.Time = DateTime.Now;
                board.Add(entry);
                return true;
            }
        }

        // DP seam (e): a player's score on a leaderboard, null if none.
        public long? GetScore(string lguid, int poid)
        {
            lock (Sync)
            {
                List<ScoreEntry> board;
                ScoreEntry entry = Boards.TryGetValue(lguid, out board) ? board.FirstOrDefault(e => e.Poid == poid) : null;
                return entry == null ? (long?)null : entry.Score;
            }
        }

        // A board's entries, best first (ascending if asked).
        public List<ScoreEntry> Ranking(string lguid, bool ascending)
        {
            lock (Sync)
            {
                List<ScoreEntry> board = Boards[lguid];
                IOrderedEnumerable<ScoreEntry> ordered = ascending
                    ? board.OrderBy(e => e.Score).ThenBy(e => e.Time)
                    : board.OrderByDescending(e => e.Score).ThenBy(e => e.Time);
                return ordered.ToList();
            }
        }
    }
}
