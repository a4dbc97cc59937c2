/*
 * Wraps one static Farseer World that every body factory and query in the class uses. The
 * constructor creates that world and Reset replaces it. Each factory builds a body in it, stores
 * the game object in UserData, and hooks collision callbacks that turn contacts into game calls.
 * The callbacks' return values decide whether Farseer applies a physical response. Projectiles
 * (Cat5) and sensors (Cat6) exclude each other in their masks, so those two never meet. Queries
 * map fixtures back to game objects through UserData, filter or report them, and draw their rays
 * through the optional debug drawer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DortaZa.WorldObjects;
using OpenTK;
using FarseerPhysics.Common;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using System.Drawing;

namespace DortaZa {
	/// <summary>
	/// Result of RayCastTo and RayCastToWithIgnore. The default value, built without the
	/// constructor, means no hit: Hit is false, HitBody is null and the vectors are zero.
	/// </summary>
	public struct RaycastResult {
		public readonly bool Hit;
		public readonly Body HitBody;
		public readonly Vector2 HitPosition;
		public readonly Vector2 HitNormal;
		/// <summary>
		/// Fraction of the way from the ray's start to its end where the hit lies, from 0 to 1. It
		/// is not a world distance.
		/// </summary>
		public readonly float Dist;
		public RaycastResult(Body body, Vector2 hitPt, Vector2 hitNorm, float dist) {
			Hit = true;
			HitBody = body;
			HitPosition = hitPt;
			HitNormal = hitNorm;
			Dist = dist;
		}
	}
	public class PhysicsSystem {
		public const float SpeedMultiplier = 0.005f;

		/// <summary>
		/// Static so the static helpers can reach it. Each construction or Reset replaces it, so
		/// bodies made earlier belong to the world that was replaced.
		/// </summary>
		public static World PhysicsWorld;

		/// <summary>
		/// May be null; every drawing call below checks it first.
		/// </summary>
		private static IPhysicsDebugDrawer debugDrawer;

		public PhysicsSystem(IPhysicsDebugDrawer debugDrawer) {
			PhysicsWorld = new World(Vector2.Zero);

			PhysicsSystem.debugDrawer = debugDrawer;
		}

		/// <summary>
		/// The old world is cleared before it is replaced, so Body references handed out earlier
		/// point into a discarded world afterwards.
		/// </summary>
		public void Reset() {
			PhysicsWorld.Clear();
			PhysicsWorld = new World(Vector2.Zero);
		}

		/// <summary>
		/// Handle of the step started by BeginStep. FinishStep waits on it, so BeginStep must have
		/// run at least once before FinishStep.
		/// </summary>
		private IAsyncResult stepping;

		private delegate void UpdateStep(float ms);

		/// <summary>
		/// Runs World.Step on a thread-pool thread through the delegate's BeginInvoke, passing ms
		/// as the float argument. Until FinishStep returns, the static helpers act on a world that
		/// may still be stepping.
		/// </summary>
		public void BeginStep(int ms) {
			UpdateStep step = PhysicsWorld.Step;
			stepping = step.BeginInvoke(ms, null, null);
		}

		public void FinishStep() {
			stepping.AsyncWaitHandle.WaitOne();
		}

		/// <summary>
		/// Null bodies are skipped here and in DisableBody and DestroyBody.
		/// </summary>
		public static void EnableBody(Body body) {
			if(body != null) {
				body.Enabled = true;
			}
		}
		public static void DisableBody(Body body) {
			if(body != null) {
				body.Enabled = false;
			}
		}

		public static void DestroyBody(Body body) {
			if(body != null) {
				body.Dispose();
			}
		}

		/// <summary>
		/// Unlike the helpers above, these two need a non-null body.
		/// </summary>
		public static void ApplyLinearImpulse(Body body, float vx, float vy) {
			body.ApplyLinearImpulse(new Vector2(vx, vy));
		}

		public static void ApplyLinearVelocity(Body body, float vx, float vy) {
			body.LinearVelocity = new Vector2(vx, vy);
		}

		/// <summary>
		/// True when the first fixture's mask is the one ConfigureSensorBody sets (everything but
		/// Cat5), so sensor bodies made here count as shoot-through. Only fixture 0 is checked, and
		/// a body with no fixtures gives false.
		/// </summary>
		public static bool IsShootThrough(Body physicsBody) {
			if(physicsBody.FixtureList.Count == 0) {
				return false;
			}
			return physicsBody.FixtureList[0].CollidesWith == (Category.All & ~Category.Cat5);
		}

		/// <summary>
		/// The collision model is optional here, unlike for actors and items, so a doodad body can
		/// have no fixtures.
		/// </summary>
		public static Body CreateDoodadBody(WorldObject doodad, CollisionModel collision) {
			Body body = new Body(PhysicsWorld);

			// Add collision
			if(collision != null) {
				collision.AttachCollisionModel(body);
			}

			body.UserData = doodad;

			return body;
		}

		/// <summary>
		/// Walks the body's contact edges and calls onCollision for each touching contact whose
		/// other body holds a WorldObject, passing the manifold normal. Contacts the callback
		/// rejects are destroyed.
		/// </summary>
		public static void ForeachContact(Body body, Func<WorldObject, Vector2, bool> onCollision) {
			List<Contact> removed = new List<Contact>();

			for(ContactEdge ce = body.ContactList; ce != null; ce = ce.Next) {
				WorldObject wo = ce.Other.UserData as WorldObject;
				if(wo != null && ce.Contact.IsTouching()) {
					Vector2 hitNorm;
					FixedArray2<Vector2> hitPt;
					ce.Contact.GetWorldManifold(out hitNorm, out hitPt);
					bool keep = onCollision(wo, hitNorm);
					if(!keep) {
						removed.Add(ce.Contact);
					}
				}
			}

			// Destruction waits until the walk ends, because destroying a contact unlinks its edge
			// from the list being traversed.
			foreach(Contact c in removed) {
				PhysicsWorld.ContactManager.Destroy(c);
			}
		}

		/// <summary>
		/// Actor bodies never sleep and never rotate. For each contact, the actor's OnCollision
		/// decides whether Farseer applies a response, and bodies whose UserData is not a
		/// WorldObject always collide.
		/// </summary>
		public static Body CreateActorBody(WorldActor worldActor, CollisionModel collision) {
			Body body = new Body(PhysicsWorld);
			collision.AttachCollisionModel(body);
			
			body.SleepingAllowed = false;
			body.FixedRotation = true;
			body.UserData = worldActor;
			body.OnCollision += (Fixture fixtureA, Fixture fixtureB, Contact contact) => {
				object o;
				// Farseer passes the two fixtures in either order, so the fixture not on this body
				// identifies the other object.
				if(fixtureA.Body == body) {
					o = fixtureB.Body.UserData;
				} else {
					o = fixtureA.Body.UserData;
				}
				WorldObject wo = o as WorldObject;
				if(wo != null) {
					Vector2 hitNorm;
					FixedArray2<Vector2> hitPt;
					contact.GetWorldManifold(out hitNorm, out hitPt);
					return worldActor.OnCollision(wo, hitNorm);
				}
				return true;
			};

			return body;
		}

		/// <summary>
		/// Only actors reach item.OnCollision, and its result decides whether that actor is
		/// physically blocked; other bodies collide normally. OnSeparation reports when an actor
		/// stops touching the item.
		/// </summary>
		public static Body CreateItemBody(WorldItem item, CollisionModel collision) {
			Body body = new Body(PhysicsWorld);
			collision.AttachCollisionModel(body);

			body.FixedRotation = true;
			body.UserData = item;
			body.OnCollision += (Fixture fixtureA, Fixture fixtureB, Contact contact) => {
				object o;
				if(fixtureA.Body == body) {
					o = fixtureB.Body.UserData;
				} else {
					o = fixtureA.Body.UserData;
				}
				WorldActor actor = o as WorldActor;
				if(actor != null) {
					return item.OnCollision(actor);
				}
				return true;
			};
			body.OnSeparation += (Fixture fixtureA, Fixture fixtureB) => {
				object o;
				if(fixtureA.Body == body) {
					o = fixtureB.Body.UserData;
				} else {
					o = fixtureA.Body.UserData;
				}
				WorldActor actor = o as WorldActor;
				if(actor != null) {
					item.OnSeparation(actor);
				}
			};

			return body;
		}

		public static Body CreateProjectileBody(WorldProjectile projectile, float collisionSize,
			Func<WorldProjectile, bool> projHitFunc, Action<WorldObject> onKilledObject) {
			// Create body
			Body body = new Body(PhysicsWorld);
			FixtureFactory.AttachCircle(collisionSize, 1f, body);
			body.IsStatic = false;
			body.SleepingAllowed = false;
			body.FixedRotation = true;
			// Continuous collision, so a fast projectile does not skip past thin bodies between
			// steps.
			body.IsBullet = true;
			body.UserData = projectile; // Attach world object metadata

			// Sensors exclude Cat5 in their own mask, so projectiles and sensors never form a
			// contact.
			body.CollisionCategories = Category.Cat5; // Collision category
			body.CollidesWith = Category.All & ~Category.Cat6; // Is allow to collide with everything except sensors

			// Every path returns false, so a projectile never gets a physical response. Its only
			// effects are the Hit calls and setting Finished.
			body.OnCollision += (Fixture fixtureA, Fixture fixtureB, Contact contact) => {
				WorldObject owner = projectile.Owner;
				if(owner != null) {
					// The shooter's own body is checked first, so a projectile leaving its owner
					// never hits it.
					if(fixtureA.Body == owner.PhysicsBody || fixtureB.Body == owner.PhysicsBody) {
						return false;
					}
				}

				object o;
				if(fixtureA.Body == body) {
					o = fixtureB.Body.UserData;
				} else {
					o = fixtureA.Body.UserData;
				}
				WorldObject wo = o as WorldObject;
				if(wo != null) {
					// With projHitFunc set, a projectile of another actor category is hit with
					// this projectile's damage when projHitFunc returns true. Same-category
					// projectiles pass through. Without projHitFunc, every projectile passes
					// through every other.
					if(projHitFunc != null) {
						WorldProjectile proj = wo as WorldProjectile;
						if(proj != null) {
							if(proj.ActorCategory != projectile.ActorCategory) {
								bool isShot = projHitFunc(proj);
								if(isShot) {
									wo.Hit(owner, projectile.Damage, projectile.HitBuff, true);
								}
							}
							// Ignores everything else.
							return false;
						}
					} else {
						if(wo is WorldProjectile) {
							return false;
						}
					}

					WorldActor wa = wo as WorldActor;
					// Non-actors and actors of another category take damage when Damage is
					// positive. onKilledObject runs only when Hit reports a death. Same-category
					// actors are passed through and do not finish the projectile.
					if(wa == null || wa.Category != projectile.ActorCategory) {
						if(projectile.Damage > 0) {
							bool died = wo.Hit(owner, projectile.Damage, projectile.HitBuff, true);
							if(died && onKilledObject != null) {
								onKilledObject(wo);
							}
						}
					} else {
						// Bullets curve when moving next to friends.
						return false;
					}

					// Reached for every WorldObject except the owner, projectiles and
					// same-category actors, so a zero-damage projectile still finishes on them.
					projectile.Finished = wo;
				}
				return false;
			};

			return body;
		}

		public static Body CreateSensorBodyCircle(WorldObjects.ScriptNodes.ScriptShape shape, float radius) {
			Body body = new Body(PhysicsWorld);

			// Density 0. ConfigureSensorBody then centres the circle on shape.Position.
			FixtureFactory.AttachCircle(radius, 0f, body);

			ConfigureSensorBody(shape.Position, body, shape.OnEnter, shape.OnLeave);

			return body;
		}
		public static Body CreateSensorBodyRectangle(WorldObjects.ScriptNodes.ScriptShape shape, float width, float height) {
			Body body = new Body(PhysicsWorld);

			// Centred on the body origin, so shape.Position becomes the rectangle's centre.
			FixtureFactory.AttachRectangle(width, height, 0f, Vector2.Zero, body);

			ConfigureSensorBody(shape.Position, body, shape.OnEnter, shape.OnLeave);

			return body;
		}

		/// <summary>
		/// Sensor contacts raise these callbacks but give no physical response. Bodies whose
		/// UserData is not an actor are ignored. onEnter and onLeave are called without a null
		/// check, so both must be set whenever an actor can overlap.
		/// </summary>
		public static void ConfigureSensorBody(Vector2 position, Body body, Action<WorldActor> onEnter, Action<WorldActor> onLeave) {
			body.Position = position;
			body.IsSensor = true;
			body.CollisionCategories = Category.Cat6;
			body.CollidesWith = Category.All & ~Category.Cat5;

			body.OnCollision += (Fixture fixtureA, Fixture fixtureB, Contact contact) => {
				object o;
				if(fixtureA.Body == body) {
					o = fixtureB.Body.UserData;
				} else {
					o = fixtureA.Body.UserData;
				}
				WorldActor actor = o as WorldActor;
				if(actor != null) {
					onEnter(actor);
				}
				return true;
			};
			body.OnSeparation += (Fixture fixtureA, Fixture fixtureB) => {
				object o;
				if(fixtureA.Body == body) {
					o = fixtureB.Body.UserData;
				} else {
					o = fixtureA.Body.UserData;
				}
				WorldActor actor = o as WorldActor;
				if(actor != null) {
					onLeave(actor);
				}
			};
		}

		/// <summary>
		/// Returning -1 tells Farseer to ignore the fixture and continue, so every fixture along
		/// the segment is reported, not just the nearest. The debug line is always drawn as a miss.
		/// </summary>
		public static void QueryRay(Vector2 from, Vector2 to, Action<WorldObject> foundObject) {
			PhysicsWorld.RayCast((fixture, pt, normal, fraction) => {
				// Ignore sensors
				if(fixture.Body.UserData != null) {
					foundObject((WorldObject)fixture.Body.UserData);
				}
				return -1f;
			}, from, to);
            if (debugDrawer != null) {
                debugDrawer.DrawRaycast(from, to, false);
            }
		}
		/// <summary>
		/// Reports once per fixture containing pt, so a body with several matching fixtures is
		/// reported more than once.
		/// </summary>
		public static void QueryPoint(Vector2 pt, Action<WorldObject> foundObject) {
			List<Fixture> fixtures = PhysicsWorld.TestPointAll(pt);
			foreach(Fixture f in fixtures) {
				if(f.Body.UserData != null) {
					foundObject((WorldObject)f.Body.UserData);
				}
			}
		}
		/// <summary>
		/// QueryAABB finds fixtures whose bounding boxes overlap rect. TestOverlap then checks each
		/// fixture's real shape against the rectangle polygon at the identity transform. The set
		/// reports each object once even when several of its fixtures match.
		/// </summary>
		public static void QueryRect(RectangleF rect, Action<WorldObject> foundObject) {
			Transform identity;
			AABB aabb = new AABB(new Vector2(rect.Left, rect.Top), new Vector2(rect.Right, rect.Bottom));
			PolygonShape shape = new PolygonShape(aabb.Vertices, 1f);
			Vector2 origin = Vector2.Zero;
			Mat22 rotation = new Mat22(1f, 0f, 0f, 1f);
			identity = new Transform(ref origin, ref rotation);

			HashSet<WorldObject> found = new HashSet<WorldObject>();
			PhysicsWorld.QueryAABB((Fixture f) => {
				WorldObject wo = f.Body.UserData as WorldObject;
				if(wo != null && !found.Contains(wo)) {
					Transform trans;
					f.Body.GetTransform(out trans);
					if(AABB.TestOverlap(shape, 0, f.Shape, 0, ref identity, ref trans)) {
						foundObject(wo);
						found.Add(wo);
					}
				}
				return true;
			}, ref aabb);
		}
		/// <summary>
		/// Starts at code 2 and returns 1 or 3 depending on what overlaps. Items set 3 when
		/// walkable and 1 otherwise, and actors set 1 when not walkable, so the last such fixture
		/// visited decides. Both are judged on bounding-box overlap alone. Projectiles are skipped.
		/// Any other object gets the exact shape test, and its first overlap sets 1 and stops the
		/// query.
		/// </summary>
		public static char QueryRectWalkability(RectangleF rect) {
			Transform identity;
			AABB aabb = new AABB(new Vector2(rect.Left, rect.Top), new Vector2(rect.Right, rect.Bottom));
			PolygonShape shape = new PolygonShape(aabb.Vertices, 1f);
			Vector2 origin = Vector2.Zero;
			Mat22 rotation = new Mat22(1f, 0f, 0f, 1f);
			identity = new Transform(ref origin, ref rotation);

			char walkable = '\u0002';

			PhysicsWorld.QueryAABB((Fixture f) => {
				WorldObject wo = f.Body.UserData as WorldObject;
				if(wo != null) {
					WorldItem item = wo as WorldItem;
					if(item != null) {
						if(item.Behavior.IsWalkable) {
							walkable = '\u0003';
						} else {
							walkable = '\u0001';
						}
						return true;
					}
					WorldActor actor = wo as WorldActor;
					if(actor != null) {
						if(!actor.Behavior.IsWalkable) {
							walkable = '\u0001'; 
						}
						return true;
					}
					if(wo is WorldProjectile) { // Ignore projectiles
						return true;
					}

					// Other wo's
					Transform trans;
					f.Body.GetTransform(out trans);
					if(AABB.TestOverlap(shape, 0, f.Shape, 0, ref identity, ref trans)) {
						walkable = '\u0001';
						return false;
					}
				}
				return !f.IsSensor || true;
			}, ref aabb);

			return walkable;
		}

		/// <summary>
		/// Fixtures of projectiles, walkable actors, walkable items and sensors are skipped. The
		/// first other WorldObject fixture sets walkable to false, and returning 0 ends the cast.
		/// Fixtures without a WorldObject never block.
		/// </summary>
		public static bool QueryRayWalkable(Vector2 p1, Vector2 p2) {
			bool walkable = true;
			PhysicsWorld.RayCast((fixture, pt, normal, fraction) => {
				if(fixture.Body.UserData != null) {
					WorldObject wo = fixture.Body.UserData as WorldObject;
					if(wo != null) {
						if(wo is WorldProjectile) {
							return -1f;
						}
						WorldActor actor = wo as WorldActor;
						if(actor != null && actor.Behavior.IsWalkable) {
							return -1f;
						}
						WorldItem item = wo as WorldItem;
						if(item != null && item.Behavior.IsWalkable) {
							return -1f;
						}
						if(fixture.IsSensor) {
							return -1f;
						}
						walkable = false;
					}
				}
				return walkable ? -1f : 0f;
			}, p1, p2);
			return walkable;
		}
		/// <summary>
		/// Sensors are recognised by their collision mask, not by IsSensor. Actors, projectiles and
		/// walkable items let the ray through. Any other WorldObject blocks it and ends the cast.
		/// </summary>
		public static bool QueryRayShootable(Vector2 p1, Vector2 p2) {
			bool shootable = true;
			PhysicsWorld.RayCast((fixture, pt, normal, fraction) => {
				if(fixture.Body.UserData != null) {
					if(fixture.CollidesWith == (Category.All & ~Category.Cat5)) { // Ignore sensors
						return -1f;
					}
					WorldObject wo = fixture.Body.UserData as WorldObject;
					if(wo != null) {
						if(wo is WorldActor || wo is WorldProjectile) {
							return -1f;
						}
						WorldItem item = wo as WorldItem;
						if(item != null && item.Behavior.IsWalkable) {
							return -1f;
						}
						shootable = false;
					}
				}
				return shootable ? -1f : 0f;
			}, p1, p2);
            if (debugDrawer != null) {
                debugDrawer.DrawQuickRaycast(p1, p2, shootable);
            }
			return shootable;
		}
		/// <summary>
		/// Any fixture with UserData counts, whatever its type. Returning 0 stops at the first one
		/// reported, which need not be the nearest.
		/// </summary>
		public static bool QuickRayCastTo(float x1, float y1, float x2, float y2) {
			bool hitSomething = false;
			PhysicsWorld.RayCast((fixture, pt, normal, fraction) => {
				// Ignore sensors
				if(fixture.Body.UserData == null) {
					return -1f;
				}
				hitSomething = true;
				return 0f;
			}, new Vector2(x1, y1), new Vector2(x2, y2));
			if(debugDrawer != null) {
				debugDrawer.DrawQuickRaycast(new Vector2(x1, y1), new Vector2(x2, y2), hitSomething);
			}
			return hitSomething;
		}
		/// <summary>
		/// Returning -1 keeps the cast going over every fixture, so the smallest fraction is
		/// tracked by hand. Example: from (0,0) to (10,0) with hits at fractions 0.7 and 0.4, the
		/// 0.4 hit is kept and the debug line ends at (0,0) + (10,0)·0.4 = (4,0).
		/// </summary>
		public static RaycastResult RayCastTo(float x1, float y1, float x2, float y2) {
			float closestDist = float.MaxValue;
			Fixture closestFixture = null;
			Vector2 hitPt = Vector2.Zero, hitNorm = Vector2.Zero;
			PhysicsWorld.RayCast((fixture, pt, normal, fraction) => {
				// Ignore sensors
				if(fixture.Body.UserData == null) {
					return -1f;
				}
				float subDist = fraction; // Percentage
				if(subDist < closestDist) {
					closestDist = subDist;
					closestFixture = fixture;
					hitPt = pt;
					hitNorm = normal;
				}
				return -1f;
			}, new Vector2(x1, y1), new Vector2(x2, y2));
			if(debugDrawer != null) {
                Vector2 start = new Vector2(x1, y1);
				if(closestFixture != null) {
					Vector2 delta = (new Vector2(x2, y2) - start) * closestDist;
					debugDrawer.DrawRaycast(start, start + delta, true);
				} else {
					debugDrawer.DrawRaycast(start, new Vector2(x2, y2), false);
				}
			}
			if(closestFixture != null) {
				return new RaycastResult(closestFixture.Body, hitPt, hitNorm, closestDist);
			}
			return new RaycastResult();
		}
        
        /// <summary>
        /// Same closest-hit search as RayCastTo, but objects for which ignoreFunc returns true are
        /// skipped before the comparison, so a nearer ignored object does not hide a farther one.
        /// ignoreFunc must be non-null.
        /// </summary>
        public static RaycastResult RayCastToWithIgnore(float x1, float y1, float x2, float y2, Func<WorldObject, bool> ignoreFunc) {
			float closestDist = float.MaxValue;
			Fixture closestFixture = null;
			Vector2 hitPt = Vector2.Zero, hitNorm = Vector2.Zero;
			PhysicsWorld.RayCast((fixture, pt, normal, fraction) => {
				// Ignore sensors
				if(fixture.Body.UserData == null) {
					return -1f;
				}
                if (ignoreFunc((WorldObject)fixture.Body.UserData)) {
                    return -1f;
                }
				float subDist = fraction; // Percentage
				if(subDist < closestDist) {
					closestDist = subDist;
					closestFixture = fixture;
					hitPt = pt;
					hitNorm = normal;
				}
				return -1f;
			}, new Vector2(x1, y1), new Vector2(x2, y2));
			if(debugDrawer != null) {
                Vector2 start = new Vector2(x1, y1);
				if(closestFixture != null) {
					Vector2 delta = (new Vector2(x2, y2) - start) * closestDist;
					debugDrawer.DrawRaycast(start, start + delta, true);
				} else {
					debugDrawer.DrawRaycast(start, new Vector2(x2, y2), false);
				}
			}
			if(closestFixture != null) {
				return new RaycastResult(closestFixture.Body, hitPt, hitNorm, closestDist);
			}
			return new RaycastResult();
		}
	}
}
