/*
 * Turns keyboard, SDL game controller and raw joystick input into per-player action states and one
 * merged menu-navigation state. Each IPlayerControls implementation reads its device in Update and
 * fills held flags, Press flags that are true only on the frame a button goes down, and Autofire
 * flags that pulse on a timer. GameControls then folds every entry of PlayerControls into a single
 * set of menu flags. Joystick bindings map actions to button ids, with -1 and -2 standing for the
 * triggers. PlayerJoystickControls hands itself to its binding so the binding can pick a default
 * layout for the device type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;
using OpenTK.Input;
using SDL2;

namespace ARPGGame
{
	/// <summary>
	/// Menu-level input shared by all players. Update must run once per frame, because every Press
	/// flag is compared against the value saved by the previous call.
	/// </summary>
	public class GameControls
	{
		/// <summary>
		/// Must be assigned before the first Update. Each entry's own Update is called from
		/// GameControls.Update, once per call.
		/// </summary>
		public IPlayerControls[] PlayerControls;
		/// <summary>
		/// Milliseconds left before the mouse counts as idle. It is set to 750 on any mouse
		/// movement, click or wheel step, then counted down by frame time. With 16 ms frames it
		/// stays active for 47 frames.
		/// </summary>
		int mouseActive = 0;

		public bool Up { get; private set; }
		public bool UpPress { get; private set; }
		public bool Down { get; private set; }
		public bool DownPress { get; private set; }
		public bool Left { get; private set; }
		public bool LeftPress { get; private set; }
		public bool Right { get; private set; }
		public bool RightPress { get; private set; }
		public bool Back { get; private set; }
		public bool BackPress { get; private set; }
		public bool Menu { get; private set; }
		public bool MenuPress { get; private set; }
		public bool Enter { get; private set; }
		public bool EnterPress { get; private set; }
		public bool Info { get; private set; }
		public bool InfoPress { get; private set; }
		public bool Chat { get; private set; }
		public bool ChatPress { get; private set; }

		public List<char> TypedChars;

		public Point MousePos { get; private set; }
		public bool MouseBtn { get; private set; }
		public bool MouseBtnPress { get; set; }
		public int MouseWheelDelta { get; private set; }
		public bool MouseActive { get { return mouseActive > 0; } }

		public GameControls()
		{
			TypedChars = new List<char>();
		}

		/// <summary>
		/// Held values from the previous Update, used to derive the Press edges.
		/// </summary>
		bool upLastFrame = false;
		bool downLastFrame = false;
		bool leftLastFrame = false;
		bool rightLastFrame = false;
		bool enterLastFrame = false;
		bool backLastFrame = false;
		bool menuLastFrame = false;
		bool infoLastFrame = false;
		bool chatLastFrame = false;
		bool mouseLastFrame = false;

		public void Update(int ms, Point mousePos, bool mouseDown, int mouseWheelDelta)
		{
			// While the in-game console is open nothing is read, so every flag, including the
			// Press edges, keeps its value from the last processed frame.
			if (InGameConsole.Instance.IsActive)
				return;

			if (mouseActive > 0)
				mouseActive -= ms;

			// In letterbox mode the mouse Y is shifted by half the height difference between
			// GameBase and the world drawer. For example, heights of 720 and 600 add 60.
			if (GameBase.Instance.WorldDrawer.RenderSettings.LetterBox)
				mousePos = new Point(mousePos.X, mousePos.Y + (GameBase.Instance.Height - GameBase.Instance.WorldDrawer.Height) / 2);
			// This runs before MousePos is overwritten, so movement means a change since the
			// previous call.
			if (MousePos != mousePos || mouseDown || mouseWheelDelta != 0)
				mouseActive = 750;

			// Refreshes SDL's game controller state before the per-player controllers below read
			// it.
			SDL.SDL_GameControllerUpdate();

			MousePos = mousePos;
			MouseBtn = mouseDown;

			MouseWheelDelta = mouseWheelDelta;
			
			// Directions and Info start false and are set only by controllers. Enter and Chat both
			// start from the Enter key, and Back and Menu both start from Escape.
			Up = false;
			Down = false;
			Left = false;
			Right = false;
			Enter = ARPGGame.Instance.Keyboard[Keys.Enter];
			Chat = ARPGGame.Instance.Keyboard[Keys.Enter];
			Back = ARPGGame.Instance.Keyboard[Keys.Escape];
			Menu = ARPGGame.Instance.Keyboard[Keys.Escape];
			Info = false;

			foreach (var controller in PlayerControls)
			{
				controller.Update(ms);
				// A stick must pass half deflection to count as a menu direction. Within one
				// controller Left and Right are exclusive, but two controllers can set both.
				if (controller.Direction.X < -0.5f)
					Left = true;
				else if (controller.Direction.X > 0.5f)
					Right = true;
				if (controller.Direction.Y < -0.5f)
					Up = true;
				else if (controller.Direction.Y > 0.5f)
					Down = true;
				// Any attack button counts as Enter, but Enter is cleared whenever the controller
				// being folded in holds Back, even if the keyboard or an earlier controller set
				// it. With the default joystick layouts the Attack2 button is also Back, so it
				// acts as Back only.
				Enter = (Enter | controller.Attack1 | controller.Attack2 | controller.Attack3 | controller.Attack4) && !controller.Back;
				Back |= controller.Back;
				Menu |= controller.Menu;
				Info |= controller.Info;
			}

			// Press is true only on the first Update in which the value is held. Held, held,
			// released, held gives true, false, false, true.
			UpPress = Up && !upLastFrame;
			DownPress = Down && !downLastFrame;
			LeftPress = Left && !leftLastFrame;
			RightPress = Right && !rightLastFrame;
			EnterPress = Enter && !enterLastFrame;
			BackPress = Back && !backLastFrame;
			MenuPress = Menu && !menuLastFrame;
			InfoPress = Info && !infoLastFrame;
			ChatPress = Chat && !chatLastFrame;
			MouseBtnPress = MouseBtn && !mouseLastFrame;

			// These are saved after the edges are computed. Swapping the two blocks would make
			// every Press false.
			upLastFrame = Up;
			downLastFrame = Down;
			leftLastFrame = Left;
			rightLastFrame = Right;
			enterLastFrame = Enter;
			backLastFrame = Back;
			menuLastFrame = Menu;
			infoLastFrame = Info;
			chatLastFrame = Chat;
			mouseLastFrame = MouseBtn;
		}
	}

	/// <summary>
	/// Controls that report no input: every action reads as released and Direction as zero. Binding
	/// builds a new PlayerNullControlBinding on each access.
	/// </summary>
	internal class PlayerNullControls : IPlayerControls
	{
		public IPlayerControlBinding Binding { get { return new PlayerNullControlBinding(); } }
		public OpenTK.Vector2 Direction { get { return OpenTK.Vector2.Zero; } }
		public int RestrictDirections { get { return 0; } }
		public bool Attack1 { get { return false; } }
		public bool Attack1Press { get { return false; } }
		public bool Attack1Autofire { get { return false; } }
		public bool Attack2 { get { return false; } }
		public bool Attack2Press { get { return false; } }
		public bool Attack2Autofire { get { return false; } }
		public bool Attack3 { get { return false; } }
		public bool Attack3Press { get { return false; } }
		public bool Attack3Autofire { get { return false; } }
		public bool Attack4 { get { return false; } }
		public bool Attack4Press { get { return false; } }
		public bool Attack4Autofire { get { return false; } }
		public bool Potion { get { return false; } }
		public bool PotionPress { get { return false; } }
		public bool Back { get { return false; } }
		public bool BackPress { get { return false; } }
		public bool Menu { get { return false; } }
		public bool MenuPress { get { return false; } }
		public bool Info { get { return false; } }
		public bool InfoPress { get { return false; } }
		public bool Strafe { get { return false; } }
		public bool StrafePress { get { return false; } }
		public bool Hold { get { return false; } }
		public bool HoldPress { get { return false; } }

		public void Update(int ms) { }
	}

	/// <summary>
	/// Wraps one SDL device index and copies its state into Axis and Button on each Update. It is
	/// opened through the game controller API when SDL recognises it, and as a raw joystick
	/// otherwise. Dispose closes it through the API it was opened with.
	/// </summary>
	internal class JoystickDevice : IDisposable
	{
		/// <summary>
		/// device is the handle used for game controller calls and for closing. joystick is the raw
		/// joystick handle, which equals device when no game controller was opened.
		/// </summary>
		IntPtr device;
		IntPtr joystick;
		public readonly bool IsController;

		/// <summary>
		/// Keyed by id and filled by Update. Ids that were never reported stay absent, and readers
		/// treat them as 0 or released.
		/// </summary>
		public Dictionary<int, float> Axis;
		public Dictionary<int, bool> Button;

		public JoystickDevice(int id)
		{
			Axis = new Dictionary<int, float>();
			Button = new Dictionary<int, bool>();

			device = IntPtr.Zero;
			if (SDL.SDL_IsGameController(id) == SDL.SDL_bool.SDL_TRUE)
			{
				device = SDL.SDL_GameControllerOpen(id);
				if (device != IntPtr.Zero)
				{
					joystick = SDL.SDL_GameControllerGetJoystick(device);
					IsController = true;
				}
			}

			// Reached when the id is not a game controller or SDL_GameControllerOpen returned
			// null. The same handle then serves as both device and joystick.
			if (device == IntPtr.Zero)
			{
				device = SDL.SDL_JoystickOpen(id);
				joystick = device;
				IsController = false;
			}
		}

		public void Dispose()
		{
			if (IsController)
				SDL.SDL_GameControllerClose(device);
			else
				SDL.SDL_JoystickClose(device);
		}

		public void Update()
		{
			if (IsController)
			{
				// Stick axes are signed 16-bit, so dividing by 32768 gives -1 up to just under 1.
				// Ids 0 and 1 are the left stick, and 2 and 3 are the right stick.
				Axis[0] = SDL.SDL_GameControllerGetAxis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTX) / 32768f;
				Axis[1] = SDL.SDL_GameControllerGetAxis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_LEFTY) / 32768f;
				Axis[2] = SDL.SDL_GameControllerGetAxis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTX) / 32768f;
				Axis[3] = SDL.SDL_GameControllerGetAxis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_RIGHTY) / 32768f;
				// The d-pad becomes pseudo-axes 4 and 5 with values -1, 0 or 1, so GetDir can read
				// it like a stick. Left and right held together cancel to 0.
				int xdir = 0;
				if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_LEFT) != 0)
					xdir--;
				if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_RIGHT) != 0)
					xdir++;
				int ydir = 0;
				if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_UP) != 0)
					ydir--;
				if (SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_DOWN) != 0)
					ydir++;
				Axis[4] = (float)xdir;
				Axis[5] = (float)ydir;
				// Triggers are axes that start at 0. Past half travel they count as pseudo-buttons
				// -1 (left) and -2 (right), the ids the default bindings use for Strafe and Hold.
				Button[-1] = SDL.SDL_GameControllerGetAxis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_TRIGGERLEFT) / 32768f > 0.5f;
				Button[-2] = SDL.SDL_GameControllerGetAxis(device, SDL.SDL_GameControllerAxis.SDL_CONTROLLER_AXIS_TRIGGERRIGHT) / 32768f > 0.5f;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_Y] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_Y) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_START] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_START) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_BACK] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_BACK) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSTICK] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSTICK) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSTICK] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSTICK) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSHOULDER] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSHOULDER) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSHOULDER] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSHOULDER) != 0;
				Button[(int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_GUIDE] = SDL.SDL_GameControllerGetButton(device, SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_GUIDE) != 0;
			}
			else
			{
				// Raw joysticks report buttons by index, and axes by index scaled by
				// short.MaxValue. A full negative deflection of -32768 therefore reads slightly
				// below -1.
				int numButtons = SDL.SDL_JoystickNumButtons(joystick);
				for (int i = 0; i < numButtons; ++i)
					Button[i] = SDL.SDL_JoystickGetButton(joystick, i) > 0;
				int numAxis = SDL.SDL_JoystickNumAxes(joystick);
				for (int i = 0; i < numAxis; ++i)
					Axis[i] = (float)SDL.SDL_JoystickGetAxis(joystick, i) / short.MaxValue;
			}
		}

		/// <summary>
		/// Game controllers are always accepted. A raw joystick needs at least 4 buttons and 2
		/// axes.
		/// </summary>
		public bool IsValid()
		{
			if (IsController)
				return true;
			if (SDL.SDL_JoystickNumButtons(joystick) < 4)
				return false;
			if (SDL.SDL_JoystickNumAxes(joystick) < 2)
				return false;
			return true;
		}
	}

	/// <summary>
	/// Per-player state read from a JoystickDevice through a PlayerJoystickControlBinding and
	/// recomputed by each Update.
	/// </summary>
	internal class PlayerJoystickControls : IPlayerControls
	{
		PlayerJoystickControlBinding binding;
		internal JoystickDevice joystick;

		public IPlayerControlBinding Binding { get { return binding; } }
		public OpenTK.Vector2 Direction { get; private set; }
		public int RestrictDirections { get { return binding.RestrictDirections; } }
		public bool Attack1 { get; private set; }
		public bool Attack1Press { get; private set; }
		public bool Attack1Autofire { get; private set; }
		public bool Attack2 { get; private set; }
		public bool Attack2Press { get; private set; }
		public bool Attack2Autofire { get; private set; }
		public bool Attack3 { get; private set; }
		public bool Attack3Press { get; private set; }
		public bool Attack3Autofire { get; private set; }
		public bool Attack4 { get; private set; }
		public bool Attack4Press { get; private set; }
		public bool Attack4Autofire { get; private set; }
		public bool Potion { get; private set; }
		public bool PotionPress { get; private set; }
		public bool Back { get; private set; }
		public bool BackPress { get; private set; }
		public bool Menu { get; private set; }
		public bool MenuPress { get; private set; }
		public bool Info { get; private set; }
		public bool InfoPress { get; private set; }
		public bool Strafe { get; private set; }
		public bool StrafePress { get; private set; }
		public bool Hold { get; private set; }
		public bool HoldPress { get; private set; }

		/// <summary>
		/// The binding receives this instance, so its Reset can see whether the device is a game
		/// controller and choose the matching default layout.
		/// </summary>
		public PlayerJoystickControls(PlayerJoystickControlBinding binding, JoystickDevice joystick)
		{
			this.binding = binding;
			this.joystick = joystick;
			binding.Initialize(this);
		}

		/// <summary>
		/// Reads an axis pair and treats missing axes as 0. A squared length under 0.15 (about 0.39
		/// deflection) is a dead zone and returns zero, and anything above 1 is scaled to unit
		/// length. For example, (0.3, 0.2) gives 0.13 and returns zero, while the d-pad's (1, 1)
		/// gives 2 and becomes about (0.71, 0.71).
		/// </summary>
		OpenTK.Vector2 GetDir(int xid, int yid, bool flipY = false)
		{
			float x;
			if (!joystick.Axis.TryGetValue(xid, out x))
				x = 0f;
			float y;
			if (!joystick.Axis.TryGetValue(yid, out y))
				y = 0f;
			OpenTK.Vector2 dir = new OpenTK.Vector2(x, y * (flipY ? -1 : 1));
			float l = dir.LengthSquared;
			if (l < 0.15f)
				dir.X = dir.Y = 0;
			else if (l > 1)
				dir.Normalize();
			return dir;
		}

		/// <summary>
		/// True when the bound button is held. A button id the device never reported counts as
		/// released, and an action with no entry in the binding throws from the dictionary lookup.
		/// </summary>
		bool IsActionActive(ControllerAction action)
		{
			int buttonId = binding.ActionToButton(action);
			bool press;
			if (!joystick.Button.TryGetValue(buttonId, out press))
				press = false;
			return press;
		}

		public void Update(int ms)
		{
			if (joystick == null)
				return;
			joystick.Update();

			// The left stick is read first. On game controllers the right stick, and then the
			// d-pad, are used only when everything before them sits in the dead zone.
			Direction = GetDir(0, 1);
			if (joystick.IsController)
			{
				if (Direction.X == 0 && Direction.Y == 0)
					Direction = GetDir(2, 3);
				if (Direction.X == 0 && Direction.Y == 0)
					Direction = GetDir(4, 5);
			}

			Attack1 = IsActionActive(ControllerAction.Attack1);
			Attack2 = IsActionActive(ControllerAction.Attack2);
			Attack3 = IsActionActive(ControllerAction.Attack3);
			Attack4 = IsActionActive(ControllerAction.Attack4);
			Potion = IsActionActive(ControllerAction.Potion);
			Back = IsActionActive(ControllerAction.Back);
			Menu = IsActionActive(ControllerAction.Menu);
			Info = IsActionActive(ControllerAction.Info);
			Strafe = IsActionActive(ControllerAction.Strafe);
			Hold = IsActionActive(ControllerAction.Hold);
			// With InvertAutofire set, autofire runs while the bound button is released instead of
			// while it is held.
			bool toggleAutofire = IsActionActive(ControllerAction.Autofire);
			if (binding.InvertAutofire)
				toggleAutofire = !toggleAutofire;

			bool tryAutofire = false;
			// The countdown advances only while autofire is on and pulses every 250 ms. Starting
			// from 0 with 16 ms frames, it pulses at once (-16 + 250 = 234) and again 15 frames
			// later. Time left over is kept while autofire is off.
			if (toggleAutofire)
			{
				autofire -= ms;
				if (autofire <= 0)
				{
					tryAutofire = true;
					autofire += 250;
				}
			}

			Attack1Autofire = Attack1 && tryAutofire;
			Attack2Autofire = Attack2 && tryAutofire;
			Attack3Autofire = Attack3 && tryAutofire;
			Attack4Autofire = Attack4 && tryAutofire;

			// Same edge rule as GameControls: true only on the first frame the button is held.
			Attack1Press = Attack1 && !attack1LastFrame;
			Attack2Press = Attack2 && !attack2LastFrame;
			Attack3Press = Attack3 && !attack3LastFrame;
			Attack4Press = Attack4 && !attack4LastFrame;
			PotionPress = Potion && !potionLastFrame;
			BackPress = Back && !backLastFrame;
			MenuPress = Menu && !menuLastFrame;
			InfoPress = Info && !infoLastFrame;
			StrafePress = Strafe && !strafeLastFrame;
			HoldPress = Hold && !holdLastFrame;

			attack1LastFrame = Attack1;
			attack2LastFrame = Attack2;
			attack3LastFrame = Attack3;
			attack4LastFrame = Attack4;
			potionLastFrame = Potion;
			backLastFrame = Back;
			menuLastFrame = Menu;
			infoLastFrame = Info;
			strafeLastFrame = Strafe;
			holdLastFrame = Hold;
		}

		bool attack1LastFrame = false;
		bool attack2LastFrame = false;
		bool attack3LastFrame = false;
		bool attack4LastFrame = false;
		bool potionLastFrame = false;
		bool backLastFrame = false;
		bool menuLastFrame = false;
		bool infoLastFrame = false;
		bool strafeLastFrame = false;
		bool holdLastFrame = false;
		/// <summary>
		/// Milliseconds until the next autofire pulse. It starts at 0, so the first pulse comes on
		/// the first frame autofire is on.
		/// </summary>
		int autofire;
	}

	/// <summary>
	/// Per-player state read from an OpenTK KeyboardState through a PlayerKeyboardControlBinding.
	/// Movement directions are not restricted, since RestrictDirections is 0.
	/// </summary>
	internal class PlayerKeyboardControls : IPlayerControls
	{
		PlayerKeyboardControlBinding binding;
		internal KeyboardState keyboard;

		public IPlayerControlBinding Binding { get { return binding; } }
		public OpenTK.Vector2 Direction { get; private set; }
		public int RestrictDirections { get { return 0; } }
		public bool Attack1 { get; private set; }
		public bool Attack1Press { get; private set; }
		public bool Attack1Autofire { get; private set; }
		public bool Attack2 { get; private set; }
		public bool Attack2Press { get; private set; }
		public bool Attack2Autofire { get; private set; }
		public bool Attack3 { get; private set; }
		public bool Attack3Press { get; private set; }
		public bool Attack3Autofire { get; private set; }
		public bool Attack4 { get; private set; }
		public bool Attack4Press { get; private set; }
		public bool Attack4Autofire { get; private set; }
		public bool Potion { get; private set; }
		public bool PotionPress { get; private set; }
		public bool Back { get; private set; }
		public bool BackPress { get; private set; }
		public bool Menu { get; private set; }
		public bool MenuPress { get; private set; }
		public bool Info { get; private set; }
		public bool InfoPress { get; private set; }
		public bool Strafe { get; private set; }
		public bool StrafePress { get; private set; }
		public bool Hold { get; private set; }
		public bool HoldPress { get; private set; }

		public PlayerKeyboardControls(PlayerKeyboardControlBinding binding, KeyboardState keyboard)
		{
			this.binding = binding;
			this.keyboard = keyboard;
			binding.controller = this;
		}

		public void Update(int ms)
		{
			// Opposite keys cancel. A diagonal such as Up plus Right, (1, -1), is normalised to
			// about (0.71, -0.71), so it is no longer than a straight move.
			OpenTK.Vector2 dir = new OpenTK.Vector2(0, 0);
			if (keyboard[binding.ActionToKey(ControllerAction.Up)])
				dir.Y--;
			if (keyboard[binding.ActionToKey(ControllerAction.Down)])
				dir.Y++;
			if (keyboard[binding.ActionToKey(ControllerAction.Left)])
				dir.X--;
			if (keyboard[binding.ActionToKey(ControllerAction.Right)])
				dir.X++;
			if (dir.LengthSquared > 0)
				dir.Normalize();

			Direction = dir;
			Attack1 = keyboard[binding.ActionToKey(ControllerAction.Attack1)];
			Attack2 = keyboard[binding.ActionToKey(ControllerAction.Attack2)];
			Attack3 = keyboard[binding.ActionToKey(ControllerAction.Attack3)];
			Attack4 = keyboard[binding.ActionToKey(ControllerAction.Attack4)];
			Potion = keyboard[binding.ActionToKey(ControllerAction.Potion)];
			Back = keyboard[binding.ActionToKey(ControllerAction.Back)];
			Menu = keyboard[binding.ActionToKey(ControllerAction.Menu)];
			Info = keyboard[binding.ActionToKey(ControllerAction.Info)];
			Strafe = keyboard[binding.ActionToKey(ControllerAction.Strafe)];
			Hold = keyboard[binding.ActionToKey(ControllerAction.Hold)];
			// Autofire and edge handling below match PlayerJoystickControls.Update: 250 ms pulses
			// while toggled, and Press true only on the first held frame.
			bool toggleAutofire = keyboard[binding.ActionToKey(ControllerAction.Autofire)];
			if (binding.InvertAutofire)
				toggleAutofire = !toggleAutofire;

			bool tryAutofire = false;
			if (toggleAutofire)
			{
				autofire -= ms;
				if (autofire <= 0)
				{
					tryAutofire = true;
					autofire += 250;
				}
			}

			Attack1Autofire = Attack1 && tryAutofire;
			Attack2Autofire = Attack2 && tryAutofire;
			Attack3Autofire = Attack3 && tryAutofire;
			Attack4Autofire = Attack4 && tryAutofire;

			Attack1Press = Attack1 && !attack1LastFrame;
			Attack2Press = Attack2 && !attack2LastFrame;
			Attack3Press = Attack3 && !attack3LastFrame;
			Attack4Press = Attack4 && !attack4LastFrame;
			PotionPress = Potion && !potionLastFrame;
			BackPress = Back && !backLastFrame;
			MenuPress = Menu && !menuLastFrame;
			InfoPress = Info && !infoLastFrame;
			StrafePress = Strafe && !strafeLastFrame;
			HoldPress = Hold && !holdLastFrame;

			attack1LastFrame = Attack1;
			attack2LastFrame = Attack2;
			attack3LastFrame = Attack3;
			attack4LastFrame = Attack4;
			potionLastFrame = Potion;
			backLastFrame = Back;
			menuLastFrame = Menu;
			infoLastFrame = Info;
			strafeLastFrame = Strafe;
			holdLastFrame = Hold;
		}

		bool attack1LastFrame = false;
		bool attack2LastFrame = false;
		bool attack3LastFrame = false;
		bool attack4LastFrame = false;
		bool potionLastFrame = false;
		bool backLastFrame = false;
		bool menuLastFrame = false;
		bool infoLastFrame = false;
		bool strafeLastFrame = false;
		bool holdLastFrame = false;
		int autofire;
	}

	/// <summary>
	/// Binding that accepts no rebinding. Reset does nothing, and Controller is never assigned, so
	/// it stays null.
	/// </summary>
	public class PlayerNullControlBinding : IPlayerControlBinding
	{
		public string Name { get { return "o.noctrl"; } }
		public IPlayerControls Controller { get; private set; }

		public bool IsReadyToBind { get { return false; } }

		public bool RebindAction(ControllerAction action)
		{
			return false;
		}

		public void Reset()
		{
		}
	}

	/// <summary>
	/// Maps actions to button ids of the device in ControllerSlot. Initialize or Reset must have
	/// filled buttonBindings before any lookup.
	/// </summary>
	public class PlayerJoystickControlBinding : IPlayerControlBinding
	{
		PlayerJoystickControls controller;
		public int ControllerSlot { get; set; }
		Dictionary<ControllerAction, int> buttonBindings;
		public int RestrictDirections;
		public bool InvertAutofire;

		/// <summary>
		/// The shown slot is one-based, so slot 0 gives a name ending in 1.
		/// </summary>
		public string Name { get { return "o.joystick?slot=" + (ControllerSlot + 1); } }
		public IPlayerControls Controller { get { return controller; } }

		public PlayerJoystickControlBinding(int slot)
		{
			ControllerSlot = slot;
		}

		/// <summary>
		/// Only resets. With no controller attached, Reset picks the raw joystick layout.
		/// </summary>
		public void Initialize()
		{
			Reset();
		}

		internal void Initialize(PlayerJoystickControls controller)
		{
			this.controller = controller;
			// Existing bindings survive attaching a controller; only a binding without any gets
			// the defaults.
			if (buttonBindings == null)
				Reset();
		}

		public void Reset()
		{
			// The game controller layout keys buttons by SDL id and uses -1 and -2 for the
			// triggers, while the raw layout keys them by button index. Attack2 and Back share a
			// button in both layouts.
			if (controller != null && controller.joystick.IsController)
			{
				buttonBindings = new Dictionary<ControllerAction, int>()
				{
					{ ControllerAction.Attack1, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A },
					{ ControllerAction.Attack2, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B },
					{ ControllerAction.Attack3, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X },
					{ ControllerAction.Attack4, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_Y },
					{ ControllerAction.Potion, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSHOULDER },
					{ ControllerAction.Info, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_BACK },
					{ ControllerAction.Back, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B },
					{ ControllerAction.Menu, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_START },
					{ ControllerAction.Strafe, -1 },
					{ ControllerAction.Hold, -2 },
					{ ControllerAction.Autofire, (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSHOULDER }
				};
			}
			else
			{
				buttonBindings = new Dictionary<ControllerAction, int>()
				{
					{ ControllerAction.Attack1, 2 },
					{ ControllerAction.Attack2, 1 },
					{ ControllerAction.Attack3, 3 },
					{ ControllerAction.Attack4, 0 },
					{ ControllerAction.Potion, 4 },
					{ ControllerAction.Info, 8 },
					{ ControllerAction.Back, 1 },
					{ ControllerAction.Menu, 9 },
					{ ControllerAction.Strafe, 6 },
					{ ControllerAction.Hold, 7 },
					{ ControllerAction.Autofire, 5 }
				};
			}
			RestrictDirections = 8;
			InvertAutofire = false;
		}

		public int ActionToButton(ControllerAction action)
		{
			return buttonBindings[action];
		}

		/// <summary>
		/// Game controllers get SDL button names, with -1 and -2 shown as the triggers. Any other
		/// id, and every raw joystick button, is shown one-based, so raw button 2 reads "Button 3".
		/// </summary>
		public string ActionToButtonName(ControllerAction action)
		{
			int button = buttonBindings[action];
			if (controller.joystick.IsController)
			{
				switch (button)
				{
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_A:
						return "A";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_B:
						return "B";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_X:
						return "X";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_Y:
						return "Y";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_START:
						return "Start";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_BACK:
						return "Back";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_UP:
						return "Up";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_DOWN:
						return "Down";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_LEFT:
						return "Left";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_DPAD_RIGHT:
						return "Right";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSHOULDER:
						return "LBump";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSHOULDER:
						return "RBump";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_LEFTSTICK:
						return "LStick";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_RIGHTSTICK:
						return "RStick";
					case (int)SDL.SDL_GameControllerButton.SDL_CONTROLLER_BUTTON_GUIDE:
						return "Guide";
					case -1:
						return "LTrigger";
					case -2:
						return "RTrigger";
					default:
						break;
				}
			}
			return "Button " + (button + 1);
		}

		public bool IsReadyToBind
		{
			get
			{
				// Ready only when no reported button, triggers included, is held.
				if (controller.joystick == null)
					return false;
				foreach (var kv in controller.joystick.Button)
				{
					if (kv.Value)
						return false;
				}
				return true;
			}
		}

		/// <summary>
		/// Binds the action to the first held button met while enumerating the device's buttons,
		/// and returns true. With nothing held, the binding is unchanged and the method returns
		/// false. The previous button is not freed, so two actions can share one.
		/// </summary>
		public bool RebindAction(ControllerAction action)
		{
			if (controller.joystick == null)
				return false;
			foreach (var kv in controller.joystick.Button)
			{
				if (kv.Value)
				{
					buttonBindings[action] = kv.Key;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Adds or overwrites the mapping without checking that the device has such a button. Ids
		/// the device never reports read as released.
		/// </summary>
		public void SetBinding(ControllerAction action, int button)
		{
			buttonBindings[action] = button;
		}
	}
}
