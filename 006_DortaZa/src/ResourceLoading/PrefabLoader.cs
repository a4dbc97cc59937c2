using System.Xml.Linq;

namespace DortaZa.ResourceLoading
{
    /// <summary>
    /// Reads a prefab as the editor saves it: the level data in a dictionary element under a
    /// "prefab" root.
    /// </summary>
    class PrefabLoader : ResourceLoader
    {
        public override string XMLRootName
        {
            get { return "prefab"; }
        }

        public PrefabLoader(ResourceBank resBank) : base(resBank) { }

        public override object DoLoadResource(XElement root, string name)
        {
            var data = root.Element("dictionary");
            if (data == null)
            {
                loadErrors.Add("Prefab has no dictionary element");
                return null;
            }
            return new PrefabProducer(name, SValue.FromXMLDocument(data).GetObject());
        }
    }
}
