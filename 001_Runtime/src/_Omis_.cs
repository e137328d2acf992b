/*
 * Carries the socket side of a session: a TCP connection to the service, the login exchange, and
 * the writing and reading of the frames described below, plus byte, hex and MD5 helpers and two
 * shared constants. Login connects and reads its one reply synchronously, before NorvefenGame
 * starts its receive thread. After that one thread reads, while writes may come from callers and
 * the radar timer and are serialized by a lock on the _Omis_ object. The two channel lists hold
 * scenes waiting for a subscribe answer and scenes already receiving messages.
 */
using System;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

/// <summary>
/// The omis socket: one player's connection to the game service.
/// A frame is u16 type, u16 sub, i32 a (type 8: nothing more); other types go on with i32 b, i32 len, byte[len] (UTF-8).
/// Login 1/1 -> 1/2 (a = code, b = poid, "srv\nssn\nak1\nak2\nak3\nak4\ngrade"); message 2/32 channel, 2/33 private,
/// 2/34 on close (a = channel or poid, b = delay ms on the way in); ping 3/1 -> 3/2 (a = sequence);
/// channel 8/0x10 subscribe, 8/0x11 unsubscribe, answered 8/0x12 subscribed or 8/0x13 refused.
/// </summary>
internal class _Omis_
{
    /// <summary>
    /// Filled by _webapi_.FindOmis; Login uses only omisIP and omisPort[0].
    /// </summary>
    internal bool omisFound;
    internal int omisSrv;
    internal int omisSno;
    internal string omisIP;
    internal int[] omisPort = new int[3];

    internal TcpClient omisClient;
    internal NetworkStream omisStream;
    internal int playerStatus;

    /// <summary>
    /// Both lists are searched with a frame's a value: regWaitFeedbackList for subscribe answers,
    /// regChannelList for channel messages.
    /// </summary>
    internal _ChannelList_ regWaitFeedbackList = new _ChannelList_();
    internal _ChannelList_ regChannelList = new _ChannelList_();

    /// <summary>
    /// Connect the socket and log in; fills the game's session values. Returns 0 or the service's code.
    /// </summary>
    internal int Login(NorvefenGame game)
    {
        try {
            omisClient = new TcpClient();
            // Nagle is off, so each small frame is sent at once.
            omisClient.NoDelay = true;
            omisClient.Connect(omisIP, omisPort[0]);
            omisStream = omisClient.GetStream();
            Write(1, 1, 0, 0, game.gameGGUID + "\n" + game.gameSGUID + "\n" + game.gameUserid + "\n" + game.gamePasswd);

            int type, sub, a, b;
            string data;
            // Any reply other than 1/2, or a closed socket, gives CODE_API_FAIL (1); a nonzero a
            // is the service's own refusal code, returned as is.
            if (!Read(out type, out sub, out a, out b, out data) || type != 1 || sub != 2) {
                Close();
                return _Code_.CODE_API_FAIL;
            }
            if (a != 0) {
                Close();
                return a;
            }
            string[] v = data.Split('\n');
            game.omisSrv = v[0];
            game.omisSsn = v[1];
            game.omisAk1 = v[2];
            game.omisAk2 = v[3];
            game.omisAk3 = game.omisAk3f = v[4];
            game.omisAk4 = game.omisAk4f = v[5];
            // Hex to octal: "1f" is 31 and is stored as "37".
            game.omisAk4oct = Convert.ToString(Convert.ToInt64(v[5], 16), 8);
            // Missing fields or bad numbers throw, and the catch closes the socket and returns 2.
            playerStatus = int.Parse(v[6]);
            game.poid = b;
            return 0;
        }
        catch (Exception) {
            Close();
            return 2;
        }
    }

    internal void Send(int channel, string msg, int cmd)
    {
        Write(2, cmd, channel, 0, msg);
    }

    internal void Write(int type, int sub, int a, int b, string data)
    {
        // Only the low byte of type and sub is written; the high bytes stay 0, which matches the
        // u16 little-endian read for values up to 255.
        byte[] payload = Encoding.UTF8.GetBytes(data);
        byte[] frame = new byte[16 + payload.Length];
        frame[0] = (byte)type;
        frame[2] = (byte)sub;
        _NorvefenCodec_.Int32ToBytes(a).CopyTo(frame, 4);
        _NorvefenCodec_.Int32ToBytes(b).CopyTo(frame, 8);
        _NorvefenCodec_.Int32ToBytes(payload.Length).CopyTo(frame, 12);
        payload.CopyTo(frame, 16);
        // The stream is read into a local once; before Login connects it is null and the frame is
        // dropped. The lock keeps frames from different threads from interleaving.
        NetworkStream s = omisStream;
        if (s == null) { return; }
        lock (this) {
            s.Write(frame, 0, frame.Length);
        }
    }

    internal bool Read(out int type, out int sub, out int a, out int b, out string data)
    {
        // The outputs are set first, so a false return leaves them 0 and null.
        type = sub = a = b = 0;
        data = null;
        byte[] head = new byte[8];
        if (!ReadFully(head)) { return false; }
        type = head[0] | (head[1] << 8);
        sub = head[2] | (head[3] << 8);
        a = _NorvefenCodec_.BytesToInt32(head, 4);
        // Type 8 frames end after a, leaving b at 0 and data null.
        if (type == 8) { return true; }
        if (!ReadFully(head)) { return false; }
        b = _NorvefenCodec_.BytesToInt32(head, 0);
        // A negative length throws here, and the receive loop's catch then ends the loop.
        byte[] payload = new byte[_NorvefenCodec_.BytesToInt32(head, 4)];
        if (!ReadFully(payload)) { return false; }
        data = Encoding.UTF8.GetString(payload);
        return true;
    }

    bool ReadFully(byte[] buf)
    {
        int got = 0;
        while (got < buf.Length) {
            // Read may return fewer bytes than asked, so it loops; 0 means the peer closed.
            int n = omisStream.Read(buf, got, buf.Length - got);
            if (n <= 0) { return false; }
            got += n;
        }
        return true;
    }

    internal void Close()
    {
        try {
            // Closing ends a Read blocked on the stream, which ends the receive loop; errors are
            // ignored, so Close may be called again after a failed launch.
            if (omisClient != null) { omisClient.Close(); }
        }
        catch (Exception) { }
    }
}

internal class _NorvefenCodec_
{
    /// <summary>
    /// Little-endian: 258 becomes {2, 1, 0, 0}; BytesToInt32 reverses this, and the top byte's
    /// shift restores the sign, so FF FF FF FF reads as -1.
    /// </summary>
    internal static byte[] Int32ToBytes(int v)
    {
        return new byte[] { (byte)v, (byte)(v >> 8), (byte)(v >> 16), (byte)(v >> 24) };
    }

    internal static int BytesToInt32(byte[] b, int offset)
    {
        return b[offset] | (b[offset + 1] << 8) | (b[offset + 2] << 16) | (b[offset + 3] << 24);
    }

    internal static string ToMd5(string s)
    {
        // 32 lowercase hex characters of the MD5 of the UTF-8 bytes.
        return ToHex(MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(s)));
    }

    internal static string PseudoMd5()
    {
        // 16 bytes from System.Random, as 32 hex characters in the same form as ToMd5.
        byte[] b = new byte[16];
        new Random().NextBytes(b);
        return ToHex(b);
    }

    static string ToHex(byte[] b)
    {
        StringBuilder re = new StringBuilder();
        for (int i = 0; i < b.Length; i++) {
            // x2 gives two lowercase digits per byte, e.g. 10 becomes 0a.
            re.Append(b[i].ToString("x2"));
        }
        return re.ToString();
    }
}

internal class _Code_
{
    internal const int CODE_SUCCESS = 0;
    internal const int CODE_API_FAIL = 1;
}

internal class _Const_
{
    internal const int INT_WAIT_EVENT_TIMEOUT = 2000;
}
