/*
 * Calls the item, score, mall and shop APIs the way the game does, and checks both the answers and
 * the service's state. Data and Code wrap each callback API into a blocking call: the callback
 * fills a collection on another thread, and TestService.Take waits for it. Ok then asserts code 0
 * and casts the data. Attributes turns an item's "attr" list into a name-to-value map. Each test
 * logs in its own games, so counts and boards start from that account.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Xunit;

// Items, scores, mall and shop through the calls the game makes (GUIDs from AGCC.cs), against the service stand-in.
public class ItemScoreShopTests
{
    const string IguidSys = "ff887939-fa68-0740-b6d2-fefdc67d1908";
    const string IguidAppGooglePlay = "ce4214a8-46e6-7540-83ea-3e95901a8681";
    const string IguidPr = "50a5247c-c1ee-104b-86e6-ab230a89f3be";
    const string LguidMedal = "14ff1c8f-eb91-c740-b6cc-9817aa115187";
    const string IguidGold50 = "96f4bb5c-0623-9146-b41c-b6bc50ac256b";
    const string IguidGold1400 = "94af2688-b4ae-9449-ab13-e933af8faa77";

    static object[] Data(Action<OnCallCompletionWithData> call)
    {
        BlockingCollection<object[]> done = new BlockingCollection<object[]>();
        call((code, data, token) => done.Add(new object[] { code, data }));
        // Returns {code, data} exactly as the callback gave them, so callers can inspect failure
        // codes too.
        return TestService.Take(done);
    }

    static int Code(Action<OnCallCompletion> call)
    {
        BlockingCollection<int> done = new BlockingCollection<int>();
        call((code, token) => done.Add(code));
        return TestService.Take(done);
    }

    static T Ok<T>(object[] answer)
    {
        // The boxed code is compared as an int; the cast below throws if the data has another
        // type.
        Assert.Equal(0, answer[0]);
        return (T)answer[1];
    }

    static Dictionary<string, string> Attributes(Hashtable entry)
    {
        return ((List<Hashtable>)entry["attr"]).ToDictionary(a => (string)a["name"], a => (string)a["value"]);
    }

    [Fact]
    public void ItemClassesComeWithAttributesAndServerTime()
    {
        NorvefenGame game = TestService.Login();
        // Called with null before the API call, whose reply then sets the server time read below.
        NorvefenSystem.SetServerTime(null);
        List<Hashtable> classes = Ok<List<Hashtable>>(Data(cb =>
            NorvefenItem.GetItemClass(game, new string[] { IguidSys, IguidAppGooglePlay }, cb, null)));

        Assert.Equal(new[] { IguidSys, IguidAppGooglePlay }, classes.Select(c => (string)c["iguid"]));
        Dictionary<string, string> sys = Attributes(classes[0]), app = Attributes(classes[1]);
        Assert.Equal("1", sys["PassGate"]);
        Assert.Equal("xbw/10001", sys["ChannelA"]);
        Assert.Equal("1.0.0/0", app["Ver"]);
        Assert.Equal("0", app["Ad_PIC1"]);

        string now = NorvefenSystem.ServerTimeOfLastApiCall();
        DateTime time = DateTime.ParseExact(now, "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        // The reported time must be within ten seconds before, or one second after, local time.
        Assert.InRange(time, DateTime.Now.AddSeconds(-10), DateTime.Now.AddSeconds(1));
        game.Dispose();
    }

    [Fact]
    public void ItemInstancesAreMadeReadWrittenCountedAndDeleted()
    {
        NorvefenGame game = TestService.Login();
        // A fresh account has no player instance until GetItemInstance is asked, with true, to
        // create one.
        Assert.Empty(Ok<List<Hashtable>>(Data(cb => NorvefenItem.GetItemInstance(game, IguidPr, cb, null))));

        List<Hashtable> made = Ok<List<Hashtable>>(Data(cb => NorvefenItem.GetItemInstance(game, IguidPr, true, cb, null)));
        Hashtable player = Assert.Single(made);
        Assert.Equal(IguidPr, player["iguid"]);
        // A new instance starts with 1000 gold.
        Assert.Equal("1000", Attributes(player)["gold"]);
        int id = int.Parse((string)player["id"]);

        int second = Ok<int>(Data(cb => NorvefenItem.NewItemInstance(game, IguidPr, cb, null)));
        Assert.NotEqual(id, second);
        Assert.Equal(2, Ok<int>(Data(cb => NorvefenItem.GetItemInstanceNumber(game, IguidPr, cb, null))));

        Assert.Equal(0, Code(cb => NorvefenItem.SetItemInstanceAttribute(game, IguidPr, id, "gold", "2500", cb, null)));
        Assert.Equal(0, Code(cb => NorvefenItem.SetItemInstanceAttribute(game, IguidPr, id,
            new string[] { "medal", "robot" }, new string[] { "7", "2" }, cb, null)));
        Hashtable gold = Ok<Hashtable>(Data(cb => NorvefenItem.GetItemInstanceAttribute(game, IguidPr, id, "gold", cb, null)));
        Assert.Equal("2500", gold["value"]);
        List<Hashtable> several = Ok<List<Hashtable>>(Data(cb =>
            NorvefenItem.GetItemInstanceAttribute(game, IguidPr, id, new string[] { "medal", "robot", "upgrade" }, cb, null)));
        Assert.Equal(new[] { "medal=7", "robot=2", "upgrade=0" }, several.Select(a => a["name"] + "=" + a["value"]));

        Assert.Equal(0, Code(cb => NorvefenItem.DeleteItemInstance(game, IguidPr, second, cb, null)));
        Assert.Equal(1, Ok<int>(Data(cb => NorvefenItem.GetItemInstanceNumber(game, IguidPr, cb, null))));
        object[] gone = Data(cb => NorvefenItem.GetItemInstanceAttribute(game, IguidPr, second, "gold", cb, null));
        // A deleted instance answers code 1006 with no data.
        Assert.Equal(1006, gone[0]);
        Assert.Null(gone[1]);

        int pack = Ok<int>(Data(cb => NorvefenItem.NewItemInstance(game, IguidGold50, cb, null)));
        List<Hashtable> both = Ok<List<Hashtable>>(Data(cb => NorvefenItem.GetItemInstance(game, new[] { IguidPr, IguidGold50 }, cb, null)));
        // Instances of both classes come back in id order; one unknown class fails the whole call
        // with 1005.
        Assert.Equal(new[] { id, pack }, both.Select(i => int.Parse((string)i["id"])));
        Assert.Equal(1005, Data(cb => NorvefenItem.GetItemInstance(game, new[] { IguidPr, "unknown" }, cb, null))[0]);
        game.Dispose();
    }

    [Fact]
    public void MallUrlCarriesTheSessionAndMallStatusFollowsTheClass()
    {
        NorvefenGame game = TestService.Login();
        string url = Ok<string>(Data(cb => NorvefenItem.GetMallURL(game, 1, string.Empty, cb, null)));
        // The session is srv and ssn as 8-digit lowercase hex, then the four keys; for example,
        // srv 1 and ssn 255 give "00000001000000ff" before the keys.
        string session = string.Format("{0:x8}{1:x8}", int.Parse(game.omisSrv), int.Parse(game.omisSsn))
            + game.omisAk1 + game.omisAk2 + game.omisAk3 + game.omisAk4;
        Assert.StartsWith(TestService.Service.ApiUrl + "/mall?", url);
        Assert.Contains("userid=" + Uri.EscapeDataString(game.gameUserid) + "&", url);
        Assert.EndsWith("&session=" + session, url);

        int id = Ok<int>(Data(cb => NorvefenItem.NewItemInstance(game, IguidGold1400, cb, null)));
        Assert.Equal(0, Code(cb => NorvefenItem.SetItemInstanceAttribute(game, IguidGold1400, id, "gold", "1", cb, null)));
        // The status value 3 is read back directly from the service's stored item.
        Assert.Equal(0, Code(cb => NorvefenItem.ChangeMallItemStatus(game, IguidGold1400, 3, cb, null)));
        Func<GameService.Item> item = () => TestService.Service.State.FindAccount(game.poid).Items.Single(i => i.Id == id);
        Assert.Equal(3, item().Status);

        // A fresh mark per run, so a value left by an earlier run cannot pass the check.
        string mark = "tested " + Guid.NewGuid().ToString("N").Substring(0, 6);
        Assert.Equal(0, Code(cb => NorvefenItem.suSetItemClassAttribute(game, IguidGold1400, "note", mark, cb, null)));
        Hashtable cls = Assert.Single(Ok<List<Hashtable>>(Data(cb => NorvefenItem.GetItemClass(game, IguidGold1400, cb, null))));
        Assert.Equal(mark, Attributes(cls)["note"]);

        // Reset restores the instance's gold to 1400000, keeps the class attribute "note", and
        // sets the status back to 0.
        Assert.Equal(0, Code(cb => NorvefenItem.ResetMallItemStatus(game, IguidGold1400, cb, null)));
        Dictionary<string, string> reset = Attributes(Assert.Single(Ok<List<Hashtable>>(Data(cb =>
            NorvefenItem.GetItemInstance(game, IguidGold1400, cb, null)))));
        Assert.Equal("1400000", reset["gold"]);
        Assert.Equal(mark, reset["note"]);
        Assert.Equal(0, item().Status);
        game.Dispose();
    }

    [Fact]
    public void LeaderBoardRanksAndPlayerScoresReadBack()
    {
        NorvefenGame low = TestService.Login(), high = TestService.Login();
        Assert.Equal(0, Code(cb => high.SetPlayerNickname("Ace", cb, null)));
        Assert.Equal(0, Code(cb => NorvefenScore.CommitLeaderBoard(low, LguidMedal, 0, "30", cb, null)));
        Assert.Equal(0, Code(cb => NorvefenScore.CommitLeaderBoard(high, LguidMedal, 0, "50", cb, null)));

        // As AGCC.GetLeaderBoard: type 2, ex 0, the first 100.
        List<Hashtable> board = Ok<List<Hashtable>>(Data(cb => NorvefenScore.GetLeaderBoard(low, LguidMedal, 2, 0, cb, null, 100)));
        List<long> scores = board.Select(e => long.Parse((string)e["score"])).ToList();
        // The board is in descending order of score, so the 50 of high ranks before the 30 of low.
        Assert.Equal(scores.OrderByDescending(s => s), scores);
        int lowAt = board.FindIndex(e => (string)e["userid"] == low.gameUserid);
        int highAt = board.FindIndex(e => (string)e["userid"] == high.gameUserid);
        Assert.InRange(highAt, 0, lowAt - 1);
        Assert.Equal("30", board[lowAt]["score"]);
        Assert.Equal("Ace", board[highAt]["nickname"]);

        // The rank is the 1-based position on the board.
        Assert.Equal(lowAt + 1, Ok<int>(Data(cb => NorvefenScore.GetPlayerRank(low, LguidMedal, 2, cb, null))));

        // Two records with tag 3 and one with tag 4; only today's tag-3 scores come back, as 80
        // then 120.
        foreach (string[] record in new[] { new[] { "3", "120" }, new[] { "3", "80" }, new[] { "4", "999" } })
        {
            Assert.Equal(0, Code(cb => NorvefenScore.RecordPlayerScore(low, int.Parse(record[0]), record[1], cb, null)));
        }
        string today = DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        List<Hashtable> mine = Ok<List<Hashtable>>(Data(cb => NorvefenScore.GetPlayerScore(low, 3, 0, 1, today, "", cb, null)));
        Assert.Equal(new[] { "80", "120" }, mine.Select(r => (string)r["score"]));
        Assert.All(mine, r => Assert.Equal(3, r["tag"]));

        // A game whose login failed: each call answers -1 once and goes no further.
        string[] account = TestService.NewAccount();
        int failedCode;
        // The password has one extra character, so login fails.
        NorvefenGame failed = TestService.Login(account[0], account[1] + "x", out failedCode);
        BlockingCollection<int> calls = new BlockingCollection<int>();
        NorvefenScore.CommitLeaderBoard(failed, LguidMedal, 0, "99", (code, t) => calls.Add(code), null);
        NorvefenItem.GetItemInstance(failed, IguidPr, (code, data, t) => calls.Add(code), null);
        Assert.Equal(new[] { -1, -1 }, new[] { TestService.Take(calls), TestService.Take(calls) });
        // No further callbacks arrive within four seconds.
        Assert.False(calls.TryTake(out _, 4000));
        low.Dispose();
        high.Dispose();
    }

    [Fact]
    public void ReceiptsReachTheServiceAndAreRefused()
    {
        NorvefenGame game = TestService.Login();
        Hashtable player = Assert.Single(Ok<List<Hashtable>>(Data(cb => NorvefenItem.GetItemInstance(game, IguidPr, true, cb, null))));
        int id = int.Parse((string)player["id"]);

        // As AGCC.InAppBilling (Google Play, key 7) and the App Store call; both wait ~2.2 s on refusal, so run together.
        BlockingCollection<int> done = new BlockingCollection<int>();
        // Both purchases are refused with a positive code; starting both before waiting overlaps
        // their delays.
        NorvefenShop.CommitInAppPurchase(game, IguidGold50, 0, "apple-receipt", (code, t) => done.Add(code), null);
        NorvefenShop.CommitInAppBilling(game, IguidGold50, 0, "{\"orderId\":\"1\"}", "c2lnbmF0dXJl", 7, (code, t) => done.Add(code), null);
        Assert.True(TestService.Take(done) > 0);
        Assert.True(TestService.Take(done) > 0);

        // Nothing credited: the gold AGCC.UpdatePlayerGold reads back is unchanged, and no gold pack was made.
        Assert.Equal("1000", Ok<Hashtable>(Data(cb => NorvefenItem.GetItemInstanceAttribute(game, IguidPr, id, "gold", cb, null)))["value"]);
        Assert.Equal(0, Ok<int>(Data(cb => NorvefenItem.GetItemInstanceNumber(game, IguidGold50, cb, null))));
        game.Dispose();
    }
}
