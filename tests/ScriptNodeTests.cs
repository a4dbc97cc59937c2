/*
 * Tests script nodes wired together by hand. An area trigger feeds a counter through a delayed
 * connection, the counter changes a variable, and a timer fires a check that sets a global flag.
 * The other tests cover changing subscriptions while an event fires, and saving and reloading a
 * counter's parameters and game state. Test parallelism is turned off for the whole assembly,
 * which also covers the other test classes that build the same static systems.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using OpenTK;
using Xunit;
using Color = DortaZa.Color;

// Physics, the event system and the network are static, so tests must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public class ScriptNodeTests
    {
        /// <summary>
        /// Every node shares one icon and color; nothing is drawn in these tests.
        /// </summary>
        private static readonly Sprite icon = new Sprite(null, new SpriteFrames(new[] { Tuple.Create(100, new Point(21, 21), new Rectangle(0, 0, 43, 43)) }), 1f / 32, false);
        private static readonly Color color = Color.White;

        /// <summary>
        /// The parameter at the given index must be an object-list parameter, or the cast throws
        /// InvalidCastException. Which index that is depends on the node type.
        /// </summary>
        private static void Link(BaseScriptNode node, int param, WorldObject target)
        {
            ((WorldObjectScriptNodeParameter)node.Parameters[param]).AddNode(target);
        }

        [Fact]
        public void AreaTriggerCounterTimerAndVariableCheckRunInOrder()
        {
            var physics = new PhysicsSystem(null);
            var events = new EventSystem(new string[0]);
            // The global flags are static and outlive a test, so an "opened" flag left by an
            // earlier run would make the later false assert fail.
            SetGlobalFlag.GlobalFlags.Remove("opened");

            var shape = new RectangleShape(icon, color, 2f, 2f, 15) { Position = Vector2.Zero };
            var trigger = new AreaTrigger(icon, color, "Enter");
            var counter = new Counter(icon, color, 2);
            var variable = new Variable(icon, color, 0);
            var add = new ChangeVariable(icon, color, 1, 0, 5);
            var timer = new TimerTrigger(icon, color, 1000);
            var check = new CheckVariable(icon, color, 3, 5);
            var open = new SetGlobalFlag(icon, color, "opened", 0);

            Link(trigger, 1, shape);
            trigger.Connections.Add(new ScriptNodeConnection(counter, 100));
            Link(counter, 1, add);
            Link(add, 0, variable);
            timer.Connections.Add(new ScriptNodeConnection(check, 0));
            Link(check, 0, variable);
            Link(check, 3, open);
            foreach (BaseScriptNode node in new BaseScriptNode[] { shape, trigger, counter, variable, add, timer, check, open })
                node.Initialize(null);

            // A small circle body, so the actor overlaps the 2x2 shape at x = 0 and is well
            // outside it at x = 10.
            var model = new CollisionModel(true, false, false, 0f, 1f);
            model.AddCircle(Vector2.Zero, 0.25f);
            var enemy = new WorldActor(null, model, new PassiveActorBehaviour(10), null);
            // Moves the actor and runs one 16 ms physics step, so the trigger sees it enter or
            // leave.
            Action<float> moveTo = x =>
            {
                enemy.Position = new Vector2(x, 0f);
                physics.BeginStep(16);
                physics.FinishStep();
            };

            // Each entry runs the counter 100 ms later; it fires on the second.
            moveTo(0f);
            // At 99 ms the delayed connection has not run and the count is still 2. One more
            // millisecond reaches 100, and the count drops to 1 without firing.
            events.Update(99);
            Assert.Equal(2, counter.CounterNum);
            events.Update(1);
            Assert.Equal(1, counter.CounterNum);
            Assert.Equal(0, variable.Value);

            // Leaving and coming back counts as a second entry, and 100 ms later the counter fires
            // and the variable becomes 5.
            moveTo(10f);
            moveTo(0f);
            events.Update(100);
            Assert.Equal(5, variable.Value);

            Assert.False(SetGlobalFlag.GlobalFlags.ContainsKey("opened"));
            // Updating the timer 1 ms past its 1000 triggers the check, and the flag is asserted
            // only after the event system has been updated.
            timer.Update(1001, null);
            events.Update(0);
            Assert.True(SetGlobalFlag.GlobalFlags["opened"]);
        }

        [Fact]
        public void ACallbackMayAddOrRemoveCallbacksOfItsOwnEventWhileItFires()
        {
            var events = new EventSystem("wave");
            var calls = new List<string>();
            // The variable is assigned before the lambda captures it, and the lambda reads it only
            // when it fires, after Subscribe has stored the real id.
            int once = 0;
            once = events.Subscribe("wave", () =>
            {
                calls.Add("once");
                events.Unsubscribe("wave", once);
                events.Subscribe("wave", () => calls.Add("added"));
            });
            events.Subscribe("wave", () => calls.Add("always"));

            events.FireEvent("wave");
            events.FireEvent("wave");
            // On the first fire, the removed callback does not stop "always" from running and the
            // added callback does not run yet. On the second fire, "always" runs and then "added".
            Assert.Equal(new[] { "once", "always", "always", "added" }, calls);
        }

        [Fact]
        public void ParametersAndGameStateAreSavedAndLoadedBack()
        {
            var producer = new CounterProducer(icon, color);
            var counter = (Counter)producer.Produce(Vector2.Zero);
            counter.Parameters[0].Value = 3;
            counter.Initialize(null);
            // Executing once lowers the runtime count from 3 to 2, while the parameter stays 3.
            counter.Execute();

            var writer = new StringWriter();
            SValue.SaveXML(counter.SerializeParameters(), writer, "", null);
            var loaded = (Counter)producer.ProduceWithParams(new Vector2(4f, 5f), SValue.FromXMLString(writer.ToString()), null);
            loaded.Initialize(null);

            Assert.Equal(3, (int)loaded.Parameters[0].Value);
            // Only the parameters were saved, so the loaded counter starts again from 3; the game
            // save then carries the runtime count of 2.
            Assert.Equal(3, loaded.CounterNum);
            Assert.Same(producer, loaded.Producer);
            Assert.Equal(new Vector2(4f, 5f), loaded.Position);

            loaded.LoadGameSave(counter.GetGameSave(), null);
            Assert.Equal(2, loaded.CounterNum);
        }
    }
}
