/*
 * Tests world objects. Node IDs come from a static counter and are looked up in a world leaf. The
 * HideObject script node hides and toggles its targets, and hits are passed on to an actor's
 * behaviour. Event callbacks fire until removed, and an attached effect ends and leaves the world
 * once the object it follows is gone. Every test builds its own textureless sprites and doodads,
 * and a world leaf where one is needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using OpenTK;
using Xunit;
using Color = DortaZa.Color;

namespace Tests
{
    public class WorldObjectTests
    {
        /// <summary>
        /// A textureless sprite with a single frame cut from a 32 by 32 rectangle.
        /// </summary>
        private static Sprite NewSprite()
        {
            return new Sprite(null, new SpriteFrames(new[] { Tuple.Create(100, new Point(16, 16), new Rectangle(0, 0, 32, 32)) }), 1f / 32, false);
        }

        /// <summary>
        /// A doodad with "closed" and "open" states, starting in the closed sprite and state.
        /// </summary>
        private static WorldDoodad Doodad()
        {
            var states = new Dictionary<string, Sprite> { { "closed", NewSprite() }, { "open", NewSprite() } };
            return new WorldDoodad(states["closed"], 20, null, null, "closed", states, null, null);
        }

        [Fact]
        public void IdsComeFromTheCounterAndAreFoundInTheWorld()
        {
            // NodeCount is static, so it is reset here to make the IDs predictable within this
            // test.
            WorldObject.NodeCount = 0;
            var loaded = Doodad();
            var placed = Doodad();
            Assert.False(placed.HasId());

            // After loaded takes 7, the first read of placed.NodeId draws 8 from the counter.
            // Setting -1 discards that ID, and the next read draws 9.
            loaded.NodeId = 7;
            Assert.Equal(8, placed.NodeId);
            Assert.True(placed.HasId());
            placed.NodeId = -1;
            Assert.Equal(9, placed.NodeId);

            var world = new WorldNodeLeaf(null, new Point(0, 0));
            world.Place(0f, 0f, loaded, true);
            world.Place(1f, 1f, placed, true);
            world.UpdateFinalize();
            Assert.Same(loaded, world.FindObject(7));
            Assert.Same(placed, world.FindObject(9));
            // No object answers to 8 any more, because placed gave that ID up for 9.
            Assert.Null(world.FindObject(8));
        }

        [Fact]
        public void HideObjectHidesAndShowsItsTargets()
        {
            var doodad = Doodad();
            // Parameter 1 holds the target objects. With the default mode the first Execute hides
            // the doodad, and after parameter 0 is set to "Toggle" the second Execute shows it
            // again.
            var hide = new HideObject(NewSprite(), Color.White, 1);
            ((WorldObjectScriptNodeParameter)hide.Parameters[1]).AddNode(doodad);

            hide.Execute();
            Assert.True(doodad.Hidden);

            hide.Parameters[0].Value = "Toggle";
            hide.Execute();
            Assert.False(doodad.Hidden);
        }

        [Fact]
        public void HitsReachTheActorsBehaviour()
        {
            // Creates a PhysicsSystem before any actor with a collision model is built.
            new PhysicsSystem(null);
            var collision = new CollisionModel(true, false, false, 0f, 1f);
            collision.AddCircle(Vector2.Zero, 0.25f);
            var behaviour = new PassiveActorBehaviour(10);
            var actor = new WorldActor(null, collision, behaviour, null);
            int hits = 0;
            actor.AddEventCallback(WorldObjectEvent.Hit, obj => hits++);

            // A hit of 4 against a behaviour built with 10 leaves health at (10 - 4) / 10 = 0.6.
            // The hit is not a kill, so the call returns false.
            Assert.False(actor.Hit(null, 4));
            Assert.Equal(0.6f, behaviour.Health, 3);
            // This 10-point hit with a null argument and false also returns false. The plain
            // 10-point hit after it reports the kill.
            Assert.False(actor.Hit(null, 10, null, false));
            Assert.True(actor.Hit(null, 10));
            // Every hit raises the Hit event, including the two that did not kill, so the callback
            // runs three times.
            Assert.Equal(3, hits);

            // Objects that take no damage report no kill.
            Assert.False(Doodad().Hit(actor, 100));
        }

        [Fact]
        public void CallbacksRunForTheirEventUntilRemoved()
        {
            var doodad = Doodad();
            var seen = new List<WorldObjectEvent>();
            // AddEventCallback returns a handle, which RemoveEventCallback takes to detach that
            // one callback.
            int changed = doodad.AddEventCallback(WorldObjectEvent.StateChanged, obj => seen.Add(WorldObjectEvent.StateChanged));
            doodad.AddEventCallback(WorldObjectEvent.Destroyed, obj => seen.Add(WorldObjectEvent.Destroyed));
            var effect = new ObjectAttachedEffect(doodad, Vector2.Zero, "fx", NewSprite(), true, 21);

            doodad.ChangeState("open");
            doodad.RemoveEventCallback(changed);
            // This state change goes unrecorded because its callback was removed after the first
            // change.
            doodad.ChangeState("closed");

            var world = new WorldNodeLeaf(null, new Point(0, 0));
            world.Place(0f, 0f, doodad, true);
            world.UpdateFinalize();
            // Removing the placed doodad from the world raises its Destroyed event.
            world.Remove(doodad);

            Assert.Equal(new List<WorldObjectEvent> { WorldObjectEvent.StateChanged, WorldObjectEvent.Destroyed }, seen);
            // The attached effect ends once the object it follows is destroyed.
            Assert.True(effect.Update(16, world));
        }

        [Fact]
        public void AnObjectThatEndsOnArrivalIsDestroyedOnceAndLeavesTheWorld()
        {
            // The doodad is placed, then removed and finalised before the effect enters the world,
            // so the effect follows an object that is already destroyed.
            var doodad = Doodad();
            var effect = new ObjectAttachedEffect(doodad, Vector2.Zero, "fx", NewSprite(), true, 21);
            var world = new WorldNodeLeaf(null, new Point(0, 0));
            world.Place(0f, 0f, doodad, true);
            world.UpdateFinalize();
            world.Remove(doodad);
            world.UpdateFinalize();

            int destroyed = 0;
            effect.AddEventCallback(WorldObjectEvent.Destroyed, obj => destroyed++);
            world.Place(0f, 0f, effect, true);
            world.UpdateFinalize();
            // One 16 ms update ends the effect. Destroyed fires exactly once, and after the next
            // finalise the effect is gone from AllItems.
            world.Update(16);
            world.UpdateFinalize();

            Assert.Equal(1, destroyed);
            Assert.DoesNotContain(effect, world.AllItems());
        }
    }
}
