/*
 * Talks to the HTTP master server that lists hosted games without blocking the game loop. Each
 * request starts from a delegate run through BeginInvoke. Any result is wrapped in an Action and
 * pushed onto a concurrent queue. Update drains that queue on its caller's thread before ticking
 * the LobbyReporter, so every callback runs there. Initialize must run first, because Update and
 * the lobby properties use the queue and reporter it creates. Network and parse failures are
 * swallowed, so a callback is simply never called when its request fails.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Net;
using System.Text;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.Networking;

namespace ARPGGame
{
    internal static class MasterServerCommunicator
    {
        public static void Initialize()
        {
            MasterServerCommunicator.responses = new ConcurrentQueue<Action>();
            MasterServerCommunicator.lobbyReporter = new LobbyReporter();
        }

        public static void Update(int ms)
        {
            Action action;
            // Runs every callback queued by worker threads since the last call. Callbacks queued
            // while draining also run in this same loop.
            while (MasterServerCommunicator.responses.TryDequeue(out action))
            {
                action();
            }
            lobbyReporter.Update(ms);
        }

        /// <summary>
        /// Each setter stores the value in the reporter and restarts its 5-second countdown.
        /// Several changes made within 5 seconds of each other therefore lead to one report, sent
        /// after the last change.
        /// </summary>
        public static string GameName
        {
            get
            {
                return lobbyReporter.GameName;
            }
            set
            {
                lobbyReporter.GameName = value;
                lobbyReporter.DataWasRefreshed();
            }
        }

        public static int NumPlayers
        {
            get
            {
                return lobbyReporter.NumPlayers;
            }
            set
            {
                lobbyReporter.NumPlayers = value;
                lobbyReporter.DataWasRefreshed();
            }
        }

        public static bool Private
        {
            get
            {
                return lobbyReporter.Private;
            }
            set
            {
                lobbyReporter.Private = value;
                lobbyReporter.DataWasRefreshed();
            }
        }

        public static string Modification
        {
            get
            {
                return lobbyReporter.Modification;
            }
            set
            {
                lobbyReporter.Modification = value;
                lobbyReporter.DataWasRefreshed();
            }
        }

        public static ServerState ServerState
        {
            get
            {
                return lobbyReporter.ServerState;
            }
            set
            {
                lobbyReporter.ServerState = value;
                lobbyReporter.DataWasRefreshed();
            }
        }

        public static string Act
        {
            get
            {
                return lobbyReporter.Act;
            }
            set
            {
                lobbyReporter.Act = value;
                lobbyReporter.DataWasRefreshed();
            }
        }

        public static string Level
        {
            get
            {
                return lobbyReporter.Level;
            }
            set
            {
                lobbyReporter.Level = value;
                lobbyReporter.DataWasRefreshed();
            }
        }

        public static void CheckVersion(Action<int> onGotVersion)
        {
            // Runs when the response arrives. The first line of version.txt must be a plain
            // integer, and the parsed value reaches onGotVersion only through the queue.
            AsyncCallback onDone = delegate(IAsyncResult req)
            {
                try
                {
                    using (StreamReader streamReader = new StreamReader(((WebRequest)req.AsyncState).EndGetResponse(req).GetResponseStream()))
                    {
                        string text = streamReader.ReadLine();
                        int latestVersion = int.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
                        responses.Enqueue(delegate()
                        {
                            onGotVersion(latestVersion);
                        });
                    }
                }
                catch (Exception)
                {
                }
            };
            Action action = delegate()
            {
                try
                {
                    HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(MasterServerCommunicator.masterServer + "version.txt");
                    httpWebRequest.BeginGetResponse(onDone, httpWebRequest);
                }
                catch (WebException)
                {
                }
            };
            // BeginInvoke moves request creation off the calling thread. No EndInvoke is called,
            // so the delegate's own result is discarded.
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Posts the lobby fields as a form to host_game.php, adding the local Steam ID and the net
        /// version, with a blocking WebClient upload on the worker thread. A reply of the form "s:
        /// &lt;address&gt;" queues onReportedLobby with the second word; any other reply does
        /// nothing.
        /// </summary>
        public static void ReportLobby(Action<string> onReportedLobby, string gameName, string userName, int numPlrs, string mod, bool priv, ServerState state, string act, string level)
        {
            Action action = delegate()
            {
                try
                {
                    using (WebClient webClient = new WebClient())
                    {
                        System.Collections.Specialized.NameValueCollection nameValueCollection = new System.Collections.Specialized.NameValueCollection();
                        nameValueCollection.Add("steamid", DortaZa.SteamManager.Steam.SteamID.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        nameValueCollection.Add("name", gameName);
                        nameValueCollection.Add("host", userName);
                        nameValueCollection.Add("players", numPlrs.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        nameValueCollection.Add("map", mod);
                        nameValueCollection.Add("version", ResourceContext.NetVersion.ToString(System.Globalization.CultureInfo.InvariantCulture));
                        // Booleans and enums travel as integers, e.g. priv true is sent as "1" and
                        // the state as its numeric value.
                        nameValueCollection.Add("private", (priv ? 1 : 0).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        nameValueCollection.Add("state", ((int)state).ToString(System.Globalization.CultureInfo.InvariantCulture));
                        nameValueCollection.Add("act", act);
                        nameValueCollection.Add("level", level);
                        byte[] bytes = webClient.UploadValues(MasterServerCommunicator.masterServer + "host_game.php", "POST", nameValueCollection);
                        // The reply is decoded as ASCII and split on single spaces, so the address
                        // is the text between the first and second space.
                        string reply = Encoding.ASCII.GetString(bytes);
                        string[] words = reply.Split(new char[] { ' ' });
                        if (words.Length >= 2 && words[0] == "s:")
                        {
                            responses.Enqueue(delegate()
                            {
                                onReportedLobby(words[1]);
                            });
                        }
                    }
                }
                catch (WebException)
                {
                }
            };
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Sends a bare request to remove_game.php with no form data and ignores whatever comes
        /// back; only WebException from creating the request is caught.
        /// </summary>
        public static void CloseServerListing()
        {
            AsyncCallback onDone = delegate(IAsyncResult result)
            {
            };
            Action action = delegate()
            {
                try
                {
                    WebRequest webRequest = WebRequest.Create(MasterServerCommunicator.masterServer + "remove_game.php");
                    webRequest.BeginGetResponse(onDone, null);
                }
                catch (WebException)
                {
                }
            };
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Posts the net version to the listing script. When the first reply line is exactly "s:",
        /// games are read as blocks of nine lines: address, Steam ID, name, host, player count,
        /// map, state number, act and level. A malformed number anywhere throws into the catch, so
        /// the whole list is dropped rather than delivered in part.
        /// </summary>
        public static void FetchGames(Action<IEnumerable<Menus.ServerSlot>> onFetchedGames)
        {
            AsyncCallback onDone = delegate(IAsyncResult req)
            {
                try
                {
                    WebResponse webResponse = ((WebRequest)req.AsyncState).EndGetResponse(req);
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string text = streamReader.ReadLine();
                        if (text == "s:")
                        {
                            List<Menus.ServerSlot> list = new List<Menus.ServerSlot>();
                            // A truncated last block leaves null string fields, or throws on one
                            // of the numeric lines.
                            while (!streamReader.EndOfStream)
                            {
                                var serverSlot = new Menus.ServerSlot();
                                serverSlot.IP = streamReader.ReadLine();
                                serverSlot.SteamID = ulong.Parse(streamReader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                                serverSlot.Name = streamReader.ReadLine();
                                serverSlot.Host = streamReader.ReadLine();
                                serverSlot.NumPlayers = int.Parse(streamReader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                                serverSlot.Map = streamReader.ReadLine();
                                // Ping is not part of the reply and starts at -1.
                                serverSlot.Ping = -1;
                                serverSlot.State = (ServerState)int.Parse(streamReader.ReadLine(), System.Globalization.CultureInfo.InvariantCulture);
                                serverSlot.Act = streamReader.ReadLine();
                                serverSlot.Level = streamReader.ReadLine();
                                list.Add(serverSlot);
                            }
                            responses.Enqueue(delegate()
                            {
                                onFetchedGames(list);
                            });
                        }
                    }
                }
                catch (Exception)
                {
                }
            };
            Action action = delegate()
            {
                try
                {
                    WebRequest webRequest = WebRequest.Create(MasterServerCommunicator.masterServer + "list_games_1.23.php");
                    webRequest.Method = "POST";
                    webRequest.ContentType = "application/x-www-form-urlencoded";
                    // The form body is written and its stream closed before BeginGetResponse is
                    // called.
                    using (StreamWriter streamWriter = new StreamWriter(webRequest.GetRequestStream()))
                    {
                        // The body is url-encoded by hand and carries only the version field,
                        // escaped to match the form content type.
                        streamWriter.Write("version=" + Uri.EscapeDataString(ResourceContext.NetVersion.ToString(System.Globalization.CultureInfo.InvariantCulture)));
                    }
                    webRequest.BeginGetResponse(onDone, webRequest);
                }
                catch (WebException)
                {
                }
            };
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// Reads the first line of ip.php. When that line has the form "s: &lt;address&gt;", it
        /// queues onGetIP with the address.
        /// </summary>
        public static void GetIP(Action<string> onGetIP)
        {
            AsyncCallback onDone = delegate(IAsyncResult req)
            {
                try
                {
                    WebResponse webResponse = ((WebRequest)req.AsyncState).EndGetResponse(req);
                    using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
                    {
                        string text = streamReader.ReadLine();
                        string[] words = text.Split(new char[] { ' ' });
                        if (words.Length >= 2 && words[0] == "s:")
                        {
                            responses.Enqueue(delegate()
                            {
                                onGetIP(words[1]);
                            });
                        }
                    }
                }
                catch (Exception)
                {
                }
            };
            Action action = delegate()
            {
                try
                {
                    WebRequest webRequest = WebRequest.Create(MasterServerCommunicator.masterServer + "ip.php");
                    webRequest.BeginGetResponse(onDone, webRequest);
                }
                catch (WebException)
                {
                }
            };
            action.BeginInvoke(null, null);
        }

        /// <summary>
        /// The base address is read once from ARPG_MASTER_SERVER, with a built-in default as
        /// fallback. Script names are appended directly, so the value must end with a slash.
        /// </summary>
        private static readonly string masterServer = Environment.GetEnvironmentVariable("ARPG_MASTER_SERVER") ?? "http://masterserver.example/hwms/";

        /// <summary>
        /// Worker threads fill this queue and only Update drains it. ConcurrentQueue lets both
        /// sides use it without a lock.
        /// </summary>
        private static ConcurrentQueue<Action> responses;

        /// <summary>
        /// Holds the lobby fields and the report countdown behind the static properties.
        /// </summary>
        private static LobbyReporter lobbyReporter;
    }
}
