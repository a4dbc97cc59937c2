/*
 * Provides a circular sensor shape whose diameter and actor-type filter sit in Parameters at
 * indexes 0 and 1. Initialize creates the sensor body, Update rebuilds and moves it while in the
 * editor, and OnDestroy removes it.
 */
using FarseerPhysics.Dynamics;

namespace DortaZa.WorldObjects.ScriptNodes
{
   public class CircleShape : ScriptShape
   {
      Body body;
		private float diameterLastFrame;

		public override FarseerPhysics.Dynamics.Body PhysicsBody { get { return body; } }

      public CircleShape(Sprite icon, Color color, float diameter, int actorTypes)
         : base(icon, color)
      {
         Parameters = new IScriptNodeParameter[]{
            new FloatScriptNodeParameter("Diameter", diameter, 0, 50),
				new BitfieldScriptNodeParameter("ActorTypes", actorTypes, RectangleShape.aTypes)
         };
      }

		/// <summary>
		/// The sensor radius is half the diameter, so 10 gives 5. diameterLastFrame lets Update
		/// detect edits.
		/// </summary>
		public override void Initialize(WorldNode world)
		{
			ActorFilter = (BitfieldScriptNodeParameter)Parameters[1];

			float d = (float)Parameters[0].Value;
			body = PhysicsSystem.CreateSensorBodyCircle(this, d / 2);
			diameterLastFrame = d;
		}

		protected override void OnDestroy(WorldNodeLeaf worldNode)
		{
			PhysicsSystem.DestroyBody(body);
			base.OnDestroy(worldNode);
		}

		/// <summary>
		/// In the editor, a changed diameter replaces the body, and the body is then moved to
		/// Position. Outside the editor, neither step happens here.
		/// </summary>
		public override bool Update(int ms, WorldNodeLeaf worldNode)
		{
			if (EnemyHiveMind.InEditor)
			{
				float d = (float)Parameters[0].Value;
				if (d != diameterLastFrame)
				{
					if (body != null)
						PhysicsSystem.DestroyBody(body);
					body = PhysicsSystem.CreateSensorBodyCircle(this, d / 2);
					diameterLastFrame = d;
				}
				if (body.Position != Position)
					body.Position = Position;
			}

			UpdateActors(ms);
			return base.Update(ms, worldNode);
		}

      /// <summary>
      /// The keys follow the parameter indexes: "diameter" comes from index 0 and "types" from
      /// index 1.
      /// </summary>
      public override SValue SerializeParameters()
      {
         var obj = new SObject();
         obj.Set("diameter", SValue.FromFloat((float)Parameters[0].Value));
			obj.Set("types", SValue.FromInteger((int)Parameters[1].Value));
         return SValue.FromObject(obj);
      }
   }
}
