/*
 * Holds a list of 2D points and a fixed size for a graph element, and loads it from an XML "graph"
 * element. Code here only stores the points and exposes them through Data. No drawing happens in
 * this file.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;

using DortaZa;

using OpenTK;

using SDL2;

namespace ARPGGame.GUI
{
	public class GraphWidget : Widget
	{
		Vector2[] graphData;
		
		public System.Collections.Generic.IList<Vector2> Data { get{ return graphData; } }
		
		public GraphWidget(int width, int height)
		{
			// Starts with a single zero point, so Data is never empty before SetData is called.
			this.graphData = new Vector2[]{Vector2.Zero};
			
			this.Width = width;
			this.Height = height;
		}
		
		public void SetData(Vector2[] data)
		{
			// The array reference is stored, so later changes by the caller show up through Data.
			graphData = data;
		}
	}

    public class GraphWidgetProducer : WidgetProducer
    {
        public override String Name
        {
            get { return "graph"; }
        }

        public override Widget Produce(WidgetLoadingContext c, ResourceBank res, XElement ele)
        {
            // A missing width or height defaults to 100 pixels.
            int width = GetAttributeInt(c, ele, "width", 100);
            int height = GetAttributeInt(c, ele, "height", 100);


            GraphWidget widget = new GraphWidget(width, height);

            this.Finalize(c, widget, ele);
            return widget;
        }
    }
}
