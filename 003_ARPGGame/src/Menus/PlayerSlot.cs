

/*
 * Holds one slot's player state: name, class choice, readiness and download progress.
 */
namespace ARPGGame.Menus
{
	public class PlayerSlot
	{
		public string Name;
		public PlayerClass PlayerClass;
		public int PlayerClassVariation;
		public bool Ready;
		public int DownloadProgress;

		public PlayerSlot()
		{
			// The only field the constructor sets away from its default.
			this.DownloadProgress = -1;
		}
	}
}
