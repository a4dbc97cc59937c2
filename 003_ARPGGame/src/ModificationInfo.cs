using DortaZa.Drawing;

namespace ARPGGame
{
    /// <summary>
    /// A campaign: the base assets or a mod, which is a folder or a map pack (.hwm).
    /// </summary>
    public class ModificationInfo
    {
        public string ID;
        public string Name;
        public string Description;
        public string Path;
        public Texture2D Icon;
        public int StartLives;
        public bool NoSave;
    }
}
