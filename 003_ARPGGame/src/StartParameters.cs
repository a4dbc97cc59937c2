/*
 * A plain set of launch options: level, spawn position, class and join targets.
 */
using OpenTK;

namespace ARPGGame
{
	public class StartParameters
	{
		public string Level;
		public string Modficiation;
		public Vector2? SpawnPos;
		public PlayerClass PlayerClass;
		public string Join;
		public ulong JoinSteam;
	}
}
