/*
 * Loads a buff resource from XML. The resource bank parses the behavior data, then the bank's
 * behavior factory produces a custom buff keyed by the hashed resource name.
 */
using System.Xml.Linq;

namespace DortaZa.ResourceLoading {
	class BuffLoader : ResourceLoader {
		public override string XMLRootName {
			get {
				return "buff";
			}
		}
		public BuffLoader(ResourceBank resBank) : base(resBank) { }
		public override object DoLoadResource(XElement root, string name) {
			WorldObjects.WorldObjectProducers.BehaviorData data = resBank.LoadBehavior(root);
			WorldObjects.IWorldObjectBehaviorFactory factory = resBank.GetObjectBehaviorFactory();
			
			return factory.ProduceCustomBuff(ResourceBank.PathHash(name), data);
		}
	}
}
