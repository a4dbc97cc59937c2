/*
 * Editor layer for point lights and for the world's global lighting settings. It keeps shadow,
 * ambient and additive colors and a shadow length as its own state, edited through color pickers
 * and a numeric box on the shared form, and DoSave writes them next to the per-light data. When
 * exactly one light is selected, Update loads that light's multiplicative and additive colors and
 * ranges into form widgets, whose handlers write edits back to every selected light. When the
 * selection changes away from a single light, those widgets are grayed out and disabled. OnDraw
 * marks lights, selection boxes and the drag rectangle.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OpenTK;
using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;
using Color = DortaZa.Color;

namespace TiltedEditor.Layers {
    public class LightingLayer : ObjectLayer {
        protected override string ActionObjectName {
            get { return "light"; }
        }
        /// <summary>
        /// These are global settings, not per-light values. They change only in Clear, Load, the
        /// shadow, ambient and add pickers, and the shadow length handler, and DoSave writes them
        /// out.
        /// </summary>
        public Color ShadowColor { get; private set; }
        public Color AmbientColor { get; private set; }
        public Color AddColor { get; private set; }
        public float ShadowLength { get; private set; }

        public LightingLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
            : base(renderedMenuItem, activateMenuItem, tabPage) {
            // Handlers are attached once, to controls on the shared form. Because they read
            // selectedItems when they fire, the same subscriptions serve whatever lights are
            // selected later.
            TiltedEditorForm.Instance.shadowColor.Click += shadowColor_Click;
            TiltedEditorForm.Instance.ambientColor.Click += ambientColor_Click;
            TiltedEditorForm.Instance.addColor.Click += addColor_Click;
            TiltedEditorForm.Instance.lightMulColor1.Click += mulColor1_Click;
            TiltedEditorForm.Instance.lightMulColor2.Click += mulColor2_Click;
            TiltedEditorForm.Instance.lightMulColor3.Click += mulColor3_Click;
            TiltedEditorForm.Instance.lightMulRange.ValueChanged += lightMulRange_ValueChanged;
            TiltedEditorForm.Instance.lightAddColor1.Click += addColor1_Click;
            TiltedEditorForm.Instance.lightAddColor2.Click += addColor2_Click;
            TiltedEditorForm.Instance.lightAddColor3.Click += addColor3_Click;
            TiltedEditorForm.Instance.lightAddRange.ValueChanged += lightAddRange_ValueChanged;
            TiltedEditorForm.Instance.shadowLength.ValueChanged += shadowLength_ValueChanged;
        }

        private void shadowLength_ValueChanged(object sender, EventArgs e) {
            // The numeric box holds a decimal, which is narrowed to float here. RefreshWidgets
            // setting the box's Value can also raise this handler, which then stores the value it
            // came from.
            float f = (float) TiltedEditorForm.Instance.shadowLength.Value;
            ShadowLength = f;
        }

        private void lightMulRange_ValueChanged(object sender, EventArgs e) {
            // The control holds the range in tenths as an integer, so a value of 15 gives 1.5.
            // Update writes the reverse, MulRange*10 truncated to int. Every selected light
            // receives the same value.
            float f = TiltedEditorForm.Instance.lightMulRange.Value / 10.0f;
            foreach (WorldObject obj in selectedItems) {
                obj.Light.MulRange = f;
            }
        }

        private void lightAddRange_ValueChanged(object sender, EventArgs e) {
            // Same tenths scaling as the multiplicative range, applied to AddRange.
            float f = TiltedEditorForm.Instance.lightAddRange.Value / 10.0f;
            foreach (WorldObject obj in selectedItems) {
                obj.Light.AddRange = f;
            }
        }

        private void mulColor1_Click(object sender, EventArgs e) {
            // The lambda captures this, so the callback reads selectedItems when it runs, not when
            // the picker opens. Each run converts the WinForms color to the engine Color, then to
            // a Vector3 through WorldSaver, before assigning it to every selected light.
            ColorPicker cp = new ColorPicker("Multiplicative color 1", false,
                                             TiltedEditorForm.Instance.lightMulColor1.BackColor, c => {
                                                 TiltedEditorForm.Instance.lightMulColor1.BackColor = c;
                                                 // Invalidate forces the swatch to repaint with its
                                                 // new BackColor.
                                                 TiltedEditorForm.Instance.lightMulColor1.Invalidate();
                                                 foreach (WorldObject obj in selectedItems) {
                                                     obj.Light.MulColor1 = WorldSaver.Vector3FromColor(ConvertColor(c));
                                                 }
                                             });
            cp.Show();
        }

        private void mulColor2_Click(object sender, EventArgs e) {
            // Same picker pattern as the first multiplicative color, targeting MulColor2.
            ColorPicker cp = new ColorPicker("Multiplicative color 2", false,
                                             TiltedEditorForm.Instance.lightMulColor2.BackColor, c => {
                                                 TiltedEditorForm.Instance.lightMulColor2.BackColor = c;
                                                 TiltedEditorForm.Instance.lightMulColor2.Invalidate();
                                                 foreach (WorldObject obj in selectedItems) {
                                                     obj.Light.MulColor2 = WorldSaver.Vector3FromColor(ConvertColor(c));
                                                 }
                                             });
            cp.Show();
        }

        private void mulColor3_Click(object sender, EventArgs e) {
            // Same picker pattern, targeting MulColor3.
            ColorPicker cp = new ColorPicker("Multiplicative color 3", false,
                                             TiltedEditorForm.Instance.lightMulColor3.BackColor, c => {
                                                 TiltedEditorForm.Instance.lightMulColor3.BackColor = c;
                                                 TiltedEditorForm.Instance.lightMulColor3.Invalidate();
                                                 foreach (WorldObject obj in selectedItems) {
                                                     obj.Light.MulColor3 = WorldSaver.Vector3FromColor(ConvertColor(c));
                                                 }
                                             });
            cp.Show();
        }

        private void addColor1_Click(object sender, EventArgs e) {
            // The additive colors follow the same pattern; the swatch's current BackColor seeds
            // the picker's starting color.
            ColorPicker cp = new ColorPicker("Additive color 1", false, TiltedEditorForm.Instance.lightAddColor1.BackColor,
                                             c => {
                                                 TiltedEditorForm.Instance.lightAddColor1.BackColor = c;
                                                 TiltedEditorForm.Instance.lightAddColor1.Invalidate();
                                                 foreach (WorldObject obj in selectedItems) {
                                                     obj.Light.AddColor1 = WorldSaver.Vector3FromColor(ConvertColor(c));
                                                 }
                                             });
            cp.Show();
        }

        private void addColor2_Click(object sender, EventArgs e) {
            ColorPicker cp = new ColorPicker("Additive color 2", false, TiltedEditorForm.Instance.lightAddColor2.BackColor,
                                             c => {
                                                 TiltedEditorForm.Instance.lightAddColor2.BackColor = c;
                                                 TiltedEditorForm.Instance.lightAddColor2.Invalidate();
                                                 foreach (WorldObject obj in selectedItems) {
                                                     obj.Light.AddColor2 = WorldSaver.Vector3FromColor(ConvertColor(c));
                                                 }
                                             });
            cp.Show();
        }

        private void addColor3_Click(object sender, EventArgs e) {
            ColorPicker cp = new ColorPicker("Additive color 3", false, TiltedEditorForm.Instance.lightAddColor3.BackColor,
                                             c => {
                                                 TiltedEditorForm.Instance.lightAddColor3.BackColor = c;
                                                 TiltedEditorForm.Instance.lightAddColor3.Invalidate();
                                                 foreach (WorldObject obj in selectedItems) {
                                                     obj.Light.AddColor3 = WorldSaver.Vector3FromColor(ConvertColor(c));
                                                 }
                                             });
            cp.Show();
        }

        public override void Clear() {
            // base.Clear runs first. The global settings then return to fixed defaults and are
            // pushed into the form, so the widgets stop showing the previous world's values.
            base.Clear();
            ShadowColor = new Color(135, 128, 128);
            AmbientColor = new Color(50, 50, 50);
            AddColor = new Color(0, 0, 0);
            ShadowLength = 1;
            RefreshWidgets();
        }

        /// <summary>
        /// Copies the four global settings into the form controls. It is called after Clear, after
        /// Load and on Selected, because the controls sit on the shared form, not in this layer.
        /// </summary>
        private void RefreshWidgets() {
            TiltedEditorForm.Instance.shadowColor.BackColor = ConvertColor(ShadowColor);
            TiltedEditorForm.Instance.ambientColor.BackColor = ConvertColor(AmbientColor);
            TiltedEditorForm.Instance.addColor.BackColor = ConvertColor(AddColor);
            // ShadowLength is converted to decimal for the numeric box; shadowLength_ValueChanged
            // converts it back to float.
            TiltedEditorForm.Instance.shadowLength.Value = (decimal) ShadowLength;
        }

        public override void Selected() {
            base.Selected();
            RefreshWidgets();
        }

        private void shadowColor_Click(object sender, EventArgs e) {
            // Unlike the per-light pickers, this one changes only the layer's ShadowColor and
            // touches no light; DoSave writes the new value out.
            ColorPicker cp = new ColorPicker("Shadow Color", false, TiltedEditorForm.Instance.shadowColor.BackColor, c => {
                                                                                                                            TiltedEditorForm.Instance.shadowColor.BackColor = c;
                                                                                                                            TiltedEditorForm.
                                                                                                                                Instance.
                                                                                                                                shadowColor.
                                                                                                                                Invalidate();
                                                                                                                            ShadowColor =
                                                                                                                                ConvertColor(c);
                                                                                                                        });
            cp.Show();
        }

        private void ambientColor_Click(object sender, EventArgs e) {
            // Changes only the layer-wide AmbientColor.
            ColorPicker cp = new ColorPicker("Ambient Color", false, TiltedEditorForm.Instance.ambientColor.BackColor, c => {
                                                                                                                               TiltedEditorForm.Instance.ambientColor.BackColor = c;
                                                                                                                               TiltedEditorForm.
                                                                                                                                   Instance.
                                                                                                                                   ambientColor.
                                                                                                                                   Invalidate();
                                                                                                                               AmbientColor =
                                                                                                                                   ConvertColor
                                                                                                                                       (c);
                                                                                                                           });
            cp.Show();
        }

        private void addColor_Click(object sender, EventArgs e) {
            // Changes only the layer-wide AddColor, which DoSave stores under "add-color".
            ColorPicker cp = new ColorPicker("Add Color", false, TiltedEditorForm.Instance.addColor.BackColor, c => {
                                                                                                                     TiltedEditorForm.Instance.addColor.BackColor = c;
                                                                                                                     TiltedEditorForm.Instance.addColor.
                                                                                                                         Invalidate();
                                                                                                                     AddColor =
                                                                                                                         ConvertColor(c);
                                                                                                                 });
            cp.Show();
        }

        public override WorldObject SpawnItem() {
            // Every spawned light starts from the same fixed parameters, since this layer has no
            // item types to choose from.
            return new WorldLight(new DortaZa.WorldObjects.Light(Vector2.Zero, 15, Color.White, Color.LightYellow,
                                                                      Color.Orange, 4,
                                                                      new Color(96, 64, 0),
                                                                      new Color(64, 48, 0),
                                                                      new Color(48, 32, 0)));
        }

        /// <summary>
        /// Lights have no producer list, so selecting a type does nothing.
        /// </summary>
        public override void SelectItemType(IWorldItemProducer obj) {
        }

        public override bool CheckIsValidItem(WorldObject obj) {
            return obj is WorldLight;
        }

        public override IWorldItemProducer GetItemProducer(string name) {
            // No producers exist for lights, so every name lookup gives null.
            return null;
        }

        public override IEnumerable GetSelectableObjects() {
            // Returns null rather than a collection, because there is no list of light types.
            return null;
        }

        /// <summary>
        /// Holds the light whose values the per-light widgets currently show, or null when none.
        /// Update compares against it, so the widgets are rewritten only when the selection
        /// changes, not on every frame.
        /// </summary>
        private WorldLight selNode;

        public override void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world) {
            base.Update(ms, cam, mouseState, world);
            // base.Update runs even when the layer is inactive; only the widget sync below is
            // skipped.
            if (!Active) {
                return;
            }
            // The selNode != null check means the disable-and-gray work happens once, on the frame
            // the selection stops being a single light. After that selNode stays null while zero
            // or several items are selected.
            if (selectedItems.Count != 1 && selNode != null) {
                selNode = null;
                TiltedEditorForm.Instance.lightMulColor1.Enabled = false;
                TiltedEditorForm.Instance.lightMulColor2.Enabled = false;
                TiltedEditorForm.Instance.lightMulColor3.Enabled = false;
                TiltedEditorForm.Instance.lightMulRange.Enabled = false;
                TiltedEditorForm.Instance.lightAddColor1.Enabled = false;
                TiltedEditorForm.Instance.lightAddColor2.Enabled = false;
                TiltedEditorForm.Instance.lightAddColor3.Enabled = false;
                TiltedEditorForm.Instance.lightAddRange.Enabled = false;
                TiltedEditorForm.Instance.lightMulColor1.BackColor = System.Drawing.Color.Gray;
                TiltedEditorForm.Instance.lightMulColor1.Invalidate();
                TiltedEditorForm.Instance.lightMulColor2.BackColor = System.Drawing.Color.Gray;
                TiltedEditorForm.Instance.lightMulColor2.Invalidate();
                TiltedEditorForm.Instance.lightMulColor3.BackColor = System.Drawing.Color.Gray;
                TiltedEditorForm.Instance.lightMulColor3.Invalidate();
                TiltedEditorForm.Instance.lightAddColor1.BackColor = System.Drawing.Color.Gray;
                TiltedEditorForm.Instance.lightAddColor1.Invalidate();
                TiltedEditorForm.Instance.lightAddColor2.BackColor = System.Drawing.Color.Gray;
                TiltedEditorForm.Instance.lightAddColor2.Invalidate();
                TiltedEditorForm.Instance.lightAddColor3.BackColor = System.Drawing.Color.Gray;
                TiltedEditorForm.Instance.lightAddColor3.Invalidate();
            } else if (selectedItems.Count == 1 && selNode != selectedItems[0]) {
                selNode = (WorldLight) selectedItems[0];
                TiltedEditorForm.Instance.lightMulColor1.Enabled = true;
                TiltedEditorForm.Instance.lightMulColor2.Enabled = true;
                TiltedEditorForm.Instance.lightMulColor3.Enabled = true;
                TiltedEditorForm.Instance.lightMulRange.Enabled = true;
                TiltedEditorForm.Instance.lightAddColor1.Enabled = true;
                TiltedEditorForm.Instance.lightAddColor2.Enabled = true;
                TiltedEditorForm.Instance.lightAddColor3.Enabled = true;
                TiltedEditorForm.Instance.lightAddRange.Enabled = true;
                TiltedEditorForm.Instance.lightMulColor1.BackColor =
                    ConvertColor(WorldSaver.ColorFromVector3(selNode.Light.MulColor1));
                TiltedEditorForm.Instance.lightMulColor1.Invalidate();
                TiltedEditorForm.Instance.lightMulColor2.BackColor =
                    ConvertColor(WorldSaver.ColorFromVector3(selNode.Light.MulColor2));
                TiltedEditorForm.Instance.lightMulColor2.Invalidate();
                TiltedEditorForm.Instance.lightMulColor3.BackColor =
                    ConvertColor(WorldSaver.ColorFromVector3(selNode.Light.MulColor3));
                TiltedEditorForm.Instance.lightMulColor3.Invalidate();
                // Ranges go to the integer controls in tenths, truncated. A MulRange of 1.5
                // becomes 15, which matches the handler's division by ten.
                TiltedEditorForm.Instance.lightMulRange.Value = (int) (selNode.Light.MulRange*10);
                TiltedEditorForm.Instance.lightAddColor1.BackColor =
                    ConvertColor(WorldSaver.ColorFromVector3(selNode.Light.AddColor1));
                TiltedEditorForm.Instance.lightAddColor1.Invalidate();
                TiltedEditorForm.Instance.lightAddColor2.BackColor =
                    ConvertColor(WorldSaver.ColorFromVector3(selNode.Light.AddColor2));
                TiltedEditorForm.Instance.lightAddColor2.Invalidate();
                TiltedEditorForm.Instance.lightAddColor3.BackColor =
                    ConvertColor(WorldSaver.ColorFromVector3(selNode.Light.AddColor3));
                TiltedEditorForm.Instance.lightAddColor3.Invalidate();
                // Same tenths conversion for the additive range.
                TiltedEditorForm.Instance.lightAddRange.Value = (int) (selNode.Light.AddRange*10);
            }
        }

        /// <summary>
        /// Draws only in the PostAll pass. Light markers appear only while the layer is
        /// active, but selection boxes are always drawn.
        /// </summary>
        public override void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState) {
            if (drawState != DrawState.PostAll) {
                return;
            }
            // Lights are gathered from every leaf under the given node on each draw call.
            List<WorldLight> items = new List<WorldLight>();

            world.ExecuteOnAllChildLeafs(leaf => {
                                             foreach (WorldObject c in leaf.AllItems()) {
                                                 if (IsValidItem(c)) {
                                                     items.Add((WorldLight) c);
                                                 }
                                             }
                                         });
            // The first batch holds the light markers, selection rectangles and crosses. It is
            // closed before the drag rectangle gets its own Begin().
            drawer.Begin(null);
            if (Active) {
                foreach (var doodad in items) {
                    // Each marker is a circle of radius 0.5 world units. Its thickness and segment
                    // count grow with zoom but have floors: at ScaleFact 40 they are 3 and 20,
                    // while at ScaleFact 8 they clamp to 1.5 and 6.
                    drawer.DrawCircle(doodad.Position, 0.5f, Math.Max(1.5f, 0.075f*cam.ScaleFact),
                                      (int) Math.Max(6, 0.5f*cam.ScaleFact), Color.White);
                }
            }

            foreach (var item in selectedItems) {
                // The rectangle's corner is the position minus Size. From there it spans
                // Size.Width by Size.Height with line width 1.
                drawer.DrawRectangle(new Vector2(item.Position.X - item.Size.X, item.Position.Y - item.Size.Y),
                                     item.Size.Width, item.Size.Height, 1f, Color.LimeGreen);
            }

            foreach (var item in selectedItems) {
                // Draws a red cross centred on the position, reaching 0.125 units to each side.
                drawer.DrawLine(new Vector2(item.Position.X - 0.125f, item.Position.Y), new Vector2(item.Position.X + 0.125f, item.Position.Y), 1, Color.Red);
                drawer.DrawLine(new Vector2(item.Position.X, item.Position.Y - 0.125f), new Vector2(item.Position.X, item.Position.Y + 0.125f), 1, Color.Red);
            }
            drawer.End();


            drawer.Begin();
            {
                {
                    {
                        {
                            // Draws a rubber-band box while the left button is held and no move is
                            // in progress. Min and Max normalise the corners so any drag direction
                            // works: press (5,2) with the mouse at (3,6) gives x 3, y 2, width 2,
                            // height 4.
                            if (mouseState.LeftDown && Active && !moving) {
                                float x = (float) Math.Min(pressPos.X, mouseState.WorldPos.X);
                                float y = (float) Math.Min(pressPos.Y, mouseState.WorldPos.Y);
                                float width = (float) Math.Max(pressPos.X, mouseState.WorldPos.X) - x;
                                float height = (float) Math.Max(pressPos.Y, mouseState.WorldPos.Y) - y;
                                drawer.DrawRectangle(new Vector2(x, y), width, height, 2f, Color.LimeGreen);
                            }
                            // End pairs with the Begin() above and runs whether or not the box was
                            // drawn.
                            drawer.End();
                        }
                    }
                }
            }
        }
        protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter) {
            WorldSaver ws = new WorldSaver(false);
            // SaveLighting produces the per-light data. The four global settings are added to that
            // same object under their own keys, and the object is then stored as "lighting".
            SObject light = ws.SaveLighting(world, filter);
            light.Set("shadow-color", WorldSaver.SerializeColor(ShadowColor));
            light.Set("ambient-color", WorldSaver.SerializeColor(AmbientColor));
            light.Set("add-color", WorldSaver.SerializeColor(AddColor));
            light.Set("shadow-length", ShadowLength);
            save["lighting"] = light;
        }

        public override void Load(WorldLoader loader, SObject save, WorldNode world) {
            // On a null result the method returns before touching the global settings, the widgets
            // or registration, so the layer keeps its previous values.
            Lighting l = loader.LoadLighting(save, world, Vector2.Zero);
            if (l == null) {
                return;
            }
            // The global settings are taken from the loaded Lighting and pushed into the form
            // before any light is registered.
            ShadowColor = l.ShadowColor;
            AmbientColor = l.AmbientColor;
            AddColor = l.AddColor;
            ShadowLength = l.ShadowLength;
            RefreshWidgets();
            TiltedEditorForm.Instance.RefreshWorld();
            // Registration walks from the root, so lights in every leaf are found, not just those
            // under the node passed in.
            while (world.Parent != null) {
                world = world.Parent;
            }
            world.ExecuteOnAllChildLeafs(leaf => {
                                             foreach (WorldObject obj in leaf.AllItems()) {
                                                 WorldLight light = obj as WorldLight;
                                                 if (light != null) {
                                                     WorldManagement.Instance.RegisterItem(this, light);
                                                 }
                                             }
                                         });
        }

        /// <summary>
        /// Converts an engine Color to a WinForms color. FromArgb takes alpha first, so the
        /// channels are reordered, not copied in position.
        /// </summary>
        private static System.Drawing.Color ConvertColor(Color color) {
            return
                System.Drawing.Color.FromArgb(color.A, color.R,
                                              color.G, color.B);
        }

        /// <summary>
        /// Converts a WinForms color to an engine Color, whose constructor takes alpha last. The
        /// overload is chosen by the argument's static type, which lets the two ConvertColor
        /// methods share a name.
        /// </summary>
        private static Color ConvertColor(System.Drawing.Color color) {
            return new Color(color.R, color.G, color.B, color.A);
        }
    }
}
