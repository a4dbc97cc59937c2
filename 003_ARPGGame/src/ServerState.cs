/*
 * Two server phases: InLobby and InGame.
 */
namespace ARPGGame
{
    public enum ServerState
    {
        InLobby, InGame
    }
}
