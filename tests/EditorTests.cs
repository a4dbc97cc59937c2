/*
 * Checks the editor's info text, which tallies the items placed in one world leaf. Place gives
 * each item a behavior from the editor behavior factory with a single init parameter set, a 32 by
 * 32 sprite and a collision model, then drops it into the leaf at its position. InfoText updates
 * and finalizes the leaf, then runs the program's info text delegate over it. The constructor
 * creates a PhysicsSystem before the leaf, and xUnit builds a new instance for each test, so every
 * test starts from an empty world.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using OpenTK;
using TiltedEditor;
using Xunit;

namespace Tests
{
    public class EditorTests
    {
        // Program.Main sets the info text delegate up beside its window; the test takes the same
        // anonymous method from the compiled program.
        static InfoTextFunc ProgramInfoText()
        {
            var program = Assembly.Load("ARPGEditor").GetType("ARPGEditor.Program");
            foreach (var type in program.GetNestedTypes(BindingFlags.NonPublic))
                foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                {
                    var types = method.GetParameters().Select(p => p.ParameterType).ToArray();
                    // The first method in any non-public nested type that takes a WorldNode and
                    // then a StringBuilder is used as the info text function.
                    if (types.Length == 2 && types[0] == typeof(WorldNode) && types[1] == typeof(StringBuilder))
                    {
                        // An instance method needs an object of its nested type, and the true
                        // argument allows a non-public constructor.
                        object target = method.IsStatic ? null : Activator.CreateInstance(type, true);
                        return (InfoTextFunc)Delegate.CreateDelegate(typeof(InfoTextFunc), target, method);
                    }
                }
            return null;
        }

        readonly WorldNodeLeaf world;

        void Place(string id, string param, int value, float x, float y)
        {
            var init = new SObject();
            init[param] = value;
            var behavior = new EditorWorldItemBehaviorFactory().ProduceItemBehavior(id, new BehaviorData(id, init, new Dictionary<string, SObject>()));
            var sprite = new Sprite(null, new SpriteFrames(new[] { Tuple.Create(100, new Point(0, 0), new Rectangle(0, 0, 32, 32)) }), 1f / 32, false);
            var item = new WorldItem(sprite, null, behavior, new CollisionModel(false, true, true), null, null) { Position = new Vector2(x, y) };
            world.Place(x, y, item, true);
        }

        string InfoText()
        {
            // Update and UpdateFinalize run before the text is built, so the newly placed items
            // are counted.
            world.Update(0);
            world.UpdateFinalize();
            var text = new StringBuilder();
            ProgramInfoText()(world, text);
            // Line breaks become "|", so each expected text fits in one string.
            return text.ToString().Replace(Environment.NewLine, "|");
        }

        public EditorTests()
        {
            new PhysicsSystem(null);
            world = new WorldNodeLeaf(null, new Point(0, 0));
        }

        [Fact]
        public void InfoTextSumsFoodManaMoneyAndCountsKeysByType()
        {
            Place("food", "hp", 10, 1, 1);
            Place("food", "hp", 15, 2, 1);
            Place("mana", "mana", 5, 3, 1);
            Place("money", "amount", 25, 4, 1);
            Place("key", "type", 1, 5, 1);
            Place("key", "type", 1, 6, 1);

            // Food sums its hp values, 10 + 15 = 25 over 2 items. Both keys have type 1, so the
            // key columns read 0 for type 0 and 2 for type 1.
            Assert.Equal("Food: 25 (2)|Mana: 5 (1)|Money: 25 (1)||Keys: 0  2  |Doors: 0  0  ", InfoText());
        }

        [Fact]
        public void TouchingDoorsOfOneTypeCountAsOneDoor()
        {
            // Three doors of type 2 in a row, one apart from them and one of type 1 beside them.
            Place("door", "type", 2, 0, 0);
            Place("door", "type", 2, 1, 0);
            Place("door", "type", 2, 2, 0);
            // This door is far from the row at x 0 to 2, so it counts as a second door of type 2.
            Place("door", "type", 2, -8, 8);
            // This door touches the row at x 2 but has a different type, so it is counted on its
            // own under type 1.
            Place("door", "type", 1, 3, 0);

            // Doors of type 2 read 2: the three-door row counts once, plus the lone door.
            Assert.EndsWith("|Keys: 0  0  0  |Doors: 0  1  2  ", InfoText());
        }
    }
}
