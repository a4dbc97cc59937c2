/*
 * Checks that the master server communicator fetches and parses a game list. A local HttpListener
 * answers one request with a fixed reply, and the ARPG_MASTER_SERVER environment variable points
 * the communicator at it. The communicator type is reached by reflection, so Initialize,
 * FetchGames and Update are called by name, in that order. The callback is expected to run inside
 * Update, which the test pumps until the list arrives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Xunit;

namespace Tests
{
    public class MasterServerTests
    {
        /// <summary>
        /// Reads a public field by name, since the server entry type is only handled as object
        /// here.
        /// </summary>
        static object Field(object slot, string name)
        {
            return slot.GetType().GetField(name).GetValue(slot);
        }

        [Fact]
        public void FetchGamesParsesNineLinesPerServerOnTheUpdateThread()
        {
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:8491/ms/");
            listener.Start();
            Environment.SetEnvironmentVariable("ARPG_MASTER_SERVER", "http://127.0.0.1:8491/ms/");
            string request = null;
            // Serves exactly one request on a pool thread, recording its method, path and body.
            ThreadPool.QueueUserWorkItem(delegate
            {
                HttpListenerContext ctx = listener.GetContext();
                using (var reader = new StreamReader(ctx.Request.InputStream))
                    request = ctx.Request.HttpMethod + " " + ctx.Request.Url.AbsolutePath + " " + reader.ReadToEnd();
                // After the "s:" line, each server takes nine lines: address, Steam ID, name,
                // host, player count, map, state, act and level. The second server has state 0 and
                // empty map, act and level lines.
                byte[] reply = Encoding.UTF8.GetBytes("s:\n10.0.0.2\n76561\nFirst game\nalice\n2\nmod1\n1\nact.one\nlvl.two\n127.0.0.1\n0\nSecond\nbob\n1\n\n0\n\n\n");
                ctx.Response.OutputStream.Write(reply, 0, reply.Length);
                ctx.Response.Close();
            });

            Type communicator = typeof(ARPGGame.ServerState).Assembly.GetType("ARPGGame.MasterServerCommunicator");
            communicator.GetMethod("Initialize").Invoke(null, null);
            List<object> servers = null;
            int callbackThread = 0;
            Action<IEnumerable<object>> onFetched = delegate(IEnumerable<object> list)
            {
                servers = new List<object>(list);
                callbackThread = Thread.CurrentThread.ManagedThreadId;
            };
            communicator.GetMethod("FetchGames").Invoke(null, new object[] { onFetched });
            // This runs at most 100 rounds of 50 ms, about five seconds, and Update gets 50 each
            // round.
            for (int i = 0; i < 100 && servers == null; i++)
            {
                Thread.Sleep(50);
                communicator.GetMethod("Update").Invoke(null, new object[] { 50 });
            }
            listener.Stop();

            Assert.Equal("POST /ms/list_games_1.23.php version=7", request);
            // The callback must run on the thread that calls Update, not on the pool thread that
            // served the reply.
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, callbackThread);
            Assert.Equal(2, servers.Count);
            Assert.Equal("10.0.0.2", Field(servers[0], "IP"));
            Assert.Equal(76561UL, Field(servers[0], "SteamID"));
            Assert.Equal("First game", Field(servers[0], "Name"));
            Assert.Equal("alice", Field(servers[0], "Host"));
            Assert.Equal(2, Field(servers[0], "NumPlayers"));
            Assert.Equal("mod1", Field(servers[0], "Map"));
            // Ping is not in the reply, so it stays at -1.
            Assert.Equal(-1, Field(servers[0], "Ping"));
            Assert.Equal(ARPGGame.ServerState.InGame, Field(servers[0], "State"));
            Assert.Equal("act.one", Field(servers[0], "Act"));
            Assert.Equal("lvl.two", Field(servers[0], "Level"));
            Assert.Equal("Second", Field(servers[1], "Name"));
            Assert.Equal(ARPGGame.ServerState.InLobby, Field(servers[1], "State"));
            Assert.Equal("", Field(servers[1], "Level"));
        }
    }
}
