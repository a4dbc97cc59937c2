/*
 * Declares the draw-pass and render-mode values, and a callback shape that takes a world and a
 * StringBuilder for info text.
 */
using System.Text;

using DortaZa;

namespace TiltedEditor
{
	public enum DrawState
	{
		PostAll = 0,
		PostShadows = 1,
		PreShadows = 2
	}

	public enum RenderMode
	{
		Normal = 0,
		Shadows = 1,
		Glow = 2,
		AmbientOcclusion = 3,
	}

	public delegate void InfoTextFunc(WorldNode world, StringBuilder infoText);
}
