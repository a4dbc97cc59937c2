// Stands in for the SDL2-CS binding: P/Invoke declarations into the native SDL 2 library.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace SDL2
{
	/// <summary>
	/// Only part of SDL2-CS is declared here, and most enums name just some of their values; other
	/// values can still be passed or read as plain numbers through casts.
	/// </summary>
	public static class SDL
	{
		const string nativeLibName = "SDL2";

		public const uint SDL_INIT_VIDEO = 0x00000020;
		public const uint SDL_INIT_JOYSTICK = 0x00000200;
		public const uint SDL_INIT_HAPTIC = 0x00001000;
		public const uint SDL_INIT_GAMECONTROLLER = 0x00002000;

		public const int SDL_WINDOWPOS_CENTERED = 0x2FFF0000;

		public const int SDL_QUERY = -1;
		public const int SDL_DISABLE = 0;
		public const int SDL_ENABLE = 1;

		public const uint SDL_BUTTON_LMASK = 1;

		public const string SDL_HINT_VIDEO_MINIMIZE_ON_FOCUS_LOSS = "SDL_VIDEO_MINIMIZE_ON_FOCUS_LOSS";

		/// <summary>
		/// SDL_FALSE is not named here, unlike SDL2-CS; a false result comes back as the unnamed
		/// value 0.
		/// </summary>
		public enum SDL_bool
		{
			SDL_TRUE = 1
		}

		public enum SDL_HintPriority
		{
			SDL_HINT_OVERRIDE = 2
		}

		[Flags]
		public enum SDL_MessageBoxFlags : uint
		{
			SDL_MESSAGEBOX_ERROR = 0x00000010
		}

		[Flags]
		public enum SDL_WindowFlags : uint
		{
			SDL_WINDOW_OPENGL = 0x00000002,
			SDL_WINDOW_SHOWN = 0x00000004,
			SDL_WINDOW_HIDDEN = 0x00000008,
			SDL_WINDOW_RESIZABLE = 0x00000020,
			SDL_WINDOW_INPUT_FOCUS = 0x00000200,
			SDL_WINDOW_MOUSE_FOCUS = 0x00000400,
			SDL_WINDOW_FULLSCREEN_DESKTOP = 0x00001001
		}

		public enum SDL_GLattr
		{
			SDL_GL_RED_SIZE = 0,
			SDL_GL_GREEN_SIZE = 1,
			SDL_GL_BLUE_SIZE = 2,
			SDL_GL_ALPHA_SIZE = 3,
			SDL_GL_DOUBLEBUFFER = 5,
			SDL_GL_DEPTH_SIZE = 6,
			SDL_GL_STENCIL_SIZE = 7
		}

		public enum SDL_EventType : uint
		{
			SDL_QUIT = 0x100,
			SDL_WINDOWEVENT = 0x200,
			SDL_KEYDOWN = 0x300,
			SDL_KEYUP = 0x301,
			SDL_TEXTINPUT = 0x303,
			SDL_MOUSEWHEEL = 0x403,
			SDL_JOYDEVICEADDED = 0x605,
			SDL_JOYDEVICEREMOVED = 0x606
		}

		public enum SDL_WindowEventID : byte
		{
			SDL_WINDOWEVENT_RESIZED = 5,
			SDL_WINDOWEVENT_SIZE_CHANGED = 6,
			SDL_WINDOWEVENT_ENTER = 10,
			SDL_WINDOWEVENT_LEAVE = 11,
			SDL_WINDOWEVENT_FOCUS_GAINED = 12,
			SDL_WINDOWEVENT_FOCUS_LOST = 13,
			SDL_WINDOWEVENT_CLOSE = 14
		}

		/// <summary>
		/// No scancode is named, unlike SDL2-CS; scancodes still arrive in SDL_Keysym as unnamed
		/// values.
		/// </summary>
		public enum SDL_Scancode
		{
		}

		public enum SDL_Keycode
		{
			SDLK_BACKSPACE = 8,
			SDLK_v = 'v',
			SDLK_F4 = 0x4000003D,
			SDLK_KP_BACKSPACE = 0x400000BB
		}

		[Flags]
		public enum SDL_Keymod : ushort
		{
			KMOD_LCTRL = 0x0040,
			KMOD_RCTRL = 0x0080,
			KMOD_LALT = 0x0100,
			KMOD_RALT = 0x0200
		}

		public enum SDL_GameControllerButton
		{
			SDL_CONTROLLER_BUTTON_A = 0,
			SDL_CONTROLLER_BUTTON_B = 1,
			SDL_CONTROLLER_BUTTON_X = 2,
			SDL_CONTROLLER_BUTTON_Y = 3,
			SDL_CONTROLLER_BUTTON_BACK = 4,
			SDL_CONTROLLER_BUTTON_GUIDE = 5,
			SDL_CONTROLLER_BUTTON_START = 6,
			SDL_CONTROLLER_BUTTON_LEFTSTICK = 7,
			SDL_CONTROLLER_BUTTON_RIGHTSTICK = 8,
			SDL_CONTROLLER_BUTTON_LEFTSHOULDER = 9,
			SDL_CONTROLLER_BUTTON_RIGHTSHOULDER = 10,
			SDL_CONTROLLER_BUTTON_DPAD_UP = 11,
			SDL_CONTROLLER_BUTTON_DPAD_DOWN = 12,
			SDL_CONTROLLER_BUTTON_DPAD_LEFT = 13,
			SDL_CONTROLLER_BUTTON_DPAD_RIGHT = 14
		}

		public enum SDL_GameControllerAxis
		{
			SDL_CONTROLLER_AXIS_LEFTX = 0,
			SDL_CONTROLLER_AXIS_LEFTY = 1,
			SDL_CONTROLLER_AXIS_RIGHTX = 2,
			SDL_CONTROLLER_AXIS_RIGHTY = 3,
			SDL_CONTROLLER_AXIS_TRIGGERLEFT = 4,
			SDL_CONTROLLER_AXIS_TRIGGERRIGHT = 5
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_Keysym
		{
			public SDL_Scancode scancode;
			public SDL_Keycode sym;
			public SDL_Keymod mod;
			public uint unused;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_KeyboardEvent
		{
			public SDL_EventType type;
			public uint timestamp;
			public uint windowID;
			public byte state;
			public byte repeat;
			private byte padding2;
			private byte padding3;
			public SDL_Keysym keysym;
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_WindowEvent
		{
			public SDL_EventType type;
			public uint timestamp;
			public uint windowID;
			public SDL_WindowEventID windowEvent;
			private byte padding1;
			private byte padding2;
			private byte padding3;
			public int data1;
			public int data2;
		}

		[StructLayout(LayoutKind.Sequential)]
		public unsafe struct SDL_TextInputEvent
		{
			public SDL_EventType type;
			public uint timestamp;
			public uint windowID;
			public fixed byte text[32];
		}

		[StructLayout(LayoutKind.Sequential)]
		public struct SDL_MouseWheelEvent
		{
			public SDL_EventType type;
			public uint timestamp;
			public uint windowID;
			public uint which;
			public int x;
			public int y;
			public uint direction;
		}

		/// <summary>
		/// Only five views are laid over this 56-byte union, so other event kinds, such as mouse
		/// buttons or joystick devices, can be told apart here only by type, unlike SDL2-CS, which
		/// overlays a struct for each.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Size = 56)]
		public struct SDL_Event
		{
			[FieldOffset(0)]
			public SDL_EventType type;
			[FieldOffset(0)]
			public SDL_WindowEvent window;
			[FieldOffset(0)]
			public SDL_KeyboardEvent key;
			[FieldOffset(0)]
			public SDL_TextInputEvent text;
			[FieldOffset(0)]
			public SDL_MouseWheelEvent wheel;
		}

		static unsafe string UTF8ToManaged(IntPtr s)
		{
			if (s == IntPtr.Zero)
				return null;
			byte* p = (byte*)s;
			int len = 0;
			while (p[len] != 0)
				len++;
			return Encoding.UTF8.GetString(p, len);
		}

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_Init(uint flags);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_InitSubSystem(uint flags);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_Quit();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDL_GetError")]
		static extern IntPtr INTERNAL_SDL_GetError();
		public static string SDL_GetError()
		{
			return UTF8ToManaged(INTERNAL_SDL_GetError());
		}

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_ClearError();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDL_GetPlatform")]
		static extern IntPtr INTERNAL_SDL_GetPlatform();
		public static string SDL_GetPlatform()
		{
			return UTF8ToManaged(INTERNAL_SDL_GetPlatform());
		}

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern SDL_bool SDL_SetHintWithPriority([MarshalAs(UnmanagedType.LPUTF8Str)] string name, [MarshalAs(UnmanagedType.LPUTF8Str)] string value, SDL_HintPriority priority);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_ShowSimpleMessageBox(SDL_MessageBoxFlags flags, [MarshalAs(UnmanagedType.LPUTF8Str)] string title, [MarshalAs(UnmanagedType.LPUTF8Str)] string message, IntPtr window);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_CreateWindow([MarshalAs(UnmanagedType.LPUTF8Str)] string title, int x, int y, int w, int h, SDL_WindowFlags flags);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowSize(IntPtr window, int w, int h);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowPosition(IntPtr window, int x, int y);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowBordered(IntPtr window, SDL_bool bordered);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_SetWindowFullscreen(IntPtr window, uint flags);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetWindowIcon(IntPtr window, IntPtr icon);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_CreateRGBSurfaceFrom(IntPtr pixels, int width, int height, int depth, int pitch, uint Rmask, uint Gmask, uint Bmask, uint Amask);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_FreeSurface(IntPtr surface);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_DisableScreenSaver();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_EnableScreenSaver();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_GL_SetAttribute(SDL_GLattr attr, int value);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_GL_CreateContext(IntPtr window);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_GL_DeleteContext(IntPtr context);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_GL_GetCurrentContext();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_GL_GetProcAddress([MarshalAs(UnmanagedType.LPUTF8Str)] string proc);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_GL_SetSwapInterval(int interval);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_GL_GetSwapInterval();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_GL_SwapWindow(IntPtr window);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_PollEvent(out SDL_Event e);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_ShowCursor(int toggle);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_CreateColorCursor(IntPtr surface, int hot_x, int hot_y);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_SetCursor(IntPtr cursor);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_FreeCursor(IntPtr cursor);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern uint SDL_GetMouseState(out int x, out int y);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern SDL_bool SDL_HasClipboardText();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl, EntryPoint = "SDL_GetClipboardText")]
		static extern IntPtr INTERNAL_SDL_GetClipboardText();
		public static string SDL_GetClipboardText()
		{
			IntPtr text = INTERNAL_SDL_GetClipboardText();
			string result = UTF8ToManaged(text);
			SDL_free(text);
			return result;
		}

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		static extern void SDL_free(IntPtr memblock);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_NumJoysticks();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_JoystickOpen(int device_index);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_JoystickClose(IntPtr joystick);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_JoystickNumAxes(IntPtr joystick);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern int SDL_JoystickNumButtons(IntPtr joystick);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern short SDL_JoystickGetAxis(IntPtr joystick, int axis);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern byte SDL_JoystickGetButton(IntPtr joystick, int button);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern SDL_bool SDL_IsGameController(int joystick_index);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_GameControllerOpen(int joystick_index);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_GameControllerClose(IntPtr gamecontroller);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr SDL_GameControllerGetJoystick(IntPtr gamecontroller);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern void SDL_GameControllerUpdate();

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern short SDL_GameControllerGetAxis(IntPtr gamecontroller, SDL_GameControllerAxis axis);

		[DllImport(nativeLibName, CallingConvention = CallingConvention.Cdecl)]
		public static extern byte SDL_GameControllerGetButton(IntPtr gamecontroller, SDL_GameControllerButton button);
	}
}
