// A small stand-in for Farseer Physics: shapes, bounding boxes and the overlap and ray tests between them.
using System;
using OpenTK;
using FarseerPhysics.Common;
using FarseerPhysics.Collision.Shapes;

namespace FarseerPhysics.Collision.Shapes {
	public abstract class Shape {
		internal float Density;

		internal abstract float Area { get; }
		internal abstract AABB ComputeAABB(ref Transform xf);
		internal abstract bool TestPoint(ref Transform xf, Vector2 point);
		/// <summary>
		/// Hits only where the segment enters the shape; a segment starting inside reports nothing.
		/// </summary>
		internal abstract bool RayCast(ref Transform xf, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal);
	}

	/// <summary>
	/// Convex polygon, kept counter-clockwise, with outward edge normals.
	/// </summary>
	public class PolygonShape : Shape {
		internal Vertices Vertices;
		internal Vector2[] Normals;

		/// <summary>
		/// There is no check here on the vertex count against Settings.MaxPolygonVertices or on
		/// zero-length edges, which give NaN normals. Farseer asserts both in debug builds.
		/// </summary>
		public PolygonShape(Vertices vertices, float density) {
			Density = density;
			Vertices = new Vertices(vertices);
			Vertices.ForceCounterClockWise();
			Normals = new Vector2[Vertices.Count];
			for(int i = 0; i < Vertices.Count; i++) {
				Vector2 e = Vertices[(i + 1) % Vertices.Count] - Vertices[i];
				Normals[i] = Vector2.Normalize(new Vector2(e.Y, -e.X));
			}
		}

		internal override float Area {
			get { return Vertices.GetSignedArea(); }
		}

		internal Vector2[] WorldVertices(ref Transform xf) {
			Vector2[] result = new Vector2[Vertices.Count];
			for(int i = 0; i < result.Length; i++) {
				result[i] = xf.Apply(Vertices[i]);
			}
			return result;
		}
		internal Vector2[] WorldNormals(ref Transform xf) {
			Vector2[] result = new Vector2[Normals.Length];
			for(int i = 0; i < result.Length; i++) {
				result[i] = xf.q.Mul(Normals[i]);
			}
			return result;
		}

		internal override AABB ComputeAABB(ref Transform xf) {
			Vector2[] w = WorldVertices(ref xf);
			Vector2 min = w[0], max = w[0];
			foreach(Vector2 v in w) {
				min = Vector2.ComponentMin(min, v);
				max = Vector2.ComponentMax(max, v);
			}
			return new AABB(min, max);
		}

		internal override bool TestPoint(ref Transform xf, Vector2 point) {
			Vector2 local = xf.q.MulT(point - xf.p);
			for(int i = 0; i < Normals.Length; i++) {
				if(Vector2.Dot(Normals[i], local - Vertices[i]) > 0f) {
					return false;
				}
			}
			return true;
		}

		internal override bool RayCast(ref Transform xf, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal) {
			// Clips the segment against every edge's half plane; the last entering edge is the hit.
			Vector2 a = xf.q.MulT(p1 - xf.p), d = xf.q.MulT(p2 - xf.p) - a;
			float lower = 0f, upper = 1f;
			int index = -1;
			fraction = 0f;
			normal = Vector2.Zero;
			for(int i = 0; i < Normals.Length; i++) {
				float num = Vector2.Dot(Normals[i], Vertices[i] - a);
				float den = Vector2.Dot(Normals[i], d);
				if(den == 0f) {
					if(num < 0f) {
						return false;
					}
				} else if(den < 0f && num < lower * den) {
					lower = num / den;
					index = i;
				} else if(den > 0f && num < upper * den) {
					upper = num / den;
				}
				if(upper < lower) {
					return false;
				}
			}
			if(index < 0) {
				return false;
			}
			fraction = lower;
			normal = xf.q.Mul(Normals[index]);
			return true;
		}
	}

	/// <summary>
	/// This CircleShape is internal, while Farseer's is public, so code outside this assembly
	/// cannot create circles here.
	/// </summary>
	internal class CircleShape : Shape {
		internal float Radius;
		internal Vector2 Position;

		internal CircleShape(float radius, float density, Vector2 position) {
			Radius = radius;
			Density = density;
			Position = position;
		}

		internal override float Area {
			get { return (float)Math.PI * Radius * Radius; }
		}

		internal override AABB ComputeAABB(ref Transform xf) {
			Vector2 c = xf.Apply(Position), r = new Vector2(Radius, Radius);
			return new AABB(c - r, c + r);
		}

		internal override bool TestPoint(ref Transform xf, Vector2 point) {
			return (point - xf.Apply(Position)).LengthSquared <= Radius * Radius;
		}

		internal override bool RayCast(ref Transform xf, Vector2 p1, Vector2 p2, out float fraction, out Vector2 normal) {
			Vector2 s = p1 - xf.Apply(Position), d = p2 - p1;
			float a = Vector2.Dot(d, d), b = Vector2.Dot(s, d), c = Vector2.Dot(s, s) - Radius * Radius;
			float disc = b * b - a * c;
			fraction = 0f;
			normal = Vector2.Zero;
			if(c < 0f || a == 0f || disc < 0f) {
				return false;
			}
			float t = (-b - (float)Math.Sqrt(disc)) / a;
			if(t < 0f || t > 1f) {
				return false;
			}
			fraction = t;
			normal = Vector2.Normalize(s + d * t);
			return true;
		}
	}
}

namespace FarseerPhysics.Collision {
	public struct AABB {
		public Vector2 LowerBound;
		public Vector2 UpperBound;

		public AABB(Vector2 min, Vector2 max) {
			LowerBound = min;
			UpperBound = max;
		}

		/// <summary>
		/// The four corners, counter-clockwise.
		/// </summary>
		public Vertices Vertices {
			get {
				return new Vertices { LowerBound, new Vector2(UpperBound.X, LowerBound.Y), UpperBound, new Vector2(LowerBound.X, UpperBound.Y) };
			}
		}

		internal bool Overlaps(ref AABB other) {
			return LowerBound.X <= other.UpperBound.X && other.LowerBound.X <= UpperBound.X
				&& LowerBound.Y <= other.UpperBound.Y && other.LowerBound.Y <= UpperBound.Y;
		}

		/// <summary>
		/// True when the two shapes overlap; the child indices are unused, every shape being a single
		/// piece.
		/// </summary>
		public static bool TestOverlap(Shape shapeA, int indexA, Shape shapeB, int indexB, ref Transform xfA, ref Transform xfB) {
			// Shapes that only touch, with a depth of exactly 0, count as apart here. Farseer
			// instead runs a distance query and counts shapes within a small tolerance, including
			// the polygon skin radius, as overlapping.
			Vector2 normal, point;
			float depth;
			Narrowphase.Collide(shapeA, ref xfA, shapeB, ref xfB, out normal, out depth, out point);
			return depth > 0f;
		}
	}

	/// <summary>
	/// Contact between two shapes: the normal points from A to B, depth is the overlap along it
	/// (negative while apart), point is a world point where they meet.
	/// </summary>
	internal static class Narrowphase {
		internal static void Collide(Shape a, ref Transform xa, Shape b, ref Transform xb, out Vector2 normal, out float depth, out Vector2 point) {
			CircleShape ca = a as CircleShape, cb = b as CircleShape;
			if(ca != null && cb != null) {
				Vector2 pa = xa.Apply(ca.Position), d = xb.Apply(cb.Position) - pa;
				float len = d.Length;
				normal = len > 1e-6f ? d / len : Vector2.UnitX;
				depth = ca.Radius + cb.Radius - len;
				point = pa + normal * ca.Radius;
			} else if(cb != null) {
				PolygonCircle((PolygonShape)a, ref xa, cb, ref xb, out normal, out depth, out point);
			} else if(ca != null) {
				PolygonCircle((PolygonShape)b, ref xb, ca, ref xa, out normal, out depth, out point);
				normal = -normal;
			} else {
				PolygonPolygon((PolygonShape)a, ref xa, (PolygonShape)b, ref xb, out normal, out depth, out point);
			}
		}

		static void PolygonCircle(PolygonShape p, ref Transform xp, CircleShape c, ref Transform xc, out Vector2 normal, out float depth, out Vector2 point) {
			Vector2 local = xp.q.MulT(xc.Apply(c.Position) - xp.p);
			Vertices v = p.Vertices;
			float maxSep = float.MinValue;
			int edge = 0;
			for(int i = 0; i < v.Count; i++) {
				float s = Vector2.Dot(p.Normals[i], local - v[i]);
				if(s > maxSep) {
					maxSep = s;
					edge = i;
				}
			}
			Vector2 ln, lp;
			if(maxSep <= 0f) {
				// Centre inside: push out through the nearest edge.
				ln = p.Normals[edge];
				lp = local - ln * maxSep;
				depth = c.Radius - maxSep;
			} else {
				float best = float.MaxValue;
				lp = v[0];
				for(int i = 0; i < v.Count; i++) {
					Vector2 e = v[(i + 1) % v.Count] - v[i];
					float t = Math.Max(0f, Math.Min(1f, Vector2.Dot(local - v[i], e) / Vector2.Dot(e, e)));
					Vector2 q = v[i] + e * t;
					float d2 = (local - q).LengthSquared;
					if(d2 < best) {
						best = d2;
						lp = q;
					}
				}
				float dist = (float)Math.Sqrt(best);
				ln = dist > 1e-6f ? (local - lp) / dist : p.Normals[edge];
				depth = c.Radius - dist;
			}
			normal = xp.q.Mul(ln);
			point = xp.Apply(lp);
		}

		static void PolygonPolygon(PolygonShape a, ref Transform xa, PolygonShape b, ref Transform xb, out Vector2 normal, out float depth, out Vector2 point) {
			Vector2[] va = a.WorldVertices(ref xa), na = a.WorldNormals(ref xa);
			Vector2[] vb = b.WorldVertices(ref xb), nb = b.WorldNormals(ref xb);
			int ea, eb;
			Vector2 deepB, deepA;
			float sepA = MaxSeparation(va, na, vb, out ea, out deepB);
			float sepB = MaxSeparation(vb, nb, va, out eb, out deepA);
			if(sepA >= sepB) {
				normal = na[ea];
				depth = -sepA;
				point = deepB;
			} else {
				normal = -nb[eb];
				depth = -sepB;
				point = deepA;
			}
		}

		/// <summary>
		/// For each edge of the first polygon, how far the other polygon's deepest vertex lies outside
		/// it; returns the largest of these, with that edge and vertex.
		/// </summary>
		static float MaxSeparation(Vector2[] v1, Vector2[] n1, Vector2[] v2, out int edge, out Vector2 deepest) {
			float max = float.MinValue;
			edge = 0;
			deepest = v2[0];
			for(int i = 0; i < v1.Length; i++) {
				float min = float.MaxValue;
				Vector2 minV = v2[0];
				foreach(Vector2 w in v2) {
					float s = Vector2.Dot(n1[i], w - v1[i]);
					if(s < min) {
						min = s;
						minV = w;
					}
				}
				if(min > max) {
					max = min;
					edge = i;
					deepest = minV;
				}
			}
			return max;
		}
	}
}
