/*
 * Script shape whose area is a rectangular physics sensor body, sized by its Width and Height
 * parameters and filtered by a bitfield of actor categories. Initialize creates the body and must
 * run before Update. In the editor, Update rebuilds the body when either size changes and moves it
 * to the node's position. UpdateActors then runs every frame.
 */
using DortaZa;
using DortaZa.WorldObjects;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;


namespace DortaZa.WorldObjects.ScriptNodes
{
    public class RectangleShape : ScriptShape
    {
        Body body;

        float widthLastFrame;
        float heightLastFrame;

        public override FarseerPhysics.Dynamics.Body PhysicsBody { get { return body; } }

        /// <summary>
        /// Labels for the ActorTypes bitfield parameter.
        /// </summary>
        public static readonly string[] aTypes = new string[] { "Player", "Enemy", "Allied", "Neutral" };

        public RectangleShape(Sprite icon, Color color, float width, float height, int actorTypes)
            : base(icon, color)
        {
            // Parameter order is fixed: 0 is width, 1 is height (both with a 0–50 range) and 2 is
            // actor types. Later code reads them by index.
            this.Parameters = new IScriptNodeParameter[] { new FloatScriptNodeParameter("Width", width, 0f, 50f), new FloatScriptNodeParameter("Height", height, 0f, 50f), new BitfieldScriptNodeParameter("ActorTypes", actorTypes, aTypes) };
        }

        public override void Initialize(WorldNode world)
        {
            ActorFilter = ((BitfieldScriptNodeParameter)this.Parameters[2]);

            float width = (float)Parameters[0].Value;
            float height = (float)Parameters[1].Value;

            body = PhysicsSystem.CreateSensorBodyRectangle(this, width, height);
            widthLastFrame = width;
            heightLastFrame = height;
        }

        protected override void OnDestroy(WorldNodeLeaf worldNode)
        {
            PhysicsSystem.DestroyBody(body);
            base.OnDestroy(worldNode);
        }

        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            if (EnemyHiveMind.InEditor)
            {
                float width = (float)Parameters[0].Value;
                float height = (float)Parameters[1].Value;
                // Sizes are compared against the last built body, so the body is rebuilt only when
                // one changes.
                if (width != widthLastFrame || height != heightLastFrame)
                {
                    if (body != null)
                    {
                        PhysicsSystem.DestroyBody(body);
                    }
                    body = PhysicsSystem.CreateSensorBodyRectangle(this, width, height);
                    widthLastFrame = width;
                    heightLastFrame = height;
                }
                // Only the editor path moves the body to Position here.
                if (body.Position != Position)
                {
                    body.Position = Position;
                }
            }

            UpdateActors(ms);

            return base.Update(ms, worldNode);
        }

        public override SValue SerializeParameters()
        {
            SObject result = new SObject();

            // Keys w, h and types hold the width, the height and the actor bitfield.
            result.Set("w", SValue.FromFloat((float)Parameters[0].Value));
            result.Set("h", SValue.FromFloat((float)Parameters[1].Value));
            result.Set("types", SValue.FromInteger((int)Parameters[2].Value));

            return SValue.FromObject(result);
        }
    }
}
