// Stands in for OpenTK's WinForms GLControl: a control drawing through a GLX context on its own X11 window.
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using OpenTK.Graphics;
using OpenTK.Platform;

namespace OpenTK
{
	public class GLControl : UserControl
	{
		const string libGL = "libGL.so.1";

		[DllImport(libGL)]
		static extern IntPtr glXChooseVisual(IntPtr display, int screen, int[] attribList);
		[DllImport(libGL)]
		static extern IntPtr glXCreateContext(IntPtr display, IntPtr visualInfo, IntPtr shareList, bool direct);
		[DllImport(libGL)]
		static extern void glXDestroyContext(IntPtr display, IntPtr context);
		[DllImport(libGL)]
		static extern bool glXMakeCurrent(IntPtr display, IntPtr drawable, IntPtr context);
		[DllImport(libGL)]
		static extern IntPtr glXGetCurrentContext();
		[DllImport(libGL)]
		static extern void glXSwapBuffers(IntPtr display, IntPtr drawable);
		[DllImport(libGL)]
		static extern IntPtr glXGetProcAddress(string name);
		[DllImport("libX11.so.6")]
		static extern IntPtr XCreateColormap(IntPtr display, IntPtr window, IntPtr visual, int alloc);

		delegate int SwapIntervalFunc(int interval);

		static readonly Type xplatui = Type.GetType("System.Windows.Forms.XplatUIX11, System.Windows.Forms");

		IntPtr display, rootWindow, visualInfo, glxContext;
		int screen;
		bool vsync;
		IGraphicsContext context;

		/// <summary>
		/// The major, minor and flags arguments are ignored and the visual asks only for the
		/// colour, depth, stencil and buffer parts of mode, unlike OpenTK's GLControl, which passes
		/// all of these on when it creates its context; this one works only on Mono's X11 backend.
		/// </summary>
		public GLControl(GraphicsMode mode, int major, int minor, GraphicsContextFlags flags)
		{
			SetStyle(ControlStyles.Opaque | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true);
			display = (IntPtr)GetXplatUIField("DisplayHandle");
			rootWindow = (IntPtr)GetXplatUIField("RootWindow");
			screen = (int)GetXplatUIField("ScreenNo");

			// GLX_RGBA, GLX_RED_SIZE, GLX_GREEN_SIZE, GLX_BLUE_SIZE, GLX_DEPTH_SIZE, GLX_STENCIL_SIZE, then GLX_DOUBLEBUFFER
			int[] attribs = { 4, 8, mode.ColorFormat.Red, 9, mode.ColorFormat.Green, 10, mode.ColorFormat.Blue,
				12, mode.Depth, 13, mode.Stencil, mode.Buffers > 1 ? 5 : 0, 0 };
			visualInfo = glXChooseVisual(display, screen, attribs);
			if (visualInfo == IntPtr.Zero)
				throw new GraphicsModeException("No GLX visual matches " + mode);
		}

		public IGraphicsContext Context
		{
			get
			{
				if (!IsHandleCreated)
					CreateHandle();
				return context;
			}
		}

		public IWindowInfo WindowInfo { get; private set; }

		public bool VSync
		{
			get { return vsync; }
			set
			{
				vsync = value;
				if (glxContext == IntPtr.Zero)
					return;
				IntPtr func = glXGetProcAddress("glXSwapIntervalMESA");
				if (func == IntPtr.Zero)
					func = glXGetProcAddress("glXSwapIntervalSGI");
				if (func != IntPtr.Zero)
					((SwapIntervalFunc)Marshal.GetDelegateForFunctionPointer(func, typeof(SwapIntervalFunc)))(value ? 1 : 0);
			}
		}

		public void MakeCurrent()
		{
			glXMakeCurrent(display, Handle, glxContext);
		}

		public void SwapBuffers()
		{
			glXSwapBuffers(display, Handle);
		}

		static object GetXplatUIField(string name)
		{
			return xplatui.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).GetValue(null);
		}

		static void SetXplatUIField(string name, IntPtr value)
		{
			xplatui.GetField(name, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
		}

		protected override void CreateHandle()
		{
			// The native window is made with the GL visual; other windows keep the default one.
			IntPtr visual = Marshal.ReadIntPtr(visualInfo);
			SetXplatUIField("CustomVisual", visual);
			SetXplatUIField("CustomColormap", XCreateColormap(display, rootWindow, visual, 0));
			try
			{
				base.CreateHandle();
			}
			finally
			{
				SetXplatUIField("CustomVisual", IntPtr.Zero);
				SetXplatUIField("CustomColormap", IntPtr.Zero);
			}
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			glxContext = glXCreateContext(display, visualInfo, IntPtr.Zero, true);
			MakeCurrent();
			context = new GraphicsContext(new ContextHandle(glxContext), glXGetProcAddress, () => new ContextHandle(glXGetCurrentContext()));
			WindowInfo = Utilities.CreateX11WindowInfo(display, screen, Handle, rootWindow, visualInfo);
			VSync = vsync;
			base.OnHandleCreated(e);
		}

		protected override void OnHandleDestroyed(EventArgs e)
		{
			if (glxContext != IntPtr.Zero)
			{
				glXMakeCurrent(display, IntPtr.Zero, IntPtr.Zero);
				context.Dispose();
				glXDestroyContext(display, glxContext);
				glxContext = IntPtr.Zero;
			}
			base.OnHandleDestroyed(e);
		}

		protected override void OnResize(EventArgs e)
		{
			if (IsHandleCreated)
				MakeCurrent();
			base.OnResize(e);
		}
	}
}
