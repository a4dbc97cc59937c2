/*
 * Collects convex polygon and circle shapes plus body settings, then attaches them all as Farseer
 * fixtures to a given Body. Shapes must be added before AttachCollisionModel, because that call
 * reads the lists once. SetPhysicsProperties changes settings for later attaches but leaves
 * density as set in the constructor.
 */
using System;
using System.Collections.Generic;
using OpenTK;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;

namespace DortaZa {
	public class CollisionModel {
		private List<Vertices> vertices;
		private List<Tuple<Vector2, float>> circles;
		private bool collisionResponse;
		private bool isStatic;
		private bool shootThrough;
		private float linearDamping;
		private float density;

		public bool IsStatic {
			get { return isStatic; }
		}

		public CollisionModel(bool collisionResponse, bool isStatic, bool shootThrough, float linearDamping = 0f, float density = 1f) {
			vertices = new List<Vertices>();
			circles = new List<Tuple<Vector2, float>>();
			this.collisionResponse = collisionResponse;
			this.isStatic = isStatic;
			this.linearDamping = linearDamping;
			this.density = density;
			this.shootThrough = shootThrough;
		}

		public void SetPhysicsProperties(bool collisionResponse, bool isStatic, bool shootThrough, float linearDamping) {
			this.collisionResponse = collisionResponse;
			this.isStatic = isStatic;
			this.linearDamping = linearDamping;
			this.shootThrough = shootThrough;
		}

		public void AddPolygon(Vector2[] vectors) {
			Vertices polygon = new Vertices(vectors);
			// The input is reduced to its convex hull first, so concave outlines lose their dents
			// and inner points are dropped.
			polygon = FarseerPhysics.Common.ConvexHull.GiftWrap.GetConvexHull(polygon);
			// Hulls with more corners than Farseer allows per polygon are split into several
			// convex pieces; smaller ones are made counter-clockwise and kept whole.
			if(polygon.Count > Settings.MaxPolygonVertices) {
				this.vertices.AddRange(FarseerPhysics.Common.Decomposition.BayazitDecomposer.ConvexPartition(polygon));
			} else {
				polygon.ForceCounterClockWise();
				this.vertices.Add(polygon);
			}
		}

		public void AddCircle(Vector2 offset, float radius) {
			circles.Add(Tuple.Create(offset, radius));
		}

		public void AttachCollisionModel(Body body) {
			FixtureFactory.AttachCompoundPolygon(vertices, density, body);
			foreach(var circle in circles) {
				FixtureFactory.AttachCircle(circle.Item2, density, body, circle.Item1);
			}
			AttachPhysicsProperties(body);
		}

		private void AttachPhysicsProperties(Body body) {
			// A body without collision response becomes a sensor: it reports contacts but does not
			// push back.
			body.IsSensor = !collisionResponse;
			body.IsStatic = isStatic;
			body.OriginallyStatic = isStatic;
			body.LinearDamping = linearDamping;
			if(shootThrough) {
				// Shoot-through bodies ignore fixtures in Cat5 only; otherwise CollidesWith is
				// left untouched.
				body.CollidesWith = Category.All & ~Category.Cat5;
			}
		}
	}
}
