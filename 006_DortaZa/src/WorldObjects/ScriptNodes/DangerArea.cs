/*
 * A script node that damages or heals actors inside linked script shapes. Initialize subscribes it
 * to each shape. An actor is hit once on entering, and again while inside each time the frequency
 * timer lapses. Negative damage heals instead, and an optional custom buff goes with each hit. The
 * producer builds nodes with defaults or from saved parameters.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Drawing;
using OpenTK;
using DortaZa.WorldObjects;
using DortaZa.Networking;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class DangerArea : BaseScriptNode, IScriptShapeEventSubscriber
	{
		private ResourceBank res;
		private int damage;
		private int timer;
		private int freq;
		private bool doDmg;
		private bool enabledLastFrame;

		private CustomBuffProducer buff;

		public DangerArea(Sprite icon, Color color, ResourceBank res, int dmg, int freq, string buff)
			: base(icon, color, false)
		{
			var buffs = res.GetAllResourceNames<CustomBuffProducer>();
			// An empty entry at index 0 offers a no-buff choice alongside every CustomBuffProducer
			// resource.
			var buffsWithEmpty = new string[buffs.Length + 1];
			buffsWithEmpty[0] = "";
			buffs.CopyTo(buffsWithEmpty, 1);

			// Index order matters: Initialize, SerializeParameters and the producer read Damage,
			// Shape, Buff and Frequency as indices 0 to 3.
			Parameters = new IScriptNodeParameter[] 
				{
					new IntegerScriptNodeParameter("Damage", dmg, -10000, 10000),
					new WorldObjectScriptNodeParameter("Shape", ValidParam, int.MaxValue),
					new MultiChoiceScriptNodeParameter("Buff", buff, buffsWithEmpty, false), 
					new IntegerScriptNodeParameter("Frequency", freq, 10, int.MaxValue)
				};

			this.enabledLastFrame = true;
			this.res = res;
		}

		public override void Initialize(WorldNode world)
		{
			foreach (var item in (Parameters[1] as WorldObjectScriptNodeParameter).Enumerate())
			{
				(item as ScriptShape).Subscribe(this);
			}

			buff = res.GetResource<CustomBuffProducer>((string)Parameters[2].Value);

			damage = (int)Parameters[0].Value;
			freq = (int)Parameters[3].Value;
			timer = 0;
			doDmg = false;
		}

		public void OnUpdate(int ms, WorldActor actor)
		{
			if (doDmg)
				DoDamage(actor);
		}

		public void OnLeave(WorldActor actor)
		{
		}

		public void OnEnter(WorldActor actor)
		{
			if (Enabled)
				DoDamage(actor);
		}

		private void DoDamage(WorldActor actor)
		{
			// When not a client it applies to every actor; a client applies it only to neutral
			// ones.
			if (!Network.IsClient || actor.Category == ActorCategory.Neutral)
			{
				var realBuff = buff != null ? buff.Produce(null, false) : null;

				int dmg = damage;

				if (dmg >= 0)
				{
					actor.Hit(this, dmg, realBuff, true);
				}
				else
				{
					// Negative damage heals by its magnitude, so -20 heals 20, and any buff is
					// then applied through a zero-damage hit.
					actor.Behavior.Heal(-dmg);

					if (realBuff != null)
						actor.Hit(this, 0, realBuff, true);
				}
			}
		}

		public override bool Update(int ms, WorldNodeLeaf worldNode)
		{
			// The non-client side broadcasts enable changes so clients mirror them.
			if (Enabled != enabledLastFrame && !Network.IsClient)
			{
				Network.SendToAll("EnableScriptNode", NodeId, Enabled);
				enabledLastFrame = Enabled;
			}

			// With freq 100 and 30 ms frames: timer 0 goes to -30, sets doDmg and becomes 70, then
			// 40, 10, and at -20 fires again and becomes 80, so damage lands about once per freq
			// ms.
			timer -= ms;
			if (timer < 0)
			{
				doDmg = Enabled;
				timer += freq;
			}
			else
			{
				doDmg = false;
			}
			return base.Update(ms, worldNode);
		}

		private static bool ValidParam(WorldObject obj)
		{
			return obj is ScriptShape;
		}

		public override bool SyncExecution
		{
			get { return false; }
		}

		public override void OnExecute()
		{
		}

		public override SValue SerializeParameters()
		{
			var obj = new SObject();
			obj.Set("damage", (int)Parameters[0].Value);
			obj.Set("shape", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
			obj.Set("freq", (int)Parameters[3].Value);
			obj.Set("buff", (string)Parameters[2].Value);
			return SValue.FromObject(obj);
		}
    }

	public class DangerAreaProducer : BaseScriptProducer
	{
		ResourceBank res;
		public override string Name { get { return "DangerArea"; } }
		public DangerAreaProducer(Sprite sprite, Color color, ResourceBank res)
			: base(sprite, color)
		{
			this.res = res;
		}
		public override WorldObject DoProduce()
		{
			return new DangerArea(icon, color, res, 1, 100, "");
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			var obj = param.GetObject();
			var damageValue = obj.Get("damage");
			int dmg = 0;
			if (damageValue.Type == SValueType.Float)
			{
                // Float damage is scaled by 100, so 0.5 becomes 50.
                dmg = (int)(damageValue.GetFloat() * 100);
			}
			else
			{
				dmg = damageValue.GetInteger();
			}
			var freqValue = obj.Get("freq");
			// A non-integer freq value falls back to 100, and a non-string buff to an empty name.
			int freq = 100;
			if (freqValue.Type == SValueType.Integer)
			{
				freq = freqValue.GetInteger();
			}
			var buffValue = obj.Get("buff");
			string buff = "";
			if (buffValue.Type == SValueType.String)
			{
				buff = buffValue.GetString();
			}

			var node = new DangerArea(icon, color, res, dmg, freq, buff);
			WorldObjectScriptNodeParameter.Deserialize(obj.Get("shape"), loader, (WorldObjectScriptNodeParameter)node.Parameters[1]);
			return node;
		}
	}
}
