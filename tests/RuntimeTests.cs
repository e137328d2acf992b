/*
 * Exercises the runtime's public surface against the shared service from TestService. Each test
 * logs in fresh accounts and hooks callbacks that push results into BlockingCollections. It then
 * blocks on TestService.Take, which has a timeout, so asynchronous outcomes become ordinary
 * assertions. Checks that something must not happen use short TryTake waits of 300 ms or 1 s that
 * are expected to return false. Tests share static state such as the engine loop, the thread-model
 * flags and the pool settings, so the callback test restores them in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

// The runtime's core as the game calls it: login, messages, scenes, accounts, radar, callbacks, thread pools.
public class RuntimeTests
{
    [Fact]
    public void LoginGivesSessionAndWrongPasswordFails()
    {
        // NewAccount asks the service directly, so account[0] is the user id and account[1] the
        // password.
        string[] account = TestService.NewAccount();
        int code;
        NorvefenGame game = TestService.Login(account[0], account[1], out code);
        // A freshly generated account logs in with code 0, a positive poid, an empty nickname and
        // grade 0.
        Assert.Equal(0, code);
        Assert.True(game.poid > 0);
        Assert.Equal("", game.nickname);
        Assert.Equal(0, game.GetUserGrade());
        game.Dispose();

        // Appending "x" makes the password wrong, and the test pins code 103. An unknown user name
        // only needs some nonzero code.
        TestService.Login(account[0], account[1] + "x", out code);
        Assert.Equal(103, code);
        TestService.Login("nobody-" + Guid.NewGuid().ToString("N").Substring(0, 6), "secret1", out code);
        Assert.NotEqual(0, code);
    }

    [Fact]
    public void DisposeIsQuietButLostConnectionIsReported()
    {
        // One collection serves both sessions. Dispose must add nothing within 1 s, while a drop
        // caused on the service side must report a state of 900 or more.
        BlockingCollection<int> states = new BlockingCollection<int>();
        NorvefenGame quiet = TestService.Login();
        quiet.onStateChanged = (state, code, g) => states.Add(state);
        quiet.Dispose();
        Assert.False(states.TryTake(out _, 1000));

        NorvefenGame dropped = TestService.Login();
        dropped.onStateChanged = (state, code, g) => states.Add(state);
        // Drop cuts the session by its poid from the service side, not through the client.
        TestService.Service.Drop(dropped.poid);
        Assert.True(TestService.Take(states) >= 900);
    }

    [Fact]
    public void MessagesReachTheirTargetsWithDelay()
    {
        NorvefenGame a = TestService.Login(), b = TestService.Login(), c = TestService.Login();
        BlockingCollection<string> mainB = new BlockingCollection<string>(), mainA = new BlockingCollection<string>();
        BlockingCollection<string> privB = new BlockingCollection<string>(), privC = new BlockingCollection<string>();
        // Starting at -1 lets the later check prove the callback wrote a delay. The delay is
        // assigned before Add, so it is already set when Take returns.
        int delay = -1;
        a.onMessageIn = (m, d, g) => mainA.Add(m);
        b.onMessageIn = (m, d, g) => { delay = d; mainB.Add(m); };
        b.onPrivateMessageIn = (m, d, g) => privB.Add(m);
        c.onPrivateMessageIn = (m, d, g) => privC.Add(m);

        // A broadcast reaches b, but the sender a gets nothing back within 300 ms.
        a.Send("hello all");
        Assert.Equal("hello all", TestService.Take(mainB));
        Assert.True(delay >= 0);
        Assert.False(mainA.TryTake(out _, 300));

        // The private message is addressed by poid, so only b may receive it and c stays empty.
        a.PrivacySend("just b", b.poid);
        Assert.Equal("just b", TestService.Take(privB));
        Assert.False(privC.TryTake(out _, 300));

        // The message is held until a disposes: nothing arrives within 300 ms, and it shows up
        // only after Dispose.
        a.SendOnClose("a left", b.poid);
        Assert.False(privB.TryTake(out _, 300));
        a.Dispose();
        Assert.Equal("a left", TestService.Take(privB));
        b.Dispose();
        c.Dispose();
    }

    [Fact]
    public void ScenesLaunchMatchCarryMessagesAndLeave()
    {
        NorvefenGame a = TestService.Login(), b = TestService.Login();
        // Both scenes use the same sguid, which is what lets b's Match and later a's FairMatch
        // find an existing scene.
        string sguid = Guid.NewGuid().ToString();
        BlockingCollection<int> done = new BlockingCollection<int>();
        BlockingCollection<string> inB = new BlockingCollection<string>();

        NorvefenScene sa = new NorvefenScene(a, sguid);
        sa.onCompletion = (code, s) => done.Add(code);
        sa.Launch();
        Assert.Equal(0, TestService.Take(done));
        Assert.True(sa.sid > 0);

        NorvefenScene sb = new NorvefenScene(b, sguid);
        sb.onCompletion = (code, s) => done.Add(code);
        // Appending the receiving scene's sid shows which scene carried the message.
        sb.onMessageIn = (m, d, s) => inB.Add(m + "@" + s.sid);
        sb.Match();
        Assert.Equal(0, TestService.Take(done));
        Assert.Equal(sa.sid, sb.sid);

        sa.Send("enter");
        Assert.Equal("enter@" + sa.sid, TestService.Take(inB));

        // The completion code feeds the same done queue, and null is passed as the extra state
        // argument.
        sa.SetProperty("level", 1, (code, t) => done.Add(code), null);
        Assert.Equal(0, TestService.Take(done));
        BlockingCollection<Hashtable> info = new BlockingCollection<Hashtable>();
        // On failure null is queued, so the following index throws and fails the test.
        sb.GetCreatorInfo((code, data, t) => info.Add(code == 0 ? (Hashtable)data : null), null);
        Assert.Equal(a.gameUserid, TestService.Take(info)["userid"]);

        sa.Leave((code, t) => done.Add(code), null);
        Assert.Equal(0, TestService.Take(done));
        // After Leave the scene's sid is reset to 0.
        Assert.Equal(0, sa.sid);

        NorvefenScene fair = new NorvefenScene(a, sguid);
        fair.onCompletion = (code, s) => done.Add(code);
        // Once a has left its scene, FairMatch with the same sguid lands in b's scene.
        fair.FairMatch();
        Assert.Equal(0, TestService.Take(done));
        Assert.Equal(sb.sid, fair.sid);
        a.Dispose();
        b.Dispose();
    }

    [Fact]
    public void AccountsAreAppliedUpgradedAndNamed()
    {
        // Touching Service starts it and sets NORVEFEN_API before the static NorvefenSystem calls
        // run.
        _ = TestService.Service;
        BlockingCollection<object[]> done = new BlockingCollection<object[]>();
        // The generated-account overload hands back a Hashtable holding "userid" and "passwd".
        NorvefenSystem.ApplyNewUser(TestService.Gguid, TestService.Certificate, (code, data, t) => done.Add(new object[] { code, data }), null);
        object[] generated = TestService.Take(done);
        Assert.Equal(0, generated[0]);
        Hashtable account = (Hashtable)generated[1];

        string name = "u" + Guid.NewGuid().ToString("N").Substring(0, 8);
        // An invalid name like "a!" is refused with a code somewhere in 10035–10041. name is only
        // used later for the upgrade.
        NorvefenSystem.ApplyNewUser(TestService.Gguid, TestService.Certificate, "a!", "secret1", "a@b.cd", (code, t) => done.Add(new object[] { code }), null);
        int refused = (int)TestService.Take(done)[0];
        Assert.InRange(refused, 10035, 10041);

        int login;
        NorvefenGame guest = TestService.Login((string)account["userid"], (string)account["passwd"], out login);
        Assert.Equal(0, login);
        Assert.Equal(0, guest.GetUserGrade());
        // Upgrading the guest raises its grade from 0 to 1.
        NorvefenSystem.UpgradeUser(guest, name, "secret1", name + "@example.com", (code, t) => done.Add(new object[] { code }), null);
        Assert.Equal(0, TestService.Take(done)[0]);
        Assert.Equal(1, guest.GetUserGrade());

        guest.SetPlayerNickname("Robo", (code, t) => done.Add(new object[] { code }), null);
        Assert.Equal(0, TestService.Take(done)[0]);
        Assert.Equal("Robo", guest.nickname);
        guest.Dispose();

        // Logging in again by the new name shows that the upgrade and the nickname persisted on
        // the service.
        NorvefenGame again = TestService.Login(name, "secret1", out login);
        Assert.Equal(0, login);
        Assert.Equal(1, again.GetUserGrade());
        Assert.Equal("Robo", again.nickname);
        again.Dispose();
    }

    [Fact]
    public void RadarMeasuresTheRoundTrip()
    {
        NorvefenGame game = TestService.Login();
        // The delay reads 0 until the radar has measured something.
        Assert.Equal(0, game.GetDelayMilliseconds());
        game.StartDelayDetectionRadar(1);
        // The SpinUntil result is ignored; if the delay is still 0 after 3 s, the range check
        // below fails.
        SpinWait.SpinUntil(() => game.GetDelayMilliseconds() > 0, 3000);
        Assert.InRange(game.GetDelayMilliseconds(), 1, 1000);
        game.Dispose();
    }

    /// <summary>
    /// Counts posts, then forwards to the base Post, so callbacks still run on the thread pool.
    /// </summary>
    class CountingContext : SynchronizationContext
    {
        internal int posts;
        public override void Post(SendOrPostCallback d, object state)
        {
            Interlocked.Increment(ref posts);
            base.Post(d, state);
        }
    }

    [Fact]
    public void CallbacksArriveOnTheCallersSide()
    {
        string[] account = TestService.NewAccount();
        SynchronizationContext before = SynchronizationContext.Current;
        CountingContext context = new CountingContext();
        // The counting context is current only around this Login, and posts > 0 shows the runtime
        // dispatched callbacks through it. The previous context is restored immediately.
        SynchronizationContext.SetSynchronizationContext(context);
        int code;
        NorvefenGame posted = TestService.Login(account[0], account[1], out code);
        SynchronizationContext.SetSynchronizationContext(before);
        Assert.Equal(0, code);
        Assert.True(context.posts > 0);
        posted.Dispose();

        // In Unity mode the callback must not run on its own: after 1 s, thread is still -1.
        // RunUntil pumps the loop on this thread for up to 10 s, so the callback runs on the test
        // thread.
        UnityEngine.EngineLoop.Reset();
        NorvefenSystem.UnityEnvironment();
        try
        {
            int thread = -1;
            NorvefenGame game = new NorvefenGame(account[0], account[1], TestService.Gguid, TestService.Sguid, TestService.Certificate);
            game.onCompletion = (c, g) => { code = c; thread = Environment.CurrentManagedThreadId; };
            game.Launch();
            Thread.Sleep(1000);
            Assert.Equal(-1, thread);
            UnityEngine.EngineLoop.RunUntil(() => thread != -1, 10f);
            Assert.Equal(Environment.CurrentManagedThreadId, thread);
            Assert.Equal(0, code);
            game.Dispose();
        }
        finally
        {
            // Both flags are cleared and the loop is reset so later tests in this process do not
            // start in Unity mode.
            _ThreadModel_.instance.UsePSTA = false;
            _ThreadModel_.instance.IsComfirmed = false;
            UnityEngine.EngineLoop.Reset();
        }
    }

    [Fact]
    public void ThreadPoolsKeepTheirBounds()
    {
        // The scene pool refuses 7 and 1001 but accepts 40 as its maximum. It refuses a minimum of
        // 40 (equal to the maximum) or 0 but accepts 8, and refuses a TTL of 5 but accepts 60.
        Assert.False(NorvefenSystem.SetSceneMaxThreads(7));
        Assert.False(NorvefenSystem.SetSceneMaxThreads(1001));
        Assert.True(NorvefenSystem.SetSceneMaxThreads(40));
        Assert.False(NorvefenSystem.SetSceneMinThreads(40));
        Assert.False(NorvefenSystem.SetSceneMinThreads(0));
        Assert.True(NorvefenSystem.SetSceneMinThreads(8));
        Assert.False(NorvefenSystem.SetSceneThreadTTL(5));
        Assert.True(NorvefenSystem.SetSceneThreadTTL(60));
        int available, workers, suspended, queued;
        NorvefenSystem.GetSceneThreadStatus(out available, out workers, out suspended, out queued);
        // available is the maximum of 40 minus the current workers, and workers are at least the
        // minimum of 8.
        Assert.Equal(40 - workers, available);
        Assert.True(workers >= 8);

        Assert.False(NorvefenSystem.SetDatabaseMaxThreads(7));
        Assert.True(NorvefenSystem.SetDatabaseMaxThreads(36));
        Assert.False(NorvefenSystem.SetDatabaseMinThreads(36));
        Assert.False(NorvefenSystem.SetDatabaseThreadTTL(5));
        // The returned value is the one in effect: 3 becomes 10, 50 stays 50, and 500 becomes 150.
        Assert.Equal(10, NorvefenSystem.SetDatabaseApiConcurrentRequest(3));
        Assert.Equal(50, NorvefenSystem.SetDatabaseApiConcurrentRequest(50));
        Assert.Equal(150, NorvefenSystem.SetDatabaseApiConcurrentRequest(500));
    }
}
