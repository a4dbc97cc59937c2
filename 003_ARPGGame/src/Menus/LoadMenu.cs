/*
 * Lists save files from the "saves" directory, newest write time first, in a scrolling window of
 * slot widgets, and loads the one the user picks. allSaves holds every path. RefreshSlots copies
 * the visible window into saves as names without extension, fills widgets "slot0" onward, hides
 * the rest and clears focus. GUI callbacks are looked up by name, with "load N" and "focus N"
 * carrying the visible slot index.
 */
using System.IO;
using System.Collections.Generic;
using System.Globalization;
using DortaZa;
using ARPGGame.GUI;
using System;

namespace ARPGGame.Menus {
    public class LoadMenu : GameMenu {
        /// <summary>GUI Widget that displays save games.</summary>
        private ScrollWidget scrollWidget;
        /// <summary>GUI Widget at the right of the screen that displays details for a save game.</summary>
        private TextWidget descWidget;
        /// <summary>All the saves that are currently appearing in the scroll widget.</summary>
        private string[] saves;
        /// <summary>All existing save games, sorted by latest played.</summary>
        private List<string> allSaves;
        /// <summary>The currently focused save.</summary>
        private int focusedSlot;

        public LoadMenu(GameBase gameBase, ResourceBank resBank) : base(gameBase) {
            this.allSaves = new List<string>();
            // Without the directory the list stays empty and every slot widget ends up hidden.
            if (Directory.Exists("saves")) {
                List<Tuple<string, DateTime>> saves = new List<Tuple<string, DateTime>>();
                string[] registered = Directory.GetFiles("saves");
                foreach (string reg in registered) {
                    saves.Add(Tuple.Create(reg, File.GetLastWriteTime(reg)));
                }
                // Comparing b to a sorts in descending order, so the most recently written file
                // comes first.
                saves.Sort((a, b) => b.Item2.CompareTo(a.Item2));
                foreach (Tuple<string, DateTime> save in saves)
                    this.allSaves.Add(save.Item1);
            }
            this.LoadGUI(new GUI.GUILoader(resBank, this), resBank);
        }

        public override void LoadGUI(GUI.GUILoader loader, ResourceBank resBank) {
            Document = loader.LoadGUI(resBank.Context.LoadXML("menus/gui/load.xml", new ErrorLogger()), game.Width / MenuScale, game.Height / MenuScale);
            descWidget = (TextWidget) Document.GetWidget("desc");
            scrollWidget = (ScrollWidget)Document.GetWidget("scroll");
            RefreshSlots();
        }

        public override void Back(bool menu) {
            game.CloseMenu(MenuType.LOAD);
        }

        private void RefreshSlots() {
            // The window never exceeds the widgets in view or the number of saves; with 10 in view
            // and 3 saves it holds 3 entries and slot3 to slot9 are hidden.
            this.saves = new string[Math.Min(this.scrollWidget.ItemsInView, this.allSaves.Count)];
            this.scrollWidget.NumItems = this.allSaves.Count;
            int i = 0;
            for (; i < this.saves.Length; i++) {
                // Visible slot i maps to allSaves[i + ScrollPosition], so slot 0 shows the third
                // save when scrolled by 2.
                this.saves[i] = Path.GetFileNameWithoutExtension(this.allSaves[i + this.scrollWidget.ScrollPosition]);
                GUI.Widget saveSlot = Document.GetWidget("slot" + i);
                saveSlot.Visible = true;
                TextWidget txt = (TextWidget) saveSlot.GetWidget("name");
                txt.SetText(this.saves[i]);
            }

            // Hide widgets that we no longer need
            for (; i < this.scrollWidget.ItemsInView; i++)
                Document.GetWidget("slot" + i).Visible = false;
                
            focusedSlot = -1;
            descWidget.SetText("");
        }

        private void Load(int slot) {
            // Slot indexes beyond the visible window are ignored.
            if (saves.Length <= slot)
                return;
            // The save is identified by its file name without extension, as stored in saves.
            GameSaver.LoadGame(game, this.saves[slot]);
            // Refreshing resets focus, so the loaded slot is focused again afterwards.
            RefreshSlots();
            this.Focus(slot, true);
        }

        /// <summary>Focuses or unfocuses a slot.</summary>
        /// <param name="slot">Slot to focus or unfocus.</param>
        private void Focus(int slot, bool focus) {
            // Focusing and unfocusing both clear the description; unfocusing only acts when the
            // slot is the current one.
            if (focus && slot < saves.Length) {
                this.focusedSlot = slot;
                descWidget.SetText("");
            } else if (this.focusedSlot == slot) {
                this.focusedSlot = -1;
                descWidget.SetText("");
            }
        }

        #region Functions

        public override Action<GUI.Widget> GetFunction(string name) {
            switch (name) {
                case "close":
                    return w => Back(false);
                case "scroll":
                    return delegate(GUI.Widget w) {
                        // Focus is kept by visible position, not by save, so after scrolling the
                        // same slot index is focused on whichever save now sits there.
                        int slot = focusedSlot;
                        RefreshSlots();
                        if (slot != -1)
                            Focus(slot, true);
                    };
            }
            if (name != null) {
                // Names take the form "load N" or "focus N"; N is parsed with the invariant
                // culture and is a visible slot index.
                string[] selecting = name.Split(' ');
                switch (selecting[0]) {
                    case "load":
                        return delegate { Load(int.Parse(selecting[1], CultureInfo.InvariantCulture)); };
                    case "focus":
                        return delegate(GUI.Widget w) { Focus(int.Parse(selecting[1], CultureInfo.InvariantCulture), w.HasFocus); };
                }
            }
            return null;
        }

        #endregion
    }
}
