/*
 * Script node that spawns gibs of a chosen style at its own position, plus the producer that
 * builds it with defaults or from saved parameters. The parameters hold a style name and a power,
 * and Initialize turns them into the cached fields, so it must run before OnExecute.
 * SerializeParameters writes the "gib" and "power" keys that DoProduceWithParams reads back.
 */
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;

namespace ARPGGame.ScriptNodes
{
	public class PlayGibs : BaseScriptNode
	{
		ResourceBank res;
		GibStyle gib;
		float power;
		
		public PlayGibs(Sprite icon, Color color, ResourceBank res, string gib, float power) : base(icon, color, true)
		{
			this.res = res;
			this.Parameters = new IScriptNodeParameter[]
			{
				new MultiChoiceScriptNodeParameter("Gib", gib, res.GetAllResourceNames<GibStyle>(), false),
				new FloatScriptNodeParameter("Power", power, 0.0001f, 100000.0f)
			};
		}
		
		public override void Initialize(WorldNode world)
		{
			// The cached values are read once here, so later edits to the parameters take effect
			// only after Initialize runs again.
			power = (float)Parameters[1].Value;
			gib = res.GetResource<GibStyle>((string)Parameters[0].Value);
		}
		
		public override bool SyncExecution
		{
			get { return true; }
		}
		
		public override void OnExecute()
		{
			WorldGib.SpawnGibs(Position, gib, power);
		}
		
		public override void OnClientExecute()
		{
			OnExecute();
		}
		
		public override SValue SerializeParameters()
		{
			SObject obj = new SObject();
			obj.Set("gib", (string)Parameters[0].Value); 
			obj.Set("power", (float)Parameters[1].Value); 
			return SValue.FromObject(obj);
		}
	}
	
	public class PlayGibsProducer : BaseScriptProducer
	{
		public override string Name { get { return "PlayGibs"; } }
		ResourceBank res;
		public PlayGibsProducer(Sprite sprite, Color color, ResourceBank res) : base(sprite, color)
		{
			this.res = res;
		}
		
		public override WorldObject DoProduce()
		{
			// The defaults are an empty style name and power 1.0, which lies inside the 0.0001 to
			// 100000 range set for the Power parameter.
			return new PlayGibs(icon, color, res, "", 1.0f);
		}
			
		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
		{
			SObject obj = param.GetObject();
			
			return new PlayGibs(icon, color, res, obj.Get("gib").GetString(), obj.Get("power").GetFloat());
		}
	}
}
