using System.Collections;
using System.Collections.Generic;
using DortaZa;
using ARPGGame.GUI;
using ARPGGame.Menus;
using ARPGGame.ScriptNodes;

namespace ARPGGame
{
    /// <summary>
    /// The open menus, bottom first, at most one of each MenuType. MAIN and HUD are base screens
    /// and close every other menu; the rest open on top.
    /// </summary>
    public class MenuList : IEnumerable<GameMenu>
    {
        private GameBase game;
        private List<GameMenu> menus;
        private List<MenuType> types;

        public MenuList(GameBase game)
        {
            this.game = game;
            menus = new List<GameMenu>();
            types = new List<MenuType>();
        }

        public int Count { get { return menus.Count; } }

        public GameMenu this[int index] { get { return menus[index]; } }

        public int NumMenus()
        {
            return menus.Count;
        }

        /// <summary>
        /// Keyboard focus is dropped first, since the focused widget may belong to a menu that
        /// closes here.
        /// </summary>
        public void SetMenu(MenuType type, object[] parameters)
        {
            GameMenu.ClearKeyboardFocus();
            if (type == MenuType.MAIN || type == MenuType.HUD)
            {
                menus.Clear();
                types.Clear();
            }
            else
                Remove(type);

            GameMenu menu = CreateMenu(type, parameters);
            menus.Add(menu);
            types.Add(type);
        }

        /// <summary>
        /// A tracker array passed as the params array arrives as that array itself, so statistics
        /// are taken back with "as"; no arguments give null.
        /// </summary>
        private GameMenu CreateMenu(MenuType type, object[] p)
        {
            ResourceBank res = game.resources;
            switch (type)
            {
                case MenuType.MAIN:
                    return new MainMenu(game, res);
                case MenuType.HUD:
                    return new GameHUD(game, res);
                case MenuType.OPTIONS:
                    return new OptionsMenu(game, res);
                case MenuType.LOBBY:
                    if (p.Length == 1)
                        return new LobbyMenu(game, res, (GamePlayers)p[0]);
                    return new LobbyMenu(game, res, (bool)p[0], (bool)p[1], (int)p[2]);
                case MenuType.SHOP:
                    // The console opens the shop with a player only.
                    return new ShopMenu(game, res, (PlayerInfo)p[0], p.Length > 1 ? (ShopArea)p[1] : null);
                case MenuType.ESCAPE:
                    return new EscapeMenu(game, res);
                case MenuType.MESSAGE:
                    return new MessageMenu(game, res, (string)p[0], (string)p[1]);
                case MenuType.LOADING:
                    return new LoadingMenu(game, res);
                case MenuType.LOAD:
                    return new LoadMenu(game, res);
                case MenuType.USERNAME:
                    return new UsernameMenu(game, res);
                case MenuType.SERVER_LIST:
                    return new ServerListMenu(game, res);
                case MenuType.PICK_LEVEL:
                    return new PickLevelMenu(game, res, (LobbyMenu)p[0]);
                case MenuType.END:
                    return new EndMenu(game, res, (string)p[0], (string)p[1], (SValue)p[2]);
                case MenuType.STATISTICS:
                    return new StatisticsMenu(game, res, p as StatisticsTracker[]);
                case MenuType.GAME_OVER:
                    return new GameOverMenu(game, res, p as StatisticsTracker[]);
            }
            return null;
        }

        public void CloseMenu(MenuType type)
        {
            GameMenu.ClearKeyboardFocus();
            Remove(type);
        }

        private void Remove(MenuType type)
        {
            int i = types.IndexOf(type);
            if (i < 0)
                return;
            menus.RemoveAt(i);
            types.RemoveAt(i);
        }

        public T GetMenu<T>() where T : GameMenu
        {
            foreach (GameMenu menu in menus)
            {
                if (menu is T)
                    return (T)menu;
            }
            return null;
        }

        /// <summary>
        /// Rebuilds every open menu's widgets, for a new size, menu scale or language.
        /// </summary>
        public void ReloadUI()
        {
            GameMenu.ClearKeyboardFocus();
            foreach (GameMenu menu in menus)
                menu.LoadGUI(new GUILoader(game.resources, menu), game.resources);
        }

        public IEnumerator<GameMenu> GetEnumerator()
        {
            return menus.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return menus.GetEnumerator();
        }
    }
}
