/*
 * Lists fifteen menu screens, from MAIN to GAME_OVER.
 */
namespace ARPGGame
{
    public enum MenuType
    {
        MAIN, HUD, OPTIONS, LOBBY, SHOP, ESCAPE, MESSAGE, LOADING, LOAD, USERNAME, SERVER_LIST, PICK_LEVEL, END, STATISTICS, GAME_OVER
    }
}
