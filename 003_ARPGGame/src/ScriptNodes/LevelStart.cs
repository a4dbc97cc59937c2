/*
 * Marks a spawn point. When the level loads, a node whose Start id equals the game's requested
 * StartPointId writes its own position and a facing vector into lvlList.StartPoint. The facing
 * comes from one of eight compass names, each a 45-degree step starting from East. The node does
 * nothing when executed, because its work happens in Initialize.
 */
using System;
using OpenTK;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using Color = DortaZa.Color;

namespace ARPGGame.ScriptNodes
{
    public class LevelStart : BaseScriptNode
    {
        /// <summary>
        /// The index times π/4 gives the angle, so the order sets the facing. For example, South is
        /// index 2, which gives angle π/2 and vector (0, 1).
        /// </summary>
        private static string[] dirs = new string[] { "East", "SouthEast", "South", "SouthWest", "West", "NorthWest", "North", "NorthEast" };

        public LevelStart(Sprite icon, Color color, int startId, int dir)
            : base(icon, color, false)
        {
            Parameters = new IScriptNodeParameter[]
            {
                new IntegerScriptNodeParameter("Start id", startId, 0, 255),
                new MultiChoiceScriptNodeParameter("Spawn direction", dirs[dir], dirs, false)
            };
        }

        public override void Initialize(WorldNode world)
        {
            // Every matching enabled node writes StartPoint, so if two nodes share an id, the one
            // initialized last wins.
            if (GameBase.Instance != null && GameBase.Instance.lvlList.StartPointId == (int)Parameters[0].Value)
            {
                if (Enabled)
                {
                    float angle = StateFromString((string)Parameters[1].Value, dirs) * (float)(Math.PI / 4);
                    Vector2 dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
                    GameBase.Instance.lvlList.StartPoint = new Tuple<Vector2, Vector2>(Position, dir);
                }
            }
        }

        /// <summary>
        /// Returns the index of str in states, or 0 (East here) when str is absent.
        /// </summary>
        public static int StateFromString(string str, string[] states)
        {
            for (int i = 0;i < states.Length;i++)
            {
                if (str == states[i])
                    return i;
            }

            return 0;
        }

        public override SValue SerializeParameters()
        {
            SObject sobj = new SObject();
            sobj.Set("id", (int)Parameters[0].Value);
            sobj.Set("dir", ToggleElement.StateFromString((string)Parameters[1].Value, dirs));
            return sobj;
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
            
        }
    }
}
