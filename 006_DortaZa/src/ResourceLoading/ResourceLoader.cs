using System.Xml.Linq;

namespace DortaZa.ResourceLoading
{
    /// <summary> Base of the loaders the ResourceBank hands XML files to, picked by the name of
    /// the file's root element. </summary>
    public abstract class ResourceLoader
    {
        protected ResourceBank resBank;
        protected ErrorLogger loadErrors;

        public abstract string XMLRootName { get; }

        protected ResourceLoader(ResourceBank resBank)
        {
            this.resBank = resBank;
            this.loadErrors = resBank.loadErrors;
        }

        /// <summary> Builds the resource from the root element; null means it could not be
        /// loaded and its errors are in loadErrors. </summary>
        public abstract object DoLoadResource(XElement root, string name);

        /// <summary> A resource that loads is stored under its file name in the list the bank
        /// is currently filling. </summary>
        public void LoadResource(XElement root, string name)
        {
            var res = DoLoadResource(root, name);
            if (res != null)
                resBank.GetCurrentResourceList().Add(name, res);
        }

        protected Sprite LoadSprite(string file, XElement sprite, out string name)
        {
            return resBank.LoadSprite(file, sprite, out name);
        }
    }

    /// <summary> A resource that looks up other resources once every file is loaded. </summary>
    public interface IInitializableResource
    {
        void InitializeResource(ResourceBank resBank);
    }
}
