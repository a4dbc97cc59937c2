using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using FarseerPhysics.Dynamics;
using DortaZa.Networking;

namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Base of every script node. Execute runs the node and then queues each connected node on the
	/// event system after that connection's delay. Nodes made without connections take part in no
	/// links.
	/// </summary>
	public abstract class BaseScriptNode : WorldObject
	{
		private Sprite icon;
		private Color color;

		public IScriptNodeParameter[] Parameters { get; protected set; }

		public WorldObjectCollection[] WorldObjectCollections { get; protected set; }

		public List<ScriptNodeConnection> Connections { get; private set; }

		public bool Enabled { get; set; }

		/// <summary>
		/// Runs left; -1 runs without limit.
		/// </summary>
		public int TriggerTimes { get; set; }

		public Color Color { get { return color; } }

		public override Sprite Sprite { get { return icon; } }
		public override Color SpriteColor { get { return color; } }
		public override RectangleF Size
		{
			get { return new RectangleF(icon.Origin.X * icon.Scale, icon.Origin.Y * icon.Scale, icon.Frame.Width * icon.Scale, icon.Frame.Height * icon.Scale); }
		}
		public override RectangleF Bounds { get { return Size; } }
		public override int Layer { get { return 1000; } }
		public override Vector2 Position { get; set; }
		public override ShadowShape[] Shadows { get { return null; } }
		public override Body PhysicsBody { get { return null; } }
		public override Light Light { get { return null; } }

		public BaseScriptNode(Sprite icon, Color color, bool connectable = true)
		{
			this.icon = icon;
			this.color = color;
			Enabled = true;
			TriggerTimes = -1;
			if (connectable)
				Connections = new List<ScriptNodeConnection>();
		}

		public abstract bool SyncExecution { get; }

		public abstract void OnExecute();

		/// <summary>
		/// Runs on clients when the host executed a node whose SyncExecution is true.
		/// </summary>
		public virtual void OnClientExecute()
		{
		}

		/// <summary>
		/// Called once the node and every object its parameters name are in the world.
		/// </summary>
		public virtual void Initialize(WorldNode world)
		{
		}

		public bool IsTriggerable()
		{
			return Enabled && TriggerTimes != 0;
		}

		/// <summary>
		/// Clients never run nodes themselves; they follow the host through OnClientExecute.
		/// </summary>
		public void Execute()
		{
			if (Network.IsClient || !IsTriggerable())
				return;

			if (TriggerTimes > 0)
				TriggerTimes--;

			OnExecute();

			if (SyncExecution && Network.IsServer)
				Network.SendToAll("ExecuteScriptNode", NodeId);

			if (Connections != null)
				foreach (var conn in Connections)
					EventSystem.Instance.AddDelayedScriptExecution(conn.Delay, conn.ScriptNode);
		}

		/// <summary>
		/// Null when the node has no parameters to write.
		/// </summary>
		public virtual SValue SerializeParameters()
		{
			return null;
		}

		public SValue GetGameSave()
		{
			var save = new SObject();
			DoSave(save);
			return save;
		}

		/// <summary>
		/// Reads what GetGameSave wrote. Initialize must have run first, since it resets the state
		/// DoLoad restores.
		/// </summary>
		public void LoadGameSave(SValue save, WorldNode world)
		{
			if (save.Type == SValueType.Object)
				DoLoad(save.GetObject(), world);
		}

		public virtual void DoSave(SObject save)
		{
		}

		public virtual void DoLoad(SObject save, WorldNode world)
		{
		}

		public override void Activate()
		{
		}

		public override void Deactivate()
		{
		}

		public override void Dispose()
		{
		}

		public override bool Update(int ms, WorldNodeLeaf worldNode)
		{
			return false;
		}
	}
}
