/*
 * Runs the game's multiplayer messaging. Initialize registers every public static method declared
 * on the given types by name, and HostGame or JoinGame opens the sockets. One background thread
 * per connection reads length-prefixed frames into a shared queue. Update, called from the game
 * loop, drains UDP ping replies and that queue on the calling thread, so handshakes, relaying,
 * handler calls and the joined and disconnected callbacks all run there. Initialize must come
 * before JoinGame, which needs its connect timeout, and before any message arrives. ShutDown
 * closes every socket and swaps in a fresh queue, so items the old threads leave behind are never
 * handled.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Xml.Linq;
using OpenTK;

namespace DortaZa.Networking
{
    /// <summary>
    /// Host and clients over TCP, server pings over UDP. The host is peer 0 and relays what a client
    /// sends to the other peers, naming the client as its sender. Socket threads only queue what
    /// arrives; Update hands each message to the handler method of the same name, with the sending
    /// peer's id first.
    /// </summary>
    public static class Network
    {
        /// <summary>
        /// Kinds of TCP frame: Hello is the handshake, Bye carries a reason, and the other three
        /// choose the receivers as Reaches decides. Ping and Pong reuse the values 0 and 1, but
        /// they only travel in UDP packets, so the two sets never meet.
        /// </summary>
        const byte Hello = 0, Bye = 1, ToAll = 2, ToPeer = 3, ToAllExcept = 4;
        const byte Ping = 0, Pong = 1;
        /// <summary>
        /// Every argument on the wire starts with one of these tags, written by Write and read back
        /// by Read, so both ends must agree on the values.
        /// </summary>
        const byte TNull = 0, TInt = 1, TUInt = 2, TFloat = 3, TBool = 4, TString = 5, TVector2 = 6, TSValue = 7, TBytes = 8, TList = 9;

        /// <summary>
        /// One TCP connection. Id stays -1 until the hello handshake gives it a number, and
        /// Received drops every other frame from such a peer. Reason is what the disconnected
        /// callback gets: the default, the text of a received Bye, "kick" or "version".
        /// </summary>
        class Peer
        {
            public int Id = -1;
            public string Reason = "disconnected";
            public Socket Socket;
            public NetworkStream Stream;
            public Thread Thread;
            /// <summary>
            /// The queue that was current when the connection opened. After ShutDown replaces
            /// incoming, an old thread keeps writing here, where Update no longer looks.
            /// </summary>
            public Queue<KeyValuePair<Peer, byte[]>> Inbox;
        }

        /// <summary>
        /// Keyed by method name alone, so when two registered methods share a name, the one
        /// registered last handles the message.
        /// </summary>
        static Dictionary<string, MethodInfo> handlers = new Dictionary<string, MethodInfo>();
        /// <summary>
        /// Milliseconds JoinGame waits for the TCP connect.
        /// </summary>
        static int connectTimeout;
        static string appId;
        static Action joined;
        static Action<int, string> disconnected;

        static TcpListener listener;
        static Thread acceptThread;
        static Socket udp;
        /// <summary>
        /// Peers that finished the handshake, keyed by id: the clients on a host, only the host (id
        /// 0) on a client. Only the calling thread touches it.
        /// </summary>
        static Dictionary<int, Peer> peers = new Dictionary<int, Peer>();
        /// <summary>
        /// Every socket that has a receive thread, including peers still before their hello. Locked
        /// because the accept thread adds to it.
        /// </summary>
        static List<Peer> connections = new List<Peer>();
        /// <summary>
        /// Filled by all receive threads; a null payload marks a connection that has ended.
        /// </summary>
        static Queue<KeyValuePair<Peer, byte[]>> incoming = new Queue<KeyValuePair<Peer, byte[]>>();
        /// <summary>
        /// Callbacks for pings still waiting for a pong, keyed by ping id. Entries without a reply
        /// stay until ShutDown clears them.
        /// </summary>
        static Dictionary<int, Action> pings = new Dictionary<int, Action>();
        static int pingCount;

        public static bool IsServer { get; private set; }
        public static bool IsClient { get; private set; }
        /// <summary>
        /// Also true when only the ping socket from PrepareServerPinging is open.
        /// </summary>
        public static bool Enabled { get { return IsServer || IsClient || udp != null; } }

        /// <summary>
        /// Needs a connect-timeout element under the settings root: Element returns null when it is
        /// missing, and reading Value then throws, while a non-numeric value makes int.Parse throw.
        /// </summary>
        public static void Initialize(XDocument settings, params Type[] handlerTypes)
        {
            connectTimeout = int.Parse(settings.Root.Element("connect-timeout").Value, CultureInfo.InvariantCulture);
            foreach (Type type in handlerTypes)
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.Static))
                    handlers[method.Name] = method;
        }

        /// <summary>
        /// The UDP socket takes the same port number as the TCP listener, so clients ping the port
        /// they would join on. Clients get their ids later, in Received.
        /// </summary>
        public static void HostGame(string id, int port, Action<int, string> onDisconnect)
        {
            appId = id;
            disconnected = onDisconnect;
            listener = new TcpListener(IPAddress.Any, port);
            listener.Start();
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.Bind(new IPEndPoint(IPAddress.Any, port));
            IsServer = true;

            // The thread keeps these locals, so after ShutDown nulls or replaces the statics it
            // still uses the listener and queue it started with.
            TcpListener listening = listener;
            var inbox = incoming;
            acceptThread = new Thread(delegate()
            {
                try
                {
                    // Each accepted socket becomes a Peer with Id -1. Once the listener is
                    // stopped, AcceptSocket throws and one of the catches ends the thread.
                    while (true)
                        StartReceiving(new Peer { Socket = listening.AcceptSocket(), Inbox = inbox });
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
                catch (InvalidOperationException) { }
            });
            // A background thread does not keep the process alive on exit.
            acceptThread.IsBackground = true;
            acceptThread.Start();
        }

        public static void JoinGame(string id, string host, int port, Action onJoined, Action<int, string> onDisconnect)
        {
            IsClient = true;
            Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            IAsyncResult connecting = socket.BeginConnect(host, port, null, null);
            // Waits at most connectTimeout ms. On timeout the socket is closed and a TimedOut
            // SocketException goes to the caller.
            if (!connecting.AsyncWaitHandle.WaitOne(connectTimeout))
            {
                socket.Close();
                throw new SocketException((int)SocketError.TimedOut);
            }
            // Rethrows any error from the connect itself, such as a refused connection.
            socket.EndConnect(connecting);

            appId = id;
            joined = onJoined;
            disconnected = onDisconnect;
            // On a client the host is always peer 0, and the only entry in peers.
            Peer peer = new Peer { Id = 0, Socket = socket, Inbox = incoming };
            peers[0] = peer;
            StartReceiving(peer);
            // The hello's text is the game id. The host compares it with its own appId and, on a
            // mismatch, ends the connection with reason "version".
            Send(peer, Frame(Hello, 0, 0, id, new object[0]));
        }

        public static void JoinGame(string id, ulong steamHost, Action onJoined, Action<int, string> onDisconnect)
        {
            // A Steam id gives no address to connect to; callers fall back to the host's IP.
            throw new SocketException((int)SocketError.HostNotFound);
        }

        /// <summary>
        /// Opens the socket that pings go out on and replies come back to, on any free port, as a
        /// host on this machine may hold the game port.
        /// </summary>
        public static void PrepareServerPinging(string id, int port)
        {
            // Setting appId here makes ReceivePing accept pongs carrying this game id.
            appId = id;
            udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            udp.Bind(new IPEndPoint(IPAddress.Any, 0));
        }

        /// <summary>
        /// Sends a ping to the host at ip and port; onPing receives the round trip in ms, from Update.
        /// </summary>
        public static void PingServer(ulong steamId, string ip, int port, Action<ulong, string, int> onPing)
        {
            // A fresh id for each ping lets a late pong find its own callback. The round trip is
            // counted in Environment.TickCount ms up to the moment Update handles the pong: sent
            // at 1000 and handled at 1045 gives 45.
            int id = ++pingCount;
            int sent = Environment.TickCount;
            pings[id] = delegate { onPing(steamId, ip, Environment.TickCount - sent); };
            // Uses the first IPv4 address. If the name has none, address is null and the
            // IPEndPoint constructor throws.
            IPAddress address = Array.Find(Dns.GetHostAddresses(ip), a => a.AddressFamily == AddressFamily.InterNetwork);
            udp.SendTo(Packet(Ping, id), new IPEndPoint(address, port));
        }

        /// <summary>
        /// Must be called regularly. Every handler and callback runs inside this call, on the
        /// calling thread.
        /// </summary>
        public static void Update()
        {
            // Each waiting datagram is read as one ping or pong.
            while (udp != null && udp.Available > 0)
                ReceivePing();

            var inbox = incoming;
            // Stops once incoming is replaced, for example when a handler calls ShutDown; whatever
            // is left in the old queue is dropped.
            while (inbox == incoming)
            {
                KeyValuePair<Peer, byte[]> item;
                // The lock is held only for the dequeue, so a slow handler does not block the
                // receive threads.
                lock (inbox)
                {
                    if (inbox.Count == 0)
                        return;
                    item = inbox.Dequeue();
                }
                // A null payload means the receive thread has ended.
                if (item.Value == null)
                    Disconnected(item.Key);
                else
                    Received(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Closing the sockets makes each receive thread's read fail and the thread end; with wait
        /// set, the call blocks until they have. Because incoming is replaced afterwards, the null
        /// markers those threads queue are never read, so the disconnected callback does not run
        /// for connections closed here.
        /// </summary>
        public static void ShutDown(bool wait = false)
        {
            Peer[] open;
            lock (connections)
            {
                // Copied under the lock because the accept thread adds entries and Disconnected
                // removes them.
                open = connections.ToArray();
                connections.Clear();
            }
            foreach (Peer peer in open)
                Close(peer.Socket);
            if (listener != null)
                listener.Stop();
            if (udp != null)
                udp.Close();
            if (wait)
            {
                // StartReceiving sets Thread before adding a peer to connections, so every entry
                // has one.
                foreach (Peer peer in open)
                    peer.Thread.Join();
                if (acceptThread != null)
                    acceptThread.Join();
            }
            listener = null;
            acceptThread = null;
            udp = null;
            peers.Clear();
            pings.Clear();
            incoming = new Queue<KeyValuePair<Peer, byte[]>>();
            IsServer = false;
            IsClient = false;
        }

        /// <summary>
        /// Does nothing for an unknown id. The peer gets a Bye with "kick" and a half-closed
        /// socket. Its removal and the disconnected callback, with reason "kick", follow once its
        /// receive thread sees the close and Update reads the null marker.
        /// </summary>
        public static void DisconnectPlayer(int peerId)
        {
            Peer peer;
            if (!peers.TryGetValue(peerId, out peer))
                return;
            peer.Reason = "kick";
            Leave(peer);
        }

        public static void SendToAll(string name, params object[] args)
        {
            Send(ToAll, -1, name, args);
        }

        public static void SendToAllExcept(int peerId, string name, params object[] args)
        {
            Send(ToAllExcept, peerId, name, args);
        }

        public static void SendToPeer(int peerId, string name, params object[] args)
        {
            Send(ToPeer, peerId, name, args);
        }

        public static void SendToHost(string name, params object[] args)
        {
            // A client's frames all go to the host, which routes them by kind and target. ToPeer
            // with 0 makes the host the only receiver.
            Send(ToPeer, 0, name, args);
        }

        static void Send(byte kind, int peerId, string name, object[] args)
        {
            // With no connected peers nothing is sent, for example on a host with no clients.
            if (peers.Count == 0)
                return;
            // The origin is written as 0. A host relaying a client's frame writes that client's id
            // over it, so a frame sent by the host itself arrives with origin 0.
            byte[] frame = Frame(kind, 0, peerId, name, args);
            foreach (Peer peer in peers.Values)
                if (IsClient || Reaches(kind, peerId, peer.Id))
                    Send(peer, frame);
        }

        static bool Reaches(byte kind, int peerId, int id)
        {
            // ToAll reaches every id. ToPeer with 3 reaches only id 3, and ToAllExcept with 3
            // reaches every id but 3.
            return kind == ToAll || (kind == ToPeer ? id == peerId : id != peerId);
        }

        static void Send(Peer peer, byte[] frame)
        {
            try
            {
                // Write errors are ignored. A broken connection is found by its receive thread
                // instead, which queues the null marker.
                peer.Stream.Write(frame, 0, frame.Length);
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>
        /// Tells the peer why it is being let go and closes the sending side; the peer closes in
        /// turn, which ends the connection.
        /// </summary>
        static void Leave(Peer peer)
        {
            // The receiving side stores this text as its Peer.Reason and hands it to its
            // disconnected callback when the connection closes.
            Send(peer, Frame(Bye, 0, 0, peer.Reason, new object[0]));
            try
            {
                peer.Socket.Shutdown(SocketShutdown.Send);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        static void Close(Socket socket)
        {
            try
            {
                // Shutdown can throw on a socket that is already closed or not connected; Close
                // still runs.
                socket.Shutdown(SocketShutdown.Both);
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
            socket.Close();
        }

        /// <summary>
        /// Starts the thread that queues each frame the peer sends, then null when it is gone.
        /// </summary>
        static void StartReceiving(Peer peer)
        {
            // NoDelay turns off Nagle's algorithm, so small frames go out at once instead of
            // waiting to be merged.
            peer.Socket.NoDelay = true;
            peer.Stream = new NetworkStream(peer.Socket);
            peer.Thread = new Thread(delegate()
            {
                var reader = new BinaryReader(peer.Stream);
                try
                {
                    while (true)
                    {
                        // A 4-byte length and then that many bytes. ReadBytes returns fewer bytes
                        // only when the stream ends inside a frame, and that counts as a
                        // disconnect.
                        int length = reader.ReadInt32();
                        byte[] frame = reader.ReadBytes(length);
                        if (frame.Length < length)
                            break;
                        lock (peer.Inbox)
                            peer.Inbox.Enqueue(new KeyValuePair<Peer, byte[]>(peer, frame));
                    }
                }
                catch (IOException) { }
                catch (ObjectDisposedException) { }
                // However the loop ends, exactly one null marker follows the frames, so Update
                // calls Disconnected once for each connection.
                lock (peer.Inbox)
                    peer.Inbox.Enqueue(new KeyValuePair<Peer, byte[]>(peer, null));
            });
            peer.Thread.IsBackground = true;
            // The peer is added before the thread starts, so its null marker, and the Remove in
            // Disconnected, can only come after the Add.
            lock (connections)
                connections.Add(peer);
            peer.Thread.Start();
        }

        static void Disconnected(Peer peer)
        {
            lock (connections)
                connections.Remove(peer);
            peer.Socket.Close();
            // A peer that never finished the handshake, or that was rejected for a wrong game id
            // on a host, is closed without a callback. On a client the host has id 0, so a
            // "version" rejection still reaches the callback.
            if (peer.Id < 0)
                return;
            peers.Remove(peer.Id);
            disconnected(peer.Id, peer.Reason);
        }

        static void Received(Peer peer, byte[] frame)
        {
            // The fields come in the order Frame wrote them; the length prefix was already
            // stripped by the receive thread.
            var reader = new BinaryReader(new MemoryStream(frame));
            byte kind = reader.ReadByte();
            int origin = reader.ReadInt32();
            int target = reader.ReadInt32();
            string name = reader.ReadString();

            // A Bye only records the reason. The disconnect itself is handled when the connection
            // closes.
            if (kind == Bye)
            {
                peer.Reason = name;
                return;
            }
            if (kind == Hello)
            {
                // A host sends a Bye with "version" and lets the client close. A client closes the
                // socket at once, and the host's hello is never answered.
                if (name != appId)
                {
                    peer.Reason = "version";
                    if (IsServer)
                        Leave(peer);
                    else
                        Close(peer.Socket);
                }
                else if (IsServer)
                {
                    // Takes the lowest free id from 1 upward; with clients 1 and 3 connected, the
                    // next one gets 2. The host is never in its own peers, so 0 is never handed
                    // out.
                    int id = 1;
                    while (peers.ContainsKey(id))
                        id++;
                    peer.Id = id;
                    peers[id] = peer;
                    // The reply hello lets the client check the game id in turn and then call its
                    // joined callback.
                    Send(peer, Frame(Hello, 0, 0, appId, new object[0]));
                }
                else
                    joined();
                return;
            }
            // Frames from a peer still before its hello are dropped.
            if (peer.Id < 0)
                return;
            if (IsClient)
            {
                // On a client, origin is the id the host wrote in: the sending client's, or 0 for
                // the host's own messages.
                Dispatch(origin, name, reader);
                return;
            }

            // A client's message goes on to the peers it names, sent as from that client.
            byte[] relayed = new byte[frame.Length + 4];
            var writer = new BinaryWriter(new MemoryStream(relayed));
            writer.Write(frame.Length);
            writer.Write(frame);
            // Offset 5 is the 4-byte length plus the kind byte, so this overwrites origin with the
            // true sender. A 30-byte frame becomes 34 bytes, with bytes 5 to 8 holding the
            // client's id.
            writer.Seek(5, SeekOrigin.Begin);
            writer.Write(peer.Id);
            // The sender never gets its own message back.
            foreach (Peer other in new List<Peer>(peers.Values))
                if (other != peer && Reaches(kind, target, other.Id))
                    Send(other, relayed);

            // The host handles the message itself when it is among the targets: ToAll, ToPeer 0,
            // or ToAllExcept naming another id. The reader is already past the name, at the
            // argument count.
            if (Reaches(kind, target, 0))
                Dispatch(peer.Id, name, reader);
        }

        /// <summary>
        /// The handler's first parameter gets the sending peer's id, followed by the arguments in
        /// the order they were sent. An unknown name is logged and skipped.
        /// </summary>
        static void Dispatch(int peerId, string name, BinaryReader reader)
        {
            MethodInfo method;
            if (!handlers.TryGetValue(name, out method))
            {
                Console.WriteLine("No handler for network message " + name);
                return;
            }
            ParameterInfo[] parameters = method.GetParameters();
            object[] args = new object[reader.ReadByte() + 1];
            args[0] = peerId;
            for (int i = 1; i < args.Length; i++)
            {
                args[i] = Read(reader);
                Type type = parameters[i].ParameterType;
                // Values are converted to the parameter type when it differs. An int 3 sent to a
                // float parameter arrives as 3f. Lists arrive as object[], and SValues as whatever
                // SValue.LoadStream returns.
                if (args[i] is IConvertible && !type.IsInstanceOfType(args[i]))
                    args[i] = Convert.ChangeType(args[i], type, CultureInfo.InvariantCulture);
            }
            // Static call. An exception inside the handler comes out of Update wrapped in a
            // TargetInvocationException.
            method.Invoke(null, args);
        }

        /// <summary>
        /// A frame is its length, then kind, sending peer, named peer, a text (the message name, the
        /// game id of a hello, the reason of a bye) and the arguments.
        /// </summary>
        static byte[] Frame(byte kind, int origin, int peerId, string text, object[] args)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // A 0 stands in for the length until the rest is written; the writer then seeks back
            // and writes the real length, which leaves out the 4 prefix bytes. For "Hit" with no
            // arguments: 1 + 4 + 4 + (1 + 3) + 1 = 14, so the frame is 18 bytes with prefix 14.
            writer.Write(0);
            writer.Write(kind);
            writer.Write(origin);
            writer.Write(peerId);
            writer.Write(text);
            // The argument count is a single byte, so at most 255 arguments fit.
            writer.Write((byte)args.Length);
            foreach (object arg in args)
                Write(writer, arg);
            writer.Seek(0, SeekOrigin.Begin);
            writer.Write((int)stream.Length - 4);
            return stream.ToArray();
        }

        /// <summary>
        /// The order of the tests matters. Enums go out as ints and arrive as ints. A string is
        /// tested before IEnumerable because a string is also enumerable. A byte[] goes out in one
        /// block, while any other sequence is written item by item, recursively.
        /// </summary>
        static void Write(BinaryWriter writer, object value)
        {
            if (value == null)
                writer.Write(TNull);
            else if (value is int || value is Enum)
            {
                writer.Write(TInt);
                writer.Write(Convert.ToInt32(value, CultureInfo.InvariantCulture));
            }
            else if (value is uint)
            {
                writer.Write(TUInt);
                writer.Write((uint)value);
            }
            else if (value is float)
            {
                writer.Write(TFloat);
                writer.Write((float)value);
            }
            else if (value is bool)
            {
                writer.Write(TBool);
                writer.Write((bool)value);
            }
            else if (value is string)
            {
                writer.Write(TString);
                writer.Write((string)value);
            }
            else if (value is Vector2)
            {
                var v = (Vector2)value;
                writer.Write(TVector2);
                writer.Write(v.X);
                writer.Write(v.Y);
            }
            else if (value is SValue)
                WriteSValue(writer, (SValue)value);
            else if (value is SObject)
                WriteSValue(writer, (SObject)value);
            else if (value is byte[])
            {
                writer.Write(TBytes);
                writer.Write(((byte[])value).Length);
                writer.Write((byte[])value);
            }
            else if (value is IEnumerable)
            {
                var items = new List<object>();
                foreach (object item in (IEnumerable)value)
                    items.Add(item);
                writer.Write(TList);
                writer.Write(items.Count);
                foreach (object item in items)
                    Write(writer, item);
            }
            else
                throw new ArgumentException("Cannot send a " + value.GetType().Name + " over the network");
        }

        static void WriteSValue(BinaryWriter writer, SValue value)
        {
            var stream = new MemoryStream();
            // The value is written into its own buffer first, so its byte length can go before it
            // and Read can slice out exactly those bytes.
            SValue.SaveStream(value, new BinaryWriter(stream));
            writer.Write(TSValue);
            writer.Write((int)stream.Length);
            writer.Write(stream.ToArray());
        }

        static object Read(BinaryReader reader)
        {
            // Mirrors Write tag by tag; an unknown tag throws InvalidDataException.
            switch (reader.ReadByte())
            {
                case TNull: return null;
                case TInt: return reader.ReadInt32();
                case TUInt: return reader.ReadUInt32();
                case TFloat: return reader.ReadSingle();
                case TBool: return reader.ReadBoolean();
                case TString: return reader.ReadString();
                case TVector2: return new Vector2(reader.ReadSingle(), reader.ReadSingle());
                case TSValue:
                    var stream = new MemoryStream(reader.ReadBytes(reader.ReadInt32()));
                    return SValue.LoadStream(new BinaryReader(stream));
                case TBytes: return reader.ReadBytes(reader.ReadInt32());
                case TList:
                    var items = new object[reader.ReadInt32()];
                    for (int i = 0; i < items.Length; i++)
                        items[i] = Read(reader);
                    return items;
            }
            throw new InvalidDataException("Unknown network value type");
        }

        static byte[] Packet(byte kind, int id)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream);
            // Kind, ping id and game id. There is no length prefix, because each UDP datagram
            // holds exactly one packet.
            writer.Write(kind);
            writer.Write(id);
            writer.Write(appId);
            return stream.ToArray();
        }

        /// <summary>
        /// A host answers a ping of its own game; a pinging client hands the answer to its callback.
        /// </summary>
        static void ReceivePing()
        {
            byte[] buffer = new byte[512];
            EndPoint from = new IPEndPoint(IPAddress.Any, 0);
            int length = udp.ReceiveFrom(buffer, ref from);
            var reader = new BinaryReader(new MemoryStream(buffer, 0, length));
            byte kind = reader.ReadByte();
            int id = reader.ReadInt32();
            // Packets carrying another game id are ignored.
            if (reader.ReadString() != appId)
                return;
            Action pinged;
            if (kind == Ping)
                udp.SendTo(Packet(Pong, id), from);
            else if (pings.TryGetValue(id, out pinged))
            {
                pings.Remove(id);
                pinged();
            }
        }
    }
}
