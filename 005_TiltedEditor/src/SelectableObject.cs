/*
 * Pairs an arbitrary object with the editor layer it came from, and displays as that object's own
 * text.
 */
using System;

namespace TiltedEditor
{
	public class SelectableObject
	{
		public readonly EditorLayer Layer;
		public readonly object Object;

		public SelectableObject( EditorLayer layer, object obj )
		{
			Layer = layer;
			Object = obj;
		}

		public override string ToString()
		{
			return Object.ToString();
		}
	}
}
