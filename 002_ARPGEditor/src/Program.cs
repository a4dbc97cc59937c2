/*
 * Starts the level editor. It fixes the working directory to the executable's folder, logs startup
 * and fills a TiltedEditorSettings with game events, asset path, resource loaders and script node
 * types. It then runs TiltedEditorForm between creating and deleting an SDL OpenGL context. The
 * InfoTextFunc it supplies walks every leaf of a world, tallies food, mana, money, keys and doors,
 * and writes a summary. TouchDoors groups adjacent doors of the same type so each connected run
 * counts once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using TiltedEditor;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.ResourceLoading;
using SDL2;
using DortaZa.WorldObjects.WorldItemBehaviors;
using DortaZa.WorldObjects.WorldObjectProducers;
using ARPGGame;
using DortaZa.WorldObjects;
using ARPGGame.ScriptNodes;
using System.Drawing;
using System.Text;

namespace ARPGEditor
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Relative paths used below, the log file and the ../assets folder, resolve against
            // the executable's folder rather than wherever the editor was launched from.
            Directory.SetCurrentDirectory(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location));

            ResourceContext.InitializeLog("editor.log");
            ResourceContext.Log("Editor " + ResourceContext.Version);
            ResourceContext.Log("WorkingDirectory set to: " + Directory.GetCurrentDirectory());

            TiltedEditorSettings settings = new TiltedEditorSettings();
            // The asset folder is a sibling of the executable's folder; FullName turns the ".."
            // into an absolute path.
            string assetsPath = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "..", "assets")).FullName;

            settings.GameEvents = new string[] { "LevelLoaded", "Activate Boss", "Boss 75%", "Boss 50%", "Boss 25%", "Boss Died" };
            settings.GameExe = "Hammerwatch.exe";
            settings.AssetPath = assetsPath;
            // Receives a ResourceBank and registers loaders for speech style and gib style
            // resources on it.
            settings.ResourceBankInitFunc = delegate(ResourceBank res) 
            {
                res.AddCustomResourceLoader(new SpeechStyleLoader(res));
                res.AddCustomResourceLoader(new GibStyleLoader(res));
            };
            settings.ScriptNodeTypeCollection = typeof(ARPGScriptNodeTypeCollection);
            
            // Only the exact argument "no-shaders" has an effect; every other argument is ignored.
            foreach (var arg in args)
            {
                if (arg == "no-shaders")
                {
                    TiltedEditorForm.NoShaders = true;
                }
            }

            ResourceContext.Log("Starting SDL");
            SDL.SDL_Init(SDL.SDL_INIT_VIDEO);
            // A hidden 100 by 100 window is created only to own an OpenGL context, which stays
            // alive until Application.Run returns and is then deleted.
            IntPtr window = SDL.SDL_CreateWindow("HE", SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED, 100, 100, SDL.SDL_WindowFlags.SDL_WINDOW_OPENGL | SDL.SDL_WindowFlags.SDL_WINDOW_HIDDEN);
            IntPtr context = SDL.SDL_GL_CreateContext(window);

            // Builds the level statistics text. Counts are per item, and amounts sum each item's
            // integer parameter, with GetParam adding 0 for a missing or non-integer value.
            settings.InfoTextFunc = delegate(WorldNode world, StringBuilder infoText)
            {
                int food = 0;
                int foodAmnt = 0;
                int mana = 0;
                int manaAmnt = 0;
                int money = 0;
                int moneyAmnt = 0;
                // Both arrays are indexed by the item's "type" parameter, so key and door types
                // must lie in 0 to 9.
                int[] keys = new int[10];
                List<DoorPair> doorList = new List<DoorPair>();
                int[] doors = new int[10];

                world.ExecuteOnAllChildLeafs(delegate(WorldNodeLeaf leaf)
                {
                    foreach (var item in leaf.AllItems())
                    {
                        WorldItem worldItem = item as WorldItem;
                        if (worldItem != null)
                        {
                            WorldItemNeutralBehavior behavior = worldItem.Behavior as WorldItemNeutralBehavior;
                            if (behavior != null)
                            {
                                switch (behavior.Id)
                                {
                                    case "food":
                                        food++;
                                        foodAmnt += GetParam(behavior.Param, "hp");
                                        break;
                                    case "mana":
                                        mana++;
                                        manaAmnt += GetParam(behavior.Param, "mana");
                                        break;
                                    case "money":
                                        money++;
                                        moneyAmnt += GetParam(behavior.Param, "amount");
                                        break;
                                    case "key":
                                        keys[GetParam(behavior.Param, "type")]++;
                                        break;
                                    case "door":
                                        // Doors are collected rather than counted here so that
                                        // adjacent doors can be grouped afterwards.
                                        doorList.Add(new DoorPair { Touched = false, Door = worldItem, Type = GetParam(behavior.Param, "type") });
                                        break;
                                }
                            }
                        }
                    }
                });

                // Each untouched door starts a new group: it is counted for its type, then
                // TouchDoors marks every door connected to it. Three adjacent type-1 doors
                // therefore add 1 to doors[1], not 3.
                foreach (var doorEntry in doorList)
                {
                    if (!doorEntry.Touched)
                    {
                        doors[doorEntry.Type]++;
                        TouchDoors(doorList, doorEntry);
                    }
                }

                // Both rows print the same number of columns, reaching the highest type in use in
                // either array. For keys {0,2,0,…} and doors {1,0,0,1,…}, Highest gives 2 and 4,
                // so four columns are printed in each row.
                int keyLine = Math.Max(Highest(keys), Highest(doors));
                
                infoText.AppendLine("Food: " + foodAmnt + " (" + food + ")");
                infoText.AppendLine("Mana: " + manaAmnt + " (" + mana + ")");
                infoText.AppendLine("Money: " + moneyAmnt + " (" + money + ")");

                infoText.AppendLine();
                infoText.Append("Keys: ");
                for (int i = 0; i < keyLine; i++)
                {
                    infoText.Append(keys[i] + "  ");
                }
                infoText.AppendLine();
                infoText.Append("Doors: ");
                for (int i = 0; i < keyLine; i++)
                {
                    infoText.Append(doors[i] + "  ");
                }
            };

            ResourceContext.Log("Initializing Steam");
            // The connect callback is empty, so any connect string passed to it is dropped.
            SteamManager.Initialize(delegate(string connect)
            {

            });

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new TiltedEditorForm(settings));

            SDL.SDL_GL_DeleteContext(context);
            SDL.SDL_Quit();
        }

        /// <summary>
        /// Returns one past the index of the last nonzero entry, or 0 when every entry is zero; for
        /// {3,0,1,0} it returns 3.
        /// </summary>
        private static int Highest(int[] data)
        {
            for (int i = data.Length - 1; i >= 0; i--)
            {
                if (data[i] > 0)
                    return i + 1;
            }
            return 0;
        }

        /// <summary>
        /// Reads a named value from behavior data; a value of any type other than integer yields 0.
        /// </summary>
        private static int GetParam(BehaviorData param, string name)
        {
            SValue val = param.Get(name);
            if (val.Type == SValueType.Integer)
                return val.GetInteger();
            else
                return 0;
        }

        /// <summary>
        /// Depth-first flood fill: marks the door, then recurses into each untouched door of the
        /// same type whose rectangle meets this one. Marking before recursing stops two overlapping
        /// doors from visiting each other again.
        /// </summary>
        private static void TouchDoors(List<DoorPair> doorList, DoorPair doorEntry)
        {
            doorEntry.Touched = true;
            var worldValue = 0.125f;
            // The rectangle starts at Position minus Size and spans Size. Other doors' rectangles
            // below are built the same way, so the two can be compared directly.
            var searchRect = new RectangleF(doorEntry.Door.Position.X - doorEntry.Door.Size.X,
                                            doorEntry.Door.Position.Y - doorEntry.Door.Size.Y,
                                            doorEntry.Door.Size.Width, doorEntry.Door.Size.Height
            );
            // Growing the rectangle by 0.125 on every side lets doors that only abut, or have a
            // gap of at most 0.125, count as connected.
            searchRect.Inflate(worldValue, worldValue);
            foreach (var otherDoor in doorList)
            {
                // Doors already marked are skipped, whether by this search or by an earlier group,
                // so each door belongs to only one group.
                if (!otherDoor.Touched && otherDoor.Type == doorEntry.Type)
                {
                    var doorRect = new RectangleF(otherDoor.Door.Position.X - otherDoor.Door.Size.X,
                        otherDoor.Door.Position.Y - otherDoor.Door.Size.Y,
                        otherDoor.Door.Size.Width, otherDoor.Door.Size.Height
                    );
                    if (searchRect.IntersectsWith(doorRect))
                    {
                        TouchDoors(doorList, otherDoor);
                    }
                }
            }
        }
    }
}
