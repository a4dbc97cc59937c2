/*
 * Creates the SDL window and OpenGL context, loads settings and controller bindings from an XML
 * options tree, and runs the main loop. The constructor must finish before Run: it sets the static
 * Instance, the clock and the keyboard state that OnLoad and the loop depend on. Run calls OnLoad
 * once, which builds GameBase, the drawers, physics and the console. It then repeats four steps:
 * drain SDL events, call OnUpdateFrame, call OnRenderFrame, swap buffers. Window, keyboard, wheel
 * and joystick events feed shared fields (Keyboard, MouseWheelDelta, controls.TypedChars), which
 * OnUpdateFrame consumes once per frame and then resets.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using System.Drawing;
using System.IO;
using System.Globalization;
using DortaZa.Drawing;
using DortaZa.Audio;
using DortaZa;
using ARPGGame.Profiler;
using DortaZa.Networking;
using SDL2;
using OpenTK.Graphics.OpenGL;
using OpenTK.Graphics;

namespace ARPGGame
{
    partial class ARPGGame : IDisposable
    {
        public static ARPGGame Instance;
        public string Username;

        IntPtr sdlWindow;
        IntPtr glContext;
        GraphicsContext graphicsContext;

        /// <summary>
        /// Setting false hides the cursor only when HideCursor is also true. Every other
        /// combination shows it, so the HideCursor option can veto hiding.
        /// </summary>
        public bool CursorVisible { get { return SDL.SDL_ShowCursor(SDL.SDL_QUERY) == 1; }
            set {
                SDL.SDL_ShowCursor((HideCursor && !value) ? SDL.SDL_DISABLE : SDL.SDL_ENABLE);
            }
        }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool VSync {
            get {
                // A swap interval of -1 means adaptive (late-swap tearing) vsync, so it counts as
                // on, just like 1.
                int vsync = SDL.SDL_GL_GetSwapInterval();
                return vsync == 1 || vsync == -1;
            }
            set {
                if (value)
                {
                    // OSVersion is filled from SDL_GetPlatform in the constructor, so this setter
                    // must not run before that assignment. On macOS plain interval 1 is used
                    // without trying the adaptive mode.
                    if (OSVersion.Equals("Mac OS X"))
                    {
                        SDL.SDL_GL_SetSwapInterval(1);
                    }
                    else
                    {
                        // SDL returns -1 when adaptive vsync is refused. In that case the SDL
                        // error is cleared and standard vsync (interval 1) is requested instead.
                        if (SDL.SDL_GL_SetSwapInterval(-1) != -1)
                        {
                            Console.WriteLine("Using EXT_swap_control_tear VSync!");
                        }
                        else
                        {
                            Console.WriteLine("EXT_swap_control_tear unsupported. Fall back to standard VSync.");
                            SDL.SDL_ClearError();
                            SDL.SDL_GL_SetSwapInterval(1);
                        }
                    }
                }
                else
                {
                    SDL.SDL_GL_SetSwapInterval(0);
                }
            }
        }
        bool _fullscreen;
        public bool Fullscreen
        {
            get { return _fullscreen; }
            set
            {
                // Returns early on an unchanged value, so repeated sets do not reapply window
                // state.
                if (_fullscreen == value)
                    return;

                _fullscreen = value;
                // GetWindowFlags reads the just-updated field, so the flag set contains
                // FULLSCREEN_DESKTOP only when switching to fullscreen. Otherwise it has no
                // fullscreen bit and the window returns to windowed mode.
                SDL.SDL_SetWindowFullscreen(sdlWindow, (uint)GetWindowFlags());
                if (!_fullscreen)
                {
                    // When leaving fullscreen, the border is restored and the window is recentred
                    // on the screen.
                    SDL.SDL_SetWindowBordered(sdlWindow, SDL.SDL_bool.SDL_TRUE);
                    SDL.SDL_SetWindowPosition(sdlWindow, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED);
                }
            }
        }
        /// <summary>
        /// Returns the flags used both for window creation and for fullscreen toggling. A windowed
        /// window is resizable, which lets Run receive resize events.
        /// </summary>
        SDL.SDL_WindowFlags GetWindowFlags()
        {
            SDL.SDL_WindowFlags windowFlags = (SDL.SDL_WindowFlags.SDL_WINDOW_INPUT_FOCUS|SDL.SDL_WindowFlags.SDL_WINDOW_MOUSE_FOCUS|SDL.SDL_WindowFlags.SDL_WINDOW_OPENGL|SDL.SDL_WindowFlags.SDL_WINDOW_SHOWN);
            if (Fullscreen)
            {
                windowFlags |= SDL.SDL_WindowFlags.SDL_WINDOW_FULLSCREEN_DESKTOP;
            }
            else
            {
                windowFlags |= SDL.SDL_WindowFlags.SDL_WINDOW_RESIZABLE;
            }
            return windowFlags;
        }

        public ARPGGame(XElement options, int w, int h, bool fullscreen, StartParameters sp)
        {
            ResourceContext.Log("ARPGGame()");

            // In fullscreen mode the requested size is replaced by 800x600. Because fullscreen
            // uses the desktop resolution, this is the size the window has once fullscreen is
            // turned off.
            if (fullscreen)
            {
                w = 800;
                h = 600;
            }

            Width = w;
            Height = h;

            // Video must initialise before the joystick, haptic and game-controller subsystems.
            // Either failure aborts construction with the SDL error text.
            if (SDL.SDL_Init(SDL.SDL_INIT_VIDEO) != 0)
                throw new Exception("Could not initialize SDL! " + SDL.SDL_GetError());
            if (SDL.SDL_InitSubSystem(SDL.SDL_INIT_JOYSTICK | SDL.SDL_INIT_HAPTIC | SDL.SDL_INIT_GAMECONTROLLER) != 0)
                throw new Exception("Could not initialize SDL joystick! " + SDL.SDL_GetError());

            OSVersion = SDL.SDL_GetPlatform();

            // GL attributes have to be set before the window and context are created to take
            // effect. The result is 8 bits per RGBA channel, no depth or stencil buffer, and
            // double buffering.
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_RED_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_GREEN_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_BLUE_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_ALPHA_SIZE, 8);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DEPTH_SIZE, 0);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_STENCIL_SIZE, 0);
            SDL.SDL_GL_SetAttribute(SDL.SDL_GLattr.SDL_GL_DOUBLEBUFFER, 1);
            // Stops SDL from minimising the window when it loses focus, which matters while in
            // fullscreen.
            SDL.SDL_SetHintWithPriority(SDL.SDL_HINT_VIDEO_MINIMIZE_ON_FOCUS_LOSS, "0", SDL.SDL_HintPriority.SDL_HINT_OVERRIDE);

            // The window is always created windowed: _fullscreen is still false here. Fullscreen
            // is applied afterwards, at the Fullscreen assignment.
            sdlWindow = SDL.SDL_CreateWindow("Hammerwatch " + ResourceContext.Version, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED, w, h, GetWindowFlags());
            SDL.SDL_DisableScreenSaver();
            glContext = SDL.SDL_GL_CreateContext(sdlWindow);

            // OpenTK adopts SDL's context and loads the GL entry points through SDL.
            graphicsContext = new GraphicsContext(new OpenTK.ContextHandle(glContext), SDL.SDL_GL_GetProcAddress, () => new OpenTK.ContextHandle(SDL.SDL_GL_GetCurrentContext()));
            // Loads the GL function pointers. All GL calls, including the version log at the end
            // of the constructor, depend on this.
            graphicsContext.LoadAll();

            Fullscreen = fullscreen;
            unsafe {
                fixed (ushort* buffer = EmbeddedBitmaps.Icon)
                {
                    // Wraps the embedded pixel array as a 16x16 surface with 16 bits per pixel and
                    // a pitch of 32 bytes (16 pixels × 2 bytes). The array is pinned only for the
                    // duration of this block.
                    IntPtr icon = SDL.SDL_CreateRGBSurfaceFrom((IntPtr)buffer, 16, 16, 16, 16 * 2, 0, 0, 0, 0);
                    SDL.SDL_SetWindowIcon(sdlWindow, icon);
                    SDL.SDL_FreeSurface(icon);
                }
            }
            ResourceContext.Log("Window icon set");

            // Vsync starts off. OnLoad may turn it on from the options.
            VSync = false;

            this.options = options;
            // Sets the global instance. Code reached through OnLoad and the console can use it.
            Instance = this;

            clock = Stopwatch.StartNew();
            timeScale = 1;
            this.sp = sp;

            Keyboard = new KeyboardState();

            ResourceContext.Log("OGL: " + GL.GetString(StringName.Version));
        }

        public void Dispose()
        {
            // Deletes the GL context, re-enables the screen saver disabled at startup, and shuts
            // SDL down.
            SDL.SDL_GL_DeleteContext(glContext);
            SDL.SDL_EnableScreenSaver();
            SDL.SDL_Quit();
        }

        public void ChangeResolution(int w, int h)
        {
            // Ignored in fullscreen, where the window covers the desktop. Otherwise the window is
            // resized and recentred; OnResize applies the new size when the window event arrives
            // in Run.
            if (Fullscreen)
                return;

            SDL.SDL_SetWindowSize(sdlWindow, w, h);
            SDL.SDL_SetWindowPosition(sdlWindow, SDL.SDL_WINDOWPOS_CENTERED, SDL.SDL_WINDOWPOS_CENTERED);
        }

        public unsafe void Run()
        {
            OnLoad();
            // The initial OnResize sets the viewport and projection before the first frame. No
            // resize event is guaranteed at startup.
            OnResize(Width, Height);
            bool quit = false;

            while (!quit)
            {
                SDL.SDL_Event e;

                // All pending events are drained before each update, so the input state reflects
                // everything that happened since the last frame.
                while (SDL.SDL_PollEvent(out e) != 0)
                {
                    switch (e.type)
                    {
                        case SDL.SDL_EventType.SDL_QUIT:
                            quit = true;
                            break;
                        case SDL.SDL_EventType.SDL_WINDOWEVENT:
                            switch (e.window.windowEvent)
                            {
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_CLOSE:
                                    quit = true;
                                    break;
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_SIZE_CHANGED:
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_RESIZED:
                                    OnResize(e.window.data1, e.window.data2);
                                    break;
                                // Focus or pointer inside the window suppresses the screen saver;
                                // losing either re-enables it.
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_GAINED:
                                    SDL.SDL_DisableScreenSaver();
                                    break;
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_FOCUS_LOST:
                                    SDL.SDL_EnableScreenSaver(); 
                                    break;
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_ENTER:
                                    SDL.SDL_DisableScreenSaver();
                                    break;
                                case SDL.SDL_WindowEventID.SDL_WINDOWEVENT_LEAVE:
                                    SDL.SDL_EnableScreenSaver();
                                    break;
                            }
                            break;
                        case SDL.SDL_EventType.SDL_TEXTINPUT:
                            // Passed to ingameconsole.
                            int i = 0;
                            byte[] bytes = new byte[8];
                            // Copies at most 8 bytes of the UTF-8 text, stopping at the first zero
                            // byte. Unused bytes stay zero, decode to '\0', and end the character
                            // loop below.
                            while (e.text.text[i] != 0 && i < 8)
                            {
                                bytes[i] = e.text.text[i];
                                ++i;
                            }
                            string txt = System.Text.Encoding.UTF8.GetString(bytes);
                            // Whitespace-only input is dropped; continue moves straight on to the
                            // next polled event.
                            if (String.IsNullOrWhiteSpace(txt)) continue;
                            foreach (char c in txt) {
                                if (c == 0) break;
                                // Each character goes both to the per-frame TypedChars list and
                                // directly to the console.
                                controls.TypedChars.Add(c);
                                InGameConsole.Instance.TextInput(c.ToString());
                            }
                            break;
                        case SDL.SDL_EventType.SDL_KEYDOWN:
                            // Keyboard is indexed by scancode, so bindings follow physical key
                            // positions.
                            Keyboard[e.key.keysym.scancode] = true;
                            // Backspace is recorded as a '\0' entry in TypedChars. Alt+F4 ends the
                            // loop, and Ctrl+V appends the clipboard text. Every key press is
                            // still forwarded to the console afterwards.
                            if (e.key.keysym.sym == SDL.SDL_Keycode.SDLK_BACKSPACE ||
                                e.key.keysym.sym == SDL.SDL_Keycode.SDLK_KP_BACKSPACE) controls.TypedChars.Add('\0');
                            else if (e.key.keysym.sym == SDL.SDL_Keycode.SDLK_F4 && (e.key.keysym.mod & (SDL.SDL_Keymod.KMOD_RALT|SDL.SDL_Keymod.KMOD_LALT)) != 0) {
                                // Alt+F4 pressed.
                                quit = true;
                            }
                            else if (e.key.keysym.sym == SDL.SDL_Keycode.SDLK_v && (e.key.keysym.mod & (SDL.SDL_Keymod.KMOD_RCTRL | SDL.SDL_Keymod.KMOD_LCTRL)) != 0 && SDL.SDL_HasClipboardText() == SDL.SDL_bool.SDL_TRUE)
                            {
                                // Ctrl+V pressed.
                                controls.TypedChars.AddRange(SDL.SDL_GetClipboardText());
                            }
                            InGameConsole.Instance.KeyDown(e.key);
                            break;
                        case SDL.SDL_EventType.SDL_KEYUP:
                            Keyboard[e.key.keysym.scancode] = false;
                            break;
                        case SDL.SDL_EventType.SDL_JOYDEVICEADDED:
                        case SDL.SDL_EventType.SDL_JOYDEVICEREMOVED:
                            // Any joystick connect or disconnect rebuilds all four players'
                            // controls.
                            RefreshControls();
                            break;
                        case SDL.SDL_EventType.SDL_MOUSEWHEEL:
                            // Wheel steps accumulate until OnUpdateFrame passes them on and resets
                            // the total to zero.
                            MouseWheelDelta += e.wheel.y;
                            break;
                    }
                }

                OnUpdateFrame();

                OnRenderFrame();

                SDL.SDL_GL_SwapWindow(sdlWindow);
            }
        }

        /// <summary>
        /// Builds one player's binding from the player's XML element. A Keyboard child takes
        /// precedence over a Joystick child; with neither, a null binding is returned. Unknown
        /// action or key names make Enum.Parse throw. A missing player element makes the first
        /// Element call throw. Either exception reaches OnLoad's catch, which then replaces all
        /// four bindings with defaults.
        /// </summary>
        IPlayerControlBinding LoadControl(XElement element)
        {
            XElement keyboardelement = element.Element("Keyboard");
            XElement joystickelement = element.Element("Joystick");
            if (keyboardelement != null)
            {
                PlayerKeyboardControlBinding control = new PlayerKeyboardControlBinding();
                foreach (XElement key in keyboardelement.Elements())
                {
                    // InvertAutofire is a setting, not an action. Every other child name must be a
                    // ControllerAction name, and its value a Keys name.
                    if (key.Name.LocalName == "InvertAutofire")
                        control.InvertAutofire = bool.Parse(key.Value);
                    else
                    {
                        ControllerAction action = (ControllerAction)Enum.Parse(typeof(ControllerAction), key.Name.LocalName);
                        Keys k = (Keys)Enum.Parse(typeof(Keys), key.Value);
                        control.SetBinding(action, k);
                    }
                }
                return control;
            }
            else if (joystickelement != null)
            {
                PlayerJoystickControlBinding control = new PlayerJoystickControlBinding(25);
                // Initialize runs before the XML entries, so the bindings read from the options
                // are applied on top of whatever it sets up.
                control.Initialize();
                foreach (XElement key in joystickelement.Elements())
                {
                    if (key.Name.LocalName == "RestrictDirections")
                        control.RestrictDirections = int.Parse(key.Value, CultureInfo.InvariantCulture);
                    else if (key.Name.LocalName == "JoystickSlot")
                        control.ControllerSlot = int.Parse(key.Value, CultureInfo.InvariantCulture);
                    else if (key.Name.LocalName == "InvertAutofire")
                        control.InvertAutofire = bool.Parse(key.Value);
					else
                    {
                        ControllerAction action = (ControllerAction)Enum.Parse(typeof(ControllerAction), key.Name.LocalName);
                        // For joysticks the value is a numeric button index, parsed
                        // culture-invariantly.
                        int k = int.Parse(key.Value, CultureInfo.InvariantCulture);
                        control.SetBinding(action, k);
                    }
                }
                return control;
            }
            return new PlayerNullControlBinding();
        }

        /// <summary>
        /// Rebuilds PlayerControls for the four players from ControlBindings and the currently
        /// attached joysticks. ControlBindings must therefore hold at least four entries.
        /// </summary>
        public void RefreshControls()
        {
            if (controls.PlayerControls != null)
                foreach (var control in controls.PlayerControls)
                {
                    PlayerJoystickControls pjc = control as PlayerJoystickControls;
                    // Joystick devices held by the previous controls are disposed before the list
                    // is rebuilt.
                    if (pjc != null && pjc.joystick != null)
                        pjc.joystick.Dispose();
                }
            List<JoystickDevice> joysticks = new List<JoystickDevice>();
            int count = SDL.SDL_NumJoysticks();
            for (int j = 0; j < count; ++j)
            {
                JoystickDevice device = new JoystickDevice(j);
                // Only valid devices are kept, so list positions can differ from SDL device
                // indices. Example: with three devices where device 1 is invalid, the list is [0,
                // 2], and slot 1 maps to SDL device 2.
                if (device.IsValid())
                    joysticks.Add(device);
                else
                    device.Dispose();
            }
            List<IPlayerControls> newControls = new List<IPlayerControls>();
            for (int i = 0; i < 4; ++i)
            {
                if (ControlBindings[i] is PlayerKeyboardControlBinding)
                    newControls.Add(new PlayerKeyboardControls((PlayerKeyboardControlBinding)ControlBindings[i], Keyboard));
                else if (ControlBindings[i] is PlayerJoystickControlBinding)
                {
                    var b = (PlayerJoystickControlBinding)ControlBindings[i];
                    // ControllerSlot indexes the filtered list above.
                    if (b.ControllerSlot >= 0 && b.ControllerSlot < joysticks.Count)
                    {
                        newControls.Add(new PlayerJoystickControls(b, joysticks[b.ControllerSlot]));
                    }
                    else
                    {
                        // An out-of-range slot permanently replaces the player's binding with a
                        // null binding in ControlBindings. A later refresh will not bring the
                        // joystick back for that player.
                        ControlBindings[i] = new PlayerNullControlBinding();
                        newControls.Add(new PlayerNullControls());
                    }
                }
                else if (ControlBindings[i] is PlayerNullControlBinding)
                    newControls.Add(new PlayerNullControls());
            }
            controls.PlayerControls = newControls.ToArray();
        }

        /// <summary>
        /// Callback given to SteamManager. It acts only while the main menu is shown and networking
        /// is off. The string is read as space-separated tokens: "j" takes the next token as host
        /// and "js" the next as lobby id. For example "j myhost js 42" yields host "myhost" and
        /// lobby 42. Unrelated tokens are skipped one at a time.
        /// </summary>
        void JoinRequest(string connect)
        {
            global::ARPGGame.Menus.MainMenu mainMenu = game.GetMenu<global::ARPGGame.Menus.MainMenu>();
            if (mainMenu != null && !Network.Enabled)
            {
                string host = "";
                ulong lobby = 0;
                string[] elements = connect.Split(' ');
                for (int i = 0; i < elements.Length; )
                {
                    switch (elements[i])
                    {
                        case "j":
                            host = elements[i + 1];
                            i += 2;
                            break;
                        case "js":
                            lobby = ulong.Parse(elements[i + 1], CultureInfo.InvariantCulture);
                            i += 2;
                            break;
                        default:
                            ++i;
                            break;
                    }
                }

                // Either a host or a non-zero lobby is enough to open the lobby menu.
                if (!String.IsNullOrEmpty(host) || lobby != 0)
                {
                    global::ARPGGame.Menus.LobbyMenu.SetJoinHost(host, lobby);
                    game.SetMenu(MenuType.LOBBY, false, false, 4);
                }
            }
        }

        protected void OnLoad()
        {
            // Startup order matters. Services and controls come first; then the config,
            // controllers and sound; then the drawers and physics; then GameBase, whose resources
            // the language load, menu drawer and console need.
            global::ARPGGame.Profiler.Profiler.Initialize();

            ResourceContext.Log("Initialize achievments, Steam and master server");
            new AchievementManager();
            SteamManager.Initialize(JoinRequest);
            MasterServerCommunicator.Initialize();

            controls = new GameControls();
            InGameConsole.Instance = new InGameConsole();
            RenderSettings rs = new RenderSettings
            {
                ShadowQuality = 2,
                Lighting = true,
                Glow = true,
                Bloom = true,
                AmbientOcclusion = true,
                TileBorders = true,
                LetterBox = false,
                ShaderSupport = true,
                FBOSupport = true,
                TextureCombining = true,
                PostPhosphor = false,
                PostCurvature = false,
                PostCurvatureAmount = 0.2f,
                PickupTexts = true,
                DamageTexts = true
            };

            // Narrow screens default to letterboxing. For example 1280x1024 gives 1.25 and turns
            // it on, while 800x600 gives about 1.333 and leaves it off.
            if ((float)Width / (float)Height < 1.33f)
                rs.LetterBox = true;

            float volume = 0.5f;
            float musicVolume = 0.65f;
            float sfxVolume = 0.8f;
            float minimapOpacity = 0.5f;
            HideCursor = true;
            ShowGibs = true;

            ResourceContext.Log("Loading config settings");
            // All options are read in one try block. The first missing element or parse error
            // stops reading: values already read are kept and the rest keep the defaults above.
            // Username is the only optional entry.
            try
            {
                XElement graphics = options.Element("Graphics");
                XElement game = options.Element("Game");
                XElement sound = options.Element("Sound");
                volume = float.Parse(sound.Element("GlobalVolume").Value, CultureInfo.InvariantCulture);
                musicVolume = float.Parse(sound.Element("MusicVolume").Value, CultureInfo.InvariantCulture);
                sfxVolume = float.Parse(sound.Element("SFXVolume").Value, CultureInfo.InvariantCulture);
                VSync = bool.Parse(graphics.Element("VSync").Value);
                rs.ShadowQuality = int.Parse(graphics.Element("ShadowQuality").Value, CultureInfo.InvariantCulture);
                rs.AmbientOcclusion = bool.Parse(graphics.Element("AmbientOcclusion").Value);
                rs.Glow = bool.Parse(graphics.Element("Glow").Value);
                rs.Lighting = bool.Parse(graphics.Element("Lighting").Value);
                rs.TileBorders = bool.Parse(graphics.Element("TileBorders").Value);
                rs.LetterBox = bool.Parse(graphics.Element("Resolution").Element("LetterBox").Value);
                rs.ShaderSupport = bool.Parse(graphics.Element("ShaderSupport").Value);
                rs.FBOSupport = bool.Parse(graphics.Element("FBOSupport").Value);
                var ppe = graphics.Element("PostProcess");
                rs.PostPhosphor = bool.Parse(ppe.Element("Phosphor").Value);
                rs.PostCurvature = bool.Parse(ppe.Element("Curvature").Value);
                rs.PostCurvatureAmount = float.Parse(ppe.Element("CurvatureAmount").Value, CultureInfo.InvariantCulture);
                rs.PostBloom = bool.Parse(ppe.Element("Bloom").Value);
                minimapOpacity = float.Parse(game.Element("MinimapOpacity").Value, CultureInfo.InvariantCulture);
                HideCursor = bool.Parse(game.Element("HideCursor").Value);
                rs.PickupTexts = bool.Parse(game.Element("PickupTexts").Value);
                rs.DamageTexts = bool.Parse(game.Element("DamageTexts").Value);
                var username = game.Element("Username");
                if (username != null) Username = username.Value;
                rs.TextureCombining = bool.Parse(graphics.Element("TextureCombining").Value);
                rs.Bloom = bool.Parse(graphics.Element("Bloom").Value);
                ShowGibs = bool.Parse(graphics.Element("ShowGibs").Value);
            }
            catch (Exception)
            {
            }

            ResourceContext.Log("Loading controllers");
            try
            {
                XElement controls = options.Element("Controls");
                IPlayerControlBinding p1 = LoadControl(controls.Element("Player1"));
                IPlayerControlBinding p2 = LoadControl(controls.Element("Player2"));
                IPlayerControlBinding p3 = LoadControl(controls.Element("Player3"));
                IPlayerControlBinding p4 = LoadControl(controls.Element("Player4"));
                ControlBindings = new[] { p1, p2, p3, p4 };
            }
            catch (Exception)
            {
                // Fallback bindings: keyboard for player 1 and joystick slots 0–2 for players 2–4.
                ControlBindings = new IPlayerControlBinding[] {
                    new PlayerKeyboardControlBinding(), new PlayerJoystickControlBinding(0),
                    new PlayerJoystickControlBinding(1), new PlayerJoystickControlBinding(2)
                };
            }
            // Needs controls from above and Keyboard from the constructor.
            RefreshControls();

            ResourceContext.Log("Initialize sound");
            // A sound failure is not fatal. It is reported through a message menu once the game
            // and language exist.
            bool loadedSound = SoundEngine.Initialize(volume, musicVolume, sfxVolume);

            ResourceContext.Log("Initialize renderers");
            MenuDrawer menuDrawer = new MenuDrawer();
            WorldDrawer worldDrawer = new WorldDrawer(rs, menuDrawer);
            worldDrawer.MinimapOpacity = minimapOpacity;
            ResourceContext.LogGlErrorState();

            ResourceContext.Log("Initialize physics");
            PhysicsSystem physics = new PhysicsSystem(InGameConsole.Instance);
            Camera camera = new Camera(1, 1, 1, null);
            // Assets are resolved from "../assets" relative to the current working directory, not
            // the executable location.
            string basepath = new DirectoryInfo(Path.Combine(Directory.GetCurrentDirectory(), "..", "assets")).FullName;
            ResourceContext resources = new ResourceContext(basepath);

            ResourceContext.Log("Start game");
            game = new GameBase(Width, Height);

            ResourceContext.Log("Loading resources");
            game.InitializeResources(resources, sp);
            ResourceContext.LogGlErrorState();
            ResourceContext.Log("Loading Language");
            LanguageManager.LoadLanguage(SValue.FromXMLString(resources.LoadXML("language/english.xml", new ErrorLogger()).ToString()).GetObject());

            ResourceContext.Log("Initializing game");
            game.Initialize(controls, worldDrawer, menuDrawer, physics, camera, sp);

            menuDrawer.Initialize(game.resources);
            InGameConsole.Instance.Initialize(this, game.resources);

            if (!loadedSound)
                game.SetMenu(MenuType.MESSAGE, LanguageManager.Get("err.s-title"), LanguageManager.Get("err.s-error"));

            // If SteamManager has no user name and the options supplied none, the username menu
            // opens.
            if (SteamManager.Steam.Username == null && Username == null)
                game.SetMenu(MenuType.USERNAME);

            ResourceContext.Log("Set initial OpenGL states");
            // Standard alpha blending, back-face culling and 2D texturing form the baseline GL
            // state for all drawing.
            GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
            GL.Enable(EnableCap.Blend);
            GL.CullFace(CullFaceMode.Back);
            GL.Enable(EnableCap.CullFace);
            GL.Enable(EnableCap.Texture2D);
            // lastFrame is set last, so loading time does not count as the first frame's elapsed
            // time.
            lastFrame = clock.ElapsedTicks;
            ResourceContext.LogGlErrorState();
        }
        XElement options;
        public GameBase game;
        /// <summary>
        /// Multiplies the measured frame time in OnUpdateFrame.
        /// </summary>
        public float timeScale;
        StartParameters sp;
        GameControls controls;
        Stopwatch clock;

        public bool ShowGibs;
        public bool HideCursor;

        /// <summary>
        /// Accumulated wheel steps since the last update.
        /// </summary>
        int MouseWheelDelta;
        public KeyboardState Keyboard;
        
        string OSVersion;

        public IPlayerControlBinding[] ControlBindings;

        long lastFrame;
        protected void OnUpdateFrame()
        {
            if (InGameConsole.Instance.GetVar("pause"))
                Profiler.Profiler.BeginPausedFrame();
            else
                Profiler.Profiler.BeginFrame();

            // Elapsed milliseconds are scaled by timeScale and rounded. For example, 20 ms real
            // time at timeScale 0.5 gives 10.
            int elapsed = (int)Math.Round(((clock.ElapsedTicks - lastFrame) * 1000) / (double)Stopwatch.Frequency * timeScale);
            lastFrame = clock.ElapsedTicks;
            // Capped at 50 ms, so a 200 ms stall advances the game by only 50.
            elapsed = Math.Min(50, elapsed);
            int mouseX, mouseY;
            uint mousestate = SDL.SDL_GetMouseState(out mouseX, out mouseY);

            // The left button counts as down when the left-button bit of SDL's mouse state is set.
            controls.Update(elapsed, new Point(mouseX, mouseY), (mousestate & SDL.SDL_BUTTON_LMASK) == 1, MouseWheelDelta);
            MouseWheelDelta = 0;
            SteamManager.Update(elapsed);
            MasterServerCommunicator.Update(elapsed);
            game.Update(elapsed);
            // TypedChars is cleared after game.Update, so the game sees each frame's typed
            // characters exactly once.
            controls.TypedChars.Clear();
            InGameConsole.Instance.Update(elapsed);
        }

        protected void OnResize(int width, int height)
        {
            Width = width;
            Height = height;
            // Height is clamped to at least 1, which avoids a zero-sized projection.
            if (Height <= 0) Height = 1;

            GL.Viewport(0, 0, Width, Height);

            GL.MatrixMode(MatrixMode.Projection);
            GL.LoadIdentity();
            // Orthographic projection with the origin at the top-left and y increasing downward,
            // in window pixels.
            GL.Ortho(0, Width, Height, 0, -1, 100);

            GL.MatrixMode(MatrixMode.Modelview);

            // The menu scale is compared before and after game.Resize; the cursor is reset only
            // when the scale changed.
            int oldscale = global::ARPGGame.Menus.GameMenu.MenuScale;
            game.Resize(Width, Height);
            ResourceContext.LogIfGlError("Resize");
            if (oldscale != global::ARPGGame.Menus.GameMenu.MenuScale)
                SetCursor(global::ARPGGame.Menus.GameMenu.MenuScale);
        }

        protected void OnRenderFrame()
        {
            game.Draw();

            using (Profiler.Profiler.ProfileScope("Console.Draw"))
            {
                InGameConsole.Instance.Draw();
            }

            // Texture merging runs after all drawing for the frame, including the console.
            if (game.WorldDrawer.RenderSettings.TextureCombining)
                Drawer.MergeTextures();

            ResourceContext.LogIfGlError("Paint");
            using (Profiler.Profiler.ProfileScope("FrameLimit"))
            {
                // 200 FPS max
                while (5 - ((clock.ElapsedTicks - lastFrame) * 1000) / (double)Stopwatch.Frequency > 0)
                {
                    System.Threading.Thread.Sleep(1);
                }
            }
        }
    }
}
