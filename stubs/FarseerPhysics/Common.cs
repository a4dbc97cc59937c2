// A small stand-in for Farseer Physics: settings, vertex lists, transforms and the hull and partition helpers.
using System;
using System.Collections.Generic;
using OpenTK;

namespace FarseerPhysics {
	public static class Settings {
		public const int MaxPolygonVertices = 8;
	}
}

namespace FarseerPhysics.Common {
	/// <summary>
	/// Polygon outline; counter-clockwise means a positive shoelace area with y pointing up.
	/// </summary>
	public class Vertices : List<Vector2> {
		public Vertices() {
		}
		public Vertices(IEnumerable<Vector2> points) : base(points) {
		}

		internal float GetSignedArea() {
			float area = 0f;
			for(int i = 0; i < Count; i++) {
				Vector2 a = this[i], b = this[(i + 1) % Count];
				area += a.X * b.Y - b.X * a.Y;
			}
			return area / 2f;
		}

		public void ForceCounterClockWise() {
			if(GetSignedArea() < 0f) {
				Reverse();
			}
		}
	}

	public struct FixedArray2<T> {
		public T Value0;
		public T Value1;

		public T this[int index] {
			get { return index == 0 ? Value0 : Value1; }
			set {
				if(index == 0) {
					Value0 = value;
				} else {
					Value1 = value;
				}
			}
		}
	}

	/// <summary>
	/// 2x2 matrix stored as its columns ex and ey.
	/// </summary>
	public struct Mat22 {
		public Vector2 ex;
		public Vector2 ey;

		public Mat22(float a11, float a12, float a21, float a22) {
			ex = new Vector2(a11, a21);
			ey = new Vector2(a12, a22);
		}

		internal Vector2 Mul(Vector2 v) {
			return new Vector2(ex.X * v.X + ey.X * v.Y, ex.Y * v.X + ey.Y * v.Y);
		}
		internal Vector2 MulT(Vector2 v) {
			return new Vector2(Vector2.Dot(ex, v), Vector2.Dot(ey, v));
		}
	}

	public struct Transform {
		public Vector2 p;
		public Mat22 q;

		public Transform(ref Vector2 position, ref Mat22 rotation) {
			p = position;
			q = rotation;
		}

		internal Vector2 Apply(Vector2 v) {
			return p + q.Mul(v);
		}
	}
}

namespace FarseerPhysics.Common.ConvexHull {
	public static class GiftWrap {
		/// <summary>
		/// Wraps the points starting at the leftmost one, always taking the point that leaves every
		/// other point on its left, so the hull comes out counter-clockwise.
		/// </summary>
		public static Vertices GetConvexHull(Vertices vertices) {
			int n = vertices.Count;
			if(n <= 3) {
				return new Vertices(vertices);
			}
			int start = 0;
			for(int i = 1; i < n; i++) {
				if(vertices[i].X < vertices[start].X || (vertices[i].X == vertices[start].X && vertices[i].Y < vertices[start].Y)) {
					start = i;
				}
			}
			Vertices hull = new Vertices();
			int current = start;
			do {
				hull.Add(vertices[current]);
				Vector2 c = vertices[current];
				int next = (current + 1) % n;
				for(int i = 0; i < n; i++) {
					if(i == current) {
						continue;
					}
					Vector2 dn = vertices[next] - c, di = vertices[i] - c;
					float cross = dn.X * di.Y - dn.Y * di.X;
					if(cross < 0f || (cross == 0f && di.LengthSquared > dn.LengthSquared)) {
						next = i;
					}
				}
				current = next;
			} while(current != start && hull.Count <= n);
			return hull;
		}
	}
}

namespace FarseerPhysics.Common.Decomposition {
	public static class BayazitDecomposer {
		/// <summary>
		/// Splits a convex outline into fans of at most Settings.MaxPolygonVertices vertices that
		/// all share the first vertex; neighbouring pieces share an edge.
		/// </summary>
		public static List<Vertices> ConvexPartition(Vertices vertices) {
			Vertices outline = new Vertices(vertices);
			outline.ForceCounterClockWise();
			List<Vertices> pieces = new List<Vertices>();
			int step = Settings.MaxPolygonVertices - 2;
			for(int i = 1; i < outline.Count - 1; i += step) {
				Vertices piece = new Vertices();
				piece.Add(outline[0]);
				for(int j = i; j < Math.Min(i + step + 1, outline.Count); j++) {
					piece.Add(outline[j]);
				}
				pieces.Add(piece);
			}
			return pieces;
		}
	}
}
