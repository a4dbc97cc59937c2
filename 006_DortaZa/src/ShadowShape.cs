/*
 * Immutable pairing of a polygon's points with the length its shadow is cast.
 */
using OpenTK;
using DortaZa.Drawing;
using DortaZa.WorldObjects;

namespace DortaZa
{
	public class ShadowShape
	{
		public readonly Vector2[] Positions;
		public readonly float ShadowLength;

		public ShadowShape(Vector2[] polygon, float length)
		{
			this.Positions = polygon;
			this.ShadowLength = length;
		}
	}
}
