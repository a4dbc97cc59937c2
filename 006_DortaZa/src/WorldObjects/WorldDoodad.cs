/*
 * World object with a sprite, an optional physics body, shadow shapes and a light, plus a small
 * state machine that swaps sprites. Each named state maps to a sprite. When the current sprite's
 * Length has passed in Update, the first transition whose source is the current state moves the
 * doodad to its target through ChangeState. Whenever the frame or state changes, size is rebuilt
 * from the origin, frame and scale, and SetBounds widens bounds to cover the shadows and light.
 * Position is kept in the physics body while physics is on and in a field otherwise.
 */
using System;
using System.Collections.Generic;
using DortaZa.WorldObjects;
using OpenTK;
using FarseerPhysics.Dynamics;
using System.Drawing;

namespace DortaZa.WorldObjects
{
    public class WorldDoodad : WorldObject
    {
        /// <summary>
        /// size holds the scaled origin in X and Y and the scaled frame in Width and Height;
        /// SetBounds derives bounds from it.
        /// </summary>
        private RectangleF size;
        private RectangleF bounds;

        public int layer;
        Vector2 _pos;
        Sprite sprite;
        ShadowShape[] shadows;
        Light light;
        Body body;
        bool _physicsEnabled;

        string currState;
        Dictionary<string, Sprite> states;
        List<Tuple<string, string>> transitions;
        /// <summary>
        /// Milliseconds left in the current state, reset to the sprite's Length on every state
        /// change.
        /// </summary>
        int stateTimer;

        public override RectangleF Size { get { return size; } }
        public override RectangleF Bounds { get { return bounds; } }
        public override int Layer { get { return layer; } }
        public override Color SpriteColor { get { return Color.White; } }
        public override Vector2 Position
        {
            get
            {
                if (PhysicsEnabled)
                    return body.Position;
                return _pos;
            }
            set
            {
                if (PhysicsEnabled)
                    body.Position = value;
                else
                    _pos = value;
            }
        }

        public override Sprite Sprite { get { return sprite; } }
        public override ShadowShape[] Shadows { get { return shadows; } }
        public override Body PhysicsBody { get { return body; } }
        public override Light Light { get { return light; } }

        public string CurrentState { get { return currState; } }
        public bool PhysicsEnabled
        {
            get { return _physicsEnabled; }
            // Switching physics off first copies the body position into _pos, so Position reads
            // the same value afterwards. Without a body the flag always stays false.
            set
            {
                if (_physicsEnabled == value)
                    return;

                if (body != null)
                {
                    if (value == false)
                        _pos = body.Position;

                    body.Enabled = value;
                    _physicsEnabled = value;
                }
                else
                {
                    _physicsEnabled = false;
                }
            }
        }

        /// <summary>
        /// Shared by every doodad. SetBounds uses these values when projecting shadow vertices, so
        /// a change affects only bounds computed afterwards.
        /// </summary>
        public static Vector2 ShadowDirection = new Vector2(1.5f, -2.5f);
        public static float ShadowLength = 1f;

        public WorldDoodad(Sprite sprite, int layer, CollisionModel collision, ShadowShape[] shadows, string defaultState, Dictionary<string, Sprite> states, List<Tuple<string, string>> transitions, Light light)
        {
            this.sprite = sprite;
            this.size = new RectangleF(0, 0, 0, 0);
            this.bounds = new RectangleF(0, 0, 0, 0);
            this.layer = layer;
            this.shadows = shadows;
            this.light = light;

            this.currState = defaultState;
            this.states = states;
            this.transitions = transitions;
            this.stateTimer = sprite.Length;

            // A collision model creates a body and turns physics on. The body must exist before
            // PhysicsEnabled is set, or the setter forces the flag to false.
            if (collision != null)
            {
                body = PhysicsSystem.CreateDoodadBody(this, collision);
                PhysicsEnabled = true;
            }
            else
                PhysicsEnabled = false;
        }
        /// <summary>
        /// A doodad is static only when it has no dynamic body, its sprite has a single frame and
        /// transitions is null. Even an empty transitions list makes it non-static.
        /// </summary>
        public override bool IsStatic()
        {
            if (body != null && !body.IsStatic)
                return false;
            if (Sprite.FrameCount > 1)
                return false;
            if (transitions != null)
                return false;

            return true;
        }
        public override void Activate()
        {
        }
        public override void Deactivate()
        {
        }
        public override void Dispose()
        {
            PhysicsSystem.DestroyBody(body);
        }
        /// <summary>
        /// Size and bounds are recomputed only when Sprite.Update reports a change. Once the timer
        /// reaches zero, a missing transition for the current state leaves it at or below zero, so
        /// the lookup repeats on every update until a transition applies. Always returns false.
        /// </summary>
        public override bool Update(int ms, WorldNodeLeaf worldNode)
        {
            //Update sprite animation
            if (Sprite.Update(ms) == true)
            {
                //set origin etc
                size.X = Sprite.Origin.X * Sprite.Scale;
                size.Y = Sprite.Origin.Y * Sprite.Scale;
                size.Width = Sprite.Frame.Width * Sprite.Scale;
                size.Height = Sprite.Frame.Height * Sprite.Scale;
                bounds = SetBounds(size, bounds, shadows, light);
            }

            //do state transitions
            if (transitions != null)
            {
                stateTimer -= ms;
                if (stateTimer <= 0)
                {
                    foreach (Tuple<string, string> transition in transitions)
                    {
                        if (transition.Item1 == currState)
                        {
                            ChangeState(transition.Item2, false);
                            break;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Does nothing when newState is the current state or is not in states. Otherwise it swaps
        /// the sprite, restarts it and the timer, and advances it by 0 ms so the frame and origin
        /// are valid for the size calculation. It fires StateChanged unless dontFireEvent is true.
        /// </summary>
        public void ChangeState(string newState, bool dontFireEvent = false)
        {
            if (currState == newState)
                return;
            if (!states.ContainsKey(newState))
                return;

            currState = newState;
            sprite = states[currState];
            stateTimer = sprite.Length;
            sprite.Reset();
            sprite.Update(0);

            size.X = Sprite.Origin.X * Sprite.Scale;
            size.Y = Sprite.Origin.Y * Sprite.Scale;
            size.Width = Sprite.Frame.Width * Sprite.Scale;
            size.Height = Sprite.Frame.Height * Sprite.Scale;
            bounds = SetBounds(size, bounds, shadows, light);

            if (!dontFireEvent)
                FireEvent(WorldObjectEvent.StateChanged);
        }

        /// <summary>
        /// Starts from a box at (0,0) with the sprite's scaled size. It grows the box to include
        /// every shadow vertex, each vertex moved by ShadowDirection * shadow.ShadowLength *
        /// ShadowLength, and the squares of half AddRange and half MulRange around the light
        /// offset. Finally X and Y become size.X and size.Y minus the grown left and top edges. For
        /// example, a vertex at (-8, 4) on a box (0,0,32,32) gives X -8 and Width 40, and with
        /// size.X 10 the resulting X is 18.
        /// </summary>
        public static RectangleF SetBounds(RectangleF size, RectangleF bounds, ShadowShape[] shadows, Light light)
        {
            bounds.X = 0;
            bounds.Y = 0;
            bounds.Width = size.Width;
            bounds.Height = size.Height;
            

            if (shadows != null)
            {
                Vector2 shadowOffset;
                foreach (ShadowShape shadow in shadows)
                {
                    shadowOffset = ShadowDirection * shadow.ShadowLength * ShadowLength;
                    foreach (var pos in shadow.Positions)
                    {
                        bounds = Expand(bounds, pos);
                        bounds = Expand(bounds, pos + shadowOffset);
                    }
                }
            }

            if (light != null)
            {
                bounds = Expand(bounds, light.Offset + new Vector2(light.AddRange / 2, light.AddRange / 2));
                bounds = Expand(bounds, light.Offset - new Vector2(light.AddRange / 2, light.AddRange / 2));
                bounds = Expand(bounds, light.Offset + new Vector2(light.MulRange / 2, light.MulRange / 2));
                bounds = Expand(bounds, light.Offset - new Vector2(light.MulRange / 2, light.MulRange / 2));
            }

            bounds.X = -bounds.X + size.X;
            bounds.Y = -bounds.Y + size.Y;
            return bounds;
            
        }


        /// <summary>
        /// Returns a copy of bounds grown so that pos lies inside it. A point left of or above the
        /// box moves that edge onto the point and adds the difference to the width or height.
        /// </summary>
        private static RectangleF Expand(RectangleF bounds, Vector2 pos)
        {
            if (bounds.X > pos.X)
            {
                bounds.Width += bounds.X - pos.X;
                bounds.X = pos.X;
            }
            if (bounds.X + bounds.Width < pos.X)
            {
                bounds.Width += pos.X - bounds.X;
            }
            if (bounds.Y > pos.Y)
            {
                bounds.Height += bounds.Y - pos.Y;
                bounds.Y = pos.Y;
            }
            if (bounds.Y + bounds.Height < pos.Y)
            {
                bounds.Height += pos.Y - bounds.Y;
            }
            return bounds;
        }
    }
}
