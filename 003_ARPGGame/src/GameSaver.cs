/*
 * Tracks a save name and the time played, and writes or restores a full game through an SObject
 * tree stored in saves/<name>.hws. SaveGame gathers the version, level, mod, levels, global flags,
 * modifiers, players, difficulty, network state and spawn position into one file. LoadGame reads
 * the file and rejects newer versions and unknown mods, then restores flags, modifiers and spawn.
 * It then initialises the game, loads players and hosts again if networked. Finally it changes
 * level and installs a new GameSaver that continues the stored play time.
 */
using System;
using System.Text;
using System.IO;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.Networking;
using DortaZa.WorldObjects.ScriptNodes;
using ARPGGame.Menus;
using OpenTK;

namespace ARPGGame
{
    class GameSaver
    {
        GameBase game;
        String saveName;
        /// <summary>
        /// Milliseconds, summed by Update and written as "play-time".
        /// </summary>
        int playTime;

        public int PlayTime
        {
            get { return playTime; }
        }
        public string SaveName
        {
            get
            {
                return saveName;
            }
            set
            {
                saveName = value;
                // Every character that is invalid in file or path names becomes '_'. For example,
                // "a:b" becomes "a_b".
                String invalids = new String(Path.GetInvalidFileNameChars()) + new String(Path.GetInvalidPathChars());
                foreach (char c in invalids)
                {
                    this.saveName = saveName.Replace(c, '_');
                }
            }
        }

        public GameSaver(GameBase game, String name = null, int playTime = 0)
        {
            this.game = game;
            this.playTime = playTime;

            if (name == null)
                this.SaveName = game.Players[0].Name + " - " + DateTime.Now.ToString().Replace(':', '.');
            else
                SaveName = name;

        }
        public void Update(int ms)
        {
            playTime += ms;
        }

        public void SaveGame()
        {
            if (game.modList.CurrentMod.NoSave) //Don't save the game if the current mod has that property on
                return;

            SObject svGame = new SObject();
            // Stored so LoadGame can refuse saves written by a newer version.
            svGame.Set("game-version", ResourceContext.SaveVersion);
            svGame.Set("play-time", playTime);
            svGame.Set("level-id", game.lvlList.LevelID);
            svGame.Set("modification", game.modList.CurrentMod.ID);
            svGame.Set("levels", game.lvlList.Save(game.world, game.mapObs));

            SObject globalFlagsSV = new SObject();
            foreach (var obj in SetGlobalFlag.GlobalFlags)
            {
                globalFlagsSV.Set(obj.Key, obj.Value);
            }
            svGame.Set("flags", globalFlagsSV);


            SObject modifiers = new SObject();
            // The keys and values come from RunOnAllModifiers, which reads GameBase.Instance
            // rather than the game field.
            GameModifiers.RunOnAllModifiers((id, val) => modifiers.Set(id, val)); 
            svGame.Set("modifiers", modifiers);
	
            svGame.Set("players", game.Players.Save());
            svGame.Set("difficulty", (int)game.Difficulty);
            svGame.Set("networked", Network.Enabled);

            SObject svSpawnPos = new SObject();
            svSpawnPos.Set("x", game.spawnPos.X);
            svSpawnPos.Set("y", game.spawnPos.Y);
            svGame.Set("spawn-pos", svSpawnPos);

            // The path is relative to the working directory. FileMode.Create overwrites an earlier
            // save with the same name.
            if (!Directory.Exists("saves")) Directory.CreateDirectory("saves");
            using (FileStream file = File.Open("saves/" + saveName + ".hws", FileMode.Create, FileAccess.Write))
            {
                using (BinaryWriter writer = new BinaryWriter(file))
                {
                    SValue.SaveStream(svGame, writer);
                }
            }
	
            GameHUD hud = game.GetMenu<GameHUD>();
            if (hud != null)
                hud.ShowSaved(saveName);
        }




        public static void LoadGame(GameBase game, String name)
        {
            SObject svGame = null;
            // Any error while opening or parsing the file shows a load error message and leaves
            // the game state untouched.
            try
            {
                using (FileStream file = File.Open("saves/" + name + ".hws", FileMode.Open, FileAccess.Read))
                {
                    using (BinaryReader reader = new BinaryReader(file))
                    {
                        svGame = SValue.LoadStream(reader).GetObject();
                    }
                }
            } catch (Exception e) {
                ResourceContext.OutputError("LOAD ERROR", e.ToString());
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.l-title"), LanguageManager.Get("err.l-error"));
                return;
            }
            if (svGame == null) {
                ResourceContext.OutputError("LOAD ERROR", "Null save");
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.l-title"), LanguageManager.Get("err.l-error"));
                return;
	        }


            SValue saveVersion = svGame.Get("game-version");
            // A non-integer version or one above the current version is rejected; older versions
            // are accepted.
            if (saveVersion.Type != SValueType.Integer || saveVersion.GetInteger() > ResourceContext.SaveVersion) {
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.l-title"), LanguageManager.Get("err.l-version"));
                return;
	        }

            String levelID = svGame.Get("level-id").GetString();
            
            int playTimer = svGame.Get("play-time").GetInteger();
	        String modid = svGame.Get("modification").GetString();

            // An unknown mod aborts the load before any flags or modifiers are changed.
            ModificationInfo mod = game.modList.GetModification(modid);
            if(mod == null) {
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.l-title"), LanguageManager.Get("err.l-modification"));
                return;
	        }

            SObject flags = svGame.Get("flags").GetObject();
            foreach(var flag in flags)
            {
                // Saved flags overwrite existing ones with the same key. Flags absent from the
                // save keep their current values.
                SetGlobalFlag.GlobalFlags[flag.Key] = flag.Value.GetBoolean();
            }

            var modData = svGame.Get("modifiers").GetObject();
            // A missing or non-boolean modifier entry counts as false.
            Func<String, bool> get = (modifier) => 
            {
                SValue mod2 = modData.Get(modifier);
                return mod2.Type == SValueType.Boolean && mod2.GetBoolean();
            };

            game.GameModifiers = new GameModifiers() {
                NoLives = get("nolives"),
                OneHealth = get("1hp"),
                SharedHpPool = get("sharehp"),
                NoHpPickups = get("nohppup"),
                NoManaRegen = get("nomanaregen"),
                ReverseHpRegen = get("revhpregen"),
                InfiniteLives = get("inflives"),
                HpRegen = get("hpregen"),
                DoubleDamage = get("doubledmg"),
                DoubleLives = get("doublelife")
            };

            Difficulty difficulty = (Difficulty)svGame.Get("difficulty").GetInteger();

            bool networked = svGame.Get("networked").GetBoolean();

            var svSpawnPos = svGame.Get("spawn-pos").GetObject();
            // The spawn position and customSpawnPos are set before InitGame runs.
            game.spawnPos = new Vector2(svSpawnPos.Get("x").GetFloat(), svSpawnPos.Get("y").GetFloat());
            game.customSpawnPos = true;

            game.InitGame(difficulty, null, modid);

            // Players are loaded after InitGame. The third argument is true only for non-networked
            // saves.
            GamePlayers players = GamePlayers.Load(svGame.Get("players"), 0, !networked);

            if (networked) {
                Network.HostGame(LobbyMenu.NetworkID, LobbyMenu.port, game.OnDisconnect);
                MasterServerCommunicator.GetIP((ip) => SteamManager.SetJoinable(ip, SteamManager.Steam.SteamID));
        
                // Set all clients to be disconnected - the ones that rejoin will have to load or reset their characters
                foreach(PlayerInfo p in players)
                    if(!p.IsLocalPlayer)
                        p.Disconnected = true;
    
	        }

            int count = 0;
            foreach (PlayerInfo p in players)
            {
                p.Initialize();
                p.LoadingLevel = true;
                // Counts connected players who are not dead. If there are none and the first
                // player has no lives left, that player gets one.
                if (p.Disconnected == false && !p.Dead) count++;
            }
            if (count == 0 && players[0].Lives == 0) players[0].Lives = 1;

            game.Players = players;

            game.RefreshDifficulty();
            
            game.SetMenu(MenuType.HUD);

            // The saved levels are restored before ChangeLevel moves to the saved level.
            game.lvlList.Load(levelID, svGame.Get("levels"));
            game.ChangeLevel(levelID, 0);


            // The new saver keeps the loaded name, so later saves overwrite the same file, and
            // play time continues from the stored value.
            game.saver = new GameSaver(game, name, playTimer);
        }
    }
}
