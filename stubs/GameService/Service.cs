// Stand-in for the game service as a whole: the HTTP API (HttpListener) and the omis socket (TcpListener),
// both on 127.0.0.1 only, over one in-memory State. Tests start it in-process on free ports.
// The DP stand-in hooks in through the partial methods below, implemented in DP.cs.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Web;

namespace GameService
{
    public partial class Service : IDisposable
    {
        public readonly State State;
        public string ApiUrl { get; private set; }
        public int OmisPort { get; private set; }

        HttpListener http;
        TcpListener omis;
        Api api;
        volatile bool running;

        partial void StartDP();
        partial void StopDP();
        partial void OperatorCommand(string line, ref bool handled);

        // dataPath null: service-data.xml beside the assembly.
        public Service(string dataPath)
        {
            State = new State(dataPath ?? Path.Combine(AppContext.BaseDirectory, "service-data.xml"));
        }

        public void Start()
        {
            Start(0, 0);
        }

        // Port 0: a free one.
        public void Start(int httpPort, int omisPort)
        {
            omis = new TcpListener(IPAddress.Loopback, omisPort);
            omis.Start();
            OmisPort = ((IPEndPoint)omis.LocalEndpoint).Port;
            State.OmisPort = OmisPort;
            for (int attempt = 0; http == null; attempt++)
            {
                int port = httpPort != 0 ? httpPort : FreePort();
                HttpListener listener = new HttpListener();
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                try
                {
                    listener.Start();
                    http = listener;
                    ApiUrl = "http://127.0.0.1:" + port;
                }
                catch (HttpListenerException)
                {
                    if (httpPort != 0 || attempt >= 10)
                    {
                        omis.Stop();
                        throw;
                    }
                }
            }
            api = new Api(State, ApiUrl);
            running = true;
            new Thread(AcceptHttp) { IsBackground = true, Name = "service http" }.Start();
            new Thread(AcceptOmis) { IsBackground = true, Name = "service omis" }.Start();
            StartDP();
            State.Log("HTTP " + ApiUrl + ", omis socket 127.0.0.1:" + OmisPort);
        }

        static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        // Closes that player's socket: the session ends as for a lost connection.
        public void Drop(int poid)
        {
            State.Drop(poid);
        }

        // An operator command (besides quit); false if nobody knows it.
        public bool Command(string line)
        {
            bool handled = false;
            OperatorCommand(line, ref handled);
            return handled;
        }

        public void Stop()
        {
            if (!running)
            {
                return;
            }
            running = false;
            StopDP();
            try
            {
                http.Close();
            }
            catch (Exception)
            {
            }
            omis.Stop();
            List<Session> sessions;
            lock (State.Sync)
            {
                sessions = State.Sessions.Values.ToList();
            }
            foreach (Session s in sessions)
            {
                s.Close();
            }
        }

        public void Dispose()
        {
            Stop();
        }

        void AcceptOmis()
        {
            while (running)
            {
                try
                {
                    new Session(State, omis.AcceptTcpClient());
                }
                catch (Exception)
                {
                }
            }
        }

        void AcceptHttp()
        {
            while (running)
            {
                try
                {
                    HttpListenerContext context = http.GetContext();
                    ThreadPool.QueueUserWorkItem(_ => Serve(context));
                }
                catch (Exception)
                {
                }
            }
        }

        void Serve(HttpListenerContext context)
        {
            try
            {
                NameValueCollection q = HttpUtility.ParseQueryString(context.Request.Url.Query);
                if (context.Request.HttpMethod == "POST")
                {
                    using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    {
                        q.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                    }
                }
                string name = context.Request.Url.AbsolutePath.Trim('/');
                string text;
                string type = "text/xml; charset=utf-8";
                byte[] picture = null;
                if (name == "mall")
                {
                    text = api.Mall(q);
                    type = "text/html; charset=utf-8";
                }
                else if (name == "ad.png")
                {
                    // the ad picture (a blank placeholder) for the data file's Ad_PIC entries
                    text = "";
                    picture = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, name));
                    type = "image/png";
                }
                else
                {
                    text = api.Handle(name, q);
                }
                if (text == null)
                {
                    context.Response.StatusCode = 404;
                    text = "no such path";
                    type = "text/plain";
                }
                byte[] body = picture ?? Encoding.UTF8.GetBytes(text);
                context.Response.ContentType = type;
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception e)
            {
                State.Log("HTTP error: " + e.Message);
                try
                {
                    context.Response.Abort();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
