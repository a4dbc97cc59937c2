/*
 * Restores every player to full state and respawns each one at its spawn position, broadcasting
 * both steps to all peers.
 */
using OpenTK;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa;
using DortaZa.Networking;
using Color = DortaZa.Color;

namespace ARPGGame.ScriptNodes
{
    public class RespawnPlayers : BaseScriptNode
    {
        public RespawnPlayers(Sprite icon, Color color)
            : base(icon, color, true)
        {

        }

        public override bool SyncExecution
        {
            get
            {
                return false;
            }
        }

        public override void OnExecute()
        {
			Vector2 spawnPos;
            foreach (PlayerInfo player in GameBase.Instance.Players)
            {
                player.Rejuvenate();
                Network.SendToAll("Respawn", player.PeerID);

                // SpawnPlayer runs before the second broadcast, which reads the NodeId from
                // player.Actor after spawning.
                spawnPos = GameBase.Instance.GetSpawnPos(player);
                GameBase.Instance.SpawnPlayer(player, spawnPos, -1);
                Network.SendToAll("SpawnPlayer", player.PeerID, spawnPos, player.Actor.NodeId);
            }
        }
    }
}
