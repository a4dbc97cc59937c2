// A small stand-in for Farseer Physics: the world, its bodies, fixtures and contacts, and the step that moves them.
using System;
using System.Collections.Generic;
using OpenTK;
using FarseerPhysics.Common;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.Dynamics {
	[Flags]
	public enum Category {
		None = 0,
		Cat1 = 1,
		Cat5 = 16,
		Cat6 = 32,
		All = int.MaxValue
	}

	/// <summary>
	/// Asked when two fixtures start touching, with the body's own fixture first. Returning false
	/// keeps the pair from pushing each other; such a pair is asked again on the next step.
	/// </summary>
	public delegate bool OnCollisionEventHandler(Fixture fixtureA, Fixture fixtureB, Contact contact);
	/// <summary>
	/// Told when a pair that was let through OnCollision stops touching or its contact is destroyed.
	/// </summary>
	public delegate void OnSeparationEventHandler(Fixture fixtureA, Fixture fixtureB);
	/// <summary>
	/// Returns -1 to skip the fixture, 0 to stop, a fraction to shorten the ray there, or 1 to go on.
	/// </summary>
	public delegate float RayCastCallback(Fixture fixture, Vector2 point, Vector2 normal, float fraction);

	public class Fixture {
		public Body Body { get; private set; }
		public Shape Shape { get; private set; }
		public bool IsSensor { get; set; }
		public Category CollisionCategories { get; set; }
		public Category CollidesWith { get; set; }

		internal int Id;
		internal AABB Bounds;
		internal bool InGrid;
		internal int X0, Y0, X1, Y1;
		internal int Stamp;

		internal Fixture(Body body, Shape shape) {
			Body = body;
			Shape = shape;
			CollisionCategories = Category.Cat1;
			CollidesWith = Category.All;
			Id = body.World.NextId++;
			body.FixtureList.Add(this);
			body.World.UpdateProxy(this);
		}
	}

	/// <summary>
	/// Bodies never rotate and never sleep, so FixedRotation and SleepingAllowed only keep what they
	/// were set to; every body is swept in small enough sub-steps, bullet or not.
	/// </summary>
	public class Body : IDisposable {
		internal World World;
		internal ContactEdge contactList;
		internal Vector2 position;
		internal Vector2 velocity;
		private bool enabled = true;
		private bool isStatic = true;

		public OnCollisionEventHandler OnCollision;
		public OnSeparationEventHandler OnSeparation;

		public object UserData { get; set; }
		public float LinearDamping { get; set; }
		public bool OriginallyStatic { get; set; }
		public bool FixedRotation { get; set; }
		public bool SleepingAllowed { get; set; }
		public bool IsBullet { get; set; }
		public bool IsDisposed { get; private set; }
		public List<Fixture> FixtureList { get; private set; }

		/// <summary>
		/// A new body is static until told otherwise.
		/// </summary>
		public Body(World world) {
			World = world;
			FixtureList = new List<Fixture>();
			world.BodyList.Add(this);
		}

		public Vector2 Position {
			get { return position; }
			set {
				position = value;
				World.Synchronize(this);
			}
		}

		/// <summary>
		/// Static bodies do not move, so their velocity stays zero.
		/// </summary>
		public Vector2 LinearVelocity {
			get { return velocity; }
			set {
				if(!isStatic) {
					velocity = value;
				}
			}
		}

		public bool IsStatic {
			get { return isStatic; }
			set {
				isStatic = value;
				if(value) {
					velocity = Vector2.Zero;
				}
			}
		}

		/// <summary>
		/// A disabled body leaves the world's contacts and queries until enabled again.
		/// </summary>
		public bool Enabled {
			get { return enabled; }
			set {
				if(enabled == value) {
					return;
				}
				enabled = value;
				if(!value) {
					World.DestroyContacts(this);
				}
				World.Synchronize(this);
			}
		}

		public float Mass {
			get {
				float mass = 0f;
				foreach(Fixture f in FixtureList) {
					mass += f.Shape.Density * f.Shape.Area;
				}
				return mass;
			}
		}

		internal float InvMass {
			get {
				if(isStatic) {
					return 0f;
				}
				float mass = Mass;
				return mass > 0f ? 1f / mass : 1f;
			}
		}

		public ContactEdge ContactList {
			get { return contactList; }
		}

		public Category CollisionCategories {
			set {
				foreach(Fixture f in FixtureList) {
					f.CollisionCategories = value;
				}
			}
		}
		public Category CollidesWith {
			set {
				foreach(Fixture f in FixtureList) {
					f.CollidesWith = value;
				}
			}
		}
		public bool IsSensor {
			set {
				foreach(Fixture f in FixtureList) {
					f.IsSensor = value;
				}
			}
		}

		public void ApplyLinearImpulse(Vector2 impulse) {
			velocity += impulse * InvMass;
		}

		public void GetTransform(out Transform transform) {
			Mat22 identity = new Mat22(1f, 0f, 0f, 1f);
			transform = new Transform(ref position, ref identity);
		}

		public void Dispose() {
			if(IsDisposed) {
				return;
			}
			World.DestroyContacts(this);
			IsDisposed = true;
			World.Synchronize(this);
			World.BodyList.Remove(this);
		}
	}

	public class ContactManager {
		private World world;

		internal ContactManager(World world) {
			this.world = world;
		}

		/// <summary>
		/// A destroyed pair that still overlaps gets a new contact, and a new OnCollision, on the
		/// next step.
		/// </summary>
		public void Destroy(Contact contact) {
			world.DestroyContact(contact);
		}
	}

	/// <summary>
	/// Bodies are found through a grid of square cells holding each fixture's bounding box.
	/// </summary>
	public class World {
		private const float CellSize = 2f;
		/// <summary>
		/// A touching pair stays in contact until it is this far apart, so a body resting on a wall
		/// does not flicker between touching and separated.
		/// </summary>
		internal const float Skin = 0.01f;
		private const int SolverIterations = 4;

		internal List<Body> BodyList = new List<Body>();
		internal int NextId;
		private Dictionary<long, Contact> contacts = new Dictionary<long, Contact>();
		private Dictionary<long, List<Fixture>> grid = new Dictionary<long, List<Fixture>>();
		private int proxyCount;
		private int stamp;
		private int stepCount;
		private bool silent;
		private Vector2 gravity;

		public ContactManager ContactManager { get; private set; }

		public World(Vector2 gravity) {
			this.gravity = gravity;
			ContactManager = new ContactManager(this);
		}

		internal IEnumerable<Contact> Contacts {
			get { return contacts.Values; }
		}

		/// <summary>
		/// Disposes every body without calling any separation handler.
		/// </summary>
		public void Clear() {
			silent = true;
			foreach(Body body in BodyList.ToArray()) {
				body.Dispose();
			}
			silent = false;
		}

		/// <summary>
		/// Velocities are in world units per unit of dt. Fast bodies are moved in several sub-steps
		/// of at most a quarter unit each, so they cannot pass through thin bodies.
		/// </summary>
		public void Step(float dt) {
			stepCount++;
			List<Body> moving = BodyList.FindAll(b => b.Enabled && !b.IsStatic);
			float maxMove = 0f;
			foreach(Body b in moving) {
				b.velocity += gravity * dt;
				if(b.LinearDamping > 0f) {
					b.velocity *= 1f / (1f + dt * b.LinearDamping);
				}
				maxMove = Math.Max(maxMove, b.velocity.Length * dt);
			}
			int subSteps = Math.Min(16, Math.Max(1, (int)Math.Ceiling(maxMove / 0.25f)));
			float h = dt / subSteps;
			for(int s = 0; s < subSteps; s++) {
				foreach(Body b in moving) {
					if(b.Enabled && !b.IsStatic && !b.IsDisposed && b.velocity != Vector2.Zero) {
						b.position += b.velocity * h;
						Synchronize(b);
					}
				}
				UpdateContacts();
				for(int i = 0; i < SolverIterations; i++) {
					Solve();
				}
			}
		}

		private static bool ShouldCollide(Fixture a, Fixture b) {
			Body ba = a.Body, bb = b.Body;
			return ba != bb && ba.Enabled && bb.Enabled && !ba.IsDisposed && !bb.IsDisposed
				&& !(ba.IsStatic && bb.IsStatic)
				&& (a.CollisionCategories & b.CollidesWith) != 0 && (b.CollisionCategories & a.CollidesWith) != 0;
		}

		private static long PairKey(Fixture a, Fixture b) {
			int lo = Math.Min(a.Id, b.Id), hi = Math.Max(a.Id, b.Id);
			return ((long)lo << 32) | (uint)hi;
		}

		/// <summary>
		/// Ends contacts that no longer touch or may no longer collide, re-asks pairs refused on an
		/// earlier step, then makes contacts for newly overlapping pairs around every moving body.
		/// </summary>
		private void UpdateContacts() {
			foreach(Contact c in new List<Contact>(contacts.Values)) {
				if(c.Destroyed) {
					continue;
				}
				if(!ShouldCollide(c.FixtureA, c.FixtureB)) {
					DestroyContact(c);
					continue;
				}
				c.Evaluate();
				if(c.Depth <= -Skin) {
					DestroyContact(c);
				} else if(!c.Accepted && c.Depth > 0f && c.AskedStep != stepCount) {
					Begin(c);
				}
			}
			foreach(Body b in BodyList.ToArray()) {
				if(!b.Enabled || b.IsStatic || b.IsDisposed) {
					continue;
				}
				foreach(Fixture fa in b.FixtureList.ToArray()) {
					foreach(Fixture fb in Query(fa.Bounds)) {
						if(b.IsDisposed || !b.Enabled) {
							break;
						}
						long key = PairKey(fa, fb);
						if(contacts.ContainsKey(key) || !ShouldCollide(fa, fb)) {
							continue;
						}
						Contact c = new Contact(fa, fb, key);
						c.Evaluate();
						if(c.Depth <= 0f) {
							continue;
						}
						contacts.Add(key, c);
						Link(fa.Body, c.NodeA);
						Link(fb.Body, c.NodeB);
						Begin(c);
					}
				}
			}
		}

		/// <summary>
		/// Both bodies' handlers are asked; the pair pushes only if neither refuses.
		/// </summary>
		private void Begin(Contact c) {
			c.AskedStep = stepCount;
			bool accept = true;
			OnCollisionEventHandler ha = c.FixtureA.Body.OnCollision, hb = c.FixtureB.Body.OnCollision;
			if(ha != null) {
				accept = ha(c.FixtureA, c.FixtureB, c);
			}
			if(hb != null && !c.Destroyed) {
				accept &= hb(c.FixtureB, c.FixtureA, c);
			}
			if(!c.Destroyed) {
				c.Accepted = accept;
			}
		}

		/// <summary>
		/// Pushes accepted, non-sensor pairs apart in inverse proportion to their masses and removes
		/// the part of their velocities that still drives them together.
		/// </summary>
		private void Solve() {
			foreach(Contact c in contacts.Values) {
				if(!c.Accepted || c.FixtureA.IsSensor || c.FixtureB.IsSensor) {
					continue;
				}
				Body a = c.FixtureA.Body, b = c.FixtureB.Body;
				float ia = a.InvMass, ib = b.InvMass;
				if(ia + ib == 0f) {
					continue;
				}
				c.Evaluate();
				if(c.Depth <= 0f) {
					continue;
				}
				Vector2 n = c.Normal;
				Vector2 correction = n * (c.Depth / (ia + ib));
				if(ia > 0f) {
					a.position -= correction * ia;
					Synchronize(a);
				}
				if(ib > 0f) {
					b.position += correction * ib;
					Synchronize(b);
				}
				float vn = Vector2.Dot(b.velocity - a.velocity, n);
				if(vn < 0f) {
					float j = -vn / (ia + ib);
					a.velocity -= n * (j * ia);
					b.velocity += n * (j * ib);
				}
			}
		}

		internal void DestroyContact(Contact c) {
			if(c.Destroyed) {
				return;
			}
			c.Destroyed = true;
			contacts.Remove(c.Key);
			Unlink(c.FixtureA.Body, c.NodeA);
			Unlink(c.FixtureB.Body, c.NodeB);
			if(c.Accepted && !silent) {
				OnSeparationEventHandler ha = c.FixtureA.Body.OnSeparation, hb = c.FixtureB.Body.OnSeparation;
				if(ha != null) {
					ha(c.FixtureA, c.FixtureB);
				}
				if(hb != null) {
					hb(c.FixtureB, c.FixtureA);
				}
			}
		}

		internal void DestroyContacts(Body body) {
			while(body.contactList != null) {
				DestroyContact(body.contactList.Contact);
			}
		}

		private static void Link(Body body, ContactEdge edge) {
			edge.Next = body.contactList;
			if(body.contactList != null) {
				body.contactList.Prev = edge;
			}
			body.contactList = edge;
		}

		/// <summary>
		/// Leaves edge.Next as it was, so a walk over the list can go on past a destroyed contact.
		/// </summary>
		private static void Unlink(Body body, ContactEdge edge) {
			if(edge.Prev != null) {
				edge.Prev.Next = edge.Next;
			} else if(body.contactList == edge) {
				body.contactList = edge.Next;
			}
			if(edge.Next != null) {
				edge.Next.Prev = edge.Prev;
			}
		}

		internal void Synchronize(Body body) {
			foreach(Fixture f in body.FixtureList) {
				UpdateProxy(f);
			}
		}

		private static int Cell(float v) {
			return (int)Math.Floor(v / CellSize);
		}
		private static long CellKey(int x, int y) {
			return ((long)x << 32) | (uint)y;
		}

		internal void UpdateProxy(Fixture f) {
			Body body = f.Body;
			if(!body.Enabled || body.IsDisposed) {
				RemoveProxy(f);
				return;
			}
			Transform xf;
			body.GetTransform(out xf);
			f.Bounds = f.Shape.ComputeAABB(ref xf);
			int x0 = Cell(f.Bounds.LowerBound.X), y0 = Cell(f.Bounds.LowerBound.Y);
			int x1 = Cell(f.Bounds.UpperBound.X), y1 = Cell(f.Bounds.UpperBound.Y);
			if(f.InGrid && x0 == f.X0 && y0 == f.Y0 && x1 == f.X1 && y1 == f.Y1) {
				return;
			}
			RemoveProxy(f);
			f.X0 = x0;
			f.Y0 = y0;
			f.X1 = x1;
			f.Y1 = y1;
			for(int x = x0; x <= x1; x++) {
				for(int y = y0; y <= y1; y++) {
					List<Fixture> cell;
					if(!grid.TryGetValue(CellKey(x, y), out cell)) {
						cell = new List<Fixture>();
						grid.Add(CellKey(x, y), cell);
					}
					cell.Add(f);
				}
			}
			f.InGrid = true;
			proxyCount++;
		}

		private void RemoveProxy(Fixture f) {
			if(!f.InGrid) {
				return;
			}
			for(int x = f.X0; x <= f.X1; x++) {
				for(int y = f.Y0; y <= f.Y1; y++) {
					List<Fixture> cell = grid[CellKey(x, y)];
					cell.Remove(f);
					if(cell.Count == 0) {
						grid.Remove(CellKey(x, y));
					}
				}
			}
			f.InGrid = false;
			proxyCount--;
		}

		/// <summary>
		/// Fixtures of enabled bodies whose bounding boxes overlap the box. A box spanning more cells
		/// than there are fixtures is answered by looking at every fixture instead.
		/// </summary>
		private List<Fixture> Query(AABB box) {
			List<Fixture> result = new List<Fixture>();
			stamp++;
			double cx0 = Math.Floor(box.LowerBound.X / CellSize), cy0 = Math.Floor(box.LowerBound.Y / CellSize);
			double cx1 = Math.Floor(box.UpperBound.X / CellSize), cy1 = Math.Floor(box.UpperBound.Y / CellSize);
			if((cx1 - cx0 + 1) * (cy1 - cy0 + 1) > proxyCount) {
				foreach(Body body in BodyList) {
					foreach(Fixture f in body.FixtureList) {
						if(f.InGrid && f.Bounds.Overlaps(ref box)) {
							result.Add(f);
						}
					}
				}
				return result;
			}
			for(int x = (int)cx0; x <= (int)cx1; x++) {
				for(int y = (int)cy0; y <= (int)cy1; y++) {
					List<Fixture> cell;
					if(grid.TryGetValue(CellKey(x, y), out cell)) {
						foreach(Fixture f in cell) {
							if(f.Stamp != stamp && f.Bounds.Overlaps(ref box)) {
								f.Stamp = stamp;
								result.Add(f);
							}
						}
					}
				}
			}
			return result;
		}

		public void QueryAABB(Func<Fixture, bool> callback, ref AABB aabb) {
			foreach(Fixture f in Query(aabb)) {
				if(!callback(f)) {
					return;
				}
			}
		}

		public List<Fixture> TestPointAll(Vector2 point) {
			List<Fixture> result = new List<Fixture>();
			foreach(Fixture f in Query(new AABB(point, point))) {
				Transform xf;
				f.Body.GetTransform(out xf);
				if(f.Shape.TestPoint(ref xf, point)) {
					result.Add(f);
				}
			}
			return result;
		}

		/// <summary>
		/// Reports the fixtures the segment enters, nearest first.
		/// </summary>
		public void RayCast(RayCastCallback callback, Vector2 point1, Vector2 point2) {
			List<Tuple<float, Fixture, Vector2>> hits = new List<Tuple<float, Fixture, Vector2>>();
			foreach(Fixture f in Query(new AABB(Vector2.ComponentMin(point1, point2), Vector2.ComponentMax(point1, point2)))) {
				Transform xf;
				float fraction;
				Vector2 normal;
				f.Body.GetTransform(out xf);
				if(f.Shape.RayCast(ref xf, point1, point2, out fraction, out normal)) {
					hits.Add(Tuple.Create(fraction, f, normal));
				}
			}
			hits.Sort((x, y) => x.Item1.CompareTo(y.Item1));
			float maxFraction = 1f;
			foreach(var hit in hits) {
				if(hit.Item1 > maxFraction) {
					return;
				}
				float result = callback(hit.Item2, point1 + (point2 - point1) * hit.Item1, hit.Item3, hit.Item1);
				if(result == 0f) {
					return;
				}
				if(result > 0f) {
					maxFraction = Math.Min(maxFraction, result);
				}
			}
		}
	}
}

namespace FarseerPhysics.Dynamics.Contacts {
	public class ContactEdge {
		public Contact Contact;
		public Body Other;
		public ContactEdge Next;
		internal ContactEdge Prev;
	}

	/// <summary>
	/// A pair of fixtures whose shapes touch.
	/// </summary>
	public class Contact {
		internal Fixture FixtureA, FixtureB;
		internal ContactEdge NodeA, NodeB;
		internal long Key;
		internal bool Accepted;
		internal bool Destroyed;
		internal int AskedStep = -1;
		internal Vector2 Normal, Point;
		internal float Depth;

		internal Contact(Fixture a, Fixture b, long key) {
			FixtureA = a;
			FixtureB = b;
			Key = key;
			NodeA = new ContactEdge { Contact = this, Other = b.Body };
			NodeB = new ContactEdge { Contact = this, Other = a.Body };
		}

		internal void Evaluate() {
			Transform xa, xb;
			FixtureA.Body.GetTransform(out xa);
			FixtureB.Body.GetTransform(out xb);
			Narrowphase.Collide(FixtureA.Shape, ref xa, FixtureB.Shape, ref xb, out Normal, out Depth, out Point);
		}

		public bool IsTouching() {
			return !Destroyed && Depth > -World.Skin;
		}

		/// <summary>
		/// The normal points from fixture A to fixture B; both points are the one place the shapes meet.
		/// </summary>
		public void GetWorldManifold(out Vector2 normal, out FixedArray2<Vector2> points) {
			normal = Normal;
			points = new FixedArray2<Vector2> { Value0 = Point, Value1 = Point };
		}
	}
}
