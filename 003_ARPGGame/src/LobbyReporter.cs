/*
 * Schedules lobby listings with the master server using one millisecond countdown.
 * DataWasRefreshed arms a 5-second delay. Update, given the elapsed time, sends a report when the
 * countdown runs out, then waits 45 seconds before the next one. When networking is off, a
 * positive countdown triggers one CloseServerListing and parks the timer at -1, so the close
 * request is sent once.
 */
using System.Diagnostics.CodeAnalysis;

namespace ARPGGame
{
    internal class LobbyReporter
    {
        public LobbyReporter()
        {
            // A zero start means the first Update with networking enabled reports at once.
            this.reportLobbyTimer = 0;
        }

        public void DataWasRefreshed()
        {
            this.reportLobbyTimer = 5000;
        }

        public void Update(int ms)
        {
            if (DortaZa.Networking.Network.Enabled)
            {
                this.reportLobbyTimer -= ms;
                if (this.reportLobbyTimer <= 0)
                {
                    this.ReportLobby();
                }
            }
            else
            {
                if (this.reportLobbyTimer > 0)
                {
                    MasterServerCommunicator.CloseServerListing();
                    this.reportLobbyTimer = -1;
                }
            }
        }

        private void ReportLobby()
        {
            // The timer is rearmed before the server check, so a client also waits 45 seconds
            // instead of calling this again on every frame.
            this.reportLobbyTimer = 45000;
            if (!DortaZa.Networking.Network.IsServer)
            {
                return;
            }
            // The callback runs on the game thread through the communicator's response queue. It
            // gives the returned address to the lobby menu and marks the game joinable with that
            // address.
            MasterServerCommunicator.ReportLobby(delegate(string ip)
            {
                GameBase game = GameBase.Instance;
                Menus.LobbyMenu lobbyMenu = (game != null) ? game.GetMenu<Menus.LobbyMenu>() : null;
                if (lobbyMenu != null)
                {
                    lobbyMenu.hostIp = ip;
                    lobbyMenu.RefreshSlots();
                }
                this.reportLobbyTimer = 45000;
                DortaZa.SteamManager.SetJoinable(ip, DortaZa.SteamManager.Steam.SteamID);
            }, this.GameName, GamePlayers.UserName, this.NumPlayers, this.Modification, this.Private, this.ServerState, this.Act, this.Level);
        }

        public string GameName;

        public int NumPlayers;

        public bool Private;

        public string Modification;

        public ServerState ServerState;

        public string Act;

        public string Level;

        private int reportLobbyTimer;
    }
}
