/*
 * A script node that creates a chosen world object at its own position and remembers the last one
 * made. Initialize resolves the producer by name and must run before either execute method. The
 * server spawns and sends the node id with the new object's id, so clients build the same object
 * under that id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.Networking;

namespace DortaZa.WorldObjects.ScriptNodes {
	public class SpawnObject : BaseScriptNode {
		private WorldObject lastSpawned;
		private ResourceBank res;
		private ScriptNodeTypeCollection col;
		private IWorldItemProducer objProd;
		private WorldNode worldNode;

		public SpawnObject(Sprite icon, Color color, ResourceBank res, ScriptNodeTypeCollection scriptCol, string obj) : base(icon, color, true) {
			this.res = res;
			this.col = scriptCol;
			List<string> objs = new List<string>();
			// The choices are every IWorldItemProducer name in the resource bank at construction
			// time.
			objs.AddRange(res.GetAllResourceNames<IWorldItemProducer>());

			Parameters = new IScriptNodeParameter[] {
				new MultiChoiceScriptNodeParameter("Object", obj, objs.ToArray(), false)};

			// Exposes the last spawned object as a named collection that yields nothing until
			// something has spawned.
			WorldObjectCollections = new WorldObjectCollection[] {
				new WorldObjectCollection(0, this, "Last spawned", new Func<IEnumerable<WorldObject>>(GetLastSpawned))};
		}

		public override void Initialize(WorldNode world) {
			this.worldNode = world;
			string id = (string)Parameters[0].Value;
			this.objProd = res.GetResource<IWorldItemProducer>(id);
		}

		private IEnumerable<WorldObject> GetLastSpawned() {
			if(lastSpawned != null) {
				yield return lastSpawned;
			}
		}

		public override bool SyncExecution {
			get { return false; }
		}

		public override void OnExecute() {
			// An unknown name leaves objProd null, and then execution does nothing.
			if(objProd != null) {
				// Climbs to the topmost world node and keeps it in worldNode, so spawns land at
				// the root rather than inside a nested node.
				while(worldNode.Parent != null) {
					worldNode = worldNode.Parent;
				}
				var prefProd = objProd as PrefabProducer;
				if(prefProd == null) {
					var obj = objProd.Produce(Position);
					worldNode.Place(Position.X, Position.Y, obj, false);
					lastSpawned = obj;
					if(Network.IsServer) {
						Network.SendToAll("ExecuteSpawnObjectScriptNode", new object[] { NodeId, obj.NodeId });
					}
				} else {
					// The server passes -1 where clients pass the server's id; the returned id
					// finds the object and is sent to clients.
					int nodeId = prefProd.ProduceInGame(Position, res, worldNode, col, -1);
					lastSpawned = worldNode.FindObject(nodeId);
					if(Network.IsServer) {
						Network.SendToAll("ExecuteSpawnObjectScriptNode", new object[] { NodeId, nodeId });
					}
				}
			}
		}

		public void OnClientExecute(int objectId) {
			while(worldNode.Parent != null) {
				worldNode = worldNode.Parent;
			}
			var prefProd = objProd as PrefabProducer;
			if(prefProd == null) {
				var obj = objProd.Produce(Position);
				// The server's id is set before placing, so both sides refer to the object by the
				// same id.
				obj.NodeId = objectId;
				worldNode.Place(Position.X, Position.Y, obj, false);
				lastSpawned = obj;
			} else {
				prefProd.ProduceInGame(Position, res, worldNode, col, objectId);
				lastSpawned = worldNode.FindObject(objectId);
			}
		}

		public override SValue SerializeParameters() {
			return (string)Parameters[0].Value;
		}

		public override void DoSave(SObject save) {
			if(lastSpawned != null) {
				save["last-spawned"] = lastSpawned.NodeId;
			}
		}

		public override void DoLoad(SObject save, WorldNode world) {
			SValue val;
			// Anything other than an integer leaves lastSpawned unchanged.
			if((val=save["last-spawned"]).Type == SValueType.Integer) {
				this.lastSpawned = world.FindObject(val.GetInteger());
			}
		}
	}

	public class SpawnObjectProducer : BaseScriptProducer {
		private ResourceBank res;
		private ScriptNodeTypeCollection col;

		public override string Name {
			get {
				return "SpawnObject";
			}
		}

		public SpawnObjectProducer(Sprite sprite, Color color, ResourceBank res, ScriptNodeTypeCollection scriptCol) : base(sprite, color) {
			this.res = res;
			col = scriptCol;
		}

		public override WorldObject DoProduce() {
			return new SpawnObject(icon, color, res, col, "");
		}

		public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader) {
			return new SpawnObject(icon, color, res, col, param.GetString());
		}
	}
}
