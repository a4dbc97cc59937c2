/*
 * Lets the player pick a level from the installed modifications and hands the choice to the lobby.
 * RefreshSlots fills the visible slot widgets from game.modList, storing each modification ID in
 * saves and showing its Path. Focus fills the name, description and icon panel. Pick looks the ID
 * up again, passes the ID and file name to the lobby and closes this menu.
 */
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using DortaZa;
using ARPGGame.GUI;
using System;

namespace ARPGGame.Menus {
    public class PickLevelMenu : GameMenu {
        private LobbyMenu lobby;

        /// <summary>GUI Widget that displays items.</summary>
        private ScrollWidget scrollWidget;
        /// <summary>All the levels that are currently appearing in the scroll widget.</summary>
        private string[] saves;
        /// <summary>The currently focused level.</summary>
        private int focusedSlot;

        public PickLevelMenu(GameBase gameBase, ResourceBank resBank, LobbyMenu lobby) : base(gameBase, resBank) {
            this.lobby = lobby;
        }

        public override void LoadGUI(GUI.GUILoader loader, ResourceBank resBank) {
            this.Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/pick-level.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
            this.scrollWidget = (ScrollWidget)this.Document.GetWidget("scroll");
            RefreshSlots();
        }

        public override void Back(bool menu) {
            game.CloseMenu(MenuType.PICK_LEVEL);
        }

        private void RefreshSlots() {
            int i = 0;
            IList<ModificationInfo> allMods = game.modList.GetModifications();
            // The window is capped by both the rows in view and the number of modifications, so
            // short lists hide the trailing slot widgets.
            this.saves = new string[Math.Min(this.scrollWidget.ItemsInView, allMods.Count)];
            this.scrollWidget.NumItems = allMods.Count;
            for (; i < this.saves.Length; i++) {
                // saves keeps IDs while the slot text shows the Path; Pick and Focus look
                // modifications up again by this ID, and row i maps to index i + ScrollPosition.
                this.saves[i] = allMods[i + this.scrollWidget.ScrollPosition].ID;
                GUI.Widget saveSlot = this.Document.GetWidget("slot" + i);
                saveSlot.Visible = true;
                TextWidget txt = (TextWidget) saveSlot.GetWidget("name");
                txt.SetText(allMods[i + this.scrollWidget.ScrollPosition].Path);
            }

            // Hide widgets that we no longer need
            for (; i < this.scrollWidget.ItemsInView; i++)
                this.Document.GetWidget("slot" + i).Visible = false;

            // Passing the current value with false always matches focusedSlot, so this resets
            // focus to -1 and redraws the detail panel from a lookup with no ID.
            Focus(this.focusedSlot, false);
        }

        private void Pick(int slot) {
            if (saves.Length <= slot)
                return;
            ModificationInfo info = game.modList.GetModification(saves[slot]);
            // If the ID no longer resolves, nothing is sent and the menu stays open.
            if (info != null) {
                // The lobby gets only the file name part of the path.
                lobby.SetLevel(info.ID, Path.GetFileName(info.Path));
                Back(false);
            }
        }

        /// <summary>Focuses or unfocuses a slot.</summary>
        /// <param name="slot">Slot to focus or unfocus.</param>
        private void Focus(int slot, bool focus) {
            string mods = "";
            // The early return skips panel updates when an unfocus arrives for a slot that is not
            // the focused one.
            if (focus && slot < saves.Length) {
                this.focusedSlot = slot;
                mods = saves[slot];
            } else if (this.focusedSlot == slot)
                this.focusedSlot = -1;
            else
                return;

            // On unfocus mods stays empty, so the panel shows whatever the lookup returns for no
            // ID.
            ModificationInfo info = game.modList.GetModification(mods);

            // A missing modification shows the localized error text, clears the description and
            // hides the icon.
            if (info == null) {
                ((TextWidget) Document.GetWidget("name")).SetText(LanguageManager.Get("err.missing"));
                ((TextWidget) Document.GetWidget("desc")).SetText("");
                Document.GetWidget("image").Visible = false;
            } else {
                ((TextWidget) Document.GetWidget("name")).SetText(info.Name);
                ((TextWidget) Document.GetWidget("desc")).SetText(info.Description);
                if (info.Icon != null) {
                    SpriteWidget image = (SpriteWidget)Document.GetWidget("image");
                    image.Visible = true;
                    // The icon is shown as one frame covering an 80 by 60 region from the image's
                    // top-left corner.
                    Sprite sprite = new Sprite(info.Icon, new SpriteFrames(new Tuple<int, Point, Rectangle>(100, Point.Empty, new Rectangle(0, 0, 80, 60))), 1, false, null);
                    image.SetSprite(sprite);
                } else {
                    Document.GetWidget("image").Visible = false;
                }
            }
        }

        #region Functions

        public override Action<GUI.Widget> GetFunction(string name) {
            switch (name) {
                case "back":
                    return w => Back(false);
                case "scroll":
                    return delegate(GUI.Widget w) {
                        // Focus is kept by visible row index across the refresh, not by
                        // modification.
                        int slot = focusedSlot;
                        RefreshSlots();
                        if (slot != -1)
                            Focus(slot, true);
                    };
            }
            if (name != null) {
                // Names take the form "pick N" or "focus N", where N is a visible row index parsed
                // with the invariant culture.
                string[] selecting = name.Split(' ');
                switch (selecting[0]) {
                    case "pick":
                        return delegate { Pick(int.Parse(selecting[1], CultureInfo.InvariantCulture)); };
                    case "focus":
                        return delegate(GUI.Widget w) { Focus(int.Parse(selecting[1], CultureInfo.InvariantCulture), w.HasFocus); };
                }
            }
            return null;
        }

        #endregion
    }
}
