/*
 * Builds and runs the options screen: it loads a GUI layout, fills its widgets from the live
 * render, sound, game and controller settings, and switches between nested pages driven by the
 * `oState` value. Widget callbacks come from `GetFunction`, which maps each widget's action name
 * to a handler that changes a live setting at once. Every `Back` step calls `SaveOptions`, which
 * writes all settings to an XML config file. Controller rebinding is a two-step flow: a "rebind N"
 * handler picks which player binding to edit. `Update` then polls that binding each frame until it
 * captures an input for the action chosen by "bind".
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using System.Xml.Linq;
using System.IO;
using DortaZa;
using DortaZa.Audio;
using DortaZa.Networking;
using ARPGGame.GUI;

namespace ARPGGame.Menus;

public class OptionsMenu : GameMenu
{
	/// <summary>
	/// The page the menu is on; `RefreshState` reads it to decide which panels are visible, and
	/// `Back` reads it to decide where to go next.
	/// </summary>
	private OptionsState oState;

	/// <summary>
	/// Panels looked up by name in `LoadGUI`; `RefreshState` hides all of them and then shows the
	/// ones that belong to the current page.
	/// </summary>
	private Widget mainPanel;
	private Widget stateMain;
	private Widget stateGame;
	private Widget stateGraphics;
	private Widget stateAdvGfx;
	private Widget stateSound;
	private Widget stateControls;
	private Widget stateResolution;
	private Widget stateRebind;
	private Widget stateRebindKeyboard;
	private Widget stateRebindJoystick;
	private Widget stateBind;

	/// <summary>
	/// The player binding being edited, set by a "rebind N" handler; the Rebind and Bind pages and
	/// the "8dirs", "invaf" and "reset" handlers all work on it.
	/// </summary>
	private IPlayerControlBinding controlToRebind;
	/// <summary>
	/// The action that the next captured input is assigned to, parsed from the "bind
	/// &lt;Action&gt;" widget name.
	/// </summary>
	private ControllerAction actionToBind;
	/// <summary>
	/// Becomes true once `controlToRebind.IsReadyToBind` reports true; until then `Update` does not
	/// try to capture input.
	/// </summary>
	private bool readyToBind;
	/// <summary>
	/// Number of remaining `Update` calls in which control input is dropped and `Back` does
	/// nothing, so the input that finished a binding is not handled again by the menu.
	/// </summary>
	private int noInput;

	public OptionsMenu(GameBase gameBase, ResourceBank resBank) : base(gameBase, resBank)
	{
	}

	/// <summary>
	/// Rebuilds the whole page set from "menus/gui/options.xml" at a size of the game window
	/// divided by `GameMenu.MenuScale`. It also runs again when the shaders checkbox changes, so it
	/// must be able to replace an existing Document.
	/// </summary>
	public override void LoadGUI(GUILoader loader, ResourceBank resBank)
	{
		Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/options.xml", new ErrorLogger()), game.Width / GameMenu.MenuScale, game.Height / GameMenu.MenuScale);
		mainPanel = Document.GetWidget("panel");
		stateMain = Document.GetWidget("options");
		stateGame = Document.GetWidget("game");
		stateGraphics = Document.GetWidget("graphics");
		stateAdvGfx = Document.GetWidget("adv-gfx");
		stateSound = Document.GetWidget("sound");
		stateControls = Document.GetWidget("controls");
		stateResolution = Document.GetWidget("resolution");
		stateRebind = Document.GetWidget("rebind");
		// These three sub-panels are looked up under the "rebind" panel, not under the document
		// root.
		stateRebindKeyboard = stateRebind.GetWidget("keyboard");
		stateRebindJoystick = stateRebind.GetWidget("joystick");
		stateBind = stateRebind.GetWidget("binding");
		
		RenderSettings renderSetting = GameBase.Instance.WorldDrawer.RenderSettings;
		
		// Most controls are wrapped in a named container, so the real widget is `Children[0]`, and
		// for buttons the label is one level deeper at `Children[0].Children[0]`.
		ButtonWidget nameBtn = (ButtonWidget)(Document.GetWidget("nameBtn").Children[0]);
		// The name button is shown only when there is no Steam username and networking is off.
		nameBtn.Visible = (SteamManager.Steam.Username == null && !Network.Enabled);
		TextWidget shadowBtn = (TextWidget)(Document.GetWidget("shadows").Children[0].Children[0]);
		// The shadow label comes from a localisation key built from the quality number, so quality
		// 2 looks up "o.shadows-2".
		shadowBtn.SetText(LanguageManager.Get("o.shadows-" + renderSetting.ShadowQuality));
		CheckboxWidget checkShader = (CheckboxWidget)(Document.GetWidget("shadersoff").Children[0]);
		// The "shadersoff" and "fbosoff" checkboxes are the inverse of the support flags, so a
		// checked box means the feature is disabled.
		checkShader.Checked = !renderSetting.ShaderSupport;
		CheckboxWidget checkFBO = (CheckboxWidget)(Document.GetWidget("fbosoff").Children[0]);
		checkFBO.Checked = !renderSetting.FBOSupport;
		CheckboxWidget checkLighting = (CheckboxWidget)(Document.GetWidget("lighting").Children[0]);
		checkLighting.Checked = renderSetting.Lighting;
		CheckboxWidget checkGlow = (CheckboxWidget)(Document.GetWidget("glow").Children[0]);
		checkGlow.Checked = renderSetting.Glow;
		CheckboxWidget checkBloom = (CheckboxWidget)(Document.GetWidget("bloom").Children[0]);
		checkBloom.Checked = renderSetting.Bloom;
		CheckboxWidget checkAOcclude = (CheckboxWidget)(Document.GetWidget("aocclude").Children[0]);
		checkAOcclude.Checked = renderSetting.AmbientOcclusion;
		CheckboxWidget checkTileBorder = (CheckboxWidget)(Document.GetWidget("tborders").Children[0]);
		checkTileBorder.Checked = renderSetting.TileBorders;
		CheckboxWidget checkPickupText = (CheckboxWidget)(Document.GetWidget("pkuptxts").Children[0]);
		checkPickupText.Checked = renderSetting.PickupTexts;
		CheckboxWidget checkDamageText = (CheckboxWidget)(Document.GetWidget("dmgtxts").Children[0]);
		checkDamageText.Checked = renderSetting.DamageTexts;
		CheckboxWidget checkPPhos = (CheckboxWidget)(Document.GetWidget("postphos").Children[0]);
		checkPPhos.Checked = renderSetting.PostPhosphor;
		CheckboxWidget checkPCurve = (CheckboxWidget)(Document.GetWidget("postcurve").Children[0]);
		checkPCurve.Checked = renderSetting.PostCurvature;
		SliderWidget sliderPCurveAmnt = (SliderWidget)(Document.GetWidget("postcurveamnt").Children[0]);
		sliderPCurveAmnt.Value = renderSetting.PostCurvatureAmount;
		CheckboxWidget checkPBloom = (CheckboxWidget)(Document.GetWidget("postbloom").Children[0]);
		checkPBloom.Checked = renderSetting.PostBloom;
		CheckboxWidget checkWindow = (CheckboxWidget)(Document.GetWidget("fullscreen").Children[0]);
		checkWindow.Checked = ARPGGame.Instance.Fullscreen;
		TextWidget resBtn = (TextWidget)(Document.GetWidget("resolutionBtn").Children[0].Children[0]);
		resBtn.SetText(ARPGGame.Instance.Width + "x" + ARPGGame.Instance.Height);
		// Resolution choice is disabled while fullscreen. This state is computed only when the GUI
		// loads; the "fullscreen" handler does not change it.
		Document.GetWidget("resolutionBtn").Children[0].Enabled = !ARPGGame.Instance.Fullscreen;
		SliderWidget sliderGlobalVolume = (SliderWidget)(Document.GetWidget("global-volume").Children[0]);
		sliderGlobalVolume.Value = SoundEngine.GlobalVolume;
		SliderWidget sliderMusicVolume = (SliderWidget)(Document.GetWidget("music-volume").Children[0]);
		sliderMusicVolume.Value = SoundEngine.MusicVolume;
		SliderWidget sliderAmbienceVolume = (SliderWidget)(Document.GetWidget("sound-volume").Children[0]);
		sliderAmbienceVolume.Value = SoundEngine.SFXVolume;
		CheckboxWidget checkVSync = (CheckboxWidget)(Document.GetWidget("vsync").Children[0]);
		checkVSync.Checked = ARPGGame.Instance.VSync;
		CheckboxWidget checkLetterBox = (CheckboxWidget)(Document.GetWidget("letterbox").Children[0]);
		checkLetterBox.Checked = renderSetting.LetterBox;
		SliderWidget sliderMinimapOpacity = (SliderWidget)(Document.GetWidget("minimap-opacity").Children[0]);
		sliderMinimapOpacity.Value = GameBase.Instance.WorldDrawer.MinimapOpacity;
		CheckboxWidget checkHideCursor = (CheckboxWidget)(Document.GetWidget("hidemouse").Children[0]);
		checkHideCursor.Checked = ARPGGame.Instance.HideCursor;
		CheckboxWidget checkShowGibs = (CheckboxWidget)(Document.GetWidget("showgibs").Children[0]);
		checkShowGibs.Checked = ARPGGame.Instance.ShowGibs;
		// The four control buttons show the localised name of each player's current binding, read
		// from `PlayerControls` indexes 0 to 3.
		TextWidget control1Button = (TextWidget)(Document.GetWidget("control0").Children[0].Children[0]);
		control1Button.SetText(LanguageManager.Get(GameBase.Instance.Controls.PlayerControls[0].Binding.Name));
		TextWidget control2Button = (TextWidget)(Document.GetWidget("control1").Children[0].Children[0]);
		control2Button.SetText(LanguageManager.Get(GameBase.Instance.Controls.PlayerControls[1].Binding.Name));
		TextWidget control3Button = (TextWidget)(Document.GetWidget("control2").Children[0].Children[0]);
		control3Button.SetText(LanguageManager.Get(GameBase.Instance.Controls.PlayerControls[2].Binding.Name));
		TextWidget control4Button = (TextWidget)(Document.GetWidget("control3").Children[0].Children[0]);
		control4Button.SetText(LanguageManager.Get(GameBase.Instance.Controls.PlayerControls[3].Binding.Name));

		// Shows the panels for the current `oState`, so a reload keeps the user on the same page.
		RefreshState();
	}

	/// <summary>
	/// Runs input capture only while the Bind page is active and control updates are allowed.
	/// `readyToBind` is polled until it is true, and only after that does each frame try
	/// `RebindAction`.
	/// </summary>
	public override void Update(int ms, bool updateControls)
	{
		if (updateControls && oState == OptionsState.Bind)
		{
			if (!readyToBind)
			{
				readyToBind = controlToRebind.IsReadyToBind;
			}
			else if (controlToRebind.RebindAction(actionToBind))
			{
				// After a successful bind, controls are refreshed and all menus reload so the new
				// key names appear.
				ARPGGame.Instance.RefreshControls();
				GameBase.Instance.menus.ReloadUI();
				// `Back` runs before `noInput` is set; in the other order `Back` would return
				// early and the menu would stay on the Bind page.
				Back(false);
				noInput = 3;
			}
		}

		// A value of 3 set after a bind drops control updates for the next three frames, so the
		// input that was just bound does not also press a menu button.
		if (noInput > 0)
		{
			noInput--;
			updateControls = false;
		}

		base.Update(ms, updateControls);
	}

	/// <summary>
	/// Saves settings first and then moves up one level: Bind goes to Rebind, Rebind to Controls,
	/// Resolution and AdvGfx to Graphics, and any other sub-page to Main. The menu closes only from
	/// Main.
	/// </summary>
	public override void Back(bool menu)
	{
		// Ignored during the post-bind cooldown, so `Back` neither saves nor navigates in that
		// window.
		if (noInput > 0)
		{
			return;
		}

		SaveOptions();
		switch (oState)
		{
			case OptionsState.Bind:
				oState = OptionsState.Rebind;
				RefreshState();
				break;
			case OptionsState.Rebind:
				oState = OptionsState.Controls;
				RefreshState();
				break;
			case OptionsState.Resolution:
				oState = OptionsState.Graphics;
				RefreshState();
				break;
			case OptionsState.AdvGfx:
				oState = OptionsState.Graphics;
				RefreshState();
				break;
			default:
				if (oState != OptionsState.Main)
				{
					oState = OptionsState.Main;
					RefreshState();
				}
				else
				{
					game.CloseMenu(MenuType.OPTIONS);
				}
				break;
		}
	}

	/// <summary>
	/// Resets all panels to hidden and re-enables the main panel and the reset button before
	/// showing the panels for `oState`. Each page therefore only has to turn on what it needs.
	/// </summary>
	private void RefreshState()
	{
		mainPanel.Enabled = true;
		stateMain.Visible = false;
		stateGame.Visible = false;
		stateGraphics.Visible = false;
		stateAdvGfx.Visible = false;
		stateSound.Visible = false;
		stateControls.Visible = false;
		stateResolution.Visible = false;
		stateRebind.Visible = false;
		stateRebindKeyboard.Visible = false;
		stateRebindJoystick.Visible = false;
		stateBind.Visible = false;

		// The reset button sits inside the rebind panel; it is disabled only on the Bind page.
		Widget resetButton = stateRebind.GetWidget("reset").Children[0];
		resetButton.Enabled = true;

		switch (oState)
		{
			case OptionsState.Main:
				stateMain.Visible = true;
				break;
			case OptionsState.Game:
				stateGame.Visible = true;
				break;
			case OptionsState.Graphics:
				stateGraphics.Visible = true;
				break;
			case OptionsState.AdvGfx:
				stateAdvGfx.Visible = true;
				break;
			case OptionsState.Sound:
				stateSound.Visible = true;
				break;
			case OptionsState.Controls:
				stateControls.Visible = true;
				break;
			case OptionsState.Resolution:
				stateResolution.Visible = true;
				break;
			case OptionsState.Rebind:
				// While rebinding, the main menu panel is disabled so only the rebind overlay
				// takes input.
				mainPanel.Enabled = false;
				stateRebind.Visible = true;
				// Any binding that is not a keyboard binding is treated as a joystick binding
				// here. "rebind" handlers are not created for null bindings.
				if (controlToRebind is PlayerKeyboardControlBinding)
				{
					stateRebindKeyboard.Visible = true;

					CheckboxWidget checkAutofireInvert = (CheckboxWidget)(stateRebindKeyboard.GetWidget("invaf").Children[0]);
					checkAutofireInvert.Checked = ((PlayerKeyboardControlBinding)controlToRebind).InvertAutofire;

					// Each action's row is found by the enum name; actions with no matching widget
					// in the layout are skipped.
					foreach (ControllerAction action in Enum.GetValues(typeof(ControllerAction)))
					{
						Widget act = stateRebindKeyboard.GetWidget(action.ToString());
						if (act != null)
						{
							TextWidget keyText = ((TextWidget)act.GetWidget("key"));
							keyText.SetText(((PlayerKeyboardControlBinding)controlToRebind).ActionToKey(action).ToString());
						}
					}
				}
				else
				{
					stateRebindJoystick.Visible = true;

					CheckboxWidget checkDirs = (CheckboxWidget)(stateRebindJoystick.GetWidget("8dirs").Children[0]);
					// The checkbox shows any positive `RestrictDirections` as checked; the "8dirs"
					// handler only ever writes 8 or 0.
					checkDirs.Checked = ((PlayerJoystickControlBinding)controlToRebind).RestrictDirections > 0;
					CheckboxWidget checkAutofireInvert = (CheckboxWidget)(stateRebindJoystick.GetWidget("invaf").Children[0]);
					checkAutofireInvert.Checked = ((PlayerJoystickControlBinding)controlToRebind).InvertAutofire;

					foreach (ControllerAction action in Enum.GetValues(typeof(ControllerAction)))
					{
						Widget act = stateRebindJoystick.GetWidget(action.ToString());
						if (act != null)
						{
							TextWidget keyText = ((TextWidget)act.GetWidget("key"));
							keyText.SetText(((PlayerJoystickControlBinding)controlToRebind).ActionToButtonName(action));
						}
					}
				}
				break;
			case OptionsState.Bind:
				// The Bind page is drawn over the rebind panel, so both are visible; `mainPanel`
				// stays enabled on this page.
				stateRebind.Visible = true;
				stateBind.Visible = true;
				resetButton.Enabled = false;
				break;
		}
	}

	/// <summary>
	/// Writes every setting from its live source, not from the widgets, into an Options tree with
	/// Game, Graphics (with Resolution and PostProcess children), Sound and Controls sections. It
	/// is static and needs the game and world drawer instances to exist.
	/// </summary>
	public static void SaveOptions()
	{
		RenderSettings renderSetting = GameBase.Instance.WorldDrawer.RenderSettings;

		XDocument xml = new XDocument();
		XElement optionsElem = new XElement("Options");
		XElement gameElem = new XElement("Game");
		XElement gfxElem = new XElement("Graphics");
		XElement sndElem = new XElement("Sound");
		XElement controlsElem = new XElement("Controls");

		gameElem.Add(new XElement("HideCursor", ARPGGame.Instance.HideCursor));
		// Fractional values use the invariant culture so the file reads the same under any system
		// locale.
		gameElem.Add(new XElement("MinimapOpacity", GameBase.Instance.WorldDrawer.MinimapOpacity.ToString(CultureInfo.InvariantCulture)));
		gameElem.Add(new XElement("PickupTexts", renderSetting.PickupTexts));
		gameElem.Add(new XElement("DamageTexts", renderSetting.DamageTexts));
		// The Username element is left out when there is no username.
		if (ARPGGame.Instance.Username != null)
		{
			gameElem.Add(new XElement("Username", ARPGGame.Instance.Username));
		}
		optionsElem.Add(gameElem);

		gfxElem.Add(new XElement("AmbientOcclusion", renderSetting.AmbientOcclusion));
		gfxElem.Add(new XElement("Glow", renderSetting.Glow));
		gfxElem.Add(new XElement("Lighting", renderSetting.Lighting));
		gfxElem.Add(new XElement("Bloom", renderSetting.Bloom));
		gfxElem.Add(new XElement("ShadowQuality", renderSetting.ShadowQuality));
		gfxElem.Add(new XElement("TileBorders", renderSetting.TileBorders));
		gfxElem.Add(new XElement("VSync", ARPGGame.Instance.VSync));
		gfxElem.Add(new XElement("ShaderSupport", renderSetting.ShaderSupport));
		gfxElem.Add(new XElement("FBOSupport", renderSetting.FBOSupport));
		gfxElem.Add(new XElement("TextureCombining", renderSetting.TextureCombining));
		gfxElem.Add(new XElement("ShowGibs", ARPGGame.Instance.ShowGibs));
		XElement resolution = new XElement("Resolution");
		resolution.Add(new XElement("Width", ARPGGame.Instance.Width));
		resolution.Add(new XElement("Height", ARPGGame.Instance.Height));
		resolution.Add(new XElement("Fullscreen", ARPGGame.Instance.Fullscreen));
		resolution.Add(new XElement("LetterBox", renderSetting.LetterBox));
		XElement postProcess = new XElement("PostProcess");
		postProcess.Add(new XElement("Phosphor", renderSetting.PostPhosphor));
		postProcess.Add(new XElement("Curvature", renderSetting.PostCurvature));
		postProcess.Add(new XElement("CurvatureAmount", renderSetting.PostCurvatureAmount.ToString(CultureInfo.InvariantCulture)));
		postProcess.Add(new XElement("Bloom", renderSetting.PostBloom));
		gfxElem.Add(resolution);
		gfxElem.Add(postProcess);
		optionsElem.Add(gfxElem);

		sndElem.Add(new XElement("GlobalVolume", SoundEngine.GlobalVolume.ToString(CultureInfo.InvariantCulture)));
		sndElem.Add(new XElement("MusicVolume", SoundEngine.MusicVolume.ToString(CultureInfo.InvariantCulture)));
		sndElem.Add(new XElement("SFXVolume", SoundEngine.SFXVolume.ToString(CultureInfo.InvariantCulture)));
		optionsElem.Add(sndElem);

		// Writes exactly four player entries, named Player1 to Player4, so `ControlBindings` must
		// have at least four items.
		for (int cNo = 0; cNo < 4; cNo++)
		{
			XElement control;
			if (ARPGGame.Instance.ControlBindings[cNo] is PlayerKeyboardControlBinding)
			{
				PlayerKeyboardControlBinding binding = (PlayerKeyboardControlBinding)ARPGGame.Instance.ControlBindings[cNo];
				control = new XElement("Keyboard");
				control.Add(new XElement("InvertAutofire", binding.InvertAutofire));
				foreach (ControllerAction action in Enum.GetValues(typeof(ControllerAction)))
				{
					control.Add(new XElement(action.ToString(), binding.ActionToKey(action)));
				}
			}
			else if (ARPGGame.Instance.ControlBindings[cNo] is PlayerJoystickControlBinding)
			{
				var binding = (PlayerJoystickControlBinding)ARPGGame.Instance.ControlBindings[cNo];
				control = new XElement("Joystick");
				control.Add(new XElement("RestrictDirections", binding.RestrictDirections));
				control.Add(new XElement("JoystickSlot", binding.ControllerSlot));
				control.Add(new XElement("InvertAutofire", binding.InvertAutofire));
				foreach (ControllerAction action in Enum.GetValues(typeof(ControllerAction)))
				{
					// Up, Down, Left and Right are not saved for joysticks; the other actions are
					// saved as invariant-culture button numbers.
					if (action != ControllerAction.Up && action != ControllerAction.Down && action != ControllerAction.Left && action != ControllerAction.Right)
					{
						control.Add(new XElement(action.ToString(), binding.ActionToButton(action).ToString(CultureInfo.InvariantCulture)));
					}
				}
			}
			else
			{
				// Any binding that is neither keyboard nor joystick is saved as an empty Null
				// element.
				control = new XElement("Null");
			}
			controlsElem.Add(new XElement("Player" + (cNo + 1), control));
		}
		optionsElem.Add(controlsElem);

		xml.Add(optionsElem);
		try
		{
			// The path is relative to the process working directory.
			string path = "../config.xml";
			xml.Save(path);
		}
		catch (IOException)
		{
		}
		catch (UnauthorizedAccessException)
		{
		}
	}

	/// <summary>
	/// Returns the handler for a widget's action name, or null when the name is unknown. Most
	/// render toggles read the current `RenderSettings`, change one field and pass it back through
	/// `SetRenderSetting`.
	/// </summary>
	public override Action<Widget> GetFunction(string name)
	{
		switch (name)
		{
			case "shadows":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					// Cycles shadow quality through 0, 1 and 2; from 2 it goes (2 + 1) % 3 = 0.
					settings.ShadowQuality = (settings.ShadowQuality + 1) % 3;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
					TextWidget shadowBtn = (TextWidget)(Document.GetWidget("shadows").Children[0].Children[0]);
					shadowBtn.SetText(LanguageManager.Get("o.shadows-" + settings.ShadowQuality));
				});
			case "lighting":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.Lighting = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "glow":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.Glow = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "bloom":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.Bloom = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "aocclude":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.AmbientOcclusion = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "tborders":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.TileBorders = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "pkuptxts":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.PickupTexts = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "dmgtxts":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.DamageTexts = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "postphos":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.PostPhosphor = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "postcurve":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.PostCurvature = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "postcurveamnt":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.PostCurvatureAmount = ((SliderWidget)w).Value;
					// Only the curvature amount slider passes true as the second argument of
					// `SetRenderSetting`; all other toggles pass false.
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, true);
				});
			case "postbloom":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.PostBloom = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "fullscreen":
				return new Action<Widget>((Widget w) =>
				{
					ARPGGame.Instance.Fullscreen = ((CheckboxWidget)w).Checked;
				});
			case "vsync":
				return new Action<Widget>((Widget w) =>
				{
					ARPGGame.Instance.VSync = ((CheckboxWidget)w).Checked;
				});
			case "letterbox":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.LetterBox = ((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
					// Letterboxing changes the drawable area, so the game is resized at the
					// drawer's current size and the cursor is set again for the menu scale.
					GameBase.Instance.Resize(GameBase.Instance.WorldDrawer.Width, GameBase.Instance.WorldDrawer.Height);
					ARPGGame.Instance.SetCursor(MenuScale);
				});
			case "fbosoff":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.FBOSupport = !((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
				});
			case "shadersoff":
				return new Action<Widget>((Widget w) =>
				{
					RenderSettings settings = GameBase.Instance.WorldDrawer.RenderSettings;
					settings.ShaderSupport = !((CheckboxWidget)w).Checked;
					GameBase.Instance.WorldDrawer.SetRenderSetting(settings, false);
					ResourceBank resources = game.resources;
					// Turning shaders on or off rebuilds the whole options GUI. `LoadGUI` reloads
					// every widget value and keeps the current page.
					LoadGUI(new GUILoader(resources, this), resources);
				});
			case "game":
				return new Action<Widget>((Widget _) =>
				{
					oState = OptionsState.Game;
					RefreshState();
				});
			case "graphics":
				return new Action<Widget>((Widget _) =>
				{
					oState = OptionsState.Graphics;
					RefreshState();
				});
			case "adv-gfx":
				return new Action<Widget>((Widget _) =>
				{
					oState = OptionsState.AdvGfx;
					RefreshState();
				});
			case "sound":
				return new Action<Widget>((Widget _) =>
				{
					oState = OptionsState.Sound;
					RefreshState();
				});
			case "controls":
				return new Action<Widget>((Widget _) =>
				{
					oState = OptionsState.Controls;
					RefreshState();
				});
			case "resolution":
				return new Action<Widget>((Widget _) =>
				{
					oState = OptionsState.Resolution;
					RefreshState();
				});
			case "username":
				return new Action<Widget>((Widget _) =>
				{
					game.SetMenu(MenuType.USERNAME);
				});
			case "global-volume":
				return new Action<Widget>((Widget w) =>
				{
					SoundEngine.GlobalVolume = ((SliderWidget)w).Value;
				});
			case "sound-volume":
				return new Action<Widget>((Widget w) =>
				{
					SoundEngine.SFXVolume = ((SliderWidget)w).Value;
				});
			case "music-volume":
				return new Action<Widget>((Widget w) =>
				{
					SoundEngine.MusicVolume = ((SliderWidget)w).Value;
				});
			case "minimap-opacity":
				return new Action<Widget>((Widget w) =>
				{
					GameBase.Instance.WorldDrawer.MinimapOpacity = ((SliderWidget)w).Value;
				});
			case "hidemouse":
				return new Action<Widget>((Widget w) =>
				{
					ARPGGame.Instance.HideCursor = ((CheckboxWidget)w).Checked;
				});
			case "showgibs":
				return new Action<Widget>((Widget w) =>
				{
					ARPGGame.Instance.ShowGibs = ((CheckboxWidget)w).Checked;
				});
			case "8dirs":
				return new Action<Widget>((Widget w) =>
				{
					PlayerJoystickControlBinding binding = controlToRebind as PlayerJoystickControlBinding;
					if (binding != null)
					{
						// The checkbox maps to 8 when checked and 0 when not; it has no effect
						// unless the binding being edited is a joystick binding.
						binding.RestrictDirections = ((CheckboxWidget)w).Checked ? 8 : 0;
					}
				});
			case "invaf":
				return new Action<Widget>((Widget w) =>
				{
					if (controlToRebind is PlayerJoystickControlBinding)
					{
						((PlayerJoystickControlBinding)controlToRebind).InvertAutofire = ((CheckboxWidget)w).Checked;
					}
					else if (controlToRebind is PlayerKeyboardControlBinding)
					{
						((PlayerKeyboardControlBinding)controlToRebind).InvertAutofire = ((CheckboxWidget)w).Checked;
					}
				});
			case "reset":
				return new Action<Widget>((Widget _) =>
				{
					// Resets the binding being edited and then redraws the rebind page so the
					// shown keys match.
					controlToRebind.Reset();
					RefreshState();
				});
			case "back":
				return new Action<Widget>((Widget _) =>
				{
					// Uses the same path as the keyboard or controller back action, so this button
					// also saves.
					Back(false);
				});
			default:
				// Parameterised actions are space-separated: "res W H", "control N", "rebind N"
				// and "bind <Action>".
				if (name != null)
				{
					string[] split = name.Split(' ');
					switch (split[0])
					{
						case "res":
							return new Action<Widget>((Widget _) =>
							{
								// Width and height are parsed when the button is clicked, so a
								// malformed name throws at that point.
								int width = int.Parse(split[1], CultureInfo.InvariantCulture);
								int height = int.Parse(split[2], CultureInfo.InvariantCulture);
								ARPGGame.Instance.ChangeResolution(width, height);
							});
						case "control":
							return new Action<Widget>((Widget _) =>
							{
								// Moves player N to the next input source in a fixed cycle: null
								// (-2), keyboard (-1), then joystick slots 0 to 24 that no other
								// player's joystick binding uses.
								int no = int.Parse(split[1], CultureInfo.InvariantCulture);
								List<int> controllerOrder = new List<int> { -2, -1 };
								for (int i = 0; i < 25; i++)
								{
									controllerOrder.Add(i);
									foreach (var bindingC in ARPGGame.Instance.ControlBindings)
									{
										var binding = bindingC as PlayerJoystickControlBinding;
										// The player's own slot is kept in the list so that
										// `IndexOf` can find the current position. Other players'
										// slots are removed, and the keyboard entry is never
										// removed.
										if (binding != null && binding.ControllerSlot == i && binding != ARPGGame.Instance.ControlBindings[no])
										{
											controllerOrder.Remove(i);
											break;
										}
									}
								}
								// The next source is the entry after the current one. For example,
								// if player 0 is on the keyboard and player 1 is on slot 0, a null
								// player 2 gets [-2, -1, 1, 2, …]; its index 0 + 1 = 1 gives the
								// keyboard.
								int curIndex = 0;
								if (ARPGGame.Instance.ControlBindings[no] is PlayerKeyboardControlBinding)
								{
									curIndex = controllerOrder.IndexOf(-1) + 1;
								}
								else if (ARPGGame.Instance.ControlBindings[no] is PlayerJoystickControlBinding)
								{
									curIndex = controllerOrder.IndexOf(((PlayerJoystickControlBinding)ARPGGame.Instance.ControlBindings[no]).ControllerSlot) + 1;
								}
								else
								{
									curIndex = controllerOrder.IndexOf(-2) + 1;
								}
								// Moving past the end wraps to null. For example, with no
								// joysticks in use the list has 27 entries, so slot 24 at index 26
								// gives 27 and falls back to index 0. A slot that is not found
								// gives -1 + 1 = 0, which also means null.
								if (curIndex < 0 || curIndex >= controllerOrder.Count)
								{
									curIndex = 0;
								}
								int newType = controllerOrder[curIndex];
								IPlayerControlBinding newBinding;
								switch (newType)
								{
									case -2:
										newBinding = new PlayerNullControlBinding();
										break;
									case -1:
										newBinding = new PlayerKeyboardControlBinding();
										break;
									default:
										newBinding = new PlayerJoystickControlBinding(newType);
										break;
								}
								// The binding object is replaced, not changed in place, and then
								// controls and every menu UI are refreshed.
								ARPGGame.Instance.ControlBindings[no] = newBinding;
								ARPGGame.Instance.RefreshControls();
								GameBase.Instance.menus.ReloadUI();
							});
						case "rebind":
							// This check runs when the handler is requested, not when the button
							// is clicked: a player with a null binding at that moment gets no
							// rebind action.
							if (ARPGGame.Instance.ControlBindings[int.Parse(split[1], CultureInfo.InvariantCulture)] is PlayerNullControlBinding)
							{
								return null;
							}
							return new Action<Widget>((Widget _) =>
							{
								int no = int.Parse(split[1], CultureInfo.InvariantCulture);
								controlToRebind = ARPGGame.Instance.ControlBindings[no];
								oState = OptionsState.Rebind;
								RefreshState();
							});
						case "bind":
							return new Action<Widget>((Widget _) =>
							{
								// `Enum.Parse` is case-sensitive and throws if the name is not a
								// `ControllerAction`. Clearing `readyToBind` makes `Update` wait
								// for the binding to report ready before it captures input.
								actionToBind = (ControllerAction)Enum.Parse(typeof(ControllerAction), split[1]);
								readyToBind = false;
								oState = OptionsState.Bind;
								RefreshState();
							});
						default:
							return null;
					}
				}
				return null;
		}
	}
}
