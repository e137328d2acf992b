/*
 * Provides shared helpers for the tests: a service started once on first use, accounts fetched
 * over HTTP, a synchronous login, and a timed wait on callback queues. Login and NewAccount touch
 * Service first, so the service is running and its address published before any runtime object is
 * built. Failures surface as xUnit assertion messages rather than hangs.
 */
using System;
using System.Collections.Concurrent;
using System.Net.Http;
using System.Xml;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// One service stand-in per test process, on a free loopback port; the runtime reaches it through NORVEFEN_API.
static class TestService
{
    internal const string Gguid = "YOUR_GAME_GUID";
    internal const string Sguid = "YOUR_SERVICE_GUID";
    internal static readonly byte[] Certificate = new byte[128];

    /// <summary>
    /// Lazy's default thread-safe mode runs this factory once. The variable is set after Start, so
    /// it holds the live ApiUrl.
    /// </summary>
    static readonly Lazy<GameService.Service> service = new Lazy<GameService.Service>(() =>
    {
        GameService.Service s = new GameService.Service(null);
        s.Start();
        Environment.SetEnvironmentVariable("NORVEFEN_API", s.ApiUrl);
        return s;
    });

    internal static GameService.Service Service { get { return service.Value; } }

    // A generated account straight from the service (the runtime's ApplyNewUser waits 2.2 s a call).
    internal static string[] NewAccount()
    {
        using (HttpClient http = new HttpClient())
        {
            // The call blocks on .Result, and the first "player" element's Userid and Pwd
            // attributes become the account.
            string xml = http.GetStringAsync(Service.ApiUrl + "/008-requestaccount.asp?gguid=" + Gguid + "&gamecode=00").Result;
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            XmlElement player = (XmlElement)doc.GetElementsByTagName("player")[0];
            return new string[] { player.GetAttribute("Userid"), player.GetAttribute("Pwd") };
        }
    }

    internal static NorvefenGame Login(string userid, string passwd, out int code)
    {
        _ = Service;
        BlockingCollection<int> done = new BlockingCollection<int>();
        NorvefenGame game = new NorvefenGame(userid, passwd, Gguid, Sguid, Certificate);
        game.onCompletion = (c, g) => done.Add(c);
        game.Launch();
        // Waits up to 10 s and returns the game even on a nonzero code, so callers such as the
        // wrong-password test can assert it.
        Assert.True(done.TryTake(out code, 10000), "no completion");
        return game;
    }

    internal static NorvefenGame Login()
    {
        string[] account = NewAccount();
        int code;
        // The parameterless form requires success.
        NorvefenGame game = Login(account[0], account[1], out code);
        Assert.Equal(0, code);
        return game;
    }

    /// <summary>
    /// Fails the test with "nothing arrived" if no item comes within ms, 10 s by default.
    /// </summary>
    internal static T Take<T>(BlockingCollection<T> from, int ms = 10000)
    {
        T item;
        Assert.True(from.TryTake(out item, ms), "nothing arrived");
        return item;
    }
}
