/*
 * Central controller for one running game: it owns the resource bank, physics, camera, world tree,
 * level list, menus and player roster, and it drives startup, level changes, spawning, respawning,
 * network notices and the per-frame Update and Draw. InitializeResources must run before
 * Initialize, because ResetGame uses the resource bank and event system it creates. ChangeLevel
 * only records a pending switch in switchLevel. The next Update calls ClearLevel, which builds the
 * new world and marks local players loaded. CheckFinishedLoading then spawns actors once no
 * connected player is still loading. Other code reaches the single active controller through the
 * static Instance, and most state changes are mirrored to peers through Network.SendToAll.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;
using OpenTK;
using ARPGGame.Behaviors.Players.Knight;
using ARPGGame.Behaviors.Players.Wizard;
using ARPGGame.WorldItemBehaviors;
using ARPGGame.ScriptNodes;
using ARPGGame.Behaviors;
using ARPGGame.GUI;
using ARPGGame.Behaviors.Players;
using ARPGGame.Behaviors.Players.Ranger;
using ARPGGame.Behaviors.Players.Warlock;
using ARPGGame.Behaviors.Players.Thief;
using ARPGGame.Behaviors.Players.Priest;
using ARPGGame.Networking;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Drawing;
using DortaZa.Networking;
using DortaZa.ResourceLoading;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;
using ARPGGame.Menus;

namespace ARPGGame
{
    /// <summary>
    /// Holds the whole game session as public fields so menus, behaviours and network handlers can
    /// reach subsystems through GameBase.Instance.
    /// </summary>
    public class GameBase
    {
        public GameModifiers GameModifiers;
        /// <summary>
        /// Set by the constructor, so it always refers to the most recently constructed GameBase.
        /// </summary>
        public static GameBase Instance;

        public ResourceBank resources;
        public PhysicsSystem physics;
        public Camera cam;
        public WorldNode world;
        public LevelList lvlList;
        public ModificationList modList;
        public WorldDrawer WorldDrawer;
        MenuDrawer menuDrawer;

        /// <summary>
        /// Pending level switch as (level id, start position index, save data). ChangeLevel sets
        /// it, Update calls ClearLevel while it is non-null, and ClearLevel sets it back to null,
        /// so one switch is processed at most once. A start position of -1 makes ClearLevel keep
        /// the current world instead of disposing it.
        /// </summary>
        Tuple<string, int, SValue> switchLevel;
        EventSystem eventSystem;
        ParticleSystem particleSystem;

        public GameControls Controls;
        public GamePlayers Players;
        public MinimapObscurer mapObs;
        internal GameSaver saver;

        public MenuList menus;

        public Difficulty Difficulty { get; private set; }

        // Game Status
        public int Width, Height;
        /// <summary>
        /// Only one input to pausing: Update also pauses when the console variable "pause" is set
        /// or when any open menu reports PauseGame.
        /// </summary>
        public bool Paused;
        public bool FreezeControls;

        /// <summary>
        /// Position new actors appear at; ClearLevel and the same-level branch of ChangeLevel
        /// overwrite it from the level's start point.
        /// </summary>
        public Vector2 spawnPos;
        /// <summary>
        /// When true, the next ClearLevel keeps spawnPos (from start parameters) instead of taking
        /// the level start point, and then clears the flag, so it affects only one load.
        /// </summary>
        internal bool customSpawnPos;

        /// <summary>
        /// Milliseconds of unpaused game time since the last SyncActors broadcast; paused frames
        /// add zero.
        /// </summary>
        int actorSyncTimer;
        /// <summary>
        /// The ms value of the last Update after pausing was applied, so Draw receives 0 while the
        /// game is paused.
        /// </summary>
        int lastMs;

        /// <summary>
        /// Buffer reused by GetPlayers on every call instead of allocating a new list.
        /// </summary>
        List<WorldActor> plrs;

        public GameBase(int width, int height)
        {
            Instance = this;
            this.Width = width;
            this.Height = height;
        }

        public void Resize(int width, int height)
        {
            // A height of exactly 1 is ignored: nothing is re-initialized, rescaled or reloaded.
            if (height == 1)
                return;

            // The drawer is initialized with the raw window size before letterboxing changes the
            // height used by the camera and menus.
            this.WorldDrawer.Initialize(this.resources, width, height, false);

            // Letterboxing forces a 16:9 height from the width, e.g. width 1920 gives
            // Math.Round(1920 / 1.7777778) = 1080.
            if (this.WorldDrawer.RenderSettings.LetterBox)
                height = (int)Math.Round(width / 1.7777778F);

            this.Width = width;
            this.Height = height;

            // Target tile size grows with the sum of both sides, e.g. 1920x1080 gives 3000 / 44 =
            // 68 (integer division). Aspect ratios above 2.5 use height / 16 instead, so very wide
            // windows are sized by their height.
            int idealScale = (height + width) / 44;
            if ((float)width / height > 2.5f)
                idealScale = height / 16;

            int[] scales = new int[] { 16, 32, 48, 64, 80, 96, 112, 128, 144, 160, 176, 192 };
            int defaultScale = 1;

            // Walks up from index 1 to the first scale not below idealScale; starting at 1 keeps
            // defaultScale - 1 a valid index for the comparison below. For idealScale 68 it stops
            // at index 4 (80).
            while (scales[defaultScale] < idealScale)
                defaultScale++;

            // Steps back one entry when the lower scale is closer: for 68, |68 - 80| = 12 is more
            // than |68 - 64| = 4, so index 3 (64) is chosen.
            if (Math.Abs(idealScale - scales[defaultScale]) > Math.Abs(idealScale - scales[defaultScale - 1]))
                defaultScale--;

            // The camera takes the pixel scale itself, and menus take the 1-based index, so 64
            // gives MenuScale 4.
            cam.ScaleFact = scales[defaultScale];
            GameMenu.MenuScale = defaultScale + 1;

            cam.SetSize(this.Width, this.Height);

            // Menus are rebuilt last, after the camera has its new size and scale.
            menus.ReloadUI();
        }

        /// <summary>
        /// Writes a save through the current GameSaver. A forced save creates a saver when there is
        /// none. A non-forced save needs an existing saver whose PlayTime has reached 10000.
        /// </summary>
        public void SaveGame(bool forceSave, string name = null)
        {
            // Without a saver, only a forced save creates one; unforced saves (such as the one
            // after each level load) are dropped.
            if (saver == null)
            {
                if (forceSave)
                    saver = new GameSaver(this, null, 0);
                else
                    return;
            }

            if (!forceSave && saver.PlayTime < 10000)
                return;

            if (name != null)
                saver.SaveName = name;

            saver.SaveGame();
        }

        /// <summary>
        /// Builds the engine-level services once: event names, the resource bank with its behaviour
        /// factory and extra loaders, networking, the mod list and workshop callbacks.
        /// </summary>
        public void InitializeResources(ResourceContext resContext, StartParameters sp)
        {
            // Registers the only event names this game fires; CheckFinishedLoading fires
            // "LevelLoaded" after every completed level load.
            eventSystem = new EventSystem(
                "LevelLoaded",
                "Activate Boss",
                "Boss 75%",
                "Boss 50%",
                "Boss 25%",
                "Boss Died"
            );
            // The factory exists before the bank, because the bank constructor needs it. The
            // factory only receives the bank after the base resources are loaded.
            var fac = new BehaviorFactory();
            resources = new ResourceBank(fac, resContext);
            resources.AddCustomResourceLoader(new SpeechStyleLoader(resources));
            resources.AddCustomResourceLoader(new GibStyleLoader(resources));
            resources.LoadBaseResources();
            fac.ResourceBank = resources;

            // Network message handling is configured from network.xml together with the four
            // handler types that process incoming messages.
            Network.Initialize(resContext.LoadXML("network.xml", new ErrorLogger()),
                typeof(SystemHandler), typeof(WorldHandler), typeof(PlayerHandler), typeof(UnitHandler));

            modList = new ModificationList();
            modList.Load(sp.Modficiation);

            // Workshop downloads are forwarded into the mod list, and the existence check lets the
            // workshop side ask whether a map with the given creation time, modification time and
            // size is already present.
            SteamManager.Steam.RegisterWorkshopFetch(
                delegate(string fileName, byte[] data, uint timeCreated, uint timeModified)
                {
                    this.modList.SetWorkshopModificationData(fileName, data, timeCreated, timeModified);
                }, delegate(uint timeCreated, uint timeModified, int size)
                {
                    return this.modList.WorkshopMapExists(timeCreated, timeModified, size);
                });
        }

        /// <summary>
        /// Stores the subsystems and builds the menu list, then either starts a single-player level
        /// straight away (when the start parameters name a level) or resets to the main menu and
        /// optionally opens the lobby to join a server.
        /// </summary>
        public void Initialize(GameControls controls, WorldDrawer worldDrawer, MenuDrawer menuDrawer, PhysicsSystem physics, Camera cam, StartParameters sp)
        {
            this.Controls = controls;
            this.WorldDrawer = worldDrawer;
            this.menuDrawer = menuDrawer;
            this.physics = physics;
            this.cam = cam;

            menus = new MenuList(this);

            if (sp.Level != null)
            { // Start single player instantly
                // ResetGame(false) skips loading the menu level and main menu, since a real level
                // is loaded right after.
                ResetGame(false);

                if (sp.SpawnPos != null)
                {
                    // The custom spawn position is stored before the level loads; customSpawnPos
                    // stops ClearLevel from replacing it with the level start point.
                    this.spawnPos = sp.SpawnPos.Value;
                    this.customSpawnPos = true;
                }

                var shared = new SharedPlayerInfo();
                var plrs = new List<PlayerInfo>();
                var tweak = new PlayerTweakData(null);
                // One local player with the requested class; the fourth argument is a random value
                // from 0 to 3 taken from EnemyHiveMind.Random.Next(4).
                plrs.Add(new PlayerInfo("Player 1", shared, sp.PlayerClass,
                    EnemyHiveMind.Random.Next(4), tweak, 0, 0, true));
                // The quick-start player gets 10 extra lives on top of the initial value.
                plrs[0].Lives += 10;
                InitGame(Difficulty.MEDIUM,
                    new GamePlayers(plrs, null, 0), sp.Modficiation);
                foreach (PlayerInfo plr in Players)
                    plr.Rejuvenate();
                lvlList.SetStart(sp.Level);
                // The world is null after ResetGame, so ChangeLevel takes its loading branch: it
                // queues the switch and shows the loading menu, and the next Update performs the
                // load.
                ChangeLevel(lvlList.StartLevel, 0);
            }
            else
            {
                ResetGame();

                if (sp.Join != null || sp.JoinSteam != 0)
                { // Join a server
                    // A join by address or by Steam id goes through the lobby menu, which receives
                    // the host before it opens.
                    LobbyMenu.SetJoinHost(sp.Join, sp.JoinSteam);
                    SetMenu(MenuType.LOBBY, false, false, 4);
                }
            }
        }

        public void SetMenu(MenuType menu, params object[] parameters) { this.menus.SetMenu(menu, parameters); }

        public void CloseMenu(MenuType menu) { this.menus.CloseMenu(menu); }

        public T GetMenu<T>() where T : GameMenu { return this.menus.GetMenu<T>(); }

        /// <summary>
        /// Tears down the current session: saver, network, enemy controller, modifiers, global
        /// flags, mod, world, physics, events, particles, achievements, level list, sounds and
        /// pending switch. When loadMenu is true it then loads the main menu with a random
        /// background level.
        /// </summary>
        public void ResetGame(bool loadMenu = true)
        {
            saver = null;
            // The network is shut down first so no message from the old session arrives while the
            // world is being disposed.
            Network.ShutDown(false);

            new EnemyHiveMind(cam);

            this.GameModifiers = new GameModifiers();
            SetGlobalFlag.GlobalFlags.Clear();
            this.resources.Context.SetModification(null);

            if (world != null)
                world.Dispose();

            // Clearing Players makes Update ping the whole world and skip player handling until a
            // new game sets them.
            Players = null;

            world = null;
            physics.Reset();
            eventSystem.Clear();
            // world is null at this point, so this particle system is not tied to a world.
            // The menu level and ClearLevel make a new one once their level exists.
            particleSystem = new ParticleSystem(world);

            AchievementManager.Instance.Initialize();

            lvlList = null;

            SoundEngine.StopAllSounds();
            // Dropping the pending switch prevents the next Update from loading a level queued
            // before the reset.
            switchLevel = null;

            this.WorldDrawer.FlushLevel();

            // The live-gib counter is reset by hand, because the gibs belonging to the disposed
            // world are gone.
            WorldGib.AliveGibs = 0;

            if (loadMenu)
            {
                lvlList = new LevelList(resources.Context, null);
                this.WorldDrawer.FlushLevel();

                // Mod resources are reloaded after the mod was cleared above, so the menu uses the
                // base content.
                this.resources.LoadModResources();

                SetMenu(MenuType.MAIN);

                if (world == null)
                {
                    world = new WorldNodeLeaf(null, new Point(0, 0));
                    var rc = resources.Context;

                    // Counts menu levels: the loop stops at the first missing number, in either
                    // .xml.bin or .xml form. With menu_1 and menu_2 present it ends at countMenu =
                    // 3.
                    int countMenu = 0;
                    do
                        countMenu++;
                    while (rc.FileExists("levels/menu_" + countMenu + ".xml.bin") ||
                        rc.FileExists("levels/menu_" + countMenu + ".xml"));
                    // Picks a uniform index from 1 to the number found, e.g. Next(2) + 1 gives 1
                    // or 2 when countMenu is 3.
                    countMenu = EnemyHiveMind.Random.Next(countMenu - 1) + 1;
                    mapObs = lvlList.LoadLevel(world, this.WorldDrawer, "levels/menu_" + countMenu + ".xml");
                    // The particle system is rebuilt here because the one created above had no
                    // world.
                    particleSystem = new ParticleSystem(world);
                    new Pathfinder(world);
                    // The menu level uses the menu camera behaviour; ClearLevel switches to the
                    // game camera for real levels.
                    cam.Reset(new MenuCameraBehaviour(), true);
                }
            }
        }

        /// <summary>
        /// Prepares a game without loading a level: it activates the chosen mod (the default mod
        /// when null), loads its resources and level list, sets the difficulty and, when players
        /// are given, initializes them and opens the HUD.
        /// </summary>
        internal void InitGame(Difficulty diff, GamePlayers players, string mod)
        {
            if (mod == null)
                mod = modList.DefaultMod.ID;
            modList.SetModification(mod);
            this.resources.Context.SetModification(modList.CurrentMod.Path);
            this.resources.LoadModResources();
            this.WorldDrawer.FlushLevel();

            Difficulty = diff;

            lvlList = new LevelList(resources.Context, "levels.xml");

            if (players != null)
            {
                Players = players;
                foreach (PlayerInfo plr in Players)
                {
                    plr.Initialize();
                    // Each player starts flagged as loading, so PlayerDeath and
                    // CheckFinishedLoading wait until the first level has finished loading.
                    plr.LoadingLevel = true;
                }

                // Difficulty data is configured only once the Players roster is set.
                RefreshDifficulty();

                SetMenu(MenuType.HUD);
            }
        }

        /// <summary>
        /// Reloads tweak/general.xml and configures DifficultyTweakData with the current
        /// Difficulty. Connect and disconnect handlers call it again whenever the roster changes.
        /// </summary>
        public void RefreshDifficulty()
        {
            DifficultyTweakData.Configure(resources.Context.LoadXML("tweak/general.xml", new ErrorLogger()), Difficulty);
        }

        /// <summary>
        /// Full new game: every player is restored with Rejuvenate. Only a non-client queues the
        /// start level and creates a saver; a client waits for the server to tell it which level to
        /// load.
        /// </summary>
        public void StartGame(Difficulty diff, GamePlayers players, string mod)
        {
            InitGame(diff, players, mod);

            foreach (PlayerInfo plr in Players)
                plr.Rejuvenate();

            if (Network.IsClient)
            {
            }
            else
            {
                ChangeLevel(lvlList.StartLevel, 0);
                saver = new GameSaver(this, null, 0);
            }
        }

        /// <summary>
        /// Joins a game already in progress: the given level id and save state are loaded directly
        /// instead of the level list's start level.
        /// </summary>
        public void DropinGame(Difficulty diff, GamePlayers players, string mod, string levelId, SValue save)
        {
            InitGame(diff, players, mod);

            ChangeLevel(levelId, 0, save);
        }

        public void ChangeLevel(string levelId, int levelStartPos, SValue save = null)
        {
            // Any active checkpoint is reset when leaving a loaded world; -1 is passed as the
            // checkpoint value.
            if (EnemyHiveMind.Instance.BaseWorld != null)
            {
                WorldItemCheckpointBehavior.SetCheckpoint(-1);
            }

            // Asking for the current level while a world exists only teleports: start objects are
            // re-initialized, spawnPos is set to the new start point and local actors are moved
            // there. Nothing is unloaded.
            if (levelId == lvlList.LevelID && this.world != null) // Issue teleport player command
            {
                if (Network.IsServer)
                    Network.SendToAll("StartLevel", levelId, levelStartPos, new SValue());
                // SetLevel gets null world and minimap here, unlike in ClearLevel, because the
                // current world stays in use.
                lvlList.SetLevel(levelId, levelStartPos, null, null);
                this.world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
                {
                    foreach (WorldObject obj in leaf.AllItems())
                    {
                        if (obj is LevelStart)
                            ((LevelStart)obj).Initialize(this.world);
                    }
                });
                spawnPos = new Vector2(lvlList.StartPoint.Item1.X, lvlList.StartPoint.Item1.Y);
                foreach (PlayerInfo plr in Players)
                {
                    if (plr.IsLocalPlayer && plr.Actor != null)
                    {
                        plr.Actor.Position = spawnPos;
                        Network.SendToAll("PlayerMoved", plr.Actor.Position);
                    }
                }
            }
            else
            {
                // Servers and single player take the level's stored save, or an empty SValue when
                // there is none. A client keeps the save it was given, which may be null.
                if (save == null && !Network.IsClient)
                {
                    SObject sObj = lvlList.GetLevelSave(levelId);
                    if (sObj == null)
                        save = new SValue();
                    else
                        save = (SValue)sObj;
                }
                // Only records the switch; the actual unload and load happen in ClearLevel on the
                // next Update.
                switchLevel = new Tuple<string, int, SValue>(levelId, levelStartPos, save);
                if (!Network.IsClient)
                {
                    // Peers are told to start loading before the server does, and StartLevel with
                    // the save follows after the server has switched to its loading state.
                    Network.SendToAll("StartLoadingLevel");
                    StartLoadingLevel();
                    Network.SendToAll("StartLevel", levelId, levelStartPos, save);
                }
            }
        }

        /// <summary>
        /// Marks every player as loading and removes their actors, then shows the loading menu.
        /// Until loading completes, PlayerDeath returns early and Update only counts down death
        /// delays.
        /// </summary>
        public void StartLoadingLevel()
        {
            foreach (PlayerInfo plr in Players)
            {
                plr.LoadingLevel = true;
                plr.Actor = null;
            }

            SetMenu(MenuType.LOADING);
        }

        /// <summary>
        /// Handles a dead or waiting player, identified by index into Players (Update passes the
        /// PeerID). It is run only on servers and in single player. A delay of 0 or less respawns
        /// the player if they have lives left, or if they have not started yet (which costs no
        /// life). A positive delay starts a countdown and adds a death.
        /// </summary>
        public void PlayerDeath(int player, int delay)
        {
            if (Network.IsClient) // Server decides when people die
                return;

            if (Players == null)
                return;
            PlayerInfo plr = Players[player];
            // Players that are disconnected or still dropping in are ignored until
            // FinishedDroppingIn clears the flag.
            if (plr == null || plr.Disconnected || plr.DroppingIn)
                return;

            // Any connected player still loading blocks respawns and the game-over check for this
            // call.
            foreach (PlayerInfo plrCheck in Players)
            {
                if (plrCheck.LoadingLevel && !plrCheck.Disconnected) // If someone is still loading, cancel op
                    return;
            }

            if (delay <= 0)
            { // Respawn player
                // A player with BeforeStart set spawns without losing a life, e.g. Lives 0 and
                // BeforeStart true still respawns.
                if (plr.Lives > 0 || plr.BeforeStart)
                {
                    if (!plr.BeforeStart)
                        plr.Lives--;
                    plr.Rejuvenate();
                    Network.SendToAll("Respawn", player);
                    Vector2 pos = GetSpawnPos(plr);
                    SpawnPlayer(plr, pos);
                    // The actor exists only after SpawnPlayer, so its NodeId can be sent to peers
                    // only at this point.
                    Network.SendToAll("SpawnPlayer", player, pos, plr.Actor.NodeId);
                }
                else
                {
                    // With no lives left, the player waits 50 ms of game time. Update then counts
                    // this down and calls PlayerDeath again, so the player is rechecked repeatedly
                    // until the game ends.
                    plr.DeathDelay = 50;
                }
            }
            else
            { // Just wait a bit before respawning
                plr.DeathDelay = delay;
                plr.Deaths++;
            }

            // The flag becomes true if any player is alive and connected, is loading, or still has
            // lives. The game-over message and menu appear only when no player meets any of these.
            bool allDead = false;
            foreach (PlayerInfo pl in Players)
            {
                if ((!pl.Dead && !pl.Disconnected) || pl.LoadingLevel || pl.Lives > 0)
                    allDead = true;
            }

            if (!allDead)
            {
                Network.SendToAll("GameOver", SystemHandler.GetStatisticsData());
                SetMenu(MenuType.GAME_OVER);
            }
        }

        /// <summary>
        /// Network disconnect entry point: a server first tells all remaining clients which peer
        /// left, then every side runs the same local handling.
        /// </summary>
        public void OnDisconnect(int peerId, string reason)
        {
            if (Network.IsServer)
            {
                Network.SendToAll("ClientDisconnected", peerId);
            }

            ClientDisconnected(peerId, reason);
        }

        /// <summary>
        /// Updates the lobby when it is open. Otherwise, losing peer 0 resets to the main menu with
        /// a message: the kick text when reason is "kick", the disconnect text for any other
        /// reason. Any other peer is removed from the roster, announced in chat, and difficulty and
        /// loading are rechecked.
        /// </summary>
        public void ClientDisconnected(int peerId, string reason)
        {
            LobbyMenu lobbyMenu = GetMenu<LobbyMenu>();
            if (lobbyMenu != null)
            {
                lobbyMenu.OnDisconnect(peerId, reason);
            }
            else
            {
                if (peerId == 0)
                {
                    ResetGame();
                    if (reason == "kick")
                        SetMenu(MenuType.MESSAGE, LanguageManager.Get("msg.t-kicked"), LanguageManager.Get("msg.m-kicked"));
                    else
                        SetMenu(MenuType.MESSAGE, LanguageManager.Get("msg.t-disced"), LanguageManager.Get("msg.m-disced"));
                    return;
                }
            }

            if (Players != null)
            {
                PlayerInfo plrInfo = Players.PlayerDisconnected(peerId);
                if (plrInfo != null)
                {
                    menus.ReloadUI();
                    ChatWidget.AddSystemLine(LanguageManager.Get("status-disced", "name", plrInfo.Name));
                }

                // Difficulty is reconfigured because the set of connected players has changed.
                RefreshDifficulty();
            }
            // A player who left while loading no longer holds up the loading screen.
            CheckFinishedLoading();
        }

        /// <summary>
        /// Adds a player joining mid-game. DroppingIn makes PlayerDeath ignore them until
        /// FinishedDroppingIn is called.
        /// </summary>
        public void ClientDropin(PlayerInfo plr)
        {
            plr.DroppingIn = true;
            if (Players != null)
            {
                Players.PlayerConnected(plr);
            }
            LobbyMenu lobbyMenu = GetMenu<LobbyMenu>();
            if (lobbyMenu != null)
            {
                lobbyMenu.OnDropin(plr);
            }

            menus.ReloadUI();
            ChatWidget.AddSystemLine(LanguageManager.Get("status-conned", "name", plr.Name));

            RefreshDifficulty();
        }

        /// <summary>
        /// Performs the pending switch from the Update thread. It stores and disposes the old
        /// world, loads the new level with its save, resets camera and spawn point, wipes extras on
        /// act changes, updates the master server status, builds the pathfinder and marks local
        /// players loaded.
        /// </summary>
        void ClearLevel()
        {
            SoundEngine.StopAllSounds();

            // -1 means no previous level, so the first load never counts as an act change.
            int actOld = lvlList.CurrentLevel != null ? lvlList.CurrentLevel.Act : -1;

            if (switchLevel.Item2 != -1 && world != null)
            {
                if (switchLevel.Item1 != null)
                {
                    // The old level is recorded while its world and minimap still exist, before
                    // they are disposed below.
                    lvlList.SetLevel(switchLevel.Item1, switchLevel.Item2, world, mapObs);
                }
                world.Dispose();
                world = null;
                physics.Reset();
                eventSystem.Clear();
                this.WorldDrawer.FlushLevel();

                AchievementManager.Instance.Initialize();

                WorldGib.AliveGibs = 0;
            }
            cam.Reset(new GameCameraBehaviour(), true);
            // World is still non-null only when the start position was -1 or there was no old
            // world to dispose; only a null world triggers loading.
            if (world == null)
            {
                world = new WorldNodeLeaf(null, new Point(0, 0));
                // Node numbering restarts from 0 for each loaded level.
                WorldObject.NodeCount = 0;
                // switchLevel.Item3 holds the save from ChangeLevel. Its object form is handed to
                // the level loader.
                mapObs = lvlList.LoadLevel(world, this.WorldDrawer, null, switchLevel == null ? null : switchLevel.Item3.GetObject());
                particleSystem = new ParticleSystem(world);
                // The custom spawn position set at startup is used once, then the flag is cleared
                // so later levels use their own start point.
                if (!customSpawnPos)
                {
                    if (lvlList.StartPoint != null)
                        spawnPos = new Vector2(lvlList.StartPoint.Item1.X, lvlList.StartPoint.Item1.Y);
                }
                else
                {
                    customSpawnPos = false;
                }
                // Actors from the old world are dropped so that CheckFinishedLoading spawns fresh
                // ones.
                foreach (PlayerInfo plr in Players)
                    plr.Actor = null;
            }
            switchLevel = null;

            // Entering a different act clears every player's keys, restores local players and
            // discards stored level saves, so earlier acts' levels reload fresh.
            if (lvlList.CurrentLevel != null && lvlList.CurrentLevel.Act != actOld && actOld != -1)
            { // Wipe out extras on new act
                foreach (PlayerInfo plr in Players)
                {
                    plr.ClearKeys();
                    if (plr.IsLocalPlayer)
                        plr.Rejuvenate();
                }

                lvlList.ClearSaves();
            }

            if (lvlList.CurrentLevel != null)
            {
                MasterServerCommunicator.Act = lvlList.CurrentLevel.ActName;
                MasterServerCommunicator.Level = lvlList.CurrentLevel.Name;
                MasterServerCommunicator.ServerState = ServerState.InGame;
                MasterServerCommunicator.Modification = modList.CurrentMod.ID;
            }

            EnemyHiveMind.Instance.BaseWorld = world;
            world = EnemyHiveMind.Instance.BaseWorld; // To use the cache version
            new Pathfinder(EnemyHiveMind.Instance.BaseWorld);

            // A full collection runs right after loading, while the loading screen is still up.
            GC.Collect();
            // Only local players are marked as loaded here; remote players' flags are left alone
            // in this method.
            foreach (PlayerInfo plr in Players)
            {
                if (plr.IsLocalPlayer)
                    plr.LoadingLevel = false;
            }

            Network.SendToAll("FinishedLoading");

            CheckFinishedLoading();
        }

        /// <summary>
        /// Completes a drop-in: clears the flag and, on a server, sends the newcomer spawn messages
        /// for every other existing actor. It then spawns the new player unless dead and announces
        /// them to all peers.
        /// </summary>
        public void FinishedDroppingIn(int peerId)
        {
            Players[peerId].DroppingIn = false;
            if (Network.IsClient)
                return;

            foreach (PlayerInfo plr in Players)
                if (plr.Actor != null && plr.PeerID != peerId)
                    Network.SendToPeer(peerId, "SpawnPlayer", plr.PeerID, plr.Actor.Position, plr.Actor.NodeId);
            if (Players[peerId].Dead)
                return;

            Vector2 pos = GetSpawnPos(Players[peerId]);

            SpawnPlayer(Players[peerId], pos);
            Network.SendToAll("SpawnPlayer", peerId, pos, Players[peerId].Actor.NodeId);
        }

        /// <summary>
        /// Does nothing unless the loading menu is open and every connected player has finished
        /// loading. It then closes the menu, and on servers and single player spawns each connected
        /// living player, settles the world with a zero-length update, saves if allowed and fires
        /// "LevelLoaded".
        /// </summary>
        public void CheckFinishedLoading()
        {
            LoadingMenu loadMenu = GetMenu<LoadingMenu>();
            if (loadMenu == null)
                return;

            foreach (PlayerInfo plr in Players)
            {
                if (plr.LoadingLevel && !plr.Disconnected)
                    return;
            }

            this.CloseMenu(MenuType.LOADING);

            if (Network.IsClient)
                return;

            foreach (PlayerInfo plr in Players)
            {
                if (plr.Disconnected || plr.Dead)
                    continue;
                Vector2 pos = GetSpawnPos(plr);

                SpawnPlayer(plr, pos);
                Network.SendToAll("SpawnPlayer", plr.PeerID, pos, plr.Actor.NodeId);
            }

            // A rectangle starting at half of float.MinValue and spanning float.MaxValue covers
            // all world coordinates, so every node is pinged before the first update.
            this.world.Ping(new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue), 0);
            // A zero-ms update and finalize let newly placed objects settle without advancing
            // time.
            world.Update(0);
            world.UpdateFinalize();
            SaveGame(false, null);
            eventSystem.FireEvent("LevelLoaded");
        }

        /// <summary>
        /// A local player respawns at the first living local teammate's actor, in roster order.
        /// Remote players, or a local player with no such teammate, use spawnPos.
        /// </summary>
        public Vector2 GetSpawnPos(PlayerInfo plr)
        {
            Vector2 spawn = spawnPos;

            if (plr != null && plr.IsLocalPlayer)
            {
                foreach (PlayerInfo loopPlr in Players)
                {
                    if (loopPlr != null && loopPlr.Actor != null && !loopPlr.Dead && loopPlr.IsLocalPlayer && loopPlr != plr)
                    {
                        spawn = loopPlr.Actor.Position;
                        break;
                    }
                }
            }

            return spawn;
        }

        /// <summary>
        /// Creates the player's actor from the class behaviour and the actor type named by
        /// plr.ActorString, then places it in the world at pos. Local players get the full
        /// behaviour; remote players get the husk variant driven by network data.
        /// </summary>
        public void SpawnPlayer(PlayerInfo plr, Vector2 pos, int unitId = -1)
        {
            plr.BeforeStart = false;
            WorldActor unit = null;
            IActorBehaviour behaviour = null;
            // Facing direction handed to the behaviour: the level start point's direction, or (0,
            // 1) when the level has none.
            Vector2 moveForward = lvlList.StartPoint == null ? new Vector2(0f, 1f) : lvlList.StartPoint.Item2;
            switch (plr.Class)
            {
                case PlayerClass.KNIGHT:
                    if (plr.IsLocalPlayer)
                        behaviour = new PlayerKnightActorBehavior(plr, resources, moveForward);
                    else
                        behaviour = new PlayerKnightActorHuskBehavior(plr, resources, moveForward);
                    break;
                case PlayerClass.WIZARD:
                    if (plr.IsLocalPlayer)
                        behaviour = new PlayerWizardActorBehavior(plr, resources, moveForward);
                    else
                        behaviour = new PlayerWizardActorHuskBehavior(plr, resources, moveForward);
                    break;
                case PlayerClass.RANGER:
                    if (plr.IsLocalPlayer)
                        behaviour = new PlayerRangerActorBehavior(plr, resources, moveForward);
                    else
                        behaviour = new PlayerRangerActorHuskBehavior(plr, resources, moveForward);
                    break;
                case PlayerClass.WARLOCK:
                    if (plr.IsLocalPlayer)
                        behaviour = new PlayerWarlockActorBehavior(plr, resources, moveForward);
                    else
                        behaviour = new PlayerWarlockActorHuskBehavior(plr, resources, moveForward);
                    break;
                case PlayerClass.THIEF:
                    if (plr.IsLocalPlayer)
                        behaviour = new PlayerThiefActorBehavior(plr, resources, moveForward);
                    else
                        behaviour = new PlayerThiefActorHuskBehavior(plr, resources, moveForward);
                    break;
                case PlayerClass.PRIEST:
                    if (plr.IsLocalPlayer)
                        behaviour = new PlayerPriestActorBehavior(plr, resources, moveForward);
                    else
                        behaviour = new PlayerPriestActorHuskBehavior(plr, resources, moveForward);
                    break;
            }

            ActorType producer = resources.GetResource<ActorType>(plr.ActorString);

            // The actor gets a new dictionary filled with each sprite's Copy() result instead of
            // the producer's sprite objects.
            var spriteCopy = new Dictionary<string, DortaZa.Sprite>();
            foreach (KeyValuePair<string, DortaZa.Sprite> spr in producer.Sprites)
                spriteCopy.Add(spr.Key, spr.Value.Copy());

            unit = new WorldActor(spriteCopy, producer.CollisionModel, behaviour, producer.Light);
            unit.Producer = producer;
            unit.Position = pos;
            world.Place(pos.X, pos.Y, unit);
            // -1 keeps Update from counting down a death delay for this player.
            plr.DeathDelay = -1;
            // Only a non-negative unitId replaces the NodeId assigned when the actor was placed.
            if (unitId > -1)
                unit.NodeId = unitId;
        }

        /// <summary>
        /// One frame: it works out pausing, runs any pending level switch, then saver, events,
        /// sound, network and menus. When a world exists it goes on to players, pinging and
        /// purging, pathfinding, minimap, particles, physics, the world tree, drawer, camera, tile
        /// animations and, on servers, enemy syncing.
        /// </summary>
        public void Update(int ms)
        {
            using (Profiler.Profiler.ProfileScope("Update"))
            {
                bool paused = this.Paused;
                // Menus receive the real elapsed time even while the game is paused, so UI keeps
                // animating.
                int msReal = ms;
                if (InGameConsole.Instance.GetVar("pause"))
                    paused = true;

                foreach (GameMenu menu in menus)
                    paused |= menu.PauseGame;

                if (paused)
                    ms = 0;

                // The level switch runs before any subsystem updates, so they see the new world in
                // the same frame.
                if (switchLevel != null)
                    ClearLevel();

                if (saver != null)
                    saver.Update(ms);

                using (Profiler.Profiler.ProfileScope("EventSystem.Update"))
                    eventSystem.Update(ms);

                using (Profiler.Profiler.ProfileScope("SoundEngine.Update"))
                    SoundEngine.Update();

                using (Profiler.Profiler.ProfileScope("Network.Update"))
                    Network.Update();

                // Only the topmost menu without NoInput is told it has input, e.g. a HUD below a
                // NoInput overlay still receives input.
                int topMenu = menus.Count - 1;

                while (topMenu >= 0 && menus[topMenu].NoInput)
                    topMenu--;

                using (Profiler.Profiler.ProfileScope("GameMenu.Update"))
                {
                    for (int i = 0; i < menus.Count; i++)
                        menus[i].Update(msReal, i == topMenu);
                }

                // The mouse cursor follows the last menu in the list, and the console can force it
                // visible.
                bool showMouse = !menus[menus.Count - 1].HideMouse;
                showMouse |= InGameConsole.Instance.ShowMouse();

                ARPGGame.Instance.CursorVisible = showMouse;

                if (world != null)
                {
                    long timePing = DateTime.Now.Ticks;
                    // World is moved up to the root node before pinging or updating.
                    while (world.Parent != null) // Get the root node
                        world = world.Parent;

                    if (Players != null)
                    {
                        Players.Update(ms);

                        foreach (PlayerInfo plr in Players)
                        {
                            if (plr.Actor == null)
                            {
                                // Actorless players count down DeathDelay by game ms, clamped at
                                // 0. Once it is 0 (or -1), PlayerDeath is called with delay 0 to
                                // try a respawn.
                                if (plr.DeathDelay > 0)
                                {
                                    plr.DeathDelay = Math.Max(0, plr.DeathDelay - ms);
                                }
                                else
                                    PlayerDeath(plr.PeerID, 0);
                            }

                            // Each living actor pings a 60x60 area centred on itself, using the
                            // same timestamp for all players this frame.
                            if (plr.Actor != null)
                                using (Profiler.Profiler.ProfileScope("WorldNode.Ping"))
                                    world.Ping(new RectangleF(plr.Actor.Position.X - 30f, plr.Actor.Position.Y - 30f, 60, 60), timePing);
                        }
                    }
                    else
                    {
                        using (Profiler.Profiler.ProfileScope("WorldNode.Ping"))
                            world.Ping(new RectangleF(float.MinValue / 2, float.MinValue / 2, float.MaxValue, float.MaxValue), timePing);
                    }

                    // Purge gets this frame's timestamp and a span of one second in ticks.
                    using (Profiler.Profiler.ProfileScope("WorldNode.Purge"))
                        world.Purge(timePing, TimeSpan.TicksPerSecond);
                    using (Profiler.Profiler.ProfileScope("Pathfinder.GridStep"))
                        Pathfinder.Instance.GridStep(ms);
                    using (Profiler.Profiler.ProfileScope("MinimapObscurer.Update"))
                        mapObs.Update(ms);
                    using (Profiler.Profiler.ProfileScope("ParticleSystem.Update"))
                        particleSystem.Update(ms);
                    // Physics begins and finishes its step before the world tree updates.
                    using (Profiler.Profiler.ProfileScope("Physics.BeginStep"))
                        physics.BeginStep(ms);
                    using (Profiler.Profiler.ProfileScope("Physics.FinishStep"))
                        physics.FinishStep();
                    using (Profiler.Profiler.ProfileScope("WorldNode.Update"))
                        world.Update(ms);
                    using (Profiler.Profiler.ProfileScope("WorldNode.UpdateFinalize"))
                        world.UpdateFinalize();
                    this.WorldDrawer.Update(ms);
                    cam.Update(ms);

                    using (Profiler.Profiler.ProfileScope("Tileset.Update"))
                    {
                        foreach (Tileset tileset in this.WorldDrawer.sortedTilesets)
                        {
                            foreach (DortaZa.Sprite sprite in tileset.Tiles)
                                sprite.Update(ms);
                            if (tileset.Borders != null)
                                foreach (DortaZa.Sprite sprite in tileset.Borders)
                                    sprite.Update(ms);
                        }
                    }

                    // Servers send enemy positions about once per second of unpaused game time.
                    // Only enemies with a BaseEnemyBehavior within 15 units of some player actor
                    // are sent (squared distance under 225).
                    using (Profiler.Profiler.ProfileScope("SyncActors"))
                        if (Network.IsServer && Players != null)
                        {
                            actorSyncTimer += ms;
                            if (actorSyncTimer >= 1000)
                            {
                                actorSyncTimer = 0;
                                // Maps each player actor to its PeerID, so an enemy's target can
                                // be sent as a peer id.
                                Dictionary<WorldActor, int> lup = new Dictionary<WorldActor, int>();

                                foreach (PlayerInfo plr in Players)
                                    if (plr.Actor != null)
                                        lup.Add(plr.Actor, plr.PeerID);

                                List<int> ids = new List<int>();
                                List<Vector2> poss = new List<Vector2>();
                                List<int> targets = new List<int>();
                                world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
                                {
                                    foreach (WorldObject obj in leaf.AllItems())
                                    {
                                        WorldActor actor = obj as WorldActor;
                                        BaseEnemyBehavior beh = actor == null ? null : actor.Behavior as BaseEnemyBehavior;
                                        if (beh != null)
                                        {
                                            bool inRange = false;
                                            foreach (PlayerInfo plr in Players)
                                            {
                                                if (plr.Actor != null)
                                                    if ((plr.Actor.Position - actor.Position).LengthSquared < 225f)
                                                    {
                                                        inRange = true;
                                                        break;
                                                    }
                                            }
                                            if (inRange)
                                            {
                                                ids.Add(actor.NodeId);
                                                poss.Add(actor.Position);
                                                int plrTarget;
                                                // ids, poss and targets stay parallel, one entry per
                                                // enemy. Targets hold the targeted player's PeerID,
                                                // or -1 when the target is not a player actor or
                                                // there is no target.
                                                if (beh.Target != null && lup.TryGetValue(beh.Target, out plrTarget))
                                                    targets.Add(plrTarget);
                                                else
                                                    targets.Add(-1);
                                            }
                                        }
                                    }
                                });

                                Network.SendToAll("SyncActors", ids, poss, targets);
                            }
                        }
                }

                lastMs = ms;
            }
        }

        /// <summary>
        /// Frame render order: the pathfinder step opens, world drawing begins, then the world (or
        /// nothing when there is none) is drawn. Menus follow unless the "hidegui" console variable
        /// is set, then the frame ends and the pathfinder step closes.
        /// </summary>
        public void Draw()
        {
            using (Profiler.Profiler.ProfileScope("Draw"))
            {
                using (Profiler.Profiler.ProfileScope("Pathfinder.BeginPathfindStep"))
                    Pathfinder.Instance.BeginPathfindStep();
                using (Profiler.Profiler.ProfileScope("WorldDrawer.BeginFrame"))
                    this.WorldDrawer.BeginFrame();
                using (Profiler.Profiler.ProfileScope("WorldDrawer.Draw"))
                {
                    if (world != null)
                        this.WorldDrawer.Draw(lastMs, cam, world, mapObs);
                    else
                        this.WorldDrawer.DrawNothing();
                }
                using (Profiler.Profiler.ProfileScope("MenuDrawer.DrawMenu"))
                {
                    menuDrawer.BeginMenus(cam);
                    if (!InGameConsole.Instance.GetVar("hidegui"))
                    {
                        foreach (GameMenu menu in this.menus)
                            menuDrawer.DrawMenu(menu);
                    }
                    menuDrawer.EndMenus();
                }
                using (Profiler.Profiler.ProfileScope("WorldDrawer.EndFrame"))
                    this.WorldDrawer.EndFrame(cam);
                using (Profiler.Profiler.ProfileScope("Pathfinder.FinishPathfindStep"))
                    Pathfinder.Instance.FinishPathfindStep();
            }
        }

        /// <summary>
        /// Returns the living actors of all players. The same list object is cleared and refilled
        /// on each call, so a caller holding an earlier result sees it change.
        /// </summary>
        public IEnumerable<WorldActor> GetPlayers()
        {
            if (plrs == null)
                plrs = new List<WorldActor>();
            plrs.Clear();
            if (Players != null)
            {
                foreach (PlayerInfo plr in Players)
                {
                    if (plr.Actor != null && !plr.Dead)
                        plrs.Add(plr.Actor);
                }
            }
            return plrs;
        }
    }
}
