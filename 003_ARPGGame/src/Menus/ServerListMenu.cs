/*
 * Shows the servers fetched from the master server in a scrolling list, with name, state, player
 * count and ping per row and a level panel for the focused server. Construction loads the layout,
 * caching one widget per visible row, and then requests data. LoadRealData prepares network
 * pinging, asks MasterServerCommunicator for games, replaces allServers and pings each server;
 * GotServerPing stores each reply's ping and redraws. Every RefreshSlots clears focus and resets
 * the level panel, and Join and Back shut the network down before changing menus.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using DortaZa;
using DortaZa.Networking;
using System.Net.Sockets;
using ARPGGame.GUI;

namespace ARPGGame.Menus {
    public class ServerListMenu : GameMenu {
        private ScrollWidget scrollWidget;
        /// <summary>
        /// One widget per visible row, from "slot0" upward, sized by ItemsInView.
        /// </summary>
        private Widget[] slotWidgets;
        private ServerSlot[] slots;

        private List<ServerSlot> allServers;

        /// <summary>The currently focused server.</summary>
        private int focusedSlot;

        public ServerListMenu(GameBase gameBase, ResourceBank resBank) : base(gameBase) {
            this.allServers = new List<ServerSlot>();
            LoadGUI(new GUILoader(resBank, this), resBank);

            // Data loading comes after LoadGUI because its callback calls RefreshSlots, which
            // reads scrollWidget and slotWidgets.
            LoadRealData();
        }

        public override void LoadGUI(GUILoader loader, ResourceBank resBank) {
            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/server-list.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
            scrollWidget = (ScrollWidget) Document.GetWidget("scroll");
            slotWidgets = new GUI.Widget[scrollWidget.ItemsInView];

            for (int i = 0; i < slotWidgets.Length; i++)
                slotWidgets[i] = Document.GetWidget("slot" + i);

            RefreshSlots();
        }

        public override void Back(bool menu) {
            Network.ShutDown(false);
            game.CloseMenu(MenuType.SERVER_LIST);
        }

        /// <summary>
        /// Called with no arguments it resets the panel; map is a modification ID, while act and
        /// level are language keys shown as two lines in "location".
        /// </summary>
        public void SetLevel(string map = "", string act = "", string level = "")
        {
            var info = game.modList.GetModification(map);
            if (info == null) {
                // An unresolved map keeps the panel visible with the error text only when a map
                // was given, so the argument-free call hides it.
                Document.GetWidget("level-info").Visible = (map!="");
                ((TextWidget) Document.GetWidget("level")).SetText(LanguageManager.Get("err.missing"));
                Document.GetWidget("image").Visible = false;
            } else {
                Document.GetWidget("level-info").Visible = true;
                ((TextWidget) Document.GetWidget("level")).SetText(info.Name);
                if (info.Icon != null) {
                    SpriteWidget image = (SpriteWidget) Document.GetWidget("image");
                    image.Visible = true;
                    Sprite sprite = new Sprite(info.Icon, new SpriteFrames(new Tuple<int, Point, Rectangle>(100, Point.Empty, new Rectangle(0,0,80,60))), 1, false, null);
                    image.SetSprite(sprite);
                } else {
                    Document.GetWidget("image").Visible = false;
                }
            }

            ((TextWidget)Document.GetWidget("location")).SetText(LanguageManager.Get(act) + "\n" + LanguageManager.Get(level));
        }

        public void RefreshSlots() {
            this.slots = new ServerSlot[Math.Min(slotWidgets.Length, allServers.Count)];

            this.scrollWidget.NumItems = allServers.Count;

            int i = 0;

            // Visible row i shows allServers[i + ScrollPosition].
            for (; i < this.slots.Length; i++) {
                ServerSlot server = allServers[i + this.scrollWidget.ScrollPosition];

                this.slots[i] = server;

                Widget slot = Document.GetWidget("slot"+i);
                slot.Visible = true;
                ((TextWidget)slot.GetWidget("name")).SetText(server.Name);
                ((TextWidget)slot.GetWidget("state")).SetText(LanguageManager.Get((server.State==ServerState.InLobby) ? "m.sstatus.lobby" : "m.sstatus.game"));
                ((TextWidget)slot.GetWidget("players")).SetText(server.NumPlayers + "/4");
                ((TextWidget)slot.GetWidget("ping")).SetText(server.Ping==-1 ? "?" : server.Ping.ToString());
            }

            for (; i < this.slotWidgets.Length; i++) 
                Document.GetWidget("slot"+i).Visible = false;
            
            // Focus is dropped on every refresh, including each one caused by an incoming ping;
            // only the scroll callback restores it.
            this.focusedSlot = -1;
            SetLevel();
        }

        private void Join(int slot) {
            // Rows beyond the visible window are ignored.
            if (slot >= slots.Length)
                return;
            // The ping network is shut down before the lobby is told to join the chosen host by IP
            // and Steam ID.
            Network.ShutDown(false);
            LobbyMenu.SetJoinHost(slots[slot].IP, slots[slot].SteamID);
            game.SetMenu(MenuType.LOBBY, false, false, 4);
        }

        /// <summary>Focuses or unfocuses a slot.</summary>
        /// <param name="slot">Slot to focus or unfocus.</param>
        private void Focus(int slot, bool focus) {
            if (focus && slot < slots.Length) {
                this.focusedSlot = slot;
                SetLevel(slots[slot].Map, slots[slot].Act, slots[slot].Level);
            } else if (this.focusedSlot == slot) {
                this.focusedSlot = -1;
                SetLevel();
            }
        }

        #region Functions

        public override Action<GUI.Widget> GetFunction(string name) {
            switch (name) {
                case "back":
                    return w => Back(false);
                case "refresh":
                    return delegate {
                               // Resetting the scroll position first keeps row indexes inside a
                               // list that may come back shorter.
                               scrollWidget.ScrollPosition = 0;
                               LoadRealData();
                    };
                case "scroll":
                    return delegate(GUI.Widget w) {
                        // Focus is kept by visible row index across the refresh.
                        int slot = focusedSlot;
                        RefreshSlots();
                        if (slot != -1)
                            Focus(slot, true);
                    };
            }
            if (name != null) {
                // Names take the form "join N" or "focus N", where N is a visible row index parsed
                // with the invariant culture.
                string[] selecting = name.Split(' ');
                switch (selecting[0]) {
                    case "join":
                        return delegate { Join(int.Parse(selecting[1], CultureInfo.InvariantCulture)); };
                    case "focus":
                        return delegate(GUI.Widget w) { Focus(int.Parse(selecting[1], CultureInfo.InvariantCulture), w.HasFocus); };
                }
            }
            return null;
        }

        #endregion

        private void LoadRealData() {
            try {
                // Pinging is prepared only when the network is not already enabled; a
                // SocketException there abandons the fetch and leaves the current list unchanged.
                if (!Network.Enabled)
                    Network.PrepareServerPinging(LobbyMenu.NetworkID, LobbyMenu.port);
            } catch (SocketException) {
                return;
            }

            // The callback replaces the whole list, so servers no longer in the master listing
            // disappear, and then each returned server gets a ping request.
            Action<IEnumerable<ServerSlot>> cb = delegate(IEnumerable<ServerSlot> servers) {
                this.allServers.Clear();
                this.allServers.AddRange(servers);

                foreach (ServerSlot server in servers)
                    Network.PingServer(server.SteamID, server.IP, LobbyMenu.port, GotServerPing);

                RefreshSlots();
            };
            MasterServerCommunicator.FetchGames(cb);
        }

        private void GotServerPing(ulong steamId, string ip, int ping) {
            foreach (ServerSlot slot in allServers) {
                bool ye = false;
                // A reply is matched by SteamID when one is given, otherwise by IP, and only the
                // first matching server is updated.
                if (steamId != 0) {
                    if (steamId == slot.SteamID) ye = true;
                } else {
                    if (slot.IP == ip) ye = true;
                }
                if (ye) {
                    // For Steam servers the first reply only triggers a second ping and its time
                    // is discarded, so the stored ping comes from a later reply; servers matched
                    // by IP store the first reply.
                    if (steamId != 0 && !slot.DoneFirstPing) {
                        slot.DoneFirstPing = true;
                        Network.PingServer(slot.SteamID, slot.IP, LobbyMenu.port, GotServerPing);
                    } else {
                        // A reply of 12000 ms is stored as 9999.
                        slot.Ping = Math.Min(9999, ping);
                        RefreshSlots();
                    }
                    break;
                }
            }
        }

        private void LoadBogusData() {
            Random rng = new Random();

            IList<ModificationInfo> allMods = this.game.modList.GetModifications();

            for (int i = 0; i < 20; i++) {
                ServerSlot slot = new ServerSlot();

                StringBuilder sb = new StringBuilder();
                for (int j = 0, k = rng.Next(5, 17); j < k; j++)
                    sb.Append(Convert.ToChar(rng.Next(65, 26 + 65)));
                slot.Host = sb.ToString();
                slot.Name = slot.Host;

                slot.NumPlayers = rng.Next(1, 5);
                slot.Ping = rng.Next(0,5)==0 ? -1 : rng.Next(1, 2500);
                slot.State = (ServerState) rng.Next(0, 2);
                slot.Act = "lvl.act" + rng.Next(1, 5);
                slot.Level = "lvl.floor?floor=" + rng.Next(1, 25);

                byte[] ip = new byte[4];
                rng.NextBytes(ip);
                slot.IP = ip[0] + "." + ip[1] + "." + ip[2] + "." + ip[3];

                if (rng.Next(0, 2) == 0)
                    slot.Map = allMods[rng.Next(allMods.Count)].ID;
                else
                    slot.Map = rng.Next().ToString();

                allServers.Add(slot);
            }
        }
    }

    /// <summary>
    /// Plain data for one listed server; DoneFirstPing records that the first Steam ping reply has
    /// already arrived.
    /// </summary>
    class ServerSlot {
        public string IP;
        public ulong SteamID;
        public string Name;
        public string Host;

        public string Map;
        public int NumPlayers;
        public int Ping;
        public ServerState State;

        public string Act;
        public string Level;

        public bool DoneFirstPing;
    }
}
