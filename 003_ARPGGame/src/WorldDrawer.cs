/*
 * Renders the world with OpenGL through a batching Drawer. Draw gathers the objects near the
 * camera and fills the enabled offscreen targets (shadows, ambient occlusion, glow and lights). It
 * then draws parallax layers, tiles and objects, and blends the targets in before and after the
 * objects above layer 0. EndFrame draws the floating hit texts and, if BeginScene bound the post
 * target, sends it to the screen through the post shader. BeginFrame clears the post-binding flag
 * that BeginScene sets and EndFrame consumes, so each frame runs BeginFrame, the drawing calls,
 * then EndFrame.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics.OpenGL;
using DortaZa;
using DortaZa.BitmapText;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using ARPGGame.ScriptNodes;
using Color = DortaZa.Color;
using GameMenu = ARPGGame.Menus.GameMenu;

namespace ARPGGame
{
    /// <summary>
    /// Draws what the camera sees of the world: tiles, objects, shadows, ambient occlusion, glow
    /// and lights as the render settings ask, then the minimap, hit texts and post effects.
    /// </summary>
    public class WorldDrawer
    {
        /// <summary>
        /// The minimap camera uses a quarter of the main camera's scale, so the same pixel area
        /// shows four times as many world units in each direction.
        /// </summary>
        const float minimapZoom = 0.25f;
        /// <summary>
        /// Default hit text lifetime in milliseconds.
        /// </summary>
        const int hitTextTime = 1000;

        /// <summary>
        /// Static so AddHitText needs no drawer reference. instance is the most recently
        /// constructed drawer, and AddHitText reads its font and settings.
        /// </summary>
        static List<DamageText> hitTexts = new List<DamageText>();
        static WorldDrawer instance;

        public RenderSettings RenderSettings { get; private set; }
        /// <summary>
        /// Scales the alpha of the minimap and of the dimming behind it. At 1 the map is opaque and
        /// the dimming has alpha 127.
        /// </summary>
        public float MinimapOpacity;
        public bool ShowMinimap;
        public int Width, Height;
        /// <summary>
        /// Ordered by Level, lowest first, by FlushLevel. DrawTiles draws them in this order, so
        /// higher levels cover lower ones.
        /// </summary>
        public List<Tileset> sortedTilesets;

        MenuDrawer menuDrawer;
        Drawer drawer;
        ResourceBank resources;
        Lighting lighting;
        BitmapFont font;
        BorderDrawHelper borderHelper;

        Shader drawLight, drawGlow, blur, blurShadow, applyShadow, drawAO, post;
        Texture2D lightTex, emptyTex;
        RenderTarget shadowTarget, aoTarget, glowTarget, lightTargetAdd, lightTargetMul, postTarget, phosphorTarget;
        /// <summary>
        /// True while postTarget is bound as the scene target. BeginScene sets it, and BeginFrame,
        /// EndFrame and MakeTargets clear it.
        /// </summary>
        bool postBound;

        /// <summary>
        /// Scratch lists reused each frame: the leaves near the camera, and the objects gathered
        /// from them sorted by layer and Y.
        /// </summary>
        List<WorldNodeLeaf> nodes = new List<WorldNodeLeaf>();
        List<WorldObject> renderables = new List<WorldObject>();
        WorldNode minimapWorld;
        MinimapObscurer minimapObscurer;
        Camera minimapCam;
        /// <summary>
        /// Scratch grid for one leaf in DrawMinimap. Only the first 20 columns and 20 rows of a
        /// tilemap are read into it.
        /// </summary>
        bool[,] floor = new bool[20, 20];

        public WorldDrawer(RenderSettings settings, MenuDrawer menuDrawer)
        {
            instance = this;
            this.RenderSettings = settings;
            this.menuDrawer = menuDrawer;
            this.drawer = new Drawer();
            this.borderHelper = new BorderDrawHelper();
            this.sortedTilesets = new List<Tileset>();
            // Starts with the default lighting, so lighting is never null.
            SetLighting(null);
        }

        public void Initialize(ResourceBank resources, int width, int height, bool reloadShaders)
        {
            this.resources = resources;
            this.Width = width;
            this.Height = height;

            // Textures, font and shaders load on the first call or when reloadShaders is set.
            // Other calls only rebuild the targets for the new size.
            if (reloadShaders || emptyTex == null)
            {
                var logger = new ErrorLogger();
                emptyTex = resources.Context.EmptyTexture();
                lightTex = resources.LoadTexture("shaders/light.png");
                font = resources.GetResource<BitmapFont>("arial.xml");
                // Existing shaders are disposed before their fields are reset and reloaded.
                foreach (var s in new[] { drawLight, drawGlow, blur, blurShadow, applyShadow, drawAO, post })
                    if (s != null)
                        s.Dispose();
                drawLight = drawGlow = blur = blurShadow = applyShadow = drawAO = post = null;
                // Without shader support every shader stays null. Draw then switches off shadows,
                // AO, glow and lights, and BeginScene never binds the post target.
                if (RenderSettings.ShaderSupport)
                {
                    drawLight = resources.Context.LoadShader("shaders/drawlight.glsl", logger);
                    blur = resources.Context.LoadShader("shaders/blur.glsl", logger);
                    blurShadow = resources.Context.LoadShader("shaders/blurshadow.glsl", logger);
                    applyShadow = resources.Context.LoadShader("shaders/applyshadow.glsl", logger);
                    drawGlow = resources.Context.LoadShader("shaders/drawglow.glsl", logger);
                    drawAO = resources.Context.LoadShader("shaders/drawao.glsl", logger);
                    post = resources.Context.LoadShader("shaders/post.glsl", logger);
                }
                // Errors collected by the logger during loading go to the resource log.
                foreach (var err in logger.GetAllErrors())
                    ResourceContext.Log(err);
            }

            // Targets are rebuilt on every call, because their sizes follow the window.
            MakeTargets(width, height);
            ResourceContext.LogIfGlError("WorldDrawer.Initialize");
        }

        /// <summary>
        /// With keepTargets set only the values change, as for a slider that moves every frame;
        /// otherwise shaders and targets are built again for the new settings.
        /// </summary>
        public void SetRenderSetting(RenderSettings settings, bool keepTargets)
        {
            // Compared before the field is replaced. Only a change in ShaderSupport makes
            // Initialize reload the shaders.
            bool shadersChanged = settings.ShaderSupport != RenderSettings.ShaderSupport;
            this.RenderSettings = settings;
            // Before Initialize has run there are no resources, so only the settings are stored.
            if (!keepTargets && resources != null)
                Initialize(resources, Width, Height, shadersChanged);
        }

        public void SetLighting(Lighting lighting)
        {
            if (lighting == null)
            {
                lighting = new Lighting();
                // Default: black shadows at alpha 100, white ambient so the multiply light pass
                // leaves colours as they are, and black add colour so the additive flat fill adds
                // nothing.
                lighting.ShadowColor = new Color(0, 0, 0, 100);
                lighting.AmbientColor = Color.White;
                lighting.AddColor = Color.Black;
                lighting.ShadowLength = WorldDoodad.ShadowLength;
            }
            this.lighting = lighting;
        }

        /// <summary>
        /// Forgets the level: hit texts and minimap go, and the tilesets are gathered again from
        /// the resources now loaded.
        /// </summary>
        public void FlushLevel()
        {
            hitTexts.Clear();
            minimapWorld = null;
            minimapObscurer = null;
            // Reads the global resource bank, not the one stored by Initialize.
            sortedTilesets = new List<Tileset>(GameBase.Instance.resources.GetAllResources<Tileset>());
            sortedTilesets.Sort((a, b) => a.Level.CompareTo(b.Level));
            SetLighting(null);
        }

        public void Update(int ms)
        {
            // Walks backwards so RemoveAt does not skip the entry after a removed one.
            for (int i = hitTexts.Count - 1; i >= 0; i--)
            {
                DamageText txt = hitTexts[i];
                txt.Time -= ms;
                // Texts rise one world unit per second. After 500 ms a text has moved up 0.5.
                txt.Position.Y -= ms / 1000f;
                if (txt.Time <= 0)
                    hitTexts.RemoveAt(i);
            }
        }

        public static void AddHitText(Vector2 pos, string text, HitTextType type, int time = hitTextTime)
        {
            // Texts are dropped until a drawer exists and its font has been loaded.
            if (instance == null || instance.font == null)
                return;
            // Pickup texts follow the PickupTexts setting; every other type follows DamageTexts.
            if (type == HitTextType.PlayerPickup)
            {
                if (!instance.RenderSettings.PickupTexts)
                    return;
            }
            else if (!instance.RenderSettings.DamageTexts)
                return;

            BitmapString str = instance.font.MakeText(int.MaxValue, text);
            str.StringColor = HitTextColor(type);
            hitTexts.Add(new DamageText(pos, str, time));
        }

        static Color HitTextColor(HitTextType type)
        {
            switch (type)
            {
                case HitTextType.PlayerDamaged: return Color.Red;
                case HitTextType.PlayerHealed: return Color.Lime;
                case HitTextType.PlayerGainedMana: return Color.LightSkyBlue;
                case HitTextType.EnemyCriticallyDamaged: return Color.Orange;
                case HitTextType.EnemyHealed: return Color.LightGreen;
                case HitTextType.PlayerNoMana: return Color.LightSteelBlue;
                case HitTextType.PlayerNoMoney: return Color.OrangeRed;
                case HitTextType.PlayerCostMoney: return Color.PaleGoldenrod;
                case HitTextType.PlayerStealMoney: return Color.GreenYellow;
                case HitTextType.PlayerPickup: return Color.LightYellow;
                default: return Color.White;
            }
        }

        public void BeginFrame()
        {
            postBound = false;
        }

        public void DrawNothing()
        {
            BeginScene();
            GL.LoadIdentity();
        }

        public void Draw(int ms, Camera cam, WorldNode world, MinimapObscurer mapObs)
        {
            // Climbs to the root node, which DrawMinimap later searches.
            while (world.Parent != null)
                world = world.Parent;
            minimapWorld = world;
            minimapObscurer = mapObs;

            LoadWorldMatrix(cam);

            nodes.Clear();
            renderables.Clear();
            // The search area is the view widened by 10 world units on every side, so objects
            // placed just outside the view are gathered too.
            world.GetNodesWithin(nodes, new RectangleF(cam.X - 10, cam.Y - 10, cam.W + 20, cam.H + 20), false);
            foreach (WorldNodeLeaf leaf in nodes)
            {
                foreach (WorldObject o in leaf.AllItems())
                {
                    // Script nodes only show their icons in the editor.
                    if (o is BaseScriptNode)
                        continue;
                    // Hidden objects still enter renderables; each drawing pass skips them on its
                    // own check.
                    renderables.Add(o);
                    if (o.Hidden)
                        continue;

                    SpeechBubble bubble = o as SpeechBubble;
                    if (bubble != null)
                        menuDrawer.AddSpeechBubble(bubble);

                    WorldActor actor = o as WorldActor;
                    // Health bars go only to live enemies that have a behaviour and a sprite. Each
                    // bar is placed 0.2 units above Position.Y minus Size.Y.
                    if (actor != null && actor.Behavior != null && !actor.Dead && actor.Category == ActorCategory.Enemy && o.Sprite != null)
                        menuDrawer.AddHealthBar(new Vector2(actor.Position.X, actor.Position.Y - actor.Size.Y - 0.2f), actor.Behavior.Health, actor.Behavior.Immortal);
                }
            }
            // Sorted by layer, then by Y within a layer, so within a layer an object lower on the
            // screen draws over one higher up.
            renderables.Sort((a, b) =>
            {
                if (a.Layer == b.Layer)
                    return a.Position.Y.CompareTo(b.Position.Y);
                return a.Layer.CompareTo(b.Layer);
            });

            // Each effect needs both its setting and its resources, so a missing shader or texture
            // turns that effect off.
            bool shadows = RenderSettings.ShadowQuality > 0 && applyShadow != null;
            bool ao = RenderSettings.AmbientOcclusion && drawAO != null && blur != null;
            bool glow = RenderSettings.Glow && drawGlow != null && blur != null;
            bool lights = RenderSettings.Lighting && drawLight != null && lightTex != null;

            // The offscreen passes run before BeginScene, because each of them binds its own
            // target.
            if (shadows)
                DrawShadows();
            if (ao)
                DrawAO(cam);
            if (glow)
                DrawGlow();
            if (lights)
                DrawLights();

            BeginScene();

            // Each DrawParallaxLayers call gets the last layer reached and the next one, so the
            // parallax backgrounds interleave with objects by layer.
            int renderedLayer = int.MinValue;
            drawer.Begin();
            DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, -101);
            renderedLayer = -101;
            drawer.End();

            // Tiles follow the parallax layers up to -101 and come before every object.
            DrawTiles(cam);

            drawer.Begin();
            foreach (WorldObject o in renderables)
            {
                if (o.Hidden || o.Sprite == null)
                    continue;
                // Objects above layer 0 stand over the shadows and are drawn after them.
                if (o.Layer > 0)
                    break;
                // When an object's layer differs from the last layer drawn, the parallax layers
                // between the two are drawn first.
                if (o.Layer != renderedLayer)
                {
                    DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, o.Layer);
                    renderedLayer = o.Layer;
                }
                DrawObject(o, cam);
            }
            // Parallax drawing is brought up to layer -1 before the shadow and AO targets are laid
            // over the scene.
            DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, -1);
            renderedLayer = -1;
            drawer.End();

            // Shadow and AO multiply only what has been drawn so far: tiles and objects at layer 0
            // and below. Upper-layer objects drawn next stay unshaded.
            drawer.StartDrawingRTs();
            if (shadows)
            {
                drawer.Begin(applyShadow, BlendMode.Multiply);
                // The shadow mask is drawn through applyShadow with ShadowColor as its tint.
                drawer.DrawRenderTarget(shadowTarget, lighting.ShadowColor, 0);
                drawer.End();
            }
            if (ao)
            {
                drawer.Begin(null, BlendMode.Multiply);
                drawer.DrawRenderTarget(aoTarget, Color.White, 0);
                drawer.End();
            }
            drawer.StopDrawingRTs();

            drawer.Begin();
            foreach (WorldObject o in renderables)
            {
                // Picks up the objects above layer 0, where the first loop stopped.
                if (o.Hidden || o.Sprite == null || o.Layer <= 0)
                    continue;
                if (o.Layer != renderedLayer)
                {
                    DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, o.Layer);
                    renderedLayer = o.Layer;
                }
                DrawObject(o, cam);
            }
            // Parallax layers up to 999 are drawn before the light and glow targets are blended
            // in.
            DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, 999);
            renderedLayer = 999;
            drawer.End();

            drawer.StartDrawingRTs();
            // The light targets are blended after all objects, so every layer is lit. Additive
            // light and a flat AddColor are added first. Then the multiply target, which holds the
            // ambient colour plus lights, scales the result.
            if (lights)
            {
                drawer.Begin(null, BlendMode.Additive);
                drawer.DrawRenderTarget(lightTargetAdd, Color.White, 0);
                // emptyTex tinted with AddColor adds one colour over the whole view; with the
                // default black it adds nothing.
                drawer.DrawRenderTarget(emptyTex, lighting.AddColor);
                drawer.End();

                drawer.Begin(null, BlendMode.Multiply);
                drawer.DrawRenderTarget(lightTargetMul, Color.White, 0);
                drawer.End();
            }
            if (glow)
            {
                drawer.Begin(null, BlendMode.Additive);
                drawer.DrawRenderTarget(glowTarget, Color.White, 0);
                drawer.End();
            }
            drawer.StopDrawingRTs();

            drawer.Begin();
            // Parallax layers above 999 go on top of everything, including the lights and glow.
            DrawHelper.DrawParallaxLayers(drawer, cam, renderedLayer, int.MaxValue);
            drawer.End();
        }

        /// <summary>
        /// Lays the map of what the obscurer has revealed over the view, centred on the camera and
        /// zoomed out.
        /// </summary>
        public void DrawMinimap(Camera cam)
        {
            if (!ShowMinimap || minimapWorld == null)
                return;

            // The minimap has the full window width and the pixel height of the camera's view
            // band.
            float viewH = cam.H * cam.ScaleFact;
            if (minimapCam == null)
                minimapCam = new Camera(Width, (int)viewH, cam.ScaleFact * minimapZoom, null);
            // Created once, then rescaled, resized and recentred on every call.
            minimapCam.ScaleFact = cam.ScaleFact * minimapZoom;
            minimapCam.SetSize(Width, (int)viewH);
            // Looks at the centre of the main view.
            minimapCam.LookAt(cam.X + cam.W / 2f, cam.Y + cam.H / 2f);

            GL.LoadIdentity();
            drawer.Begin();
            // Dims the whole screen: MinimapOpacity 1 gives alpha 127, about half black.
            drawer.DrawSprite(emptyTex, new RectangleF(0, 0, Width, Height), new Rectangle(), new Color(0, 0, 0, (int)(MinimapOpacity * 127)));
            drawer.End();

            LoadWorldMatrix(minimapCam);
            nodes.Clear();
            minimapWorld.GetNodesWithin(nodes, new RectangleF(minimapCam.X - 10, minimapCam.Y - 10, minimapCam.W + 20, minimapCam.H + 20), false);
            Color color = new Color(255, 255, 255, (int)(MinimapOpacity * 255));
            Color floorColor = new Color(Color.Gray, (int)(MinimapOpacity * 255));
            drawer.Begin();
            foreach (WorldNodeLeaf leaf in nodes)
            {
                // Seen cells that hold a tile of any tileset make the floor.
                Array.Clear(floor, 0, floor.Length);
                foreach (Tileset tileset in sortedTilesets)
                {
                    // Tile value 0 is empty, so a non-zero tile in any tileset marks the cell as
                    // floor.
                    TilemapTile[][] tilemap = leaf.Tilemap(tileset.Level, tileset.Isometric, false);
                    if (tilemap == null)
                        continue;
                    for (int col = 0; col < tilemap.Length && col < 20; col++)
                        for (int row = 0; row < tilemap[col].Length && row < 20; row++)
                            if (tilemap[col][row].Tile != 0)
                                floor[col, row] = true;
                }
                // The leaf's top-left gives the world cell of column 0, row 0. For a leaf at (40,
                // 20), floor[3, 5] maps to cell (43, 25).
                int left = (int)leaf.Bounds.Left, top = (int)leaf.Bounds.Top;
                for (int col = 0; col < 20; col++)
                    for (int row = 0; row < 20; row++)
                        if (floor[col, row] && (minimapObscurer == null || minimapObscurer.IsVisible(left + col, top + row)))
                            drawer.DrawSprite(emptyTex, new RectangleF(left + col, top + row, 1, 1), new Rectangle(), floorColor);

                foreach (WorldObject o in leaf.AllItems())
                {
                    // Only objects whose producer has a minimap sprite appear, and only when the
                    // obscurer shows the cell under them.
                    if (o.Hidden || o.Producer == null || o.Producer.MinimapSprite == null)
                        continue;
                    if (minimapObscurer != null && !minimapObscurer.IsVisible((int)Math.Floor(o.Position.X), (int)Math.Floor(o.Position.Y)))
                        continue;
                    Sprite s = o.Producer.MinimapSprite;
                    // The top-left corner is position minus size, then moved up and left by the
                    // sprite origin times its scale.
                    Vector2 pos = new Vector2(o.Position.X - o.Size.X - s.Origin.X * s.Scale, o.Position.Y - o.Size.Y - s.Origin.Y * s.Scale);
                    drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, s.Frame.Width * s.Scale, s.Frame.Height * s.Scale), s.Frame, color);
                }
            }
            drawer.End();

            // Restores the main camera's matrix for what is drawn next.
            LoadWorldMatrix(cam);
        }

        public void EndFrame(Camera cam)
        {
            if (hitTexts.Count > 0 && font != null)
            {
                LoadWorldMatrix(cam);
                // Dividing by the camera scale keeps hit texts at menu size on screen at any zoom.
                float scale = GameMenu.MenuScale / cam.ScaleFact;
                drawer.Begin();
                foreach (DamageText txt in hitTexts)
                {
                    BitmapString str = txt.BitmapString;
                    // The alpha stays full for the first half of a text's life, then fades
                    // linearly. With 250 ms left of 1000, life is 0.25 and the alpha is 127.
                    float life = (float)txt.Time / txt.MaxTime;
                    str.StringColor = new Color(str.StringColor, (int)(Math.Min(1f, life * 2) * 255));
                    // The text is centred horizontally on its position, with its bottom edge at
                    // the position.
                    Vector2 pos = Camera.Snap(txt.Position.X - str.Width * scale / 2, txt.Position.Y - str.Height * scale, cam.ScaleFact);
                    drawer.DrawString(str, pos, scale);
                }
                drawer.End();
            }
            GL.LoadIdentity();

            // With no post target bound this frame, the scene went straight to the screen.
            if (!postBound)
                return;
            postTarget.Unbind();
            postBound = false;

            RenderTarget source = postTarget;
            drawer.StartDrawingRTs();
            // phosphorTarget is never cleared here, so it keeps earlier frames. Each frame is
            // blended in at alpha 128, so a frame from n frames ago weighs about 1/2 to the power
            // n+1.
            if (RenderSettings.PostPhosphor)
            {
                // The new frame is laid half over the last, so bright things leave a fading trail.
                phosphorTarget.Bind();
                drawer.Begin();
                drawer.DrawRenderTarget(postTarget, new Color(255, 255, 255, 128), 0);
                drawer.End();
                phosphorTarget.Unbind();
                source = phosphorTarget;
            }
            // The post shader takes the curvature amount or 0, 1 or 0 for bloom, and the screen
            // size in pixels.
            drawer.Begin(post, BlendMode.NoBlending);
            if (post != null)
            {
                post.SetParam("curvature", RenderSettings.PostCurvature ? RenderSettings.PostCurvatureAmount : 0f);
                post.SetParam("bloom", RenderSettings.PostBloom ? 1f : 0f);
                post.SetParam("size", new Vector2(Width, Height));
            }
            drawer.DrawRenderTarget(source, Color.White, 0);
            drawer.End();
            drawer.StopDrawingRTs();
        }

        /// <summary>
        /// Clears the screen, or the post target when a post effect is on; offscreen passes come
        /// before this, as binding their targets would end this one's.
        /// </summary>
        void BeginScene()
        {
            // The post target is bound only if a post effect is on. postBound stops a second
            // BeginScene in the same frame from binding it again.
            if (postTarget != null && post != null && !postBound &&
                (RenderSettings.PostPhosphor || RenderSettings.PostCurvature || RenderSettings.PostBloom))
            {
                postTarget.Bind();
                postBound = true;
            }
            // The clear applies to the post target when it is bound, and to the screen otherwise.
            GL.ClearColor(Color.Black);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
        }

        /// <summary>
        /// In letterbox mode the view is the band in the middle of the window.
        /// </summary>
        void LoadWorldMatrix(Camera cam)
        {
            Vector2 snappedCam = Camera.Snap(cam.X, cam.Y, cam.ScaleFact);
            // bar is the height of each letterbox band. With a 720-pixel window and a 160-unit
            // view at scale 4 (640 pixels), bar is 40.
            float bar = (Height - cam.H * cam.ScaleFact) / 2;
            // Shifts the snapped camera position to the origin, scales world units to pixels, then
            // moves down by a whole number of pixels for the band.
            Matrix4 m = Matrix4.CreateTranslation(-snappedCam.X, -snappedCam.Y, 0)
                * Matrix4.Scale(cam.ScaleFact)
                * Matrix4.CreateTranslation(0, (int)bar, 0);
            GL.LoadMatrix(ref m);
        }

        void DrawObject(WorldObject o, Camera cam)
        {
            Sprite s = o.Sprite;
            float w = s.Frame.Width * s.Scale;
            float h = s.Frame.Height * s.Scale;
            // Gibs use the rotated DrawSprite overload and skip the snapping below.
            WorldGib gib = o as WorldGib;
            if (gib != null)
            {
                drawer.DrawSprite(s.Texture, new RectangleF(o.Position.X, o.Position.Y, w, h), gib.Rotation, new Vector2(o.Size.X, o.Size.Y), s.Frame, o.SpriteColor);
                return;
            }
            // Size is the offset from the sprite's top-left corner to the object's position.
            Vector2 pos = new Vector2(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y);
            // Moving things are snapped to whole screen pixels.
            if (!(o is WorldDoodad))
                pos = Camera.Snap(pos.X, pos.Y, cam.ScaleFact);
            drawer.DrawSprite(s.Texture, new RectangleF(pos.X, pos.Y, w, h), s.Frame, o.SpriteColor);
        }

        void DrawTiles(Camera cam)
        {
            drawer.Begin();
            foreach (Tileset tileset in sortedTilesets)
            {
                // Tiles[0] sets the scale and frame size used for every tile in the tileset.
                if (tileset.Tiles.Length == 0)
                    continue;
                // A tile covers spriteYScale source pixels per world unit.
                int spriteYScale = (int)(1f / tileset.Tiles[0].Scale);
                int ownerWidth = tileset.Tiles[0].Frame.Width / spriteYScale;
                int ownerHeight = tileset.Tiles[0].Frame.Height / spriteYScale;
                // Isometric tilemaps are read as 40 rows by 10 columns per leaf instead of 20 by
                // 20.
                int multHeight = tileset.Isometric ? 2 : 1;

                foreach (WorldNodeLeaf leaf in nodes)
                {
                    TilemapTile[][] tilemap = leaf.Tilemap(tileset.Level, tileset.Isometric, false);
                    if (tilemap == null)
                        continue;

                    short[][] borderMap = null;
                    if (tileset.Borders != null && RenderSettings.TileBorders)
                        borderMap = borderHelper.GetBorders(tileset, leaf, tilemap);

                    for (int rrow = 0; rrow < 20 * multHeight; ++rrow)
                    {
                        float y = leaf.Bounds.Top + rrow;
                        // Rows outside the view are skipped; the +1 keeps a row whose bottom edge
                        // reaches into the view.
                        if (y + 1.0f < cam.Y || y > cam.Y + cam.H)
                            continue;
                        // Each tile image covers ownerWidth by ownerHeight world cells, and subX
                        // and subY pick this cell's part of it. With ownerHeight 4 and y 10,
                        // spriteY is 2 and subY is 2.
                        long spriteY = (uint)y / ownerHeight;
                        long subY = (uint)y - ownerHeight * spriteY;

                        for (int rcol = 0; rcol < 20 / multHeight; ++rcol)
                        {
                            float x = leaf.Bounds.Left + rcol;
                            if (x + 1.0f < cam.X || x > cam.X + cam.W)
                                continue;
                            long spriteX = (uint)x / ownerWidth;
                            long subX = (uint)x - ownerWidth * spriteX;

                            // Tile values are 1-based indices into Tiles. A border entry of -1
                            // means no border.
                            TilemapTile val = tilemap[rcol][rrow];
                            Sprite sp;
                            Color color;
                            if (val.Tile != 0)
                            {
                                sp = tileset.Tiles[val.Tile - 1];
                                color = val.Tint;
                            }
                            else if (borderMap != null && borderMap[rcol][rrow] != -1)
                            {
                                sp = tileset.Borders[borderMap[rcol][rrow]];
                                color = Color.White;
                            }
                            else
                                continue;
                            // The source rectangle is this cell's spriteYScale-pixel square inside
                            // the frame, so one large tile image spreads across neighbouring
                            // cells.
                            drawer.DrawSprite(sp.Texture, new RectangleF(x, y, 1, 1), new Rectangle(
                                (int)(sp.Frame.X + subX * spriteYScale), (int)(sp.Frame.Y + subY * spriteYScale), spriteYScale, spriteYScale), color);
                        }
                    }
                }
            }
            drawer.End();
        }

        void DrawShadows()
        {
            // Cleared to black. The shadow shapes drawn into it form the mask that Draw multiplies
            // in through applyShadow.
            shadowTarget.Bind();
            GL.ClearColor(Color.Black);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            drawer.Begin();
            foreach (WorldObject o in renderables)
            {
                if (o.Shadows == null || o.Hidden)
                    continue;
                foreach (ShadowShape shadow in o.Shadows)
                    drawer.DrawShadow(o.Position, shadow, WorldDoodad.ShadowDirection, lighting.ShadowLength);
            }
            drawer.End();
            shadowTarget.Unbind();

            // Quality 2 softens the edges.
            if (RenderSettings.ShadowQuality > 1 && blurShadow != null)
                Blur(shadowTarget, blurShadow, true);
        }

        void DrawAO(Camera cam)
        {
            aoTarget.Bind();
            // Cleared to white, so areas with no occlusion leave the scene unchanged when
            // multiplied in.
            GL.ClearColor(Color.White);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            drawer.Begin(drawAO);
            drawAO.SetParam("scale", cam.ScaleFact);
            float bar = (Height - cam.H * cam.ScaleFact) / 2;
            foreach (WorldObject o in renderables)
            {
                // Only objects above layer 0 cast AO, and doodads can opt out.
                if (o.Hidden || o.Sprite == null || o.Layer <= 0)
                    continue;
                Sprite s = o.Sprite;
                Vector3 fs = new Vector3();
                float off = 0;
                // A doodad producer can switch AO off, shift the base line by AOOrigin, and pass
                // AOBias in fs.X.
                var dd = o.Producer as DortaZa.WorldObjects.WorldObjectProducers.DoodadType;
                if (dd != null)
                {
                    if (!dd.AO)
                        continue;
                    off = dd.AOOrigin;
                    fs.X = dd.AOBias;
                }
                // The object's base line in AO-target pixels, measured from the bottom.
                fs.Y = aoTarget.Height - ((o.Position.Y + off - cam.Y) * cam.ScaleFact + bar) * aoTarget.Height / Height;
                drawer.DrawSprite(s.Texture, new RectangleF(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y, s.Frame.Width * s.Scale, s.Frame.Height * s.Scale), s.Frame, Color.White, fs);
            }
            drawer.End();
            aoTarget.Unbind();
            Blur(aoTarget, blur, true);
        }

        void DrawGlow()
        {
            // Bodies go in with no alpha and glows with full alpha, so bodies hide the glow
            // behind them.
            Color black = new Color(Color.Black, 0);
            Color blackAlpha = new Color(Color.Black, 255);
            glowTarget.Bind();
            GL.ClearColor(Color.Black);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            drawer.Begin(drawGlow);
            foreach (WorldObject o in renderables)
            {
                if (o.Hidden || o.Sprite == null)
                    continue;
                Sprite s = o.Sprite;
                RectangleF pos = new RectangleF(o.Position.X - o.Size.X, o.Position.Y - o.Size.Y, s.Frame.Width * s.Scale, s.Frame.Height * s.Scale);
                drawer.DrawSprite(s.Texture, pos, s.Frame, black);
                if (s.Glow != null)
                {
                    // The glow frame keeps the body's top-left corner and scale but uses its own
                    // frame size.
                    pos.Size = new SizeF(s.Glow.Frame.Width * s.Scale, s.Glow.Frame.Height * s.Scale);
                    drawer.DrawSprite(s.Glow.Texture, pos, s.Glow.Frame, blackAlpha);
                }
            }
            drawer.End();
            glowTarget.Unbind();
            Blur(glowTarget, blur, false);
        }

        void DrawLights()
        {
            // The additive target starts black, so unlit areas add nothing.
            DrawLightPass(lightTargetAdd, Color.Black, true);
            // Bloom spreads the added light around its sources.
            if (RenderSettings.Bloom)
                Blur(lightTargetAdd, blur, false);
            // Lights add onto the ambient colour, and the sum later multiplies the scene.
            DrawLightPass(lightTargetMul, lighting.AmbientColor, false);
        }

        /// <summary>
        /// add picks the Add range and colours, otherwise the Mul ones. Both passes blend lights
        /// additively into the target after clearing it to clear.
        /// </summary>
        void DrawLightPass(RenderTarget target, Color clear, bool add)
        {
            target.Bind();
            GL.ClearColor(clear);
            GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
            drawer.Begin(drawLight, BlendMode.Additive);
            foreach (WorldObject o in renderables)
            {
                if (o.Hidden || o.Light == null)
                    continue;
                Light l = o.Light;
                // Lights without their own texture use light.png.
                Texture2D lt = l.Texture ?? lightTex;
                float range = add ? l.AddRange : l.MulRange;
                // A square of side range centred on the object, then moved by Offset. Range 4 at
                // (10, 10) covers 8 to 12 on both axes.
                Vector2 pos = new Vector2(o.Position.X - range / 2.0f, o.Position.Y - range / 2.0f) + l.Offset;
                RectangleF rect = new RectangleF(pos.X, pos.Y, range, range);
                Rectangle source = new Rectangle(0, 0, lt.Width, lt.Height);
                if (add)
                    drawer.DrawSprite(lt, rect, source, l.AddColor1, l.AddColor2, l.AddColor3);
                else
                    drawer.DrawSprite(lt, rect, source, l.MulColor1, l.MulColor2, l.MulColor3);
            }
            drawer.End();
            target.Unbind();
        }

        /// <summary>
        /// A separable blur run three times; each run goes from attachment 0 to 1 and back, so the
        /// result ends in attachment 0.
        /// </summary>
        void Blur(RenderTarget target, Shader shader, bool clear)
        {
            target.Bind();
            drawer.StartDrawingRTs();
            for (int i = 0; i < 3; ++i)
            {
                target.SetRenderTarget(1, false);
                // With clear false, each pass draws over whatever the attachment already holds.
                if (clear)
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                drawer.Begin(shader);
                // delta is one texel: 1/Height for the vertical pass here, 1/Width for the
                // horizontal pass below.
                shader.SetParam("delta", new Vector2(0, 1.0f / target.Height));
                drawer.DrawRenderTarget(target, Color.White, 0);
                drawer.End();

                target.SetRenderTarget(0, false);
                if (clear)
                    GL.Clear(ClearBufferMask.ColorBufferBit | ClearBufferMask.DepthBufferBit);
                drawer.Begin(shader);
                shader.SetParam("delta", new Vector2(1.0f / target.Width, 0));
                drawer.DrawRenderTarget(target, Color.White, 1);
                drawer.End();
            }
            drawer.StopDrawingRTs();
            target.Unbind();
        }

        /// <summary>
        /// Shadow and glow targets have fixed widths of 800 and 400 and follow the window's aspect;
        /// AO works at a quarter of the window.
        /// </summary>
        void MakeTargets(int w, int h)
        {
            foreach (var t in new[] { shadowTarget, aoTarget, glowTarget, lightTargetAdd, lightTargetMul, postTarget, phosphorTarget })
                if (t != null)
                    t.Dispose();
            // All old targets are disposed, so no post binding can survive.
            postBound = false;

            // At 1280 by 720, aspect is 0.5625: shadow 800 by 450, glow 400 by 225, AO 320 by 180.
            float aspect = (float)h / w;
            shadowTarget = MakeTarget(800, (int)(800 * aspect), 2);
            // Math.Max keeps the AO target at least 1 pixel wide and high in tiny windows.
            aoTarget = MakeTarget(Math.Max(1, w / 4), Math.Max(1, h / 4), 2);
            glowTarget = MakeTarget(400, (int)(400 * aspect), 2);
            // The targets with two attachments are exactly those that Blur works on; the others
            // need only one.
            lightTargetAdd = MakeTarget(w, h, 2);
            lightTargetMul = MakeTarget(w, h, 1);
            postTarget = MakeTarget(w, h, 1);
            phosphorTarget = MakeTarget(w, h, 1);
        }

        RenderTarget MakeTarget(int w, int h, int attachments)
        {
            RenderTarget target = new RenderTarget(w, h, false);
            target.BeginBuildingRenderTarget(!RenderSettings.FBOSupport);
            for (int i = 0; i < attachments; i++)
                target.AddRenderTarget(false);
            target.FinalizeRenderTarget();
            return target;
        }
    }
}
