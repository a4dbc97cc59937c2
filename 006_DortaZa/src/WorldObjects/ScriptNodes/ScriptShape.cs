using System.Collections.Generic;

namespace DortaZa.WorldObjects.ScriptNodes
{
	/// <summary>
	/// Sensor area that keeps the actors inside it whose category is set in ActorFilter (bits in
	/// RectangleShape.aTypes order) and tells its subscribers when they enter, stay and leave.
	/// </summary>
	public abstract class ScriptShape : BaseScriptNode
	{
		public List<WorldActor> collidingActors;
		private List<IScriptShapeEventSubscriber> subscribers;

		protected BitfieldScriptNodeParameter ActorFilter;

		public ScriptShape(Sprite icon, Color color)
			: base(icon, color, false)
		{
			collidingActors = new List<WorldActor>();
			subscribers = new List<IScriptShapeEventSubscriber>();
		}

		public void Subscribe(IScriptShapeEventSubscriber subscriber)
		{
			subscribers.Add(subscriber);
		}

		private bool PassesFilter(WorldActor actor)
		{
			switch (actor.Category)
			{
				case ActorCategory.Player: return ActorFilter.IsSet(0);
				case ActorCategory.Enemy: return ActorFilter.IsSet(1);
				case ActorCategory.NPC: return ActorFilter.IsSet(2);
				case ActorCategory.Neutral: return ActorFilter.IsSet(3);
			}
			return false;
		}

		/// <summary>
		/// Called by the sensor body for every contact; an actor already inside is not added again.
		/// </summary>
		public void OnEnter(WorldActor actor)
		{
			if (collidingActors.Contains(actor) || !PassesFilter(actor))
				return;

			collidingActors.Add(actor);
			foreach (var sub in subscribers)
				sub.OnEnter(actor);
		}

		public void OnLeave(WorldActor actor)
		{
			if (!collidingActors.Remove(actor))
				return;

			foreach (var sub in subscribers)
				sub.OnLeave(actor);
		}

		protected void UpdateActors(int ms)
		{
			foreach (var actor in collidingActors)
				foreach (var sub in subscribers)
					sub.OnUpdate(ms, actor);
		}

		public override bool SyncExecution
		{
			get { return false; }
		}

		public override void OnExecute()
		{
		}
	}
}
