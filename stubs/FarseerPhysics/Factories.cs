// A small stand-in for Farseer Physics: helpers that attach circle, rectangle and polygon fixtures to a body.
using System.Collections.Generic;
using OpenTK;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision.Shapes;

namespace FarseerPhysics.Factories {
	public static class FixtureFactory {
		public static Fixture AttachCircle(float radius, float density, Body body) {
			return AttachCircle(radius, density, body, Vector2.Zero);
		}

		public static Fixture AttachCircle(float radius, float density, Body body, Vector2 offset) {
			return new Fixture(body, new CircleShape(radius, density, offset));
		}

		/// <summary>
		/// The rectangle is centred on offset.
		/// </summary>
		public static Fixture AttachRectangle(float width, float height, float density, Vector2 offset, Body body) {
			Vector2 h = new Vector2(width / 2f, height / 2f);
			Vertices rect = new Vertices { offset - h, offset + new Vector2(h.X, -h.Y), offset + h, offset + new Vector2(-h.X, h.Y) };
			return new Fixture(body, new PolygonShape(rect, density));
		}

		public static List<Fixture> AttachCompoundPolygon(List<Vertices> list, float density, Body body) {
			List<Fixture> result = new List<Fixture>();
			foreach(Vertices polygon in list) {
				result.Add(new Fixture(body, new PolygonShape(polygon, density)));
			}
			return result;
		}
	}
}
