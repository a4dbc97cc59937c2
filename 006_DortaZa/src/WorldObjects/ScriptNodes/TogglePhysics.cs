/*
 * A synchronous script node that sets PhysicsEnabled on every doodad picked in its second
 * parameter, according to the choice string in its first. Clients run the same code as the host.
 * Saving turns the choice string back into the index that the constructor's state argument takes.
 */
namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Enables, disables or toggles the physics of the chosen doodads. The state argument indexes
	/// ToggleElement.states.
	/// </summary>
	public class TogglePhysics : BaseScriptNode
	{
		public TogglePhysics(Sprite icon, Color color, int state)
			: base(icon, color, true)
		{
			// states[state] throws for an index outside ToggleElement.states. The doodad parameter
			// takes up to int.MaxValue objects, each one admitted only if ValidParam accepts it.
			Parameters = new IScriptNodeParameter[]
			{
				new MultiChoiceScriptNodeParameter("State", ToggleElement.states[state], ToggleElement.states, false),
				new WorldObjectScriptNodeParameter("Doodad", ValidParam, int.MaxValue)
			};
		}

		private bool ValidParam(WorldObject obj)
		{
			return obj is WorldDoodad;
		}

		public override bool SyncExecution
		{
			get { return true; }
		}

		public override void OnExecute()
		{
			foreach (WorldDoodad doodad in ((WorldObjectScriptNodeParameter)Parameters[1]).Enumerate())
			{
				// A choice other than Enable, Disable or Toggle matches no case and leaves the
				// doodad as it was.
				switch ((string)Parameters[0].Value)
				{
					case "Enable": doodad.PhysicsEnabled = true; break;
					case "Disable": doodad.PhysicsEnabled = false; break;
					case "Toggle": doodad.PhysicsEnabled = !doodad.PhysicsEnabled; break;
				}
			}
		}

		public override void OnClientExecute()
		{
			OnExecute();
		}

		public override SValue SerializeParameters()
		{
			SObject obj = new SObject();
			// The choice is saved as its index in ToggleElement.states, the same index the
			// constructor reads back, so the saved form depends on the order of that array.
			obj.Set("state", ToggleElement.StateFromString((string)Parameters[0].Value, ToggleElement.states));
			obj.Set("doodad", WorldObjectScriptNodeParameter.Serialize((WorldObjectScriptNodeParameter)Parameters[1]));
			return obj;
		}
	}
}
