// Stand-in for the game service's omis socket: one player's TCP connection.
// Frames (little-endian): u16 type, u16 sub, i32 a; type 8 ends there, others go on with i32 b, i32 len, byte[len] UTF-8.
// Login 1/1 -> 1/2; channel 2/32, private 2/33, on-close 2/34; ping 3/1 -> 3/2; subscribe 8/0x10 -> 8/0x12 or 8/0x13, unsubscribe 8/0x11.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GameService
{
    public class Session
    {
        public Account Account;
        public string Gguid;
        public int Ssn;
        public string[] Ak;
        public HashSet<int> Channels = new HashSet<int>();
        public List<KeyValuePair<int, string>> OnClose = new List<KeyValuePair<int, string>>();

        readonly State state;
        readonly TcpClient client;
        readonly NetworkStream stream;
        readonly object writeLock = new object();

        public Session(State state, TcpClient client)
        {
            this.state = state;
            this.client = client;
            client.NoDelay = true;
            stream = client.GetStream();
            new Thread(Run) { IsBackground = true, Name = "omis session" }.Start();
        }

        void Run()
        {
            try
            {
                byte[] head = new byte[8];
                while (ReadFully(head))
                {
                    int type = BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(0));
                    int sub = BinaryPrimitives.ReadUInt16LittleEndian(head.AsSpan(2));
                    int a = BinaryPrimitives.ReadInt32LittleEndian(head.AsSpan(4));
                    string payload = "";
                    if (type != 8)
                    {
                        byte[] more = new byte[8];
                        if (!ReadFully(more))
                        {
                            break;
                        }
                        int len = BinaryPrimitives.ReadInt32LittleEndian(more.AsSpan(4));
                        if (len < 0 || len > 1 << 20)
                        {
                            break;
                        }
                        byte[] data = new byte[len];
                        if (!ReadFully(data))
                        {
                            break;
                        }
                        payload = Encoding.UTF8.GetString(data);
                    }
                    if (!Handle(type, sub, a, payload, DateTime.UtcNow))
                    {
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            Close();
        }

        // False ends the session.
        bool Handle(int type, int sub, int a, string payload, DateTime received)
        {
            if (Account == null)
            {
                if (type != 1 || sub != 1)
                {
                    return false;
                }
                string[] v = payload.Split('\n');
                int code = v.Length < 4 ? 199 : state.Login(this, v[0], v[2], v[3]);
                if (code != 0)
                {
                    Write(1, 2, code, 0, "");
                    return false;
                }
                return true;
            }
            if (type == 2 && sub == 32)
            {
                state.ChannelSend(this, a, payload, received);
            }
            else if (type == 2 && sub == 33)
            {
                state.SendPrivate(Account.Poid, a, payload, received);
            }
            else if (type == 2 && sub == 34)
            {
                lock (state.Sync)
                {
                    OnClose.Add(new KeyValuePair<int, string>(a, payload));
                }
            }
            else if (type == 3 && sub == 1)
            {
                Write(3, 2, a, 0, "");
            }
            else if (type == 8 && sub == 0x10)
            {
                Write(8, state.Subscribe(this, a) ? 0x12 : 0x13, a, 0, null);
            }
            else if (type == 8 && sub == 0x11)
            {
                lock (state.Sync)
                {
                    Channels.Remove(a);
                }
            }
            return true;
        }

        // One frame; type 8 frames are the 8-byte head only. A dead socket is left for the reader to notice.
        public void Write(int type, int sub, int a, int b, string payload)
        {
            byte[] data = type == 8 ? new byte[0] : Encoding.UTF8.GetBytes(payload ?? "");
            byte[] frame = new byte[type == 8 ? 8 : 16 + data.Length];
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(0), (ushort)type);
            BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(2), (ushort)sub);
            BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), a);
            if (type != 8)
            {
                BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(8), b);
                BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(12), data.Length);
                data.CopyTo(frame, 16);
            }
            try
            {
                lock (writeLock)
                {
                    stream.Write(frame, 0, frame.Length);
                }
            }
            catch (Exception)
            {
            }
        }

        bool ReadFully(byte[] buf)
        {
            int got = 0;
            while (got < buf.Length)
            {
                int n = stream.Read(buf, got, buf.Length - got);
                if (n <= 0)
                {
                    return false;
                }
                got += n;
            }
            return true;
        }

        // Closes the socket and ends the session (once, however often it is called).
        public void Close()
        {
            try
            {
                client.Close();
            }
            catch (Exception)
            {
            }
            state.EndSession(this);
        }
    }
}
