/*
 * Runs a drop-down developer console. It collects typed or pasted text, runs commands that either
 * flip a named boolean flag or act on players, levels, menus and resources, and fires key binds
 * read from a console.xml beside the assembly. It also draws overlays for physics, navigation, FPS
 * and timed debug lines. Initialize must run first because it creates every collection, the font
 * and the drawer. KeyDown and TextInput feed the prompt, and Enter or a bind passes a string to
 * ConsumeCommand. Update animates the console height and ages debug lines, and Draw reads the same
 * flags through GetVar to choose what to render.
 */
using OpenTK;
using OpenTK.Graphics.OpenGL;
using SDL2;
using System;
using System.Collections.Generic;
using System.Text;
using DortaZa;
using DortaZa.BitmapText;
using DortaZa.Drawing;
using DortaZa.Audio;
using DortaZa.Networking;
using FarseerPhysics;
using FarseerPhysics.DebugViews;
using FarseerPhysics.Dynamics;
using System.IO;
using System.Reflection;
using System.Xml.Linq;

using Color = DortaZa.Color;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using System.Drawing;
using System.Globalization;
using SColor = DortaZa.Color;
using SRectangle = System.Drawing.Rectangle;
using SRectangleF = System.Drawing.RectangleF;
using DortaZa.WorldObjects;
using ARPGGame.Behaviors.Players;

namespace ARPGGame
{
    /// <summary>
    /// Receives raycast and debug-line callbacks as an IPhysicsDebugDrawer. All console, flag, bind
    /// and overlay state lives in instance fields that Initialize creates.
    /// </summary>
    class InGameConsole : IPhysicsDebugDrawer
    {
        public static InGameConsole Instance;
        private bool isActive = false;
        /// <summary>
        /// Every assignment, even one that repeats the current value, empties the prompt and leaves
        /// history browsing, so opening or closing the console always starts from a blank line.
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }
            set 
            { 
                this.isActive = value;
                this.currTyping.Clear();
                this.currInputHistory = -1;
            }
        }
        private BitmapFont font; // Font to use to show text
        private Texture2D empty; // Empty texture for rendering rects
        private DebugViewOTK debugView;
        private FarseerPhysics.Dynamics.World debugViewWorld;
        private Drawer drawer;
        private StringBuilder currTyping; // String builder for text typed into console
        private List<string> history; // Stores log of all output
        private List<string> inputHistory; // Last input commands
        /// <summary>
        /// -1 means the prompt is not showing a recalled command; otherwise it is an index into
        /// inputHistory, moved by the Up and Down keys.
        /// </summary>
        private int currInputHistory;
        /// <summary>
        /// Pixel height between 0 and 200 that Update slides toward open or closed; Draw truncates
        /// it to an int and skips the console at 0.
        /// </summary>
        private float height; // Height to render console
        private Dictionary<string, string> alias; // All command aliases
        private Dictionary<string, bool> vars; // All boolean vars
        /// <summary>
        /// Stays null when console.xml is absent, and KeyDown checks for that before looking up a
        /// bind.
        /// </summary>
        private Dictionary<Keys, string[]> binds; // All binds
        /// <summary>
        /// Flat list of every known command name, alias and flag, searched by Tab completion.
        /// </summary>
        private List<string> commands;
        /// <summary>
        /// Duration of the latest frame in ms, kept for the FPS readout.
        /// </summary>
        private int lastMs;

        private ARPGGame game;

        /// <summary>
        /// Set when the mouse button is down over a bar drawn by DrawProfileDataPoint.
        /// </summary>
        private Profiler.DataPoint selectedDataPoint;
        private Profiler.DataPoint selectedFrame;
        /// <summary>
        /// Lines drawn in world space until their TTL, counted in the same ms units Update
        /// subtracts, runs out.
        /// </summary>
        private List<DebugLine> debugLines;

        /// <summary>
        /// Loads the font and blank texture from the resource bank and builds the alias, flag and
        /// completion tables. It then reads optional key binds from disk.
        /// </summary>
        public void Initialize(ARPGGame game, ResourceBank resources)
        {
            this.game = game;
            this.font = resources.GetResource<BitmapFont>("arial.xml");
            this.empty = resources.Context.EmptyTexture();
            this.drawer = new Drawer();
            this.debugLines = new List<DebugLine>();
            this.history = new List<string>();
            this.inputHistory = new List<string>();
            this.currInputHistory = -1;
            this.currTyping = new StringBuilder();
            this.height = 0;

            // define aliases
            this.alias = new Dictionary<string, string>
            {
                { "showphysics", "drawphysics" }, { "renderphysics", "drawphysics" },
                { "showraycasts", "drawraycasts" }, { "renderraycasts", "drawraycasts"},
                { "shownavigation", "drawnavigation"}, { "rendernavigation", "drawnavigation"},
                { "showfps", "drawfps" }, { "renderfps", "drawfps" }, { "fps", "drawfps"},
                { "god", "godmode" }, { "iddqd", "godmode"},
                { "setmap", "setlevel" },
                { "kill", "suicide" },
                { "setzoom", "zoom" },
                { "speed", "time" },
                { "exit", "quit" }
            };

            // define boolean variables
            this.vars = new Dictionary<string, bool>
            {
                { "drawphysics", false }, { "drawraycasts", false }, { "drawnavigation", false }, { "drawfps", false }, { "noclip", false }, { "pause", false }, { "godmode", false }, { "hidegui", false }
            };

            // create complete command list
            HashSet<string> completeCommands = new HashSet<string>
            {
                "givekey", "givemoney", "givelife", "givehealth", "givemana", 
                "combonova", "suicide", "win", "score", "clearenemies",
                "stopmusic", "reloadui", "reloadshaders", "print", "ping",
                "save", "load", "showmap", "setjoin", "giveupgrade", "giveupgrades", "upgradecosts",
                "shop"
            };
            // The HashSet merges the fixed names with alias keys, alias targets and flag names, so
            // a name reached several ways appears once; "drawphysics" is an alias target twice and
            // a flag, yet is listed once.
            commands = new List<string>();
            foreach (var pair in alias)
            {
                completeCommands.Add(pair.Key);
                completeCommands.Add(pair.Value);
            }
            foreach (string key in vars.Keys)
            {
                completeCommands.Add(key);
            }
            foreach (string command in completeCommands)
            {
                commands.Add(command);
            }

            // get binds from xml
            var dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            // The bind file is optional; without it binds stays null and key binds are off for the
            // whole session.
            var filepath = System.IO.Path.Combine(dir, "console.xml");
            if (System.IO.File.Exists(filepath))
            {
                this.binds = new Dictionary<Keys, string[]>();
                var doc = XDocument.Load(filepath);
                // Each <bind> key attribute is parsed case-insensitively into Keys; a bind whose
                // key name does not parse is skipped without a message.
                foreach (XElement bind in doc.Root.Elements("bind"))
                {
                    var key = Keys.None;
                    if (Enum.TryParse(bind.Attribute("key").Value, true, out key))
                    {
                        var values = new List<string>();
                        // A command attribute on the bind wins; only when it is absent are the
                        // child <command> elements read, in document order, so one key can run
                        // several commands in sequence.
                        var value = bind.Attribute("command");
                        if (value != null)
                        {
                            values.Add(value.Value);
                        }
                        else
                        {
                            foreach (XElement command in bind.Elements("command"))
                            {
                                values.Add(command.Attribute("command").Value);
                            }
                        }
                        // Each key may appear once; a repeated key makes Dictionary.Add throw, and
                        // Initialize does not catch it.
                        this.binds.Add(key, values.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// The cursor is shown while the console is open or while the pause or profiler flag reads
        /// true.
        /// </summary>
        public bool ShowMouse()
        {
            return (this.IsActive || this.GetVar("profiler") || this.GetVar("pause"));
        }

        /// <summary>
        /// Input is ignored while the console is closed, so game typing never reaches the prompt.
        /// </summary>
        public void TextInput(string text)
        {
            if (!this.IsActive)
                return;

            foreach (char c in text)
            {
                // Characters the bitmap font cannot render are dropped one by one, so pasted text
                // may lose glyphs without a message.
                if (font.ContainsCharacter(c) && c != (char)167) // 167 is the § character which is used by the font system
                {
                    currTyping.Append(c);
                }
            }
        }

        public void KeyDown(SDL.SDL_KeyboardEvent evt)
        {
            // The cast reads the SDL scancode number as a Keys value, so the Keys checks below
            // follow physical key positions, while backspace and paste test the layout keycode in
            // evt.keysym.sym.
            Keys key = (Keys)evt.keysym.scancode;
            // If the menu is visible and esc is pressed, dispose the menu
            if (this.IsActive && key == Keys.Escape)
            {
                // Escape closes the console through the setter, which also clears the prompt;
                // returning keeps Escape from reaching the branches below.
                this.IsActive = false;
                return;
            }

            // If the menu is visible and backspace is pressed, remove a letter
            if (this.IsActive && this.currTyping.Length > 0 && (evt.keysym.sym == SDL.SDL_Keycode.SDLK_BACKSPACE || (int)evt.keysym.sym == 1073742011))
            {
                // Deletes one character from the end. On an empty prompt this branch is skipped
                // and the key falls through, but no later branch reacts to it while the console is
                // open.
                this.currTyping.Remove(this.currTyping.Length - 1, 1);
                return;
            }

            // Handle CTRL-V pasting
            if (this.IsActive && evt.keysym.sym == SDL.SDL_Keycode.SDLK_v && (evt.keysym.mod & (SDL.SDL_Keymod.KMOD_LCTRL | SDL.SDL_Keymod.KMOD_RCTRL)) != 0 && SDL.SDL_HasClipboardText() == SDL.SDL_bool.SDL_TRUE)
            {
                // Pasted text goes through TextInput so it gets the same font filter as typed
                // text.
                this.TextInput(SDL.SDL_GetClipboardText());
                return;
            }

            // The tilde key toggles the console whether it is open or closed; it is the only key
            // shown here that opens it.
            if (key == Keys.OemTilde)
            {
                this.IsActive = !this.IsActive;
            }
            else if (this.IsActive && key == Keys.Enter)
            {
                // An empty prompt is still submitted; it is recorded in both histories and
                // answered with the invalid-command line.
                this.ConsumeCommand(this.currTyping.ToString());
                this.currTyping.Clear();
                this.currInputHistory = -1;
            } else if (this.IsActive && key == Keys.Tab)
            {
                var typing = this.currTyping.ToString();
                // Matching is by substring, not prefix, and leaves the prompt unchanged: "phys"
                // lists drawphysics, showphysics and renderphysics, and an empty prompt lists
                // every command.
                var possibleCommands = this.commands.FindAll(entry => entry.Contains(typing));

                // NOTE: TAB is printed as 4 indent spaces. If this is not the desired tab width, change the 4 to something else.
                foreach (var command in possibleCommands)
                {
                    this.history.Add("    " + command);
                }
            }
            else if (this.IsActive && key == Keys.Up)
            {
                // CONSOLE HISTORY
                if (this.inputHistory.Count == 0)
                    return;
                // Moving up from -1 yields -2, which jumps to the newest entry; moving up from 0
                // yields -1, which clamps back to 0. With three entries, repeated Up visits 2, 1,
                // 0, 0.
                this.currTyping.Clear();
                this.currInputHistory--;
                if (this.currInputHistory == -2)
                {
                    this.currInputHistory = this.inputHistory.Count - 1;
                }
                else if (this.currInputHistory == -1)
                {
                    this.currInputHistory = 0;
                }
                this.currTyping.Append(this.inputHistory[this.currInputHistory]);
            } else if (this.IsActive && key == Keys.Down)
            {
                this.currTyping.Clear();
                // Moving down past the newest entry, or down from -1 (which lands on 0), resets to
                // -1 and leaves the prompt empty. With three entries at index 1, Down shows entry
                // 2, then clears.
                this.currInputHistory++;
                if (this.currInputHistory >= this.inputHistory.Count || this.currInputHistory == 0)
                {
                    this.currInputHistory = -1;
                    return;
                }
                this.currTyping.Append(this.inputHistory[this.currInputHistory]);
            }
            else if (this.binds != null && !this.IsActive)
            {
                // Binds fire only while the console is closed, so typing never triggers them. Each
                // bound command goes through ConsumeCommand and is logged like typed input.
                string[] commands;
                if (this.binds.TryGetValue(key, out commands))
                {
                    foreach (string command in commands)
                    {
                        this.ConsumeCommand(command);
                    }
                }
            }
        }

        /// <summary>
        /// Unknown names read as false instead of throwing, which lets Draw and ShowMouse query
        /// names the table does not hold.
        /// </summary>
        public bool GetVar(string var)
        {
            bool value;
            if (this.vars.TryGetValue(var, out value))
                return value;
            else
                return false;
        }

        /// <summary>
        /// Records the line, normalises its first word, and resolves an alias. A flag name updates
        /// vars and returns; anything else is dispatched through the switch, and every exception
        /// becomes one console line.
        /// </summary>
        public void ConsumeCommand(string command)
        {
            try
            {
                // Logged before parsing, so failed and invalid commands still show in the log and
                // can be recalled with Up.
                this.history.Add(command);
                this.inputHistory.Add(command);
                // Splitting on single spaces keeps empty parts for doubled spaces, so "givekey  3"
                // has an empty parts[1], and int.Parse rejects it through the catch below.
                var parts = command.Split(' ');

                // Only the command word is lower-cased and stripped of leading slashes, so "/GOD"
                // becomes "god" while arguments keep their case.
                var foundCommand = parts[0].ToLower();
                foundCommand = foundCommand.TrimStart('/', ' ');
                // Aliases resolve one level only: "iddqd" becomes "godmode", and the target is not
                // looked up again.
                if (this.alias.ContainsKey(foundCommand))
                    foundCommand = this.alias[foundCommand];

                bool value;
                if (this.vars.ContainsKey(foundCommand))
                {
                    // With no argument the flag flips. With one, only the exact strings "1" and
                    // "true" set it; "TRUE", "yes" or "0" all store false.
                    value = !this.vars[foundCommand];
                    if (parts.Length > 1)
                        value = (parts[1] == "1" || parts[1] == "true");
                    this.vars[foundCommand] = value;

                    // noclip also acts right away on existing local players with an actor, setting
                    // their bodies to collide with nothing or with everything; actors created
                    // later are not touched here.
                    if (foundCommand == "noclip")
                    {
                        foreach (PlayerInfo info in this.game.game.Players)
                        {
                            if (info.IsLocalPlayer && info.Actor != null)
                            {
                                info.Actor.PhysicsBody.CollidesWith = value ? Category.None : Category.All;
                            }
                        }
                    }
                    // Returning here means a flag name never reaches the switch.
                    return;
                }

                switch (foundCommand)
                {
                    case "clearenemies":
                        // Visits every leaf of the world tree and hits each non-player actor with
                        // 100000 damage, repeating until Hit returns true, with the first player's
                        // actor passed as the hitter.
                        this.game.game.world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
                        {
                            foreach (WorldObject obj in leaf.AllItems())
                            {
                                var actor = obj as WorldActor;
                                if (actor != null && actor.Category != ActorCategory.Player)
                                {
                                    while (!actor.Hit(GameBase.Instance.Players[0].Actor, 100000, null, true));
                                }
                            }
                        });
                        break;
                    // Calls ComboKill ten times for each local player whose behavior is a
                    // PlayerActorBehavior.
                    case "combonova":
                        foreach (PlayerInfo info in this.game.game.Players)
                        {
                            var player = info.Actor;
                            if (info.IsLocalPlayer && player != null)
                            {
                                var behavior = player.Behavior as PlayerActorBehavior;
                                if (behavior != null)
                                {
                                    for (int i = 0; i < 10; ++i)
                                    {
                                        behavior.ComboKill();
                                    }
                                }
                            }
                        }
                        break;
                    case "setlevel":
                        // "setlevel x name" changes straight to the named level; any other first
                        // argument becomes the level list's start, and ChangeLevel then gets null.
                        // A missing argument throws and ends in the error line.
                        if (parts[1] == "x")
                        {
                            this.game.game.ChangeLevel(parts[2], 0, null);
                        }
                        else
                        {
                            this.game.game.lvlList.SetStart(parts[1]);
                            this.game.game.ChangeLevel(null, 0, null);
                        }
                        break;
                    case "givekey":
                        // Adds the parsed key value to the first player in the list, whether local
                        // or not.
                        GameBase.Instance.Players[0].AddKey(int.Parse(parts[1], CultureInfo.InvariantCulture));
                        break;
                    case "givemoney":
                        // The delegate adds the amount to whatever ChangeMoney passes in; a
                        // negative argument such as "givemoney -50" subtracts.
                        int amount = int.Parse(parts[1], CultureInfo.InvariantCulture);
                        GameBase.Instance.Players.ChangeMoney(money => money + amount);
                        break;
                    case "suicide":
                        // Affects only local players whose actor exists and has a
                        // PlayerActorBehavior, hitting with no attacker until Hit returns true.
                        foreach (PlayerInfo info in this.game.game.Players)
                        {
                            if (!info.IsLocalPlayer)
                                continue;

                            var actor = info.Actor;
                            if (actor == null)
                                continue;

                            var behavior = actor.Behavior as PlayerActorBehavior;
                            if (behavior != null)
                            {
                                while (!actor.Hit(null, 100000, null, true));
                            }
                        }
                        break;
                    case "givehealth":
                        foreach (PlayerInfo info in this.game.game.Players)
                        {
                            if (info.IsLocalPlayer)
                            {
                                // givehealth passes MaxHealth to ChangeHealth, while givemana
                                // below assigns Mana directly.
                                info.ChangeHealth(info.MaxHealth);
                            }
                        }
                        break;
                    case "givemana":
                        foreach (PlayerInfo info in this.game.game.Players)
                        {
                            if (info.IsLocalPlayer)
                            {
                                info.Mana = info.MaxMana;
                            }
                        }
                        break;
                    case "quit":
                        // Ends the process with exit code 0 at once, without any further game
                        // shutdown calls from here.
                        System.Environment.Exit(0);
                        break;
                    case "showmap":
                        GameBase.Instance.mapObs.ShowAll();
                        break;
                    case "zoom":
                        int zm;
                        // A missing or non-integer argument ends the command silently, with no log
                        // line.
                        if (parts.Length < 2 || !int.TryParse(parts[1], out zm))
                            break;

                        var cam = this.game.game.cam;
                        // Width and height are computed with the old ScaleFact before it is
                        // replaced, then passed to SetSize; for example W 40 at ScaleFact 20 gives
                        // 800.
                        var w = (int)(cam.W * cam.ScaleFact);
                        var h = (int)(cam.H * cam.ScaleFact);
                        cam.ScaleFact = zm;
                        cam.SetSize(w, h);
                        break;
                    case "time":
                        float time;
                        // Parsed with the invariant culture, so "time 0.5" sets the game's
                        // timeScale to 0.5 under any locale; bad input is ignored without a
                        // message.
                        if (parts.Length < 2 || !float.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out time))
                            break;

                        this.game.timeScale = time;
                        break;
                    case "stopmusic":
                        SoundEngine.StopMusic();
                        break;
                    case "givelife":
                        GameBase.Instance.Players[0].Lives++;
                        break;
                    case "giveupgrade":
                        foreach (PlayerInfo info in this.game.game.Players)
                        {
                            if (info.IsLocalPlayer)
                            {
                                // Activates the upgrade named by parts[1], broadcasts the full
                                // active set to all peers, then refreshes the local behavior; the
                                // cast throws if the behavior type differs, and the catch reports
                                // it.
                                info.TweakData.ActivateUpgrade(parts[1]);

                                Network.SendToAll("SetPlayerUpgrades", info.TweakData.SaveActiveUpgrades());
                                ((PlayerActorBehavior)info.Actor.Behavior).RefreshTweakData(GameBase.Instance.resources);
                            }
                        }
                        break;
                    case "giveupgrades":
                        foreach (PlayerInfo info in this.game.game.Players)
                        {
                            if (info.IsLocalPlayer)
                            {
                                // Repeats until no upgrade is available, so an upgrade made
                                // available by one pass is activated on the next; the whole parts
                                // array, command word included, goes to GetAvailableUpgrades.
                                while (true)
                                {
                                    var available = info.TweakData.GetAvailableUpgrades(parts);
                                    if (available.Count == 0)
                                        break;
                                    foreach (Upgrade upgrade in available)
                                    {
                                        info.TweakData.ActivateUpgrade(upgrade.ID);
                                    }
                                }
                                // The broadcast and refresh run once per player, after the loop
                                // has finished.
                                Network.SendToAll("SetPlayerUpgrades", info.TweakData.SaveActiveUpgrades());
                                ((PlayerActorBehavior)info.Actor.Behavior).RefreshTweakData(GameBase.Instance.resources);
                            }
                        }
                        break;
                    case "upgradecosts":
                        // Sums Cost over every upgrade known to the first local player's tweak
                        // data and prints the total as one indented line.
                        var p = this.game.game.Players.GetFirstLocalPlayer();
                        List<Upgrade> all = p.TweakData.GetAllUpgrades();
                        var cost = 0;
                        foreach (Upgrade u in all)
                        {
                            cost += u.Cost;
                        }
                        this.history.Add("    Total cost: " + cost);
                        break;
                    case "print":
                        var hud = GameBase.Instance.GetMenu<Menus.GameHUD>();
                        if (hud != null)
                        {
                            StringBuilder builder = new StringBuilder();
                            // Arguments are joined with a space after each one, trailing space
                            // included, and shown as announce text with the value 2500; nothing
                            // happens when no GameHUD menu is found.
                            for (int i = 1; i < parts.Length; ++i)
                            {
                                builder.Append(parts[i] + " ");
                            }
                            hud.SetAnnounceText(builder.ToString(), 2500, Menus.AnnounceTextType.Text);
                        }
                        break;
                    case "win":
                        // Only a non-client ends the game: it opens the end menu locally and sends
                        // EndGame with the same statistics to every peer.
                        if (!Network.IsClient)
                        {
                            SValue stats = Networking.SystemHandler.GetStatisticsData();
                            game.game.SetMenu(MenuType.END, "Console win!", "", stats);
                            Network.SendToAll("EndGame", "Console win!", "", stats);
                        }
                        break;
                    case "score":
                        if (!Network.IsClient)
                        {
                            // Prints each player's name and score on the host; on a client the
                            // command prints nothing.
                            foreach (PlayerInfo info in this.game.game.Players)
                            {
                                this.history.Add("    " + info.Name + ": " + info.Statistics.GetScore());
                            }
                        }
                        break;
                    case "reloadui":
                        // Flushes cached resources before loading the English language file and
                        // rebuilding the menus, so those loads go through an emptied cache.
                        GameBase.Instance.resources.Context.FlushResources();
                        LanguageManager.LoadLanguage(SValue.FromXMLString(GameBase.Instance.resources.Context.LoadXML("language/english.xml", new ErrorLogger()).ToString()).GetObject());
                        GameBase.Instance.menus.ReloadUI();
                        break;
                    case "reloadshaders":
                        // After the flush the world drawer is initialised again at the current
                        // window size, with true as the last argument.
                        GameBase.Instance.resources.Context.FlushResources();
                        var width = GameBase.Instance.Width;
                        var height = GameBase.Instance.Height;
                        GameBase.Instance.WorldDrawer.Initialize(GameBase.Instance.resources, width, height, true);
                        break;
                    case "shop":
                        int input = 0;
                        // Defaults to player index 0; an index outside the player list throws and
                        // ends in the error line.
                        if (parts.Length > 1)
                            input = int.Parse(parts[1], CultureInfo.InvariantCulture);

                        GameBase.Instance.SetMenu(MenuType.SHOP, game.game.Players[input]);
                        break;
                    case "save":
                        StringBuilder file = new StringBuilder();
                        // Joins the arguments with single spaces and no trailing space, so names
                        // may hold spaces; a bare "save" passes an empty string.
                        for (int i = 1; i < parts.Length; ++i)
                        {
                            file.Append(parts[i] + ((i == parts.Length - 1) ? "" : " "));
                        }
                        GameBase.Instance.SaveGame(true, file.ToString());
                        break;
                    case "load":
                        StringBuilder name = new StringBuilder();
                        // Builds the save name the same way as save, so "load my game" loads "my
                        // game".
                        for (int i = 1; i < parts.Length; ++i)
                        {
                            name.Append(parts[i] + ((i == parts.Length - 1) ? "" : " "));
                        }
                        GameSaver.LoadGame(GameBase.Instance, name.ToString());
                        break;
                    case "setjoin":
                        // parts[1] is passed as the host with 0 as the second argument.
                        Menus.LobbyMenu.SetJoinHost(parts[1], 0);
                        break;
                    case "chat":
                        StringBuilder message = new StringBuilder();
                        for (int i = 1; i < parts.Length; ++i)
                        {
                            // Sends the words after "chat" to all peers, each followed by a space.
                            message.Append(parts[i] + " ");
                        }
                        Network.SendToAll("ChatMessage", message.ToString());
                        break;
                    default:
                        this.history.Add("    Invalid command.");
                        break;
                }
            }
            catch (Exception E)
            {
                // Any failure in parsing, indexing or the called game code collapses into this one
                // line; the command stays in both histories.
                this.history.Add("    Error executing command.");
            }
        }

        /// <summary>
        /// Called with the frame time in ms; it slides the console and ages debug lines.
        /// </summary>
        public void Update(int ms)
        {
            // Stored before pause zeroes ms, so the FPS readout keeps showing real frame time
            // while paused.
            this.lastMs = ms;
            // resize console window
            if (this.IsActive && this.height < 200f)
            {
                // The console moves one pixel per ms, so it opens fully in 200 ms; a 16 ms frame
                // adds 16 px. The pause flag does not stop this.
                this.height = Math.Min(200f, this.height + ms);
            }
            else if (!this.IsActive && this.height > 0)
            {
                this.height = Math.Max(0f, this.height - ms);
            }

            // Pausing freezes only the debug-line lifetimes below.
            if (this.GetVar("pause"))
                ms = 0;

            // update debug lines
            for (int i = this.debugLines.Count - 1; i >= 0; i--)
            {
                var line = this.debugLines[i];
                line.TTL -= ms;
                if (line.TTL <= 0)
                {
                    this.debugLines.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws one profiler sample as a bar whose x and width are whole percentages of the frame:
        /// Begin 250, Length 500 and frameLen 1000 give x 25 and width 50. frameLen must be
        /// non-zero.
        /// </summary>
        private void DrawProfileDataPoint(Vector2 mousePos, long frameLen, Profiler.DataPoint dp, int level)
        {
            // render own datapoint
            const int height = 20;
            long x = 100 * dp.Begin / frameLen;
            long w = 100 * dp.Length / frameLen;

            // Each nesting level starts 3 px lower and is 3 px shorter, and its green channel
            // grows by 25; the byte cast wraps above 255, so level 11 gives 19.
            var rect = new RectangleF((float)x, level * 3, (float)w, height - level * 3);
            drawer.DrawSprite(this.empty, rect, new SRectangle(), new SColor(0, (byte)(level * 25), 0));
            drawer.DrawRectangle(new Vector2(rect.X, rect.Y), rect.Width, rect.Height, 1.0f, SColor.LightGreen);

            // Children are drawn after their parent, so when bars overlap under the cursor the
            // deepest one ends up selected.
            if (this.game.game.Controls.MouseBtn && rect.Contains(mousePos.X, mousePos.Y))
                this.selectedDataPoint = dp;

            if (dp.Children != null)
            {
                foreach (Profiler.DataPoint child in dp.Children)
                {
                    DrawProfileDataPoint(mousePos, frameLen, child, level + 1);
                }
            }
        }

        private void DrawProfiler()
        {
        }

        /// <summary>
        /// Searches depth-first in pre-order and returns the first node whose Name equals match's,
        /// comparing names only; it returns null when nothing matches.
        /// </summary>
        private Profiler.DataPoint GetDataPoint(Profiler.DataPoint frame, Profiler.DataPoint match)
        {
            if (frame.Name == match.Name)
                return frame;

            if (frame.Children != null)
            {
                foreach (Profiler.DataPoint dp in frame.Children)
                {
                    var match2 = this.GetDataPoint(dp, match);
                    if (match2 != null)
                        return match2;
                }
            }

            return null;
        }

        /// <summary>
        /// Renders, in order, physics debug data, the profiler, the console panel, FPS, the
        /// navigation grid and the debug lines, each guarded by its own flag or state.
        /// </summary>
        public void Draw()
        {
            // The Farseer debug view is rebuilt whenever PhysicsSystem points at a different world
            // instance, with shape, joint, contact, controller, centre-of-mass and AABB drawing
            // enabled.
            if (this.debugView == null || this.debugViewWorld != PhysicsSystem.PhysicsWorld)
            {
                this.debugViewWorld = PhysicsSystem.PhysicsWorld;
                this.debugView = new DebugViewOTK(PhysicsSystem.PhysicsWorld);
                this.debugView.LoadContent();
                this.debugView.AppendFlags(DebugViewFlags.Shape);
                this.debugView.AppendFlags(DebugViewFlags.Joint);
                this.debugView.AppendFlags(DebugViewFlags.ContactPoints);
                this.debugView.AppendFlags(DebugViewFlags.ContactNormals);
                this.debugView.AppendFlags(DebugViewFlags.Controllers);
                this.debugView.AppendFlags(DebugViewFlags.CenterOfMass);
                this.debugView.AppendFlags(DebugViewFlags.AABB);
            }
            if (this.GetVar("drawphysics") == true)
            {
                var camera = this.game.game.cam;
                // World-to-screen transform: shift by the negated camera position, then scale by
                // ScaleFact; the projection puts the origin at the top-left with y pointing down.
                Matrix4 modelViewMatrix = Matrix4.CreateTranslation(-camera.X, -camera.Y, 0) * Matrix4.Scale(camera.ScaleFact);
                Matrix4 projectionMatrix = Matrix4.CreateOrthographicOffCenter(0, this.game.Width, this.game.Height, 0, 0, 1);
                GL.LineWidth(1f);
                // Depth testing is on, with a freshly cleared depth buffer, only around the
                // physics render, and is switched off right after.
                GL.Enable(EnableCap.DepthTest);
                GL.Clear(ClearBufferMask.DepthBufferBit);
                this.debugView.RenderDebugData(ref projectionMatrix, ref modelViewMatrix);
                GL.Disable(EnableCap.DepthTest);
            }

            if (this.GetVar("profiler") == true)
            {
                this.DrawProfiler();
            }

            // Draw the console
            var consoleHeight = (int)this.height;
            if (consoleHeight > 0)
            {
                // Both matrix stacks are pushed here and popped after drawing, so the console's
                // screen-space setup does not leak into later world-space drawing.
                Matrix4 modelView = Matrix4.Identity;
                Matrix4 projection = Matrix4.CreateOrthographicOffCenter(0, this.game.Width, this.game.Height, 0, 0, 1);
                GL.MatrixMode(MatrixMode.Projection);
                GL.PushMatrix();
                GL.LoadMatrix(ref projection);
                GL.MatrixMode(MatrixMode.Modelview);
                GL.PushMatrix();
                GL.LoadMatrix(ref modelView);

                this.drawer.Begin();
                // The fill covers the full width; the lower outline is the 23 px prompt box and
                // the upper one frames the log area.
                this.drawer.DrawSprite(this.empty, new RectangleF(0, 0, this.game.Width, consoleHeight), new Rectangle(), Color.CornflowerBlue);
                this.drawer.DrawRectangle(new Vector2(1, 0), this.game.Width - 2, consoleHeight - 23, 1.0f, Color.WhiteSmoke);
                this.drawer.DrawRectangle(new Vector2(1, consoleHeight - 23), this.game.Width - 2, 23, 1.0f, Color.WhiteSmoke);
                this.drawer.DrawString(this.font, this.currTyping.ToString(), new Vector2(5, consoleHeight - 20), Color.WhiteSmoke);
                var limit = Math.Min(12, this.history.Count);
                for (int i = 1; i <= limit; i++) // NOTE: important to use <= to ensure history entry at history.Count - 1 is rendered.
                {
                    // The newest entry sits just above the prompt at consoleHeight - 44, and each
                    // older one is 15 px higher, up to 12 entries; at height 200 the twelfth
                    // starts at y -9.
                    this.drawer.DrawString(this.font, this.history[this.history.Count - i], new Vector2(5, consoleHeight - 29 - (i * 15)), Color.WhiteSmoke);
                }
                this.drawer.End();

                GL.MatrixMode(MatrixMode.Projection);
                GL.PopMatrix();
                GL.MatrixMode(MatrixMode.Modelview);
                GL.PopMatrix();
            }

            if (this.GetVar("drawfps") == true)
            {
                Matrix4 modelView = Matrix4.Identity;
                Matrix4 projection = Matrix4.CreateOrthographicOffCenter(0, this.game.Width, this.game.Height, 0, 0, 1);
                GL.MatrixMode(MatrixMode.Projection);
                GL.PushMatrix();
                GL.LoadMatrix(ref projection);
                GL.MatrixMode(MatrixMode.Modelview);
                GL.PushMatrix();
                GL.LoadMatrix(ref modelView);

                this.drawer.Begin();
                // Integer FPS from the latest frame time; Math.Max guards a 0 ms frame, and 16 ms
                // shows 62.
                this.drawer.DrawString(this.font, (1000 / Math.Max(1, this.lastMs)).ToString(), new Vector2(6, 0), Color.GreenYellow);
                this.drawer.End();

                GL.MatrixMode(MatrixMode.Projection);
                GL.PopMatrix();
                GL.MatrixMode(MatrixMode.Modelview);
                GL.PopMatrix();
            }


            if (this.GetVar("drawnavigation") && Pathfinder.Instance != null)
            {
                int polyscale = 1;

                var camera = this.game.game.cam;
                // The camera transform is loaded directly into the current matrix, without push
                // and pop.
                Matrix4 modelViewMatrix = Matrix4.CreateTranslation(-camera.X, -camera.Y, 0) * Matrix4.Scale(camera.ScaleFact);
                GL.LoadMatrix(ref modelViewMatrix);

                var worldW = Pathfinder.Instance.worldGrid.GetLength(0);
                var worldH = Pathfinder.Instance.worldGrid.GetLength(1);
                var ox = Pathfinder.Instance.origin.X;
                var oy = Pathfinder.Instance.origin.Y;
                var cp = new Vector2(camera.X - ox, camera.Y - oy);
                // The visible range is in grid cells relative to the pathfinder origin, stretching
                // one camera width and height each side and clamped to the grid bounds; with
                // polyscale 1, each cell is one world unit.
                int startX = (int)Math.Max((cp.X - camera.W) / polyscale, 0);
                int startY = (int)Math.Max((cp.Y - camera.H) / polyscale, 0);
                int endX = (int)Math.Min((cp.X + camera.W + 1) / polyscale, worldW);
                int endY = (int)Math.Min((cp.Y + camera.H + 1) / polyscale, worldH);

                this.drawer.Begin(null, BlendMode.AlphaBlend);
                for (int x = startX; x < endX; ++x)
                {
                    for (int y = startY; y < endY; ++y)
                    {
                        var val = Pathfinder.Instance.worldGrid[x, y];
                        var pos = new Vector2(ox + x * polyscale + 0.05f, oy + y * polyscale + 0.05f);

                        // Each cell is outlined as a 0.9 square inset by 0.05, coloured blue for
                        // value 0, red for 1, green for 2 and orange for any other value.
                        this.drawer.DrawRectangle(pos, 0.90f, 0.90f, 1.0f, val == '\0' ? Color.Blue : val == '\x01' ? Color.Red : val == '\x02' ? Color.Green : Color.Orange);
                    }
                }
                this.drawer.End();
            }


            // Renders the main debug lines
            if (this.debugLines.Count > 0)
            {
                // Debug lines use the same camera transform, so their points are in world
                // coordinates.
                Matrix4 modelViewMatrix = Matrix4.CreateTranslation(-this.game.game.cam.X, -this.game.game.cam.Y, 0) * Matrix4.Scale(this.game.game.cam.ScaleFact);
                GL.LoadMatrix(ref modelViewMatrix);
                this.drawer.Begin(null, BlendMode.AlphaBlend);
                foreach (var debugLine in this.debugLines)
                {
                    this.drawer.DrawLine(debugLine.Point1, debugLine.Point2, 1.0f, debugLine.Color);
                }
                this.drawer.End();
            }
        }

        /// <summary>
        /// time is the lifetime in ms that Update counts down; the line is kept even when no
        /// overlay flag is set.
        /// </summary>
        public void DrawDebugLine(Vector2 p1, Vector2 p2, Color c, int time)
        {
            this.debugLines.Add(new DebugLine(p1, p2, c, time));
        }

        public void DrawRaycast(Vector2 p1, Vector2 p2, bool hit)
        {
            // Raycasts are recorded only while drawraycasts is on and last 100 ms, red for a hit
            // and lime for a miss.
            if (this.GetVar("drawraycasts") == true)
            {
                this.debugLines.Add(new DebugLine(p1, p2, hit ? Color.Red : Color.Lime, 100));
            }
        }

        public void DrawQuickRaycast(Vector2 p1, Vector2 p2, bool hit)
        {
            // Same as DrawRaycast but pink and green, so quick raycasts can be told apart from
            // full ones.
            if (this.GetVar("drawraycasts") == true)
            {
                this.debugLines.Add(new DebugLine(p1, p2, hit ? Color.Pink : Color.Green, 100));
            }
        }
    }
}
