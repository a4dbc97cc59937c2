/*
 * Makes the linked enemy actors follow the path that starts at the target path node. An enemy that
 * already has a MovingEnemyBehavior only gets its break range and path updated. Any other enemy
 * behaviour is wrapped in a new MovingEnemyBehavior, which takes the old behaviour and replaces it
 * on the actor. SyncExecution is true, and clients run the same code.
 */
using System;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using ARPGGame.Behaviors;


namespace ARPGGame.ScriptNodes
{
    public class MoveAI : BaseScriptNode
    {
        /// <summary>
        /// The resource bank is kept only for building new MovingEnemyBehavior instances.
        /// </summary>
        ResourceBank resBank;

		public MoveAI(Sprite icon, Color color, ResourceBank resBank, float breakRng)
			: base(icon, color)
		{
            Parameters = new IScriptNodeParameter[]
			{
				new WorldObjectScriptNodeParameter("Actors", ValidActor, int.MaxValue),
				new WorldObjectScriptNodeParameter("Target", ValidTarget, 1),
                new FloatScriptNodeParameter("Break Range", breakRng, 0, 1000)
			};
            this.resBank = resBank;
        }

		bool ValidActor(WorldObject obj)
		{
			return (obj is WorldActor);
		}

        bool ValidTarget(WorldObject obj)
        {
            return (obj is PathNode);
        }

        public override bool SyncExecution
        {
            get { return true; }
        }

        public override void OnExecute()
        {
            // The path is fetched once and shared by all actors.
            PathNodePath path = PathNode.FetchPath(Parameters[1]);

            foreach (WorldObject obj in ((WorldObjectScriptNodeParameter)Parameters[0]).Enumerate())
            {
                WorldActor actor = obj as WorldActor;
                if (actor != null)
                {
                    // Actors whose behaviour is not an enemy behaviour, such as players, are
                    // skipped.
                    BaseEnemyBehavior behavior = actor.Behavior as BaseEnemyBehavior;
                    if (behavior != null)
                    {
                        MovingEnemyBehavior ai;
                        if (behavior is MovingEnemyBehavior)
                        {
                            ai = (MovingEnemyBehavior)behavior;
                            ai.SetBreakRange((float)Parameters[2].Value);
                        }
                        else
                        {
                            // The old behaviour is passed in, and Initialize runs before the swap.
                            // Running this node again on the same actor takes the branch above, so
                            // the actor is not wrapped twice.
                            ai = new MovingEnemyBehavior(behavior.ProducerData, resBank, behavior, (float)Parameters[2].Value);
                            ai.Initialize(actor, null);
                            actor.Behavior = ai;
                        }

                        ai.SetMovePath(path);
                    }
                }
            }
        }

        public override void OnClientExecute()
        {
            OnExecute();
        }

        public override SValue SerializeParameters()
        {
            SObject res = new SObject();
            res.Set("actors", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[0]));
            res.Set("target", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
            // The break range is saved as a float, next to the two object links.
            res.Set("break-range", (float)Parameters[2].Value);
            return res;
        }
    }
}
