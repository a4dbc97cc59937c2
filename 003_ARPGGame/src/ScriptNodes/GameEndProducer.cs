/*
 * Creates GameEnd script nodes; a fresh one gets the text "e.win", while a loaded one takes its
 * text string from the saved object.
 */
using System.Text;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects;
using DortaZa;
using DortaZa.WorldObjects;

namespace ARPGGame.ScriptNodes
{
    public class GameEndProducer : BaseScriptProducer
    {
        public override string Name { get { return "GameEnd"; } }
        public GameEndProducer(DortaZa.Sprite sprite, DortaZa.Color color) : base(sprite, color) { }

        public override WorldObject DoProduce()
        {
            return new GameEnd(icon, color, "e.win");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject obj = param.GetObject();
            // The loader is unused because the node holds only this one string.
            return new GameEnd(icon, color, obj.Get("text").GetString());
        }
    }
}
