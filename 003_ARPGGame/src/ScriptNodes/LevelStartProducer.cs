/*
 * Builds LevelStart script nodes from an id and a direction, which default to 0 and 2.
 */
using System;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class LevelStartProducer : BaseScriptProducer
	{
		public override string Name { get { return "LevelStart"; } }

		public LevelStartProducer(Sprite sprite, Color color) : base(sprite, color) { }

		public override WorldObject DoProduce()
		{
			return new LevelStart(icon, color, 0, 2);
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var id = 0;
			var dir = 2;

			// A bare integer gives only the id and keeps direction 2, so a param of 5 yields id 5
			// and dir 2; any other type is read as an object with "id" and "dir".
			if (param.Type == SValueType.Integer)
			{
				id = param.GetInteger();
			}
			else
			{
				var obj = param.GetObject();
				id = obj.Get("id").GetInteger();
				dir = obj.Get("dir").GetInteger();
			}

			return new LevelStart(icon, color, id, dir);
		}
	}
}
