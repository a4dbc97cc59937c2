/*
 * Hosts the editor's OpenGL view. Each paint advances the camera, world, editor layers and physics
 * by the milliseconds since the last paint, then draws the scene. Drawing first fills optional
 * off-screen passes (minimap, shadows, ambient occlusion, glow, additive and multiplicative
 * light), blurring several of them by alternating between two attachments. It then composites
 * those passes with parallax layers and sprites in layer order. Paint relies on the drawer, timer,
 * resources and lighting layer that the Load handler creates, and on the render targets that
 * OnResize builds. Screenshots are taken over many frames: TakeScreenshot sets up the state, and
 * each later paint moves the camera to the next tile, copies pixels into a band buffer and writes
 * finished bands to a PNG.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using FarseerPhysics;
using FarseerPhysics.DebugViews;
using FarseerPhysics.Dynamics;
using Hjg.Pngcs;
using OpenTK;
using TiltedEditor.Properties;
using OpenTKGLControl = OpenTK.GLControl;
using DortaZa;
using DortaZa.BitmapText;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;
using Color = DortaZa.Color;

namespace TiltedEditor
{
	public class TiltedEditorViewControl : OpenTKGLControl
	{
		#region Private Members

		/// <summary>
		/// Measures the time between paints. It is restarted each frame, so ElapsedMilliseconds
		/// gives that frame's step.
		/// </summary>
		private Stopwatch timer;
		
		/// <summary>
		/// Off-screen targets, rebuilt by MakeOutTargets on every resize. The shadow, AO and glow
		/// targets have two attachments so the blur passes can alternate between them; the finished
		/// result is read from attachment 0.
		/// </summary>
		private RenderTarget minimapTarget;
		private RenderTarget shadowTarget;
		private RenderTarget glowTarget;
		private RenderTarget lightTargetAdd;
		private RenderTarget lightTargetMul;
		private RenderTarget aoTarget;
        /// <summary>
        /// Root of the world tree. RefreshWorldParent climbs to the topmost parent at the start of
        /// every paint.
        /// </summary>
        public WorldNode world;
        /// <summary>
        /// Editor camera. As the mouse and zoom math here use it, X and Y are the top-left corner
        /// in world units, W and H are the visible size in world units, and ScaleFact is pixels per
        /// world unit.
        /// </summary>
        public Camera cam;
		private Drawer drawer;
		/// <summary>
		/// Button states from the previous paint. Paint compares them with the current states to
		/// derive press and release edges.
		/// </summary>
		private bool mouseStateLeftDown;
		private bool mouseStateRightDown;
		/// <summary>
		/// Grid spacing in world units. Load sets it to 1, and SetGridSize changes it.
		/// </summary>
		private float gridSize;

		public ResourceBank ResourceBank { get; private set; }
        public PhysicsSystem physics;
		public string AssetPath;
	    /// <summary>
	    /// Physics debug renderer and the world it was built for. The renderer is rebuilt when
	    /// PhysicsSystem.PhysicsWorld refers to a different instance.
	    /// </summary>
	    private DebugViewOTK debugView;
	    private FarseerPhysics.Dynamics.World debugViewWorld;

		private BitmapFont systemFont;

		/// <summary>
		/// These stay null when shaders are disabled. Paint checks each one for null before the
		/// pass that needs it.
		/// </summary>
		private Shader drawLight;
		private Shader drawGlow;
		private Shader blur;
		private Shader blurShadow;
		private Shader applyShadow;
		private Shader drawAO;

		/// <summary>
		/// Chooses what the final pass shows. Any value other than Shadows, AmbientOcclusion or
		/// Glow draws the normal scene.
		/// </summary>
		private RenderMode renderMode;

		/// <summary>
		/// Milliseconds until the on-screen statistics are rebuilt; Paint refreshes the text about
		/// once a second.
		/// </summary>
		private int infoTextCountdown;
		private StringBuilder infoText;

		/// <summary>
		/// lightTex is the default light shape for lights without their own texture. emptyTex is
		/// drawn full-screen to add the lighting layer's flat color.
		/// </summary>
		private Texture2D lightTex;
		private Texture2D emptyTex;

		/// <summary>
		/// The last LightingLayer found among the form's layers. Paint reads its shadow, ambient
		/// and add settings every frame, so the form must provide one.
		/// </summary>
		private Layers.LightingLayer lightingLayer;

		/// <summary>
		/// True when the current process is named devenv. The constructor then returns early,
		/// leaving cam unset and the handlers unhooked.
		/// </summary>
		public bool IsDesignerHosted
		{
			get
			{
				string procName = Process.GetCurrentProcess().ProcessName;

				if (procName == "devenv")
					return true;

				return false;
			}
		}

		#endregion

		#region Public Members


		#region Constructors

		/// <summary>
		/// Requests a context with two buffers and GL version 2.0. The camera starts at 16 pixels
		/// per world unit and looks at the origin.
		/// </summary>
		public TiltedEditorViewControl() : base(new OpenTK.Graphics.GraphicsMode(8, 0, 0, 0, OpenTK.Graphics.ColorFormat.Empty, 2, false), 2, 0, OpenTK.Graphics.GraphicsContextFlags.Default)
		{
			if (IsDesignerHosted)
				return;

			this.Load += new EventHandler(TiltedEditorViewControl_Load);
			this.Paint += new PaintEventHandler(TiltedEditorViewControl_Paint);

            // The camera takes the control's size at construction. OnResize later resizes it and
            // keeps its center.
            cam = new Camera(Width, Height, 16f, new EditorCameraBehaviour());
			cam.LookAt(0, 0);

            // The instance is not stored here; only the effects of its constructor remain.
            new EnemyHiveMind(cam);
		}

		#endregion


		#region Initialization

		/// <summary>
		/// Runs once when the control loads. It creates everything Paint needs (drawer, timer,
		/// physics, resource bank, shaders, font) and the script node collection handed to the
		/// scripting layer.
		/// </summary>
		void TiltedEditorViewControl_Load(object sender, EventArgs e)
		{
			ResourceContext.Log("OGL: " + OpenTK.Graphics.OpenGL.GL.GetString(OpenTK.Graphics.OpenGL.StringName.Version));

            // If the form has several LightingLayers, the last one in the list is kept.
            foreach (var layer in TiltedEditorForm.Instance.Layers)
            {
                if (layer is Layers.LightingLayer)
                {
                    lightingLayer = (Layers.LightingLayer)layer;
                }
            }

			drawer = new Drawer();

			timer = Stopwatch.StartNew();

            physics = new PhysicsSystem(null);
			ResourceBank = new ResourceBank(new EditorWorldItemBehaviorFactory(), new ResourceContext(AssetPath));
			// The settings callback receives the bank before LoadResources fills it.
			TiltedEditorForm.Instance.Settings.ResourceBankInitFunc.Invoke(ResourceBank);
			LoadResources(null);

			// Icons are copied into a texture. In 32-bit ARGB each row is exactly Width * 4 bytes
			// with no padding, so a single copy of Width * Height * 4 bytes takes the whole locked
			// image, in the byte order GDI+ uses.
			var img = new Bitmap(Resources.icons);
			byte[] iconData = new byte[img.Width * img.Height * 4];
			var bmpData = img.LockBits(new Rectangle(0, 0, img.Width, img.Height),
										ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
			Marshal.Copy(bmpData.Scan0, iconData, 0, iconData.Length);
			img.UnlockBits(bmpData);
			var iconTexture = new Texture2D(0, img.Width, img.Height, iconData, "Icons");

            ScriptNodeTypeCollection c;
            // The collection type comes from settings and is built by reflection. A constructor
            // taking (Texture2D, ResourceBank) is preferred; otherwise one taking only Texture2D
            // is used. If the type has neither, ctorinfo is null and the call below throws, so the
            // type must declare one of them.
            var ctorinfo = TiltedEditorForm.Instance.Settings.ScriptNodeTypeCollection.GetConstructor(new[] { typeof(Texture2D), typeof(ResourceBank)});
            if (ctorinfo != null)
            {
                c = (ScriptNodeTypeCollection)ctorinfo.Invoke(new object[] { iconTexture, ResourceBank});
            }
            else
            {
                ctorinfo = TiltedEditorForm.Instance.Settings.ScriptNodeTypeCollection.GetConstructor(new[] { typeof(Texture2D)});
                c = (ScriptNodeTypeCollection)ctorinfo.Invoke(new object[] { iconTexture});
            }

			infoTextCountdown = 0;
			infoText = new StringBuilder();

			gridSize = 1.0f;

			timer.Start();

            var fpsTimer = Stopwatch.StartNew();
            fpsTimer.Start();
            // Idle redraws are throttled to one per 8 ms or more, about 125 fps at most. The frame
            // is painted at once: under Mono a paint queued from Idle keeps the other controls from
            // being laid out and painted.
            Application.Idle += (s, e) =>
                {
                    while (fpsTimer.ElapsedMilliseconds < 8)
                        System.Threading.Thread.Sleep(1);
                    fpsTimer.Restart();
                    Refresh();
                };

            // Layers are initialized only after resources, the collection and the idle redraw hook
            // exist. Only scripting editor layers receive the script node collection.
            foreach (var layer in TiltedEditorForm.Instance.Layers)
            {
                layer.Initialize();

                var scrLayer = layer as Layers.ScriptingEditorLayer;
                if (scrLayer != null)
                {
                    scrLayer.FillListbox(TiltedEditorForm.Instance.scriptingListBox, c);
                }
            }
		}

		/// <summary>
		/// Disposes and rebuilds every off-screen target for a w by h window. Shadow and glow
		/// targets have fixed widths of 800 and 400, with heights that follow the window's aspect.
		/// The AO target is a quarter of the window size, and the rest match the window. For
		/// 1024x768 this gives shadow 800x600, glow 400x300 and AO 256x192.
		/// </summary>
		void MakeOutTargets(int w, int h)
		{
			if (minimapTarget != null)
				minimapTarget.Dispose();
			minimapTarget = null;

			if (shadowTarget != null) shadowTarget.Dispose();
			shadowTarget = null;

			if (aoTarget != null) aoTarget.Dispose();
			aoTarget = null;

			if (glowTarget != null) glowTarget.Dispose();
			glowTarget = null;

			if (lightTargetAdd != null) lightTargetAdd.Dispose();
			lightTargetAdd = null;

			if (lightTargetMul != null) lightTargetMul.Dispose();
			lightTargetMul = null;

			float aspect = (float)h / (float)w;

			minimapTarget = new RenderTarget(w, h, false);
			minimapTarget.BeginBuildingRenderTarget(false);
			minimapTarget.AddRenderTarget(false);
			minimapTarget.FinalizeRenderTarget();

			shadowTarget = new RenderTarget(800, (int)(800 * aspect), false);
			shadowTarget.BeginBuildingRenderTarget(false);
			shadowTarget.AddRenderTarget(false);
			// Two attachments: each blur pass reads one while writing the other.
			shadowTarget.AddRenderTarget(false);
			shadowTarget.FinalizeRenderTarget();

			aoTarget = new RenderTarget(w / 4, h / 4, false);
			aoTarget.BeginBuildingRenderTarget(false);
			aoTarget.AddRenderTarget(false);
			aoTarget.AddRenderTarget(false);
			aoTarget.FinalizeRenderTarget();

			glowTarget = new RenderTarget(400, (int)(400 * aspect), false);
			glowTarget.BeginBuildingRenderTarget(false);
			glowTarget.AddRenderTarget(false);
			glowTarget.AddRenderTarget(false);
			glowTarget.FinalizeRenderTarget();

			lightTargetAdd = new RenderTarget(w, h, false);
			lightTargetAdd.BeginBuildingRenderTarget(false);
			lightTargetAdd.AddRenderTarget(false);
			lightTargetAdd.FinalizeRenderTarget();

			lightTargetMul = new RenderTarget(w, h, false);
			lightTargetMul.BeginBuildingRenderTarget(false);
			lightTargetMul.AddRenderTarget(false);
			lightTargetMul.FinalizeRenderTarget();
		}

		/// <summary>
		/// Loads base resources and then mod resources, followed by the light texture, the shaders
		/// and the system font. A null mod only logs that no modification is used and leaves the
		/// context's modification as it was. Otherwise the mod path is resolved against the working
		/// directory.
		/// </summary>
		public void LoadResources(string mod)
		{
			ResourceContext.Log("Loading resources");
            if (mod != null)
            {
                ResourceContext.Log("Using modification: " + mod);
                ResourceBank.Context.SetModification(Path.Combine(Directory.GetCurrentDirectory(), mod));
            }
            else
                ResourceContext.Log("Using no modification");

            ResourceBank.LoadBaseResources();
            ResourceBank.LoadModResources();

			var logger = new ErrorLogger();

			// With NoShaders set, the shader fields keep their earlier values, which are null on
			// the first load, and Paint skips every pass that needs them.
			emptyTex = ResourceBank.Context.EmptyTexture();
			lightTex = ResourceBank.LoadTexture("shaders/light.png");
			if (!TiltedEditorForm.NoShaders)
			{
				drawLight = ResourceBank.Context.LoadShader("shaders/drawlight.glsl", logger);
				blur = ResourceBank.Context.LoadShader("shaders/blur.glsl", logger);
				blurShadow = ResourceBank.Context.LoadShader("shaders/blurshadow.glsl", logger);
				applyShadow = ResourceBank.Context.LoadShader("shaders/applyshadow.glsl", logger);
				drawGlow = ResourceBank.Context.LoadShader("shaders/drawglow.glsl", logger);
				drawAO = ResourceBank.Context.LoadShader("shaders/drawao.glsl", logger);
			}

			systemFont = ResourceBank.GetResource<BitmapFont>("arial.xml");

			ResourceContext.LogGlErrorState();
		}

		/// <summary>
		/// Center of the view in world units: the top-left corner plus half the visible size.
		/// </summary>
		public Vector2 GetCameraPos()
		{
			return new Vector2(cam.X + cam.W / 2.0f, cam.Y + cam.H / 2.0f);
		}

		//zooms in so you can see all of RectangleF bounds
		public void ExpandCamera(RectangleF bounds)
		{
			// The zoom is the largest that fits both dimensions of the bounds into the current
			// pixel size. It is then scaled by 0.8, so the tighter axis fills 80% of the view, and
			// capped at 128. For an 800x600 pixel view and 40x30 bounds, both ratios are 20,
			// giving 16. Zero-sized bounds divide to infinity, and the cap turns that into 128.
			float centerX = bounds.X + bounds.Width / 2;
			float centerY = bounds.Y + bounds.Height / 2;

			SetZoom(Math.Min(128, Math.Min((cam.W * cam.ScaleFact) / bounds.Width, (cam.H * cam.ScaleFact) / bounds.Height) * 0.8f));
			
			cam.LookAt(centerX, centerY);
		}

		/// <summary>
		/// Rounds up to a power of two. It copies the highest set bit of val - 1 into every lower
		/// bit, then adds one. For example, 5 becomes 4, then 7, then 8. An exact power such as 8
		/// stays 8, and 0 returns 0.
		/// </summary>
		private int nextpow(int val)
		{
			--val;
			val = (val >> 1) | val;
			val = (val >> 2) | val;
			val = (val >> 4) | val;
			val = (val >> 8) | val;
			val = (val >> 16) | val;
			++val;
			return val;
		}

		#endregion

		#region Callbacks

		/// <summary>
		/// Makes the context current and reloads GL entry points before touching GL state. It then
		/// sets a pixel-space projection, rebuilds the render targets, resizes the camera while
		/// keeping its center, and resizes every layer.
		/// </summary>
		public void OnResize(int w, int h)
		{
			Context.MakeCurrent(WindowInfo);
			Context.LoadAll();

			OpenTK.Graphics.OpenGL.GL.Enable(OpenTK.Graphics.OpenGL.EnableCap.Blend);

			// To avoid AR=0 -> DivideByZero;
			if (h == 0)
			{
				ClientSize = new Size(w, 1);
			}

			OpenTK.Graphics.OpenGL.GL.Viewport(0, 0, w, h);
			OpenTK.Graphics.OpenGL.GL.MatrixMode(OpenTK.Graphics.OpenGL.MatrixMode.Projection);
			OpenTK.Graphics.OpenGL.GL.LoadIdentity();
			// With bottom h and top 0, the y axis grows downward, so one unit is one pixel
			// measured from the top-left corner.
			OpenTK.Graphics.OpenGL.GL.Ortho(0, w, h, 0, -1, 100.0f);
			OpenTK.Graphics.OpenGL.GL.MatrixMode(OpenTK.Graphics.OpenGL.MatrixMode.Modelview);
			OpenTK.Graphics.OpenGL.GL.LoadIdentity();

			MakeOutTargets(w, h);

			// The center is captured before SetSize so that the view stays on the same world point
			// after the resize.
			Vector2 ppos = new Vector2(cam.X + cam.W / 2.0f, cam.Y + cam.H / 2.0f);
			cam.SetSize(w, h);
			cam.LookAt(ppos.X, ppos.Y);

			// Mono may scale the form inside InitializeComponent, before the layers exist.
			if (TiltedEditorForm.Instance.Layers != null)
            foreach (var layer in TiltedEditorForm.Instance.Layers)
				layer.Resize(w, h);

			ResourceContext.LogIfGlError("Resize");
		}

		/// <summary>
		/// Walks world up to the root of its tree, so each frame starts at the topmost node even if
		/// world had been set to a child.
		/// </summary>
		public void RefreshWorldParent()
		{
			while (world.Parent != null)
				world = world.Parent;
		}

		/// <summary>
		/// Runs one full frame in this order: time step, input edges, world and layer updates,
		/// physics, off-screen passes, the composite for the current render mode, overlays, then
		/// the buffer swap. An exception inside the frame is logged and the swap still happens. The
		/// screenshot step runs after the swap inside its own try block.
		/// </summary>
		void TiltedEditorViewControl_Paint(object sender, PaintEventArgs pea)
		{
            try
            {
                // Rebuilt when it is missing or when the physics system has switched to a new
                // world, so the debug view draws the current one.
                if (debugView == null || debugViewWorld != PhysicsSystem.PhysicsWorld)
                {
                    debugViewWorld = PhysicsSystem.PhysicsWorld;
                    debugView = new DebugViewOTK(PhysicsSystem.PhysicsWorld);
                    debugView.LoadContent();
                    debugView.AppendFlags(DebugViewFlags.Shape);
                    debugView.AppendFlags(DebugViewFlags.Joint);
                    debugView.AppendFlags(DebugViewFlags.ControllerShape);
                    debugView.AppendFlags(DebugViewFlags.PolygonPoints);
                    debugView.AppendFlags(DebugViewFlags.CenterOfMass);
                    debugView.AppendFlags(DebugViewFlags.AABB);
                }

                OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);

                // Whole milliseconds since the previous paint. Restarting the timer here makes the
                // next frame measure from this point.
                int dt = (int)timer.ElapsedMilliseconds;
                timer.Restart();

                RefreshWorldParent();

                SteamManager.Update(dt);
                cam.Update(dt);

                DortaZa.Audio.SoundEngine.Update();

                // Converts screen pixels to world units by dividing by pixels per unit and adding
                // the top-left corner. With ScaleFact 16, cam.X 2 and mouse X 160, WorldPos.X is
                // 12.
                Point p = TiltedEditorForm.Instance.MouseState.Pos;
                TiltedEditorForm.Instance.MouseState.WorldPos = new Vector2(
                    p.X / cam.ScaleFact + cam.X,
                    p.Y / cam.ScaleFact + cam.Y);
                // Press and release are true only on the frame a button changes. A press needs the
                // button down now and up at the last paint; a release needs the reverse.
                TiltedEditorForm.Instance.MouseState.LeftPress = TiltedEditorForm.Instance.MouseState.LeftDown && !mouseStateLeftDown;
                TiltedEditorForm.Instance.MouseState.RightPress = TiltedEditorForm.Instance.MouseState.RightDown && !mouseStateRightDown;
                TiltedEditorForm.Instance.MouseState.LeftRelease = !TiltedEditorForm.Instance.MouseState.LeftDown && mouseStateLeftDown;
                TiltedEditorForm.Instance.MouseState.RightRelease = !TiltedEditorForm.Instance.MouseState.RightDown && mouseStateRightDown;
                mouseStateLeftDown = TiltedEditorForm.Instance.MouseState.LeftDown;
                mouseStateRightDown = TiltedEditorForm.Instance.MouseState.RightDown;

                // Invariant culture keeps the same decimal point whatever the system locale is.
                TiltedEditorForm.Instance.statusLabelCoords.Text
                    = string.Format(System.Globalization.CultureInfo.InvariantCulture,
                                    "X: {0:0.00}    Y: {1:0.00}    Zoom: {2:0}",
                                    TiltedEditorForm.Instance.MouseState.WorldPos.X,
                                    TiltedEditorForm.Instance.MouseState.WorldPos.Y,
                                    cam.ScaleFact);

                world.Ping(new RectangleF(cam.X, cam.Y, cam.W, cam.H), 0);

                // While a screenshot is in progress, the world gets a zero time step, so it stays
                // still across all tiles.
                if (screenshotBounds != null)
                    world.Update(0);
                else
                    world.Update(dt);
                world.UpdateFinalize();

                OpenTK.Graphics.OpenGL.GL.LoadIdentity();

                // The view matrix uses the snapped camera position. The physics debug view further
                // down uses the raw position.
                Vector2 snappedCam = Camera.Snap(cam.X, cam.Y, cam.ScaleFact);

                Matrix4 m = Matrix4.CreateTranslation(-snappedCam.X, -snappedCam.Y, 0)
                    * Matrix4.Scale(cam.ScaleFact);

                OpenTK.Graphics.OpenGL.GL.LoadMatrix(ref m);


                foreach (var layer in TiltedEditorForm.Instance.Layers)
                    layer.Update(dt, cam, TiltedEditorForm.Instance.MouseState, world);


                // Physics is split around the frame: BeginStep runs here with dt, and FinishStep
                // runs after all drawing.
                if (TiltedEditorForm.Instance.simulatePhysicsToolStripMenuItem.Checked)
                {
                    physics.BeginStep(dt);
                }

                // Renderables from every layer are collected in one list. They are sorted by
                // Layer, then by Y, so within a layer objects further down draw later. The Normal
                // mode loops rely on this order: they stop at the first visible object above layer
                // 0, and they switch parallax layers only as the layer value grows.
                List<WorldObject> renderables = new List<WorldObject>();

                foreach (var layer in TiltedEditorForm.Instance.Layers)
                {
                    List<WorldObject> objs = layer.GetRenderables(cam, world);
                    if (objs != null)
                    {
                        renderables.AddRange(objs);
                    }
                }

                renderables.Sort((a, b) =>
                {
                    if (a.Layer == b.Layer)
                    {
                        return a.Position.Y.CompareTo(b.Position.Y);
                    }
                    return a.Layer.CompareTo(b.Layer);
                });

                // Each object whose producer has a minimap sprite is drawn without blending into
                // the minimap target. It is offset by the object's Size and by the sprite origin
                // times the sprite scale.
                if (TiltedEditorForm.Instance.minimapOverlayToolStripMenuItem.Checked)
                {
                    minimapTarget.Bind();
                    OpenTK.Graphics.OpenGL.GL.ClearColor(Color.Black);
                    OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                    drawer.Begin(null, BlendMode.NoBlending);
                    foreach (var o in renderables)
                    {
                        if (o.Producer != null)
                        {
                            var s = o.Producer.MinimapSprite;
                            if (s != null)
                            {
                                Vector2 pos = new Vector2(o.Position.X - o.Size.X - s.Origin.X * s.Scale,
                                                          o.Position.Y - o.Size.Y - s.Origin.Y * s.Scale);
                                float w = s.Frame.Width * s.Scale;
                                float h = s.Frame.Height * s.Scale;
                                drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, Color.White);
                            }
                        }
                    }
                    drawer.End();
                    minimapTarget.Unbind();
                }

                // Shadows of visible objects are drawn into attachment 0, using the shared
                // direction and the lighting layer's length. Unless hard shadows are chosen, they
                // are then blurred.
                if (!TiltedEditorForm.Instance.hideShadowsToolStripMenuItem.Checked)
                {
                    shadowTarget.Bind();
                    OpenTK.Graphics.OpenGL.GL.ClearColor(Color.Black);
                    OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                    drawer.Begin(null);
                    foreach (var o in renderables)
                    {
                        if (o.Shadows != null && !o.Hidden)
                        {
                            foreach (var r in o.Shadows)
                            {
                                drawer.DrawShadow(o.Position, r, WorldDoodad.ShadowDirection, lightingLayer.ShadowLength);
                            }
                        }
                    }
                    drawer.End();
                    shadowTarget.Unbind();

                    // Three rounds of a separable blur. The vertical pass reads attachment 0 into
                    // 1, and the horizontal pass reads 1 back into 0, so the result ends in
                    // attachment 0, which the composite reads. delta is one texel along the pass
                    // axis.
                    if (!TiltedEditorForm.Instance.hardShadowsToolStripMenuItem.Checked && blurShadow != null)
                    {
                        OpenTK.Graphics.OpenGL.GL.ClearColor(Color.Transparent);

                        shadowTarget.Bind();
                        drawer.StartDrawingRTs();
                        for (int i = 0; i < 3; ++i)
                        {
                            shadowTarget.SetRenderTarget(1, false);
                            OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                            drawer.Begin(blurShadow);
                            blurShadow.SetParam("delta", new Vector2(0, 1.0f / shadowTarget.Height));
                            drawer.DrawRenderTarget(shadowTarget, Color.White, 0);
                            drawer.End();

                            shadowTarget.SetRenderTarget(0, false);
                            OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                            drawer.Begin(blurShadow);
                            blurShadow.SetParam("delta", new Vector2(1.0f / shadowTarget.Width, 0));
                            drawer.DrawRenderTarget(shadowTarget, Color.White, 1);
                            drawer.End();
                        }
                        drawer.StopDrawingRTs();
                        shadowTarget.Unbind();
                    }
                }

                // AO is drawn only for visible sprites above layer 0, into the quarter-size target
                // cleared to white, and is then blurred like the shadows. Doodads whose type turns
                // AO off are skipped. Other doodads pass their bias and origin offset, and
                // non-doodads use zero for both.
                if (TiltedEditorForm.Instance.ambientOcclusionToolStripMenuItem.Checked && drawAO != null && blur != null)
                {
                    aoTarget.Bind();
                    OpenTK.Graphics.OpenGL.GL.ClearColor(Color.White);
                    OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                    drawer.Begin(drawAO);
                    drawAO.SetParam("scale", cam.ScaleFact);
                    foreach (var o in renderables)
                    {
                        if (!o.Hidden && o.Sprite != null && o.Layer > 0)
                        {
                            var s = o.Sprite;
                            var pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);
                            float w = s.Frame.Width * s.Scale;
                            float h = s.Frame.Height * s.Scale;
                            var fs = new Vector3();
                            float off = 0;
                            var dd = o.Producer as DoodadType;
                            if (dd != null)
                            {
                                if (!dd.AO)
                                    continue;
                                off = dd.AOOrigin;
                                fs.X = dd.AOBias;
                            }
                            // Maps the object's base to a bottom-origin row in the AO target.
                            // Screen pixels are divided by the integer ratio of window height to
                            // target height. For example, with Position.Y - cam.Y = 10, ScaleFact
                            // 16, no offset, window 768 and target 192: 160 / 4 = 40, so fs.Y =
                            // 152.
                            fs.Y = (float)aoTarget.Height - ((o.Position.Y + off - cam.Y) * cam.ScaleFact) / (Height / aoTarget.Height);
                            drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, Color.White, fs);
                        }
                    }
                    drawer.End();
                    drawer.StartDrawingRTs();
                    for (int i = 0; i < 3; ++i)
                    {
                        aoTarget.SetRenderTarget(1, false);
                        OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                        drawer.Begin(blur);
                        blur.SetParam("delta", new Vector2(0, 1.0f / aoTarget.Height));
                        drawer.DrawRenderTarget(aoTarget, Color.White, 0);
                        drawer.End();

                        aoTarget.SetRenderTarget(0, false);
                        OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                        drawer.Begin(blur);
                        blur.SetParam("delta", new Vector2(1.0f / aoTarget.Width, 0));
                        drawer.DrawRenderTarget(aoTarget, Color.White, 1);
                        drawer.End();
                    }
                    drawer.StopDrawingRTs();
                    aoTarget.Unbind();
                }

                if (lightingLayer.Rendered)
                {
                    if (drawGlow != null && blur != null)
                    {
                        // Each visible sprite is drawn with alpha 0, then its glow frame, if it
                        // has one, with alpha 255. The two draws differ only in the alpha passed
                        // in the color.
                        Color black = Color.Black;
                        Color black_noalpha = new Color(black, 0);
                        Color black_alpha = new Color(black, 255);
                        glowTarget.Bind();
                        OpenTK.Graphics.OpenGL.GL.ClearColor(black);
                        OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                        drawer.Begin(drawGlow);
                        foreach (var o in renderables)
                        {
                            if (!o.Hidden && o.Sprite != null)
                            {
                                var s = o.Sprite;
                                var pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);
                                float w = s.Frame.Width * s.Scale;
                                float h = s.Frame.Height * s.Scale;
                                drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, black_noalpha);
                                if (o.Sprite.Glow != null)
                                {
                                    w = s.Glow.Frame.Width * s.Scale;
                                    h = s.Glow.Frame.Height * s.Scale;
                                    drawer.DrawSprite(s.Glow.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Glow.Frame, black_alpha);
                                }
                            }
                        }
                        drawer.End();

                        drawer.StartDrawingRTs();
                        for (int i = 0; i < 3; ++i)
                        {
                            glowTarget.SetRenderTarget(1, false);
                            drawer.Begin(blur);
                            blur.SetParam("delta", new Vector2(0, 1.0f / glowTarget.Height));
                            drawer.DrawRenderTarget(glowTarget, Color.White, 0);
                            drawer.End();

                            glowTarget.SetRenderTarget(0, false);
                            drawer.Begin(blur);
                            blur.SetParam("delta", new Vector2(1.0f / glowTarget.Width, 0));
                            drawer.DrawRenderTarget(glowTarget, Color.White, 1);
                            drawer.End();

                        }
                        drawer.StopDrawingRTs();
                        glowTarget.Unbind();
                    }

                    // Two light targets. The add target starts black. The multiply target starts
                    // at the ambient color, so areas without lights keep the ambient level when it
                    // is multiplied over the scene. Both use additive blending for the lights
                    // themselves.
                    if (drawLight != null)
                    {
                        lightTargetAdd.Bind();
                        OpenTK.Graphics.OpenGL.GL.ClearColor(Color.Black);
                        OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                        drawer.Begin(drawLight, BlendMode.Addition);
                        foreach (var o in renderables)
                        {
                            if (!o.Hidden && o.Light != null)
                            {
                                var lt = lightTex;
                                if (o.Light.Texture != null)
                                    lt = o.Light.Texture;
                                // A square of side range centered on the position, then shifted by
                                // the light's Offset. Range 10 at (5, 5) with no offset covers (0,
                                // 0) to (10, 10).
                                float range = o.Light.AddRange;
                                var pos = new Vector2(o.Position.X - range / 2.0f, o.Position.Y - range / 2.0f) + o.Light.Offset;
                                drawer.DrawSprite(lt, new RectangleF(pos.X, pos.Y, range, range), new Rectangle(0, 0, lt.Width, lt.Height),
                                                            o.Light.AddColor1, o.Light.AddColor2, o.Light.AddColor3);
                            }
                        }
                        drawer.End();
                        lightTargetAdd.Unbind();

                        lightTargetMul.Bind();
                        OpenTK.Graphics.OpenGL.GL.ClearColor(lightingLayer.AmbientColor);
                        OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                        drawer.Begin(drawLight, BlendMode.Addition);
                        foreach (var o in renderables)
                        {
                            if (!o.Hidden && o.Light != null)
                            {
                                var lt = lightTex;
                                if (o.Light.Texture != null)
                                    lt = o.Light.Texture;
                                float range = o.Light.MulRange;
                                var pos = new Vector2(o.Position.X - range / 2.0f, o.Position.Y - range / 2.0f) + o.Light.Offset;
                                drawer.DrawSprite(lt, new RectangleF(pos.X, pos.Y, range, range), new Rectangle(0, 0, lt.Width, lt.Height),
                                                            o.Light.MulColor1, o.Light.MulColor2, o.Light.MulColor3);
                            }
                        }
                        drawer.End();
                        lightTargetMul.Unbind();
                    }
                }
                
                // Black while a screenshot is in progress, cornflower blue otherwise.
                if (screenshotBounds != null)
                    OpenTK.Graphics.OpenGL.GL.ClearColor(Color.Black);
                else
                    OpenTK.Graphics.OpenGL.GL.ClearColor(Color.CornflowerBlue);
                OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.ColorBufferBit | OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                // Shadows, AmbientOcclusion and Glow each show one target on its own. Normal
                // composites the full scene.
                switch (renderMode)
                {
                    case RenderMode.Shadows:
                        if (applyShadow != null)
                        {
                            drawer.StartDrawingRTs();
                            drawer.Begin(applyShadow, BlendMode.NoBlending);
                            drawer.DrawRenderTarget(shadowTarget, lightingLayer.ShadowColor, 0);
                            drawer.End();
                            drawer.StopDrawingRTs();
                        }
                        break;
                    case RenderMode.AmbientOcclusion:
                        drawer.StartDrawingRTs();
                        drawer.Begin();
                        drawer.DrawRenderTarget(aoTarget, Color.White, 0);
                        drawer.End();
                        drawer.StopDrawingRTs();
                        break;
                    case RenderMode.Glow:
                        drawer.StartDrawingRTs();
                        drawer.Begin();
                        drawer.DrawRenderTarget(glowTarget, Color.White, 0);
                        drawer.End();
                        drawer.StopDrawingRTs();
                        break;
                    case RenderMode.Normal:
                    default:
                        drawer.Begin();
                        // renderedLayer holds the last layer value passed to DrawParallaxLayers.
                        // Across this case the calls run with -101, each object layer at or below
                        // 0, -1, each layer above 0, 999 and finally int.MaxValue, with world
                        // objects drawn between them.
                        int renderedLayer = int.MinValue;

                        DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, -101);
                        renderedLayer = -101;

                        drawer.End();

                        foreach (var layer in TiltedEditorForm.Instance.Layers)
                        {
                            layer.Draw(cam, world, TiltedEditorForm.Instance.MouseState, DrawState.PreShadows);
                        }

                        // Objects at layer 0 or below are drawn before shadows and AO are
                        // multiplied in. The loop stops at the first visible object above 0, which
                        // the sort places after all of them.
                        drawer.Begin();
                        foreach (var o in renderables)
                        {
                            if (!o.Hidden && o.Sprite != null)
                            {
                                if (o.Layer > 0)
                                    break;
                                if (o.Layer != renderedLayer)
                                {
                                    DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, o.Layer);
                                    renderedLayer = o.Layer;
                                }

                                var s = o.Sprite;
                                var pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);
                                float w = s.Frame.Width * s.Scale;
                                float h = s.Frame.Height * s.Scale;
                                drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, Color.White);
                            }
                        }
                        DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, -1);
                        renderedLayer = -1;
                        drawer.End();

                        // Shadows and AO are multiplied over what has been drawn so far, so they
                        // darken only the lower layers. Objects above layer 0 are drawn
                        // afterwards.
                        drawer.StartDrawingRTs();

                        if (!TiltedEditorForm.Instance.hideShadowsToolStripMenuItem.Checked && applyShadow != null)
                        {
                            drawer.Begin(applyShadow, BlendMode.Multiply);

                            drawer.DrawRenderTarget(shadowTarget, lightingLayer.ShadowColor, 0);
                            drawer.End();
                        }

                        if (TiltedEditorForm.Instance.ambientOcclusionToolStripMenuItem.Checked && drawAO != null)
                        {
                            drawer.Begin(null, BlendMode.Multiply);
                            drawer.DrawRenderTarget(aoTarget, Color.White, 0);
                            drawer.End();
                        }


                        drawer.StopDrawingRTs();


                        foreach (var layer in TiltedEditorForm.Instance.Layers)
                        {
                            layer.Draw(cam, world, TiltedEditorForm.Instance.MouseState, DrawState.PostShadows);
                        }


                        drawer.Begin();
                        foreach (var o in renderables)
                        {
                            if (!o.Hidden && o.Sprite != null && o.Layer > 0)
                            {
                                if (o.Layer != renderedLayer)
                                {
                                    DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, o.Layer);
                                    renderedLayer = o.Layer;
                                }

                                var s = o.Sprite;
                                var pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);
                                // Only non-doodad positions are snapped here.
                                if (!(o is WorldDoodad))
                                    pos = Camera.Snap(pos.X, pos.Y, cam.ScaleFact);
                                float w = s.Frame.Width * s.Scale;
                                float h = s.Frame.Height * s.Scale;
                                drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, Color.White);
                            }
                        }
                        DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, 999);
                        renderedLayer = 999;
                        drawer.End();

                        // Additive light, glow and the layer's flat add color are added first. The
                        // multiply target then scales the whole image.
                        if (lightingLayer.Rendered && drawLight != null)
                        {
                            drawer.StartDrawingRTs();

                            drawer.Begin(null, BlendMode.Addition);
                            drawer.DrawRenderTarget(lightTargetAdd, Color.White, 0);
                            drawer.DrawRenderTarget(glowTarget, Color.White, 0);
                            drawer.DrawRenderTarget(emptyTex, lightingLayer.AddColor);
                            drawer.End();

                            drawer.Begin(null, BlendMode.Multiply);
                            drawer.DrawRenderTarget(lightTargetMul, Color.White, 0);
                            drawer.End();

                            drawer.StopDrawingRTs();
                        }

                        if (TiltedEditorForm.Instance.minimapOverlayToolStripMenuItem.Checked)
                        {
                            drawer.StartDrawingRTs();
                            drawer.Begin(null, BlendMode.Addition);
                            drawer.DrawRenderTarget(minimapTarget, Color.Gray, 0);
                            drawer.End();
                            drawer.StopDrawingRTs();
                        }

                        if (TiltedEditorForm.Instance.showGridToolStripMenuItem.Checked)
                        {
                            // Black at alpha 127, so the lines are half transparent.
                            var gridCol = new Color(0, 0, 0, 127);

                            drawer.Begin();
                            // cam.X - cam.X % gridSize is the first grid line at or left of the
                            // view, or for negative X the first at or right of it.
                            for (float sx = cam.X - (cam.X % gridSize);
                                 sx < cam.X + cam.W * cam.ScaleFact;
                                 sx += gridSize)
                                drawer.DrawLine(new Vector2(sx, cam.Y), new Vector2(sx, cam.Y + cam.H), 1.0f, gridCol);
                            for (float sy = cam.Y - (cam.Y % gridSize);
                                 sy < cam.Y + cam.H * cam.ScaleFact;
                                 sy += gridSize)
                                drawer.DrawLine(new Vector2(cam.X, sy), new Vector2(cam.X + cam.W, sy), 1.0f, gridCol);

                            drawer.End();
                        }

                        if (TiltedEditorForm.Instance.showOriginToolStripMenuItem.Checked)
                        {
                            var col = Color.PapayaWhip;
                            drawer.Begin();
                            // A cross two units wide through the world origin.
                            drawer.DrawLine(new Vector2(-1, 0), new Vector2(1, 0), 1.0f, col);
                            drawer.DrawLine(new Vector2(0, -1), new Vector2(0, 1), 1.0f, col);
                            drawer.End();
                        }

                        foreach (var layer in TiltedEditorForm.Instance.Layers)
                        {
                            layer.Draw(cam, world, TiltedEditorForm.Instance.MouseState, DrawState.PostAll);
                        }

                        drawer.Begin();
                        DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, int.MaxValue);
                        drawer.End();
                        break;
                }

                if (TiltedEditorForm.Instance.informationTextToolStripMenuItem.Checked)
                {
                    // Counts down by frame time and adds 1000 when it runs out. For example, 5
                    // minus a 16 ms frame gives -11, which becomes 989, keeping the refresh near
                    // once a second.
                    infoTextCountdown -= dt;
                    if (infoTextCountdown <= 0)
                    {
                        infoTextCountdown += 1000;
                        UpdateInfoText();
                    }

                    // An identity model-view places the text in window pixels, 3 pixels from the
                    // top-left corner.
                    OpenTK.Graphics.OpenGL.GL.LoadIdentity();
                    drawer.Begin();
                    drawer.DrawString(systemFont, infoText.ToString(), new Vector2(3, 3), Color.White);
                    drawer.End();
                }

                if (TiltedEditorForm.Instance.simulatePhysicsToolStripMenuItem.Checked)
                {
                    physics.FinishStep();
                }

                if (TiltedEditorForm.Instance.showPhysicsToolStripMenuItem.Checked)
                {
                    // The debug view gets its own matrices from the raw camera and the window
                    // size. Depth testing is enabled, and the depth buffer cleared, only around
                    // its draw.
                    Matrix4 worldView = Matrix4.CreateTranslation(-cam.X, -cam.Y, 0) * Matrix4.Scale(cam.ScaleFact);
                    Matrix4 projection = Matrix4.CreateOrthographicOffCenter(0, Width, Height, 0, 0, 1);

                    OpenTK.Graphics.OpenGL.GL.LineWidth(1);
                    OpenTK.Graphics.OpenGL.GL.Enable(OpenTK.Graphics.OpenGL.EnableCap.DepthTest);

                    OpenTK.Graphics.OpenGL.GL.BlendFunc(OpenTK.Graphics.OpenGL.BlendingFactorSrc.SrcAlpha, OpenTK.Graphics.OpenGL.BlendingFactorDest.OneMinusSrcAlpha);
                    OpenTK.Graphics.OpenGL.GL.Clear(OpenTK.Graphics.OpenGL.ClearBufferMask.DepthBufferBit);
                    debugView.RenderDebugData(ref projection, ref worldView);

                    OpenTK.Graphics.OpenGL.GL.Disable(OpenTK.Graphics.OpenGL.EnableCap.DepthTest);
                }

                // Every tile of every tileset is updated with dt once per frame.
                var tilesets = ResourceBank.GetAllResources<Tileset>();
                foreach (Tileset tileset in tilesets)
                {
                    foreach (Sprite tile in tileset.Tiles)
                    {
                        tile.Update(dt);
                    }
                }

                // The wheel delta is cleared so it is consumed in a single frame.
                TiltedEditorForm.Instance.MouseState.WheelDelta = 0;
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                ResourceContext.Log(e.ToString());
            }

			// The swap runs even when the frame above threw.
			SwapBuffers();
			ResourceContext.LogIfGlError("Paint");

            #region Screenshot Painting

            try
            {
                // Tiles are at most 512 pixels per side and span pieceWidth / ScaleFact world
                // units. Example: 100x50 world bounds at ScaleFact 16 make a 1600x800 image; an
                // 800x600 window gives 512-pixel tiles of 32 world units, so there are 4 columns
                // and 2 rows.
                if (screenshotBounds != null)
                {
                    int pieceWidth = (int)Math.Min(512, Width);
                    int pieceHeight = (int)Math.Min(512, Height);

                    float ssPieceWidth = pieceWidth / cam.ScaleFact;
                    float ssPieceHeight = pieceHeight / cam.ScaleFact;

                    // The index runs row-major: column = index % columns, row = index / columns.
                    int columns = (int)Math.Ceiling(screenshotBounds.Value.Width / ssPieceWidth);
                    int rows = (int)Math.Ceiling(screenshotBounds.Value.Height / ssPieceHeight);

                    // Index -1 marks the first paint after TakeScreenshot. Nothing is captured on
                    // that paint; the code below only moves the camera to tile 0. Each tile is
                    // therefore read on the paint after the camera moved to it.
                    if (screenShotPieceIndex > -1)
                    {
                        int xOffset = ((screenShotPieceIndex % columns) * pieceWidth);
                        int yOffset = ((screenShotPieceIndex / columns) * pieceHeight);

                        // Edge tiles are clipped to the image size. In the 1600x800 example, the
                        // last column is 64 pixels wide and the second row is 288 pixels high.
                        int w = Math.Min(pieceWidth, screenShotSz.X - xOffset);
                        int h = Math.Min(pieceHeight, screenShotSz.Y - yOffset);

                        var pieceData = new byte[w * h * 3];

                        unsafe
                        {
                            if (h > 0)
                            {
                                fixed (byte* p = pieceData)
                                {
                                    // ReadPixels has its origin at the bottom-left, so the top h
                                    // rows of the window start at Height - h. Rows are then
                                    // flipped by outY. Rows are packed tightly to match the
                                    // w * 3 byte stride of pieceData.
                                    OpenTK.Graphics.OpenGL.GL.PixelStore(OpenTK.Graphics.OpenGL.PixelStoreParameter.PackAlignment, 1);
                                    OpenTK.Graphics.OpenGL.GL.ReadPixels(0, Height - h, w, h, OpenTK.Graphics.OpenGL.PixelFormat.Rgb, OpenTK.Graphics.OpenGL.PixelType.UnsignedByte,
                                        (IntPtr)p);
                                }

                                for (int y = 0; y < h; ++y)
                                {
                                    for (int x = 0; x < w; ++x)
                                    {
                                        int outX = xOffset + x;
                                        int outY = h - y - 1;

                                        // Each channel is scaled by 2.2 and clamped at 255: 100
                                        // becomes 220, and 120 would be 264, so it is clamped to
                                        // 255.
                                        screenShotData[outY][outX * 3] = (byte)Math.Min(255, (pieceData[y * w * 3 + x * 3] / 255.0) * 2.2 * 255.0);
                                        screenShotData[outY][outX * 3 + 1] = (byte)Math.Min(255, (pieceData[y * w * 3 + x * 3 + 1] / 255.0) * 2.2 * 255.0);
                                        screenShotData[outY][outX * 3 + 2] = (byte)Math.Min(255, (pieceData[y * w * 3 + x * 3 + 2] / 255.0) * 2.2 * 255.0);
                                    }
                                }
                            }
                        }

                        // The buffer holds only one band of tiles, so its rows are written once
                        // the band's last column is filled. The row-major order hands bands to the
                        // writer from top to bottom.
                        if ((screenShotPieceIndex % columns) == columns - 1)
                        {
                            for (int y = 0; y < h; ++y)
                            {
                                ssWriter.WriteRowByte(screenShotData[y], yOffset + y);
                            }
                        }
                    }

                    // Moves on to the next tile and places the camera's top-left corner on it,
                    // stepping by the tile size in world units.
                    ++screenShotPieceIndex;
                    int currentColumn = screenShotPieceIndex % columns;
                    int currentRow = screenShotPieceIndex / columns;


                    cam.MoveTopLeftTo(screenshotBounds.Value.X + ssPieceWidth * currentColumn, screenshotBounds.Value.Y + ssPieceHeight * currentRow);

                    // After the last tile, End finishes the PNG and, because ShouldCloseStream is
                    // set, closes its file stream. The camera goes back to the origin, not to its
                    // earlier position.
                    if (screenShotPieceIndex >= rows * columns)
                    {
                        ssWriter.End();
                        ResetCameraPos();
                        screenshotBounds = null;
                        screenShotData = null;
                        GC.Collect();
                    }
                }
            }
            catch (Exception e)
            {
                Console.WriteLine(e);
                ResourceContext.Log(e.ToString());
            }

            #endregion
		}

	    /// <summary>
	    /// Starts a tiled capture of all leaf bounds at the current zoom; Paint does the work over
	    /// the following frames. The bounds start as an empty rectangle at (0, 0), and Union takes
	    /// the minimum and maximum corners, so the image always includes the origin.
	    /// </summary>
	    public void TakeScreenshot(string filename)
	    {
	        RectangleF bounds = new RectangleF(0, 0, 0, 0);

	        world.ExecuteOnAllChildLeafs(leaf =>
	            {
	                bounds = RectangleF.Union(bounds, leaf.Bounds);
	            });

	        // Image size in pixels: the world size times pixels per unit.
	        int img_w = (int)(bounds.Width * cam.ScaleFact);
	        int img_h = (int)(bounds.Height * cam.ScaleFact);

	        try
	        {
	            // Only one band of up to 512 rows is kept in memory. Each row is a full image row
	            // of RGB bytes.
	            screenShotData = new byte[Math.Min(512, Height)][];
	            for(int i=0;i< screenShotData.Length;++i)
	                screenShotData[i] = new byte[img_w * 3];
            }
            catch (OutOfMemoryException)
            {
                screenShotData = null;
                GC.Collect();

                MessageBox.Show(string.Format("Could not allocate {0} MB for a {1}x{2} screenshot",
                    img_h*img_w*3/1024f/1024f, img_w, img_h));
                return;
            }

	        // Setting screenshotBounds starts the capture. From here until the last tile, Paint
	        // freezes world time and clears to black.
	        screenshotBounds = bounds;
            screenShotPieceIndex = -1;
            screenShotSz = new Point((int)(screenshotBounds.Value.Width * cam.ScaleFact), (int)(screenshotBounds.Value.Height * cam.ScaleFact));
            
            FileStream fs = File.Create(filename);
            // 8 bits per channel and no alpha, matching the three bytes per pixel that Paint
            // fills.
            ssWriter = new PngWriter(
                fs,
                new Hjg.Pngcs.ImageInfo(img_w, img_h, 8, false));
            ssWriter.ShouldCloseStream = true;
	    }

        #endregion

        #region Editor Functions

	    /// <summary>
	    /// Counts objects in every leaf by exact runtime type, so subclasses of the three types
	    /// count only toward the total. The settings callback then appends its own lines.
	    /// </summary>
	    private void UpdateInfoText()
		{
			infoText.Clear();

			int objects = 0;
			int doodads = 0;
			int items = 0;
			int actors = 0;

			world.ExecuteOnAllChildLeafs(leaf =>
			{
				foreach (WorldObject obj in leaf.AllItems())
				{
					Type t = obj.GetType();

					if (t == typeof(WorldDoodad))
						++doodads;
					else if (t == typeof(WorldItem))
						++items;
					else if (t == typeof(WorldActor))
						++actors;

					++objects;
				}
			});

			infoText.AppendLine("Total objects: " + objects);
			infoText.AppendLine("Doodads: " + doodads);
			infoText.AppendLine("Items: " + items);
			infoText.AppendLine("Actors: " + actors);
			infoText.AppendLine("");

            TiltedEditorForm.Instance.Settings.InfoTextFunc.Invoke(world, infoText);
		}

		public void SetGridSize(float sz)
		{
			gridSize = sz;
		}

		public float GetGridSize()
		{
			return gridSize;
		}

		/// <summary>
		/// Rounds a world position down to the grid corner at or before it on each axis. The grid
		/// comes from the form's gameView, and 0.125 is used when the grid is off. With grid 1,
		/// (2.7, -0.3) gives (2, -1).
		/// </summary>
		static public Vector2 SnapToGrid(Vector2 pos)
		{
			var gameView = TiltedEditorForm.Instance.gameView;
            float grid = gameView.gridSize;
		    if (!TiltedEditorForm.Instance.useGridToolStripMenuItem.Checked)
		        grid = 0.125f;

			float x = pos.X;
			float y = pos.Y;

			// C# % keeps the sign of the dividend, so x - x % grid truncates toward zero. Shifting
			// negatives off the grid by one cell first makes them round down instead: with grid 1,
			// -0.3 becomes -1.3, then -1.3 - (-0.3) = -1. An exact negative multiple stays: -2 is -2.
			if (x < 0 && x % grid != 0) x -= grid;
			if (y < 0 && y % grid != 0) y -= grid;

			float originX = x - x % grid;
			float originY = y - y % grid;
			return new Vector2(originX, originY);
		}

		/// <summary>
		/// Each layer applies its own delete to the world.
		/// </summary>
		public void Delete()
		{
            foreach (var layer in TiltedEditorForm.Instance.Layers)
				layer.Delete(world);
		}

		public void ZoomIn()
		{
			// Rounds ScaleFact + 1 up to the next power of two using the same bit spreading as
			// nextpow. 16 becomes 17 and then 32; 12.5 becomes 13 and then 16. A value of 128 or
			// more stops the zoom, so 64 can still reach 128 but 128 goes no further.
			int val = (int)cam.ScaleFact + 1;
			
			if (val >= 128)
				return;

			--val;
			val = (val >> 1) | val;
			val = (val >> 2) | val;
			val = (val >> 4) | val;
			val = (val >> 8) | val;
			val = (val >> 16) | val;
			++val;

			SetZoom(val);
		}

		public void ZoomOut()
		{
			// Takes the largest power of two below the integer zoom. It spreads the top bit of val
			// - 1 and then keeps only that bit: 16 becomes 15, then 15, then 8; 12 becomes 8; 2
			// becomes 1. At 1 or below nothing changes.
			int val = (int)cam.ScaleFact;

			if (val <= 1)
				return;

			--val;
			val = (val >> 1) | val;
			val = (val >> 2) | val;
			val = (val >> 4) | val;
			val = (val >> 8) | val;
			val = (val >> 16) | val;
			val = val - (val >> 1);

			SetZoom(val);
		}

		public void SetZoom(float zoom)
		{
			// Keeps the pixel size W * ScaleFact fixed and recomputes W and H in world units. It
			// then moves by the change in half-size: at 800 pixels, going from 16 to 32 turns W
			// from 50 into 25, so the move is 25 - 12.5 = 12.5 on X.
			var cx = cam.W / 2;
			var cy = cam.H / 2;
			var oldw = cam.W * cam.ScaleFact;
			var oldh = cam.H * cam.ScaleFact;
			cam.ScaleFact = zoom;
			cam.W = oldw / cam.ScaleFact;
			cam.H = oldh / cam.ScaleFact;
			cam.Move(cx - cam.W / 2, cy - cam.H /2);
		}

		public void ResetCameraPos()
		{
			// Points the camera at the world origin.
			cam.LookAt(0, 0);
		}

		public void SetLayer(int l)
		{
            // Only DoodadsEditorLayer instances receive the layer number.
            foreach (var layer in TiltedEditorForm.Instance.Layers)
            {
                var dl = layer as DoodadsEditorLayer;
                if (dl != null)
                    dl.SetLayer(l);
            }
		}

		public void SetRenderMode(RenderMode rm)
		{
			renderMode = rm;
		}

	    #endregion

        #region Screenshot
        /// <summary>
        /// A non-null screenshotBounds means a capture is in progress. screenShotPieceIndex is -1
        /// before the first tile. screenShotSz is the image size in pixels, and screenShotData is
        /// the current band of rows.
        /// </summary>
        private RectangleF? screenshotBounds;
        private byte[][] screenShotData;
        private int screenShotPieceIndex;
        private Point screenShotSz;
        private Hjg.Pngcs.PngWriter ssWriter;
        #endregion
	    #endregion
	}
}
