/*
 * Sends messages between a host and clients that each live in their own application domain, and
 * checks what reaches the handlers. Network is started with NetTestHandler as its handler type. A
 * message named Greet or Note then calls the static method of that name, with the sender's peer id
 * first and the sent arguments after. Join makes a domain, creates a NetTestClient there and waits
 * for it to join. Pump steps the host and every client until a condition holds. Dispose shuts down
 * the host, then the clients, then unloads their domains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Threading;
using System.Xml.Linq;
using DortaZa;
using DortaZa.Networking;
using OpenTK;
using Xunit;

namespace Tests
{
    public static class NetTestHandler
    {
        /// <summary>
        /// There is one log per application domain, since each domain has its own static fields.
        /// </summary>
        public static List<string> Log = new List<string>();

        public static void Greet(int peerId, string text, int number, Vector2 pos, SValue data)
        {
            // Invariant culture keeps 1.5 written with a dot, whatever the machine's locale.
            Log.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3} {4} {5}",
                peerId, text, number, pos.X, pos.Y, data.GetObject().Get("n").GetInteger()));
        }

        public static void Note(int peerId, string text)
        {
            Log.Add(peerId + " " + text);
        }

        /// <summary>
        /// Clears the log and starts Network with a 3000 ms connect timeout and this class as the
        /// handler type.
        /// </summary>
        public static void Setup()
        {
            Log.Clear();
            Network.Initialize(XDocument.Parse("<network><connect-timeout>3000</connect-timeout></network>"), typeof(NetTestHandler));
        }

        public static void SendGreeting(Action<string, object[]> send)
        {
            var data = new SObject();
            data.Set("n", 7);
            // The arguments cover a string, an int, a Vector2 and an SValue object holding n = 7.
            send("Greet", new object[] { "hi", 5, new Vector2(1.5f, -2f), data });
        }
    }

    /// <summary>A client in its own application domain, so that it has its own Network.</summary>
    public class NetTestClient : MarshalByRefObject
    {
        public bool Joined;

        /// <summary>
        /// Returns a copy as a string array, which can be passed back to the test's domain.
        /// </summary>
        public string[] Log { get { return NetTestHandler.Log.ToArray(); } }

        public void Join(int port)
        {
            NetTestHandler.Setup();
            Network.JoinGame("test", "127.0.0.1", port, () => Joined = true, (peer, reason) => NetTestHandler.Log.Add("gone " + peer));
        }

        public void Update() { Network.Update(); }

        public void Greet() { NetTestHandler.SendGreeting(Network.SendToHost); }

        public void ShutDown() { Network.ShutDown(); }
    }

    public class NetworkTests : IDisposable
    {
        List<AppDomain> domains = new List<AppDomain>();
        List<NetTestClient> clients = new List<NetTestClient>();

        void Host(int port)
        {
            NetTestHandler.Setup();
            Network.HostGame("test", port, (peer, reason) => NetTestHandler.Log.Add("gone " + peer));
        }

        NetTestClient Join(int port)
        {
            // The domain name carries a running count, so each client domain gets a distinct name.
            AppDomain domain = AppDomain.CreateDomain("client" + domains.Count, null, AppDomain.CurrentDomain.SetupInformation);
            domains.Add(domain);
            var client = (NetTestClient)domain.CreateInstanceAndUnwrap(typeof(NetTestClient).Assembly.FullName, typeof(NetTestClient).FullName);
            clients.Add(client);
            client.Join(port);
            Pump(() => client.Joined);
            return client;
        }

        void Pump(Func<bool> done)
        {
            var time = Stopwatch.StartNew();
            // Updates every peer about every 5 ms for at most five seconds; the assertion
            // afterwards fails the test on timeout.
            while (!done() && time.ElapsedMilliseconds < 5000)
            {
                Network.Update();
                foreach (NetTestClient client in clients)
                    client.Update();
                Thread.Sleep(5);
            }
            Assert.True(done());
        }

        public void Dispose()
        {
            Network.ShutDown(true);
            foreach (NetTestClient client in clients)
                client.ShutDown();
            foreach (AppDomain domain in domains)
                AppDomain.Unload(domain);
        }

        [Fact]
        public void MessagesReachTheOtherSidesHandler()
        {
            Host(39501);
            NetTestClient client = Join(39501);

            client.Greet();
            Pump(() => NetTestHandler.Log.Count == 1);
            // The host sees the client as peer 1: "1 hi 5 1.5 -2 7".
            Assert.Equal("1 hi 5 1.5 -2 7", NetTestHandler.Log[0]);

            NetTestHandler.SendGreeting(Network.SendToAll);
            Pump(() => client.Log.Length == 1);
            // The client sees the host as peer 0.
            Assert.Equal("0 hi 5 1.5 -2 7", client.Log[0]);
        }

        [Fact]
        public void SendToAllExceptSkipsThePeer()
        {
            Host(39502);
            NetTestClient first = Join(39502);
            NetTestClient second = Join(39502);

            // Peer 1 is the first client joined, so only the second client gets "skip". Both get
            // "all", in send order.
            Network.SendToAllExcept(1, "Note", "skip");
            Network.SendToAll("Note", "all");
            Pump(() => first.Log.Length == 1 && second.Log.Length == 2);
            Assert.Equal(new[] { "0 all" }, first.Log);
            Assert.Equal(new[] { "0 skip", "0 all" }, second.Log);
        }

        [Fact]
        public void DroppedClientCallsDisconnect()
        {
            Host(39503);
            NetTestClient client = Join(39503);

            client.ShutDown();
            Pump(() => NetTestHandler.Log.Count == 1);
            // The host's disconnect callback logs the dropped client's peer id.
            Assert.Equal("gone 1", NetTestHandler.Log[0]);
        }
    }
}
