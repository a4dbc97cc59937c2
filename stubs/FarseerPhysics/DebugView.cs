// A small stand-in for Farseer Physics' OpenTK debug view: draws the world's fixtures and contacts as GL lines.
using System;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using FarseerPhysics.Common;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics.DebugViews {
	/// <summary>
	/// The world has no joints or controllers, so those flags draw nothing.
	/// </summary>
	[Flags]
	public enum DebugViewFlags {
		Shape = 1,
		Joint = 2,
		AABB = 4,
		CenterOfMass = 8,
		ContactPoints = 16,
		ContactNormals = 32,
		PolygonPoints = 64,
		Controllers = 128,
		ControllerShape = 256
	}

	public class DebugViewOTK {
		private World world;
		private DebugViewFlags flags;

		/// <summary>
		/// A new view starts with no flags, so it draws nothing until AppendFlags is called.
		/// Farseer's debug views start with shapes, joints and controllers turned on.
		/// </summary>
		public DebugViewOTK(World world) {
			this.world = world;
		}

		/// <summary>
		/// Drawing uses the fixed-function pipeline, which needs nothing loaded up front.
		/// </summary>
		public void LoadContent() {
		}

		public void AppendFlags(DebugViewFlags flags) {
			this.flags |= flags;
		}

		/// <summary>
		/// Draws with the given matrices and then restores the GL program and matrices it found.
		/// </summary>
		public void RenderDebugData(ref Matrix4 projection, ref Matrix4 view) {
			int program;
			GL.GetInteger(GetPName.CurrentProgram, out program);
			GL.UseProgram(0);
			GL.BindTexture(TextureTarget.Texture2D, 0);
			GL.MatrixMode(MatrixMode.Projection);
			GL.PushMatrix();
			GL.LoadMatrix(ref projection);
			GL.MatrixMode(MatrixMode.Modelview);
			GL.PushMatrix();
			GL.LoadMatrix(ref view);

			foreach(Body body in world.BodyList) {
				if(!body.Enabled) {
					continue;
				}
				Transform xf;
				body.GetTransform(out xf);
				foreach(Fixture f in body.FixtureList) {
					if(f.IsSensor) {
						GL.Color4(0.9f, 0.9f, 0.3f, 1f);
					} else if(body.IsStatic) {
						GL.Color4(0.5f, 0.9f, 0.5f, 1f);
					} else {
						GL.Color4(0.9f, 0.7f, 0.7f, 1f);
					}
					PolygonShape polygon = f.Shape as PolygonShape;
					CircleShape circle = f.Shape as CircleShape;
					if((flags & DebugViewFlags.Shape) != 0) {
						GL.Begin(PrimitiveType.LineLoop);
						if(polygon != null) {
							foreach(Vector2 v in polygon.WorldVertices(ref xf)) {
								GL.Vertex2(v);
							}
						} else {
							Vector2 c = xf.Apply(circle.Position);
							for(int i = 0; i < 16; i++) {
								double a = i * Math.PI / 8;
								GL.Vertex2(c.X + circle.Radius * Math.Cos(a), c.Y + circle.Radius * Math.Sin(a));
							}
						}
						GL.End();
					}
					if((flags & DebugViewFlags.PolygonPoints) != 0 && polygon != null) {
						GL.PointSize(3f);
						GL.Begin(PrimitiveType.Points);
						foreach(Vector2 v in polygon.WorldVertices(ref xf)) {
							GL.Vertex2(v);
						}
						GL.End();
					}
					if((flags & DebugViewFlags.AABB) != 0) {
						GL.Color4(0.9f, 0.3f, 0.9f, 1f);
						GL.Begin(PrimitiveType.LineLoop);
						foreach(Vector2 v in f.Bounds.Vertices) {
							GL.Vertex2(v);
						}
						GL.End();
					}
				}
				if((flags & DebugViewFlags.CenterOfMass) != 0) {
					GL.Color4(1f, 1f, 1f, 1f);
					GL.Begin(PrimitiveType.Lines);
					GL.Vertex2(body.Position - new Vector2(0.1f, 0f));
					GL.Vertex2(body.Position + new Vector2(0.1f, 0f));
					GL.Vertex2(body.Position - new Vector2(0f, 0.1f));
					GL.Vertex2(body.Position + new Vector2(0f, 0.1f));
					GL.End();
				}
			}

			foreach(Contact c in world.Contacts) {
				Vector2 normal;
				FixedArray2<Vector2> points;
				c.GetWorldManifold(out normal, out points);
				if((flags & DebugViewFlags.ContactPoints) != 0) {
					GL.Color4(1f, 0.3f, 0.3f, 1f);
					GL.PointSize(4f);
					GL.Begin(PrimitiveType.Points);
					GL.Vertex2(points[0]);
					GL.End();
				}
				if((flags & DebugViewFlags.ContactNormals) != 0) {
					GL.Color4(0.4f, 0.9f, 0.4f, 1f);
					GL.Begin(PrimitiveType.Lines);
					GL.Vertex2(points[0]);
					GL.Vertex2(points[0] + normal * 0.3f);
					GL.End();
				}
			}

			GL.PopMatrix();
			GL.MatrixMode(MatrixMode.Projection);
			GL.PopMatrix();
			GL.MatrixMode(MatrixMode.Modelview);
			GL.UseProgram(program);
		}
	}
}
