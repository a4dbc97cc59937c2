/*
 * Stationary spawner that periodically places enemies beside itself. Only the server spawns;
 * clients just animate and receive units through a "SpawnUnit" message. The spawn table holds
 * weight/actor pairs sorted by descending weight, and a roll from 0 to 999 is reduced by each
 * weight until it goes negative. The spawn point is one step toward the target, falling back to
 * up, down, left and right, whichever ray check passes first.
 */
using OpenTK;
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.Networking;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors
{
	class SpawnerActorBehavior : BaseEnemyBehavior
	{
		float spawnRange;
		List<Tuple<int, ActorType>> toSpawn;
		int spawnFrequency;
		int timeUntilSpawn;

		public override Sprite Sprite
		{
			get
			{
				// Only the single sprite set in Initialize is used.
				return sprites[0];
			}
		}

		public override bool IgnoreHitEffects
		{
			get
			{
				return true;
			}
		}

		public override bool IsWalkable
		{
			get
			{
				return false;
			}
		}

		public SpawnerActorBehavior(BehaviorData obj, ResourceBank resBank)
			: base(obj, resBank)
		{
			spawnFrequency = obj.Get("frequency").GetInteger();
			spawnRange = obj.Get("spawn-range").GetFloat();
			// Both look and aggro ranges equal the spawn range.
			lookRange = aggroRange = spawnRange;

			// load actor product
			toSpawn = new List<Tuple<int, ActorType>>();
			// Either a "spawns" array of alternating weight and actor name, or a single "actor"
			// given weight 1000 so that every roll picks it.
			if (obj.Get("spawns").Type == SValueType.Array)
			{
				// multi weighted spawn
				SValue[] spawns = obj.Get("spawns").GetArray();
				for (int i = 0; i < spawns.Length; i += 2)
				{
					toSpawn.Add(Tuple.Create(
						spawns[i].GetInteger(),
						resBank.GetResource<ActorType>(spawns[i + 1].GetString())
						));
				}
				toSpawn.Sort((firstPair, secondPair) =>
				{
					return secondPair.Item1.CompareTo(firstPair.Item1);
				});
			}
			else
			{
				// single weight
				toSpawn.Add(Tuple.Create(1000,
					resBank.GetResource<ActorType>(obj.Get("actor").GetString())));
			}

			// The first spawn waits twice the normal interval.
			timeUntilSpawn = spawnFrequency * 2;
		}

		public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites)
		{
			// Builds its own one-sprite array and sets actor directly instead of calling the base
			// Initialize.
			this.sprites = new Sprite[1];
			this.sprites[0] = sprites["default"];
			this.actor = actor;
			RefreshSize();
		}

		protected override bool DoUpdate(int ms)
		{
			if (Sprite.Update(ms))
				RefreshSize();

			if (Network.IsClient)
				return false;

			Vector2 pos = actor.Position;

			Vector2 diff = new Vector2(target.Position.X - pos.X, target.Position.Y - pos.Y);

			timeUntilSpawn -= ms;
			if (timeUntilSpawn < 0)
			{
				// attempt spawn
				diff.Normalize();
				// The step length is half the mean of width and height. A 2-by-2 size gives 1.
				float tileSize = (size.Height + size.Width) / 4.0f;
				diff.X *= tileSize;
				diff.Y *= tileSize;

				Vector2? pos2 = null;

				// Takes the first candidate for which QuickRayCastTo returns false. If none
				// passes, pos2 stays null and nothing spawns this cycle.
				if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X + diff.X, pos.Y + diff.Y))
				{
					pos2 = new Vector2(pos.X + diff.X, pos.Y + diff.Y);
				}
				else if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X, pos.Y - tileSize))
				{
					pos2 = new Vector2(pos.X, pos.Y - tileSize);
				}
				else if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X, pos.Y + tileSize))
				{
					pos2 = new Vector2(pos.X, pos.Y + tileSize);
				}
				else if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X - tileSize, pos.Y))
				{
					pos2 = new Vector2(pos.X - tileSize, pos.Y);
				}
				else if (!PhysicsSystem.QuickRayCastTo(pos.X, pos.Y, pos.X + tileSize, pos.Y))
				{
					pos2 = new Vector2(pos.X + tileSize, pos.Y);
				}

				if (pos2 != null)
				{
					// Weights that total under 1000 leave rolls that match nothing. With weights
					// 600 and 300, rolls 0–599 pick the first, 600–899 the second, and 900–999
					// neither.
					int rand = EnemyHiveMind.Random.Next(1000);
					foreach (var los in toSpawn)
					{
						rand -= los.Item1;
						if (rand < 0)
						{
							// dis one
							var unit = los.Item2.Produce(pos2.Value);

							EnemyHiveMind.Instance.BaseWorld.Place(pos2.Value.X, pos2.Value.Y, unit, true);
							// Sends the type's path hash, the node id and the position, so clients
							// create the same unit with the same id.
							Network.SendToAll("SpawnUnit",
								ResourceBank.PathHash(los.Item2.Name), unit.NodeId, pos2.Value);
							break;
						}
					}
				}

				// The sound plays on every attempt, even one that spawned nothing.
				if (attackSnd != null)
					attackSnd.Play3D(actor.Position, false, -1.0f);

				// The interval is added rather than reset, so overshoot carries over. With
				// frequency 5000, multiplier 0.5 and the timer at -10, the next value is 2490.
				timeUntilSpawn += (int)(spawnFrequency * EnemyHiveMind.Instance.SpawnFrequencyMultiplier);
			}

			return false;
		}
	}
}
