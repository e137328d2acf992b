// Stand-in for the game service's HTTP API: every path named in the runtime's _webapi_, answering the XML elements
// and attributes _webapi_ reads, computed from the in-memory State.
// Errors are <err no="..."/>: 1001 bad session, 1002 bad av, 1003 bad parameter, 1004 unknown player, 1005 unknown
// item class, 1006 unknown item, 1007 no such scene / not a member, 1008 unknown leaderboard, 1009 scene full,
// 1010 bad nickname, 1011 unknown attribute, 1012 account already registered; 10035-10049 as AGCC.RegisterError reads them.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace GameService
{
    public class Api
    {
        class ApiError : Exception
        {
            public readonly int No;

            public ApiError(int no)
            {
                No = no;
            }
        }

        const char RecordSeparator = '\u001e';
        static readonly string[] SessionKeys = { "gguid", "sguid", "srv", "ssn", "ak", "av" };

        readonly State state;
        readonly string apiUrl;

        public Api(State state, string apiUrl)
        {
            this.state = state;
            this.apiUrl = apiUrl;
        }

        // The XML answer for a path ("004-playerregister.asp"), or null when there is no such path.
        public string Handle(string name, NameValueCollection q)
        {
            if (!name.EndsWith(".asp"))
            {
                return null;
            }
            object body;
            try
            {
                lock (state.Sync)
                {
                    body = Open(name, q) ?? WithSession(name, q, Auth(q));
                }
            }
            catch (ApiError e)
            {
                body = new XElement("err", A("no", e.No));
            }
            if (body is string)
            {
                return null;
            }
            return new XElement("api", body).ToString(SaveOptions.DisableFormatting);
        }

        // Paths that need no session.
        object Open(string name, NameValueCollection q)
        {
            switch (name)
            {
                case "001-getomis2.asp":
                    return new XElement("connect", A("srv", state.Srv), A("sno", state.Srv), A("ip", "127.0.0.1"),
                        A("port", state.OmisPort), A("port2", state.OmisPort), A("port3", state.OmisPort));
                case "003-writestatechangelog.asp":
                    state.Log("state change log: " + string.Join(" ", q.AllKeys.Where(k => k != "ak" && k != "av").Select(k => k + "=" + q[k])));
                    return new XElement("log", A("response", "OK"));
                case "004-playerregister.asp":
                {
                    string userid = q["userid"];
                    Check(userid, q["password"], q["email"], null);
                    Account a = state.NewAccount(userid.ToLowerInvariant(), q["password"], q["email"], 1);
                    state.Log("registered " + a.Userid + " poid " + a.Poid);
                    return new XElement("player", A("response", "OK"));
                }
                case "008-requestaccount.asp":
                {
                    Account a = state.NewAccount(null, State.Hex(4), "", 0);
                    state.Log("generated account " + a.Userid + " poid " + a.Poid);
                    return new XElement("player", A("Userid", a.Userid), A("Pwd", a.Password));
                }
            }
            return null;
        }

        Session Auth(NameValueCollection q)
        {
            Session s = state.FindSession(q["srv"], q["ssn"], q["ak"]);
            if (s == null)
            {
                throw new ApiError(1001);
            }
            return s;
        }

        object WithSession(string name, NameValueCollection q, Session s)
        {
            Account me = s.Account;
            switch (name)
            {
                case "002-getdefaultchannel.asp":
                    return new XElement("channel", A("poid", state.DefaultChannel(q["gguid"] ?? "")));
                case "006-setplayerstatus.asp":
                    foreach (string key in q.AllKeys.Where(k => k != null && !SessionKeys.Contains(k)))
                    {
                        me.Status[key] = q[key];
                    }
                    return new XElement("player", A("response", "OK"));
                case "007-findplayerslist.asp":
                    return FindPlayers(s, q);
                case "009-updateaccount.asp":
                {
                    if (me.Grade != 0)
                    {
                        throw new ApiError(1012);
                    }
                    Check(q["userid"], q["password"], q["email"], me);
                    me.Userid = q["userid"].ToLowerInvariant();
                    me.Password = q["password"];
                    me.Email = q["email"];
                    me.Grade = 1;
                    state.Log("upgraded poid " + me.Poid + " to " + me.Userid);
                    return new XElement("player", A("response", "OK"));
                }
                case "101-setplayernickname.asp":
                {
                    string nickname = q["nickname"] ?? "";
                    if (nickname.Trim().Length == 0 || nickname.Length > 20)
                    {
                        throw new ApiError(1010);
                    }
                    me.Nickname = nickname;
                    return new XElement("player", A("nickname", me.Nickname));
                }
                case "102-getplayernickname.asp":
                    return new XElement("player", A("nickname", me.Nickname));
                case "011-createandenterscene.asp":
                    return new XElement("scene", A("sid", EnterScene(me, q)));
                case "016-automatchscene.asp":
                    return new XElement("scene", A("sid", AutoMatch(me, q)));
                case "012-leavescene.asp":
                {
                    int sid = Int(q["sid"]);
                    if (!state.LeaveScene(sid, me.Poid))
                    {
                        throw new ApiError(1007);
                    }
                    return new XElement("scene", A("sid", sid));
                }
                case "013-getcreaterinfo.asp":
                {
                    Scene scene = FindScene(Int(q["sid"]));
                    Account creator = state.FindAccount(scene.CreatorPoid);
                    return new XElement("info", A("userid", creator == null ? "" : creator.Userid), A("poid", scene.CreatorPoid), A("certificate", ""));
                }
                case "014-enumscenedynamic.asp":
                    return state.Scenes.Values.Where(x => x.Sguid == q["sguid"]).OrderBy(x => x.Sid).Select(x => new XElement("scene",
                        A("sid", x.Sid), A("playersCount", x.Members.Count),
                        x.Properties.Select(p => new XElement("info", A("key", p.Key), A("value", p.Value))))).ToList();
                case "015-setscenepropertydynamic.asp":
                {
                    Scene scene = state.Scenes.Values.FirstOrDefault(x => x.Sguid == q["sguid"] && x.Members.Contains(me.Poid));
                    if (scene == null || string.IsNullOrEmpty(q["key"]))
                    {
                        throw new ApiError(1007);
                    }
                    scene.Properties[q["key"]] = q["value"] ?? "";
                    return new XElement("scene", A("response", "OK"));
                }
                case "031-getplayeritemstatus.asp":
                    return ItemInstances(Target(s, q), q);
                case "032-setplayeritemstatus.asp":
                {
                    Item item = FindItem(Target(s, q), q);
                    foreach (KeyValuePair<string, string> kv in Pairs(s, q))
                    {
                        item.Values[kv.Key] = kv.Value;
                        item.Stamps[kv.Key] = DateTime.Now;
                    }
                    return new XElement("item", A("response", "OK"));
                }
                case "033-addplayeritem.asp":
                    return new XElement("item", A("itemid", state.NewItem(Target(s, q), Class(q["iguid"])).Id));
                case "034-getitemdetail.asp":
                    return ItemClasses(q);
                case "035-deleteplayeritem.asp":
                {
                    Account target = Target(s, q);
                    target.Items.Remove(FindItem(target, q));
                    return new XElement("item", A("response", "OK"));
                }
                case "036-getplayeritemattrvalue.asp":
                    return ItemAttributes(FindItem(Target(s, q), q), q);
                case "039-getplayeritemnum.asp":
                {
                    ItemClass c = Class(q["iguid"]);
                    return new XElement("item", A("amount", Target(s, q).Items.Count(i => i.Iguid == c.Iguid)));
                }
                case "301-resetplayermallitemstatus.asp":
                    foreach (Item item in Target(s, q).Items.Where(i => i.Iguid == Class(q["iguid"]).Iguid))
                    {
                        item.Status = 0;
                        item.Values = new Dictionary<string, string>(Class(item.Iguid).Attributes);
                        item.Stamps = item.Values.Keys.ToDictionary(k => k, k => DateTime.Now);
                    }
                    return new XElement("item", A("response", "OK"));
                case "302-changeplayermallitemstatus.asp":
                {
                    int status = Int(q["status"]);
                    foreach (Item item in Target(s, q).Items.Where(i => i.Iguid == Class(q["iguid"]).Iguid))
                    {
                        item.Status = status;
                    }
                    return new XElement("item", A("response", "OK"));
                }
                case "303-setitemclassattrvalue.asp":
                {
                    ItemClass c = Class(q["iguid"]);
                    foreach (KeyValuePair<string, string> kv in Pairs(s, q))
                    {
                        c.Attributes[kv.Key] = kv.Value;
                    }
                    state.Log("class " + c.Name + " attributes set by " + me.Userid);
                    return new XElement("item", A("response", "OK"));
                }
                case "037-autosigninredirect.asp":
                    return new XElement("redirect", A("url", apiUrl + "/mall?type=" + Int(q["type"]) + "&iguid="
                        + Uri.EscapeDataString(q["iguid"] ?? "") + "&userid=" + Uri.EscapeDataString(me.Userid)));
                case "041-sendgamescore.asp":
                {
                    long score = Long(q["score"]);
                    CheckAv(s, q["score"], q);
                    if (!state.CommitScore(q["lguid"] ?? "", Target(s, q).Poid, Int(q["tag"]), score, q["note"]))
                    {
                        throw new ApiError(1008);
                    }
                    return new XElement("send", A("response", "OK"));
                }
                case "042-gameleaderboard.asp":
                    return LeaderBoard(q);
                case "043-sendplayerscore.asp":
                {
                    ScoreEntry record = new ScoreEntry();
                    record.Tag = Int(q["tag"]);
                    record.Score = Long(q["score"]);
                    CheckAv(s, q["score"], q);
                    record.Time = DateTime.Now;
                    Account target = Target(s, q);
                    record.Poid = target.Poid;
                    target.Records.Add(record);
                    return new XElement("send", A("response", "OK"));
                }
                case "044-getplayerscorelist.asp":
                    return PlayerScores(Target(s, q), q);
                case "045-getplayerrank.asp":
                {
                    Account target = Target(s, q);
                    int index = Board(q["lguid"]).FindIndex(e => e.Poid == target.Poid);
                    return new XElement("rank", A("number", index + 1));
                }
                case "051-appletransaction.asp":
                case "052-googleplaytransaction.asp":
                {
                    ItemClass c = Class(q["iguid"]);
                    state.Log("receipt for " + c.Name + " from " + me.Userid + " refused: unpaid, nothing credited");
                    return new XElement("response", A("status", 2));
                }
            }
            return "";
        }

        // ---- accounts ----

        // The checks AGCC.RegisterError reads; self is the account being upgraded (it may keep its own name).
        void Check(string userid, string password, string email, Account self)
        {
            int code = 0;
            if (string.IsNullOrEmpty(userid)) code = 10035;
            else if (userid.Length < 3) code = 10036;
            else if (userid.Length > 10) code = 10037;
            else if (!Regex.IsMatch(userid, @"^[A-Za-z0-9.-]+\z")) code = 10038;
            else if (string.IsNullOrEmpty(password)) code = 10042;
            else if (password.Length < 6) code = 10043;
            else if (password.Length > 18) code = 10044;
            else if (password.Any(ch => ch <= ' ' || ch > '~')) code = 10045;
            else if (string.IsNullOrEmpty(email)) code = 10046;
            else if (!Regex.IsMatch(email, @"^[^@\s]+@[^@\s]+\.[^@\s]+\z")) code = 10047;
            else if (state.Accounts.Count(a => a != self && string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase)) >= 5) code = 10048;
            else if (state.FindAccount(userid) != null && state.FindAccount(userid) != self) code = 10049;
            if (code != 0)
            {
                throw new ApiError(code);
            }
        }

        object FindPlayers(Session s, NameValueCollection q)
        {
            List<string> keys = q.AllKeys.Where(k => k != null && !SessionKeys.Contains(k)).ToList();
            return state.Sessions.Values
                .Where(x => x.Gguid == s.Gguid)
                .Where(x => keys.All(k => x.Account.Status.ContainsKey(k) && x.Account.Status[k] == q[k]))
                .OrderBy(x => x.Account.Poid)
                .Select(x => new XElement("player", A("userid", x.Account.Userid), A("poid", x.Account.Poid))).ToList();
        }

        // The player named by userid or poid, else the session's own.
        Account Target(Session s, NameValueCollection q)
        {
            Account a = s.Account;
            if (!string.IsNullOrEmpty(q["userid"]))
            {
                a = state.FindAccount(q["userid"]);
            }
            else if (!string.IsNullOrEmpty(q["poid"]))
            {
                a = state.FindAccount(Int(q["poid"]));
            }
            if (a == null)
            {
                throw new ApiError(1004);
            }
            return a;
        }

        // ---- scenes ----

        // With sid: join that scene; without: a new scene (locked with status=1) with the caller in it.
        int EnterScene(Account me, NameValueCollection q)
        {
            Scene scene;
            if (string.IsNullOrEmpty(q["sid"]) || q["sid"] == "0")
            {
                scene = state.Scenes[state.CreateScene(q["sguid"] ?? "", me.Poid, q["status"] == "1")];
            }
            else
            {
                scene = FindScene(Int(q["sid"]));
                if (scene.Sguid != q["sguid"])
                {
                    throw new ApiError(1007);
                }
            }
            if (!scene.Members.Contains(me.Poid))
            {
                if (scene.Members.Count >= state.SceneMax)
                {
                    throw new ApiError(1009);
                }
                scene.Members.Add(me.Poid);
            }
            return scene.Sid;
        }

        // Strategy 1: the first open scene of the sguid with room; 2: the open one with the fewest players; else a new one.
        int AutoMatch(Account me, NameValueCollection q)
        {
            int strategy = Int(q["strategy"]);
            List<Scene> open = state.Scenes.Values
                .Where(x => x.Sguid == q["sguid"] && !x.Locked && x.Members.Count < state.SceneMax)
                .OrderBy(x => x.Sid).ToList();
            if (strategy == 2)
            {
                open = open.OrderBy(x => x.Members.Count).ThenBy(x => x.Sid).ToList();
            }
            if (open.Count > 0)
            {
                return open[0].Sid;
            }
            return state.CreateScene(q["sguid"] ?? "", me.Poid, false);
        }

        Scene FindScene(int sid)
        {
            Scene scene;
            if (!state.Scenes.TryGetValue(sid, out scene))
            {
                throw new ApiError(1007);
            }
            return scene;
        }

        // ---- items ----

        ItemClass Class(string iguid)
        {
            ItemClass c;
            if (iguid == null || !state.Classes.TryGetValue(iguid, out c))
            {
                throw new ApiError(1005);
            }
            return c;
        }

        Item FindItem(Account a, NameValueCollection q)
        {
            int id = Int(q["itemid"]);
            Item item = a.Items.FirstOrDefault(i => i.Id == id && i.Iguid == q["iguid"]);
            if (item == null)
            {
                throw new ApiError(1006);
            }
            return item;
        }

        // The attrname/attrvalue pair of 032/303: escaped twice, several joined by the ASCII record separator; av signs the value.
        List<KeyValuePair<string, string>> Pairs(Session s, NameValueCollection q)
        {
            CheckAv(s, q["attrvalue"] ?? "", q);
            string[] names = Uri.UnescapeDataString(q["attrname"] ?? "").Split(RecordSeparator);
            string[] values = Uri.UnescapeDataString(q["attrvalue"] ?? "").Split(RecordSeparator);
            if (names.Length != values.Length || names.Any(n => n.Length == 0))
            {
                throw new ApiError(1003);
            }
            return names.Select((n, i) => new KeyValuePair<string, string>(n, values[i])).ToList();
        }

        // av = MD5(ak3 + value + ak4 in octal), lowercase hex.
        void CheckAv(Session s, string value, NameValueCollection q)
        {
            string ak4oct = Convert.ToString(Convert.ToInt64(s.Ak[3], 16), 8);
            string av = Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(s.Ak[2] + value + ak4oct))).ToLowerInvariant();
            if (q["av"] != av)
            {
                throw new ApiError(1002);
            }
        }

        object ItemInstances(Account a, NameValueCollection q)
        {
            string iguid = q["iguid"];
            string[] wanted = string.IsNullOrEmpty(iguid) ? null : iguid.Split(',');
            List<Item> items = a.Items.Where(i => wanted == null || wanted.Contains(i.Iguid)).ToList();
            if (wanted != null)
            {
                foreach (ItemClass c in wanted.Select(Class).ToList())
                {
                    if (!items.Any(i => i.Iguid == c.Iguid) && q["autonew"] == "true")
                    {
                        items.Add(state.NewItem(a, c));
                    }
                }
            }
            return new object[]
            {
                ServerTime(),
                items.Select(i => new XElement("item", A("iguid", i.Iguid), A("itemid", i.Id), A("name", Class(i.Iguid).Name),
                    A("exp", ""), A("status", i.Status),
                    i.Values.Select(kv => new XElement("attribute", A("name", kv.Key), A("value", kv.Value), A("stamp", Time(i.Stamps[kv.Key])))))).ToList()
            };
        }

        object ItemClasses(NameValueCollection q)
        {
            string list = q["iguid"] ?? "";
            List<ItemClass> classes = list.Length == 0 ? state.Classes.Values.ToList() : list.Split(',').Select(Class).ToList();
            return new object[]
            {
                ServerTime(),
                classes.Select(c => new XElement("item", A("iguid", c.Iguid), A("name", c.Name), A("description", c.Description),
                    A("type", c.Type), A("price", c.Price), A("image", c.Image),
                    c.Attributes.Select(kv => new XElement("attribute", A("name", kv.Key), A("value", kv.Value))))).ToList()
            };
        }

        // One name or several (record separator); none: all of the item's attributes.
        object ItemAttributes(Item item, NameValueCollection q)
        {
            string names = Uri.UnescapeDataString(q["attrname"] ?? "");
            List<string> wanted = names.Length == 0 ? item.Values.Keys.ToList() : names.Split(RecordSeparator).ToList();
            if (wanted.Any(n => !item.Values.ContainsKey(n)))
            {
                throw new ApiError(1011);
            }
            return new object[]
            {
                ServerTime(),
                wanted.Select(n => new XElement("attribute", A("name", n), A("value", item.Values[n]), A("stamp", Time(item.Stamps[n])))).ToList()
            };
        }

        // ---- scores ----

        List<ScoreEntry> Board(string lguid)
        {
            if (lguid == null || !state.Boards.ContainsKey(lguid))
            {
                throw new ApiError(1008);
            }
            return state.Ranking(lguid, false);
        }

        // Best first (orderby=1: lowest first), at most num entries.
        object LeaderBoard(NameValueCollection q)
        {
            List<ScoreEntry> board = Board(q["lguid"]);
            if (q["orderby"] == "1")
            {
                board = state.Ranking(q["lguid"], true);
            }
            int num = string.IsNullOrEmpty(q["num"]) ? board.Count : Int(q["num"]);
            return new object[]
            {
                ServerTime(),
                board.Take(num).Select(e =>
                {
                    Account a = state.FindAccount(e.Poid);
                    return new XElement("info", A("userid", a == null ? "" : a.Userid), A("score", e.Score),
                        A("nickname", a == null ? "" : a.Nickname), A("note", e.Note), A("time", Time(e.Time)));
                }).ToList()
            };
        }

        // The player's records of a tag, between startdate and enddate (days, inclusive, either may be empty);
        // by=1 orders by time, else by score; order=1 ascending, else descending; at most num.
        object PlayerScores(Account a, NameValueCollection q)
        {
            int tag = Int(q["tag"]);
            DateTime from = string.IsNullOrEmpty(q["startdate"]) ? DateTime.MinValue : Date(q["startdate"]);
            DateTime to = string.IsNullOrEmpty(q["enddate"]) ? DateTime.MaxValue : Date(q["enddate"]).AddDays(1);
            IEnumerable<ScoreEntry> records = a.Records.Where(r => r.Tag == tag && r.Time >= from && r.Time < to);
            Func<ScoreEntry, long> key = q["by"] == "1" ? (Func<ScoreEntry, long>)(r => r.Time.Ticks) : (r => r.Score);
            records = q["order"] == "1" ? records.OrderBy(key) : records.OrderByDescending(key);
            if (!string.IsNullOrEmpty(q["num"]))
            {
                records = records.Take(Int(q["num"]));
            }
            return records.Select(r => new XElement("info", A("score", r.Score), A("time", Time(r.Time)))).ToList();
        }

        // ---- the mall page (037's redirect) ----

        public string Mall(NameValueCollection q)
        {
            StringBuilder html = new StringBuilder("<html><body><h1>X-BOT WAR mall</h1><ul>");
            lock (state.Sync)
            {
                foreach (ItemClass c in state.Classes.Values.Where(x => x.Price > 0))
                {
                    html.Append("<li>" + WebUtility.HtmlEncode(c.Name + ": " + c.Description + " (price " + c.Price + ")") + "</li>");
                }
            }
            html.Append("</ul><p>Purchases cannot be completed here: every receipt is refused (unpaid) and nothing is credited.</p></body></html>");
            return html.ToString();
        }

        // ---- helpers ----

        static XAttribute A(string name, object value)
        {
            return new XAttribute(name, value ?? "");
        }

        static XElement ServerTime()
        {
            return new XElement("server", A("systime", State.Now()));
        }

        static string Time(DateTime t)
        {
            return t.ToString(State.TimeFormat, CultureInfo.InvariantCulture);
        }

        static DateTime Date(string v)
        {
            DateTime d;
            if (!DateTime.TryParse(v, CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
            {
                throw new ApiError(1003);
            }
            return d.Date;
        }

        static int Int(string v)
        {
            int n;
            if (!int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            {
                throw new ApiError(1003);
            }
            return n;
        }

        static long Long(string v)
        {
            long n;
            if (!long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            {
                throw new ApiError(1003);
            }
            return n;
        }
    }
}
