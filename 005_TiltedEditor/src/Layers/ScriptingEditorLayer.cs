/*
 * Editor layer for script nodes. It draws each script node with its connections, shape outlines
 * and references to world objects, edits the selection through the form's node panel, and saves
 * and loads the nodes. The constructor wires the shared form controls once. Each frame, Update
 * first handles world-object picking mode and Alt+Ctrl connection toggling, then calls the base
 * layer, then rebuilds the properties panel only when the last selected node changes. The
 * settingWorldObjectParam list is the shared picking state: a parameter button fills it, OnDraw
 * and Update act differently while it is set, and Escape, Deselected or Clear end it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using OpenTK;
using OpenTK.Graphics;
using System.Windows.Forms;
using System.Xml.Linq;
using System.Collections;

using DortaZa;
using DortaZa.Drawing;
using DortaZa.WorldObjects.WorldObjectProducers;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using Color = DortaZa.Color;

namespace TiltedEditor.Layers
{
    /// <summary>
    /// Selected items are cast to BaseScriptNode throughout, so the selection is expected to hold
    /// only items for which CheckIsValidItem returns true.
    /// </summary>
    class ScriptingEditorLayer : ObjectLayer
    {
        /// <summary>
        /// Noun used in history entries such as "Enabled script node" and "Connected script node".
        /// </summary>
        protected override string ActionObjectName { get { return "script node"; } }

        /// <summary>
        /// Set by FillListbox and passed to the loader in Load, so FillListbox has to run before
        /// Load.
        /// </summary>
        ScriptNodeTypeCollection nodeTypes;

        /// <summary>
        /// Non-null while world-object picking mode is active. It holds the same parameter slot
        /// from each selected node, so one click edits all of them together.
        /// </summary>
        List<WorldObjectScriptNodeParameter> settingWorldObjectParam;
        /// <summary>
        /// Node whose properties the panel shows, set to the last selected item. Update rebuilds
        /// the panel whenever this differs from that item, so setting it to null forces a rebuild.
        /// </summary>
        BaseScriptNode selNode;

        public ScriptingEditorLayer(ToolStripMenuItem renderedMenuItem, ToolStripMenuItem activateMenuItem, TabPage tabPage)
            : base(renderedMenuItem, activateMenuItem, tabPage)
        {
            // Applies the checkbox to every selected node. History is recorded only when at least
            // one node actually changed, so a programmatic set that matches every node's value
            // adds no entry.
            TiltedEditorForm.Instance.nodeEnabled.CheckedChanged += (s, e) =>
            {
                // Indeterminate means the selection has mixed values, as shown by Update, so there
                // is nothing to apply.
                if (TiltedEditorForm.Instance.nodeEnabled.CheckState == CheckState.Indeterminate)
                    return;

                // For a checkbox, Checked is read only once the state is known to be checked or
                // unchecked.
                bool activate = TiltedEditorForm.Instance.nodeEnabled.Checked;
                bool anyChange = false;
                foreach (var item in selectedItems)
                    if (((BaseScriptNode)item).Enabled != activate)
                    {
                        ((BaseScriptNode)item).Enabled = activate;
                        anyChange = true;
                    }

                if (anyChange)
                {
                    TiltedEditorForm.Instance.
                        AddHistory((TiltedEditorForm.Instance.nodeEnabled.Checked ? "Enabled " : "Disabled ") +
                                   ActionObjectName);
                }
            };

            // Shows the delay of the chosen connection. Writing the numeric Value fires the
            // ValueChanged handler below, which stores the same delay back.
            TiltedEditorForm.Instance.nodeConnectionList.SelectedValueChanged += (s, e) =>
            {
                // SelectedIndex is -1 when the list is empty or nothing is chosen.
                if (TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex == -1)
                    return;
                var conn =
                    (ScriptNodeConnection)TiltedEditorForm.Instance.nodeConnectionList
                        .Items[TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex];
                TiltedEditorForm.Instance.nodeConnectionDelay.Value = conn.Delay;
            };

            // Writes the edited delay into the connection currently chosen in the list.
            TiltedEditorForm.Instance.nodeConnectionDelay.ValueChanged += (s, e) =>
            {
                // Update disables this control unless exactly one node with connections is
                // selected, so edits reach only that node's listed connection.
                if (!TiltedEditorForm.Instance.nodeConnectionDelay.Enabled)
                    return;

                var conn =
                    (ScriptNodeConnection)TiltedEditorForm.Instance.nodeConnectionList
                        .Items[TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex];
                conn.Delay = (int)TiltedEditorForm.Instance.nodeConnectionDelay.Value;
            };

            // Copies the trigger count to every selected node.
            TiltedEditorForm.Instance.nodeTriggerTimes.ValueChanged += (s, e) =>
            {
                if (!TiltedEditorForm.Instance.nodeTriggerTimes.Enabled)
                    return;
                // Update sets selectedItems to null while it loads selNode's count into this
                // control. The handler then returns here, so that load does not overwrite the
                // counts of the other selected nodes.
                if (this.selectedItems == null)
                    return;
                int times = (int)TiltedEditorForm.Instance.nodeTriggerTimes.Value;
                foreach (var item in this.selectedItems)
                    ((BaseScriptNode)item).TriggerTimes = times;
            };
        }

        public override void Deselected()
        {
            base.Deselected();
            // Leaving the layer ends world-object picking mode, so OnDraw stops drawing the
            // picking frame and Update stops treating clicks as picks.
            this.settingWorldObjectParam = null;
        }

        public override void Clear()
        {
            base.Clear();

            // Also ends picking mode alongside the base reset.
            this.settingWorldObjectParam = null;
        }

        public override IEnumerable GetSelectableObjects()
        {
            // Prefers the unfiltered script list and falls back to the list box items when that
            // list is null.
            return (IEnumerable)TiltedEditorForm.Instance.unfilteredScripts ?? TiltedEditorForm.Instance.scriptingListBox.Items;
        }

        public override ListBox GetObjectListBox()
        {
            return TiltedEditorForm.Instance.scriptingListBox;
        }

        public override List<WorldObject> OnGetRenderables(Camera cam, WorldNode world)
        {
            // Returns no list; script nodes and effects are drawn directly in OnDraw.
            return null;
        }

        public override void OnDraw(Camera cam, WorldNode world, MouseEditorState mouseState, DrawState drawState)
        {
            // All drawing happens in the PostAll pass; every other pass returns at once.
            if (drawState != DrawState.PostAll)
                return;
    
            // Draw world items
            List<BaseScriptNode> items = new List<BaseScriptNode>();
            // Collects script nodes from every leaf, skipping those that have a Prefab.
            world.ExecuteOnAllChildLeafs((WorldNodeLeaf leaf) =>
            {
                foreach (var item in leaf.AllItems())
                    if (IsValidItem(item) && item.Prefab == null)
                        items.Add((BaseScriptNode)item);
            });

            // Orders by Layer, then by Y, so within a layer lower nodes are drawn later. Update's
            // picking sorts the opposite way, so the last-drawn item is tested first.
            items.Sort((a, b) =>
            {
                if (a.Layer == b.Layer)
                    return a.Position.Y.CompareTo(b.Position.Y);
                else
                    return a.Layer.CompareTo(b.Layer);
            });

            drawer.Begin();

            // The connection chosen in the side list, highlighted below when it belongs to
            // selNode.
            ScriptNodeConnection hoverConn = null;
            if (TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex != -1)
                hoverConn =
                    (ScriptNodeConnection)
                    TiltedEditorForm.Instance.nodeConnectionList.Items[TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex];

            foreach (var item in items)
            {
                if (item.Hidden)
                    continue;

                // Anchors the sprite at bottom centre: the rectangle moves left by half its scaled
                // width and up by its full scaled height. Example: a 32x16 frame at scale 0.5 on a
                // node at (10,10) gives top-left (2,2) and size 16x8.
                var pos = item.Position - new Vector2(item.Sprite.Frame.Width * item.Sprite.Scale / 2, item.Sprite.Frame.Height * item.Sprite.Scale);
                var tex = item.Sprite.Texture;
                drawer.DrawSprite(tex, new RectangleF(pos.X, pos.Y,
                                              item.Sprite.Frame.Width * item.Sprite.Scale, item.Sprite.Frame.Height * item.Sprite.Scale),
                                              new Rectangle(item.Sprite.Frame.X, item.Sprite.Frame.Y, item.Sprite.Frame.Width, item.Sprite.Frame.Height),
                                              item.Color);
            }

            // Lines scale with zoom but stay at least 1 thick. ScaleFact 40 gives 2; ScaleFact 10
            // gives 0.5, which is clamped to 1.
            float lineThickness = Math.Max(1, 0.05f * cam.ScaleFact);
            foreach (var item in items)
            {
                if (item.Hidden)
                    continue;
               
                // Ring smoothness grows with zoom but never drops under 5 segments.
                int segs = (int)Math.Max(5, 0.5f * cam.ScaleFact);
                // Each node is marked by a ring of radius 0.75 in its own colour.
                drawer.DrawCircle(item.Position, 0.75f, lineThickness,
                    segs, item.Color);
                // Arrows run from a node to each node in its Connections list; connections to
                // hidden nodes are skipped.
                if (item.Connections != null)
                    foreach (var conn in item.Connections)
                    {
                        if (conn.ScriptNode.Hidden)
                            continue;

                        // Vector from the target back to this node. It is scaled to length 0.75 so
                        // that both arrow ends stop on the 0.75 rings.
                        var arrowVec = item.Position - conn.ScriptNode.Position;
                        float arrowLen = arrowVec.Length;
                        // Nodes 1.5 or less apart have touching or overlapping rings and would get
                        // a reversed arrow, so none is drawn. Example: node at (0,0) and target at
                        // (3,0) give arrowVec (-0.75,0), so the arrow runs from (0.75,0) to
                        // (2.25,0).
                        if (arrowLen > 1.5f) {
                            arrowVec = (arrowVec / arrowLen) * 0.75f;
                            var from = item.Position - arrowVec;
                            var to = conn.ScriptNode.Position + arrowVec;
                            Color col = item.Color;
                            float thickness = 1;
                            // The connection chosen in the list is drawn twice as thick and 1.5
                            // times brighter per channel, clamped to 255: a red of 100 becomes
                            // 150, and 200 becomes 255.
                            if (hoverConn == conn && selNode == item){
                                thickness *= 2;
                                col = new Color(Math.Min(255, (int)(col.R * 1.5f)), Math.Min(255, (int)(col.G * 1.5f)), Math.Min(255, (int)(col.B * 1.5f)));
                            }
                            // Arrow width follows the zoom-scaled lineThickness; 0.75 matches the
                            // ring radius.
                            drawer.DrawArrow(from, to, thickness * lineThickness, 0.75f, col);
                        }
                    }
            }

            foreach (var item in items)
            {
                if (item.Hidden)
                    continue;

                // Circle shapes keep their diameter in the first parameter, so half of it is the
                // radius. Outline segments grow with radius and zoom, with a minimum of 5.
                if (item is CircleShape) {
                    var radius = (float)item.Parameters[0].Value / 2f;
                    int segs = (int)Math.Max(5, radius * cam.ScaleFact * 0.75f);
                    bool isSelected = selectedItems.Contains(item);
                    int thickness = isSelected ? 3 : 2;
                    // Selected shapes are drawn opaque and thicker; the others are half
                    // transparent with alpha 127.
                    var col = isSelected ? Color.AliceBlue : new Color(Color.AliceBlue, (byte)127);
                    drawer.DrawCircle(item.Position, radius, thickness * lineThickness, segs, col);
                } if (item is RectangleShape) {
                    // Rectangle shapes read width and height from their first two parameters, and
                    // the outline is centred on the node.
                    var width = (float)item.Parameters[0].Value;
                    var height = (float)item.Parameters[1].Value;
                    var pos = new Vector2(item.Position.X - width / 2, item.Position.Y - height / 2);
                    bool isSelected = selectedItems.Contains(item);
                    int thickness = isSelected ? 3 : 2;
                    var col = isSelected ? Color.AliceBlue : new Color(Color.AliceBlue, (byte)127);
                    drawer.DrawRectangle(pos, width, height, thickness * lineThickness, col);
                }
            }

            // Ending and restarting the batch submits the rings, arrows and outlines before the
            // reference arrows.
            drawer.End();
            drawer.Begin();

            // Dash setting for static references, at least 1; dynamic references below use half of
            // it.
            int strength = Math.Max(1, (int)(cam.ScaleFact * 0.5f));
            foreach (var item in items)
            {
                if (item.Hidden || item.Parameters == null)
                    continue;

                // Dashed arrows point from a node to each world object that its world-object
                // parameters reference.
                foreach (var param in item.Parameters)
                    if (param is WorldObjectScriptNodeParameter)
                    {
                        var tmp = param as WorldObjectScriptNodeParameter;
                        // Static references point at the referenced objects themselves, with the
                        // same 1.5 distance rule as connections.
                        foreach (var obj in tmp.EnumerateStatic())
                        {
                            var arrowVec = item.Position - obj.Position;
                            float arrowLen = arrowVec.Length;
                            if (arrowLen > 1.5f) {
                                arrowVec = (arrowVec / arrowLen) * 0.75f;
                                var from = item.Position - arrowVec;
                                var to = obj.Position + arrowVec;
                                drawer.DrawDashedArrow(from, to, strength,
                                    lineThickness, 0.5f, item.Color);
                            }
                            // For a selected node, each referenced object is also boxed in the
                            // node's colour.
                            if (selectedItems.Contains(item))
                                drawer.DrawRectangle(new Vector2(obj.Position.X - obj.Size.X,
                                        obj.Position.Y - obj.Size.Y),
                                        obj.Size.Width, obj.Size.Height, Math.Max(1, 0.033f * cam.ScaleFact), item.Color);
                        }
                        // Dynamic references point at the owner of each referenced list. They use
                        // half the dash setting and 1.5 times the line width so they look
                        // different from static ones.
                        foreach (var list in tmp.EnumerateDynamic())
                        {
                            var owner = list.Owner;
                            var arrowVec = item.Position - owner.Position;
                            float arrowLen = arrowVec.Length;
                            if (arrowLen > 1.5f) {
                                arrowVec = (arrowVec / arrowLen) * 0.75f;
                                var from = item.Position - arrowVec;
                                var to = owner.Position + arrowVec;
                                drawer.DrawDashedArrow(from, to, strength / 2, 
                                    lineThickness * 1.5f, 0.5f, item.Color);
                            }
                            if (selectedItems.Contains(item))
                                drawer.DrawRectangle(new Vector2(owner.Position.X - owner.Size.X,
                                    owner.Position.Y - owner.Size.Y),
                                    owner.Size.Width,
                                    owner.Size.Height, Math.Max(1, 0.033f * cam.ScaleFact), item.Color);
                        }
                    }
            }

            drawer.End();

            // Selected node sprites are drawn again with additive blending and a gray tint, which
            // brightens them over the first pass.
            drawer.Begin(null, BlendMode.Additive);
            foreach (var item in selectedItems)
            {
                var pos = item.Position - new Vector2(item.Sprite.Frame.Width * item.Sprite.Scale / 2,
                    item.Sprite.Frame.Height * item.Sprite.Scale);
                var tex = item.Sprite.Texture;
                drawer.DrawSprite(tex, new RectangleF(pos.X, pos.Y,
                                              item.Sprite.Frame.Width * item.Sprite.Scale,
                                              item.Sprite.Frame.Height * item.Sprite.Scale),
                                              new Rectangle(item.Sprite.Frame.X, item.Sprite.Frame.Y,
                                                            item.Sprite.Frame.Width, item.Sprite.Frame.Height),
                                              Color.Gray);
            }
            drawer.End();

            drawer.Begin();
            // A lime green box one unit wide around each selected node, sized from its scaled
            // sprite frame.
            foreach (var item in selectedItems)
                drawer.DrawRectangle(new Vector2(item.Position.X - item.Size.X / 2,
                                                 item.Position.Y - item.Size.Y / 2),
                                     item.Sprite.Frame.Width * item.Sprite.Scale,
                                     item.Sprite.Frame.Height * item.Sprite.Scale,
                                     1, Color.LimeGreen);
            drawer.End();

            // Draw effects
            List<WorldEffect> effects = new List<WorldEffect>();
            // World effects are drawn in this layer too, sorted the same way and untinted.
            world.ExecuteOnAllChildLeafs((WorldNodeLeaf leaf) =>
            {
                foreach (var item in leaf.AllItems())
                    if (item is WorldEffect)
                        effects.Add((WorldEffect)item);
            });

            effects.Sort((a, b) =>
            {
                if (a.Layer == b.Layer)
                    return a.Position.Y.CompareTo(b.Position.Y);
                return a.Layer.CompareTo(b.Layer);
            });

            drawer.Begin();

            foreach (var item in effects)
            {
                if (item.Hidden)
                    continue;

                var tex = item.Sprite.Texture;
                var pos = item.Position - new Vector2(item.Sprite.Frame.Width * item.Sprite.Scale / 2,
                    item.Sprite.Frame.Height * item.Sprite.Scale);
                drawer.DrawSprite(tex, new RectangleF(pos.X, pos.Y,
                                              item.Sprite.Frame.Width * item.Sprite.Scale,
                                              item.Sprite.Frame.Height * item.Sprite.Scale),
                                              new Rectangle(item.Sprite.Frame.X, item.Sprite.Frame.Y,
                                                            item.Sprite.Frame.Width, item.Sprite.Frame.Height),
                                              Color.White);
            }

            drawer.End();

            // Selection
            if (mouseState.LeftDown && Active && !TiltedEditorForm.Instance.KeyFilter.IsAltPressed() &&
                !this.moving && this.settingWorldObjectParam == null)
            {
                // The drag box appears only without Alt, while not moving items and outside
                // picking mode. Min and max make the size non-negative whichever way the mouse is
                // dragged: press (5,2) with the mouse at (1,4) gives corner (1,2) and size 4x2.
                float minX = Math.Min(pressPos.X, mouseState.WorldPos.X);
                float minY = Math.Min(pressPos.Y, mouseState.WorldPos.Y);
                float sizeX = Math.Max(pressPos.X, mouseState.WorldPos.X) - minX;
                float sizeY = Math.Max(pressPos.Y, mouseState.WorldPos.Y) - minY;

                drawer.Begin();

                drawer.DrawRectangle(new Vector2(minX, minY), sizeX, sizeY, 2f, 
                    Color.LimeGreen);

                drawer.End();
            }

            // A thick turquoise frame around the whole view signals that picking mode is active.
            if (this.settingWorldObjectParam != null)
            {
                drawer.Begin();
                // The frame is the camera's own rectangle, so it follows panning and zoom.
                drawer.DrawRectangle(new Vector2(cam.X, cam.Y), cam.W, cam.H, 16f, Color.DarkTurquoise);

                drawer.End();
            }
        }


        public override void Update(int ms, Camera cam, MouseEditorState mouseState, WorldNode world)
        {
            // An inactive layer does nothing, not even the panel refresh.
            if (!this.Active)
                return;

            #region Handle custom picking logic (for world object picking)
            // Pick World objects
            if (settingWorldObjectParam != null && settingWorldObjectParam.Count > 0)
            {
                // Items are picked only on a left press or right release; otherwise items stays
                // null, and the branches that read it do not run.
                List<WorldObject> items = null;
                if (mouseState.LeftPress || mouseState.RightRelease)
                {
                    items = new List<WorldObject>();
                    // A zero-size rectangle at the mouse picks whatever lies under that point.
                    world.PickObject(items, new RectangleF(mouseState.WorldPos.X, mouseState.WorldPos.Y, 0, 0));
                    // Highest layer and largest Y come first, the reverse of OnDraw's order, so
                    // the first clicked match is the item drawn on top.
                    items.Sort((a, b) =>
                    {
                        if (a.Layer == b.Layer)
                            return b.Position.Y.CompareTo(a.Position.Y);
                        else
                            return b.Layer.CompareTo(a.Layer);
                    });
                }

                // A right press is only marked as consumed; the right release in the next branch
                // does the work.
                if (mouseState.RightPress)
                    this.lmbConsumed = true;
                else if (mouseState.RightRelease)
                {
                    // Right-clicking a script node that exposes world-object collections offers a
                    // menu of those collections.
                    BaseScriptNode hit = null;
                    foreach (var item in items)
                        if (item is BaseScriptNode && ((BaseScriptNode)item).WorldObjectCollections != null && this.ItemClicked(mouseState.WorldPos, item))
                        {
                            hit = (BaseScriptNode)item;
                            break;
                        }

                    if (hit != null)
                    {
                        var menuItems = new List<MenuItem>();
                        for (int i = 0; i < hit.WorldObjectCollections.Length; i++)
                        {
                            var coll = hit.WorldObjectCollections[i];
                            var item = new MenuItem(coll.Name);
                            // Ctrl is read when the menu is built, not when an entry is clicked.
                            // With Ctrl the collection is removed from every picked parameter;
                            // otherwise it is added.
                            var ctrl = TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed();
                            item.Click += (s, e) =>
                            {
                                foreach (var set in settingWorldObjectParam)
                                {
                                    if (!ctrl)
                                        set.AddNode(coll);
                                    else
                                        set.RemoveNode(coll);
                                }
                            };
                            menuItems.Add(item);
                        }

                        // The menu opens over the game view at the mouse's screen position.
                        var menu = new ContextMenu(menuItems.ToArray());
                        var ctrl2 = TiltedEditorForm.Instance.gameView;
                        menu.Show(ctrl2, mouseState.Pos);
                    }

                    this.lmbConsumed = true;
                }
                else if (mouseState.LeftPress)
                {
                    // A left click takes the topmost object that the first parameter's IsValid
                    // accepts and adds it to every picked parameter, or removes it with Ctrl. The
                    // first parameter decides for all because the parameters share one slot across
                    // nodes of one producer.
                    WorldObject hit = null;
                    foreach (var item in items)
                        if (settingWorldObjectParam[0].IsValid(item) && this.ItemClicked(mouseState.WorldPos, item))
                        {
                            hit = item;
                            break;
                        }

                    if (hit != null)
                    {
                        foreach (var set in settingWorldObjectParam)
                        {
                            if (!TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
                                set.AddNode(hit);
                            else
                                set.RemoveNode(hit);
                        }
                    }
                    this.lmbConsumed = true;
                }

                // Space empties every picked parameter.
                if (TiltedEditorForm.Instance.KeyFilter.IsKeyPressed(Keys.Space))
                {
                    foreach (var set in settingWorldObjectParam)
                        set.ClearNodes();
                }

                if (TiltedEditorForm.Instance.KeyFilter.IsKeyPressed(Keys.Escape))
                {
                    // Escape ends picking mode and records one history entry for the whole
                    // session. Clearing selNode and the panel makes the section below rebuild the
                    // panel for the current selection.
                    TiltedEditorForm.Instance.AddHistory("Changed \"" + settingWorldObjectParam[0].Name + "\"");
                    settingWorldObjectParam = null;
                    selNode = null;
                    TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Clear();
                }
            }
            else if (mouseState.LeftPress && TiltedEditorForm.Instance.KeyFilter.IsAltPressed() &&
                TiltedEditorForm.Instance.KeyFilter.IsCtrlPressed())
            {
                // Pick Connection endpoints
                List<WorldObject> items = new List<WorldObject>();
                // Alt+Ctrl+left click toggles a connection from each other selected node to the
                // node under the mouse.
                world.PickObject(items, new RectangleF(mouseState.WorldPos.X, mouseState.WorldPos.Y, 0, 0));
                // Same topmost-first order as in picking mode.
                items.Sort((a, b) =>
                {
                    if (a.Layer == b.Layer)
                        return b.Position.Y.CompareTo(a.Position.Y);
                    else
                        return b.Layer.CompareTo(a.Layer);
                });

                // Only the first clicked script node that has a Connections list and no Prefab is
                // used; the break at the end stops after it.
                foreach (var item in items)
                    if (IsValidItem(item) && ItemClicked(mouseState.WorldPos, item) && ((BaseScriptNode)item).Connections != null && item.Prefab == null)
                    {
                        foreach (var obj in selectedItems)
                            if (obj != item)
                            {
                                var from = (BaseScriptNode)item;
                                var to = (BaseScriptNode)obj;
                                if (to.Connections != null)
                                {
                                    bool found = false;
                                    // An existing connection to the clicked node is removed;
                                    // otherwise a new one with delay 0 is added, so the same
                                    // gesture both connects and disconnects.
                                    foreach (var conn in to.Connections)
                                        if (conn.ScriptNode == from)
                                        {
                                            to.Connections.Remove(conn);
                                            found = true;
                                            // Leaving the loop right after Remove stops the
                                            // foreach before it continues over a list that has
                                            // just changed, which would throw.
                                            break;
                                        }
                                    if (!found)
                                        to.Connections.Add(new ScriptNodeConnection(from, 0));
                                }
                            }

                        // Clearing selNode forces the panel and connection list to be rebuilt
                        // below.
                        this.selNode = null;
                        TiltedEditorForm.Instance.AddHistory("Connected " + this.ActionObjectName);
                        break;
                    }
            }
            #endregion

            // The base layer runs after the custom picking, which has already set lmbConsumed for
            // the clicks it handled.
            base.Update(ms, cam, mouseState, world);

            #region Update Information
            // sameType is true only for a non-empty selection whose items all share one Producer.
            // The panel is shown only then, because the parameter edits below index every selected
            // node by the same position.
            bool sameType = true;
            if (selectedItems.Count > 0) {
                var producer = selectedItems[0].Producer;
                foreach (var item in selectedItems)
                    if (item.Producer != producer)
                    {
                        sameType = false;
                        break;
                    }
            } else {
                sameType = false;
            }

            if (!sameType || selectedItems.Count == 0)
            {
                // Disables and empties the node panel once, when the selection stops qualifying.
                if (selNode != null)
                {
                    selNode = null;
                    TiltedEditorForm.Instance.nodeEnabled.Enabled = false;
                    TiltedEditorForm.Instance.nodeGroupBox.Text = "";
                    TiltedEditorForm.Instance.nodeConnectionList.Enabled = false;
                    TiltedEditorForm.Instance.nodeConnectionDelay.Enabled = false;
                    TiltedEditorForm.Instance.nodeTriggerTimes.Enabled = false;
                    TiltedEditorForm.Instance.nodeLb1.Enabled = false;
                    TiltedEditorForm.Instance.nodeLb2.Enabled = false;
                    TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Clear();
                }
                return;
            }

            // The panel is rebuilt only when the last selected item changes, not every frame.
            if (!sameType || selNode == selectedItems[selectedItems.Count - 1])
                return;

            selNode = (BaseScriptNode)selectedItems[selectedItems.Count - 1];
            TiltedEditorForm.Instance.nodeEnabled.Enabled = true;

            // Tri-state of Enabled over the selection: all true gives Checked, all false gives
            // Unchecked, and any mix gives Indeterminate. Example: [true, true, false] becomes
            // null at the third item.
            bool? commonEnabled = null;
            foreach (var item in selectedItems)
            {
                bool val = ((BaseScriptNode)item).Enabled;
                if (commonEnabled != null && commonEnabled.Value != val)
                {
                    commonEnabled = null;
                    break;
                }
                else
                    commonEnabled = val;
            }

            // Any CheckedChanged this raises reaches the constructor's handler, which either
            // returns for Indeterminate or finds nothing to change and adds no history.
            if (commonEnabled != null)
                TiltedEditorForm.Instance.nodeEnabled.CheckState = commonEnabled.Value ? CheckState.Checked : CheckState.Unchecked;
            else
                TiltedEditorForm.Instance.nodeEnabled.CheckState = CheckState.Indeterminate;

            // The group box is titled with the producer's name.
            TiltedEditorForm.Instance.nodeGroupBox.Text = selNode.Producer.Name;

            // Connection delays are editable only when exactly one node is selected and it has
            // connections.
            if (selNode.Connections == null || selNode.Connections.Count == 0 ||
                selectedItems.Count > 1)
            {
                TiltedEditorForm.Instance.nodeConnectionDelay.Enabled = false;
                TiltedEditorForm.Instance.nodeConnectionList.Enabled = false;
            }
            else
            {
                TiltedEditorForm.Instance.nodeConnectionDelay.Enabled = true;
                TiltedEditorForm.Instance.nodeConnectionList.Enabled = true;
                TiltedEditorForm.Instance.nodeConnectionList.Items.Clear();
                foreach (var item in selNode.Connections)
                    TiltedEditorForm.Instance.nodeConnectionList.Items.Add(item);
                // Choosing the last connection raises SelectedValueChanged, which loads that
                // connection's delay into the numeric field.
                TiltedEditorForm.Instance.nodeConnectionList.SelectedIndex = TiltedEditorForm.
                    Instance.nodeConnectionList.Items.Count - 1;
            }

            TiltedEditorForm.Instance.nodeTriggerTimes.Enabled = true;
            TiltedEditorForm.Instance.nodeLb1.Enabled = true;
            TiltedEditorForm.Instance.nodeLb2.Enabled = true;

            // selectedItems is null while the trigger count is loaded, so the nodeTriggerTimes
            // handler returns early instead of copying selNode's count to every selected node.
            var tmpSel = selectedItems;
            selectedItems = null;
            TiltedEditorForm.Instance.nodeTriggerTimes.Value = selNode.TriggerTimes;
            selectedItems = tmpSel;

            #endregion
            #region Rebuild Script Properties
            // Layout is suspended while all controls are recreated, then applied once at the end.
            TiltedEditorForm.Instance.scriptPropertiesPanel.SuspendLayout();
            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Clear();

            // boff is the vertical position of the next row of controls.
            var boff = 0;
            // Playable nodes get Play and Stop buttons on the first row. Play stops the node first
            // and passes whether Shift is held.
            if (selNode is IPlayableScriptNode)
            {
                var button = new Button();
                button.Name = "Play";
                button.Text = "Play";
                button.Width = 75;
                button.Location = new Point(0, 0);
                button.Click += (s, e) =>
                {
                    ((IPlayableScriptNode)selNode).Stop(world);
                    ((IPlayableScriptNode)selNode).Play(world, Control.ModifierKeys == Keys.Shift);
                };
                var button2 = new Button();
                button2.Name = "Stop";
                button2.Text = "Stop";
                button2.Width = 75;               
                button2.Location = new Point(80, 0);
                button2.Click += (s, e) =>
                {
                    ((IPlayableScriptNode)selNode).Stop(world);
                };
                TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(button);
                TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(button2);
                // Parameter rows start 10 below the buttons.
                boff += button.Height + 10;
            }

            if (selNode.Parameters != null)
            {
                // paramNum is the parameter's index. Each handler copies it so that it writes the
                // same slot on every selected node.
                var paramNum = 0;
                foreach (var value in selNode.Parameters)
                {
                    int heightOffset = 0;

                    // Combo box for a fixed or free-text choice, plus a "..." button that opens a
                    // ListPicker.
                    if (value is MultiChoiceScriptNodeParameter)
                    {
                        EventHandler changeName = null;
                        var label = new Label();
                        label.Name = value.Name;
                        label.Text = value.Name + ":";
                        label.Width = 65;
                        label.Location = new Point(0, boff + 2);
                        var dropDown = new ComboBox();
                        dropDown.Name = value.Name;
                        dropDown.Items.AddRange((object[])((MultiChoiceScriptNodeParameter)value).Values);
                        dropDown.Width = 200;
                        dropDown.Location = new Point(65, boff);
                        var tmpP = value;
                        var tmpPi = paramNum;
                        // Without custom text, only listed values may be chosen. The current value
                        // is selected before the handlers are attached, so building the panel
                        // writes nothing back and adds no history.
                        if (!((MultiChoiceScriptNodeParameter)value).CustomText)
                        {
                            dropDown.DropDownStyle = ComboBoxStyle.DropDownList;
                            dropDown.SelectedItem = value.Value;
                        }
                        else
                        {
                            // Editable combo: every text change is written to all selected nodes
                            // as a string.
                            dropDown.DropDownStyle = ComboBoxStyle.DropDown;
                            dropDown.Text = (string)value.Value;
                            dropDown.TextChanged += changeName ?? (changeName = (s, e) =>
                            {
                                foreach (var item in selectedItems)
                                    ((BaseScriptNode)item).Parameters[tmpPi].Value = dropDown.Text;
                                TiltedEditorForm.Instance.AddHistory("Changed \"" + tmpP.Name + "\" to " + dropDown.Text);
                            });
                        }
                        // Choosing a listed entry stores the entry object itself in every selected
                        // node.
                        dropDown.SelectedIndexChanged += (s, e) =>
                        {
                            foreach (var item in selectedItems)
                                ((BaseScriptNode)item).Parameters[tmpPi].Value = dropDown.SelectedItem;
                            TiltedEditorForm.Instance.AddHistory("Changed \"" + tmpP.Name + "\"");
                        };
                        var showMoreBut = new Button();
                        showMoreBut.Name = "pick";
                        showMoreBut.Text = "...";
                        showMoreBut.Width = 25;
                        showMoreBut.Location = new Point(265, boff - 1);
                        // A confirmed pick sets SelectedItem; when that changes the selection,
                        // SelectedIndexChanged applies the value to the selected nodes.
                        showMoreBut.Click += (s, e) =>
                        {
                            var listPicker = new ListPicker(tmpP.Name, (object[])((MultiChoiceScriptNodeParameter)tmpP).Values,
                                tmpP.Value);
                            if (listPicker.ShowDialog() == DialogResult.OK)
                                dropDown.SelectedItem = listPicker.PickedEntry;
                        };
                        // Row height comes from the combo box, the tallest control in the row.
                        heightOffset = dropDown.Height;
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(dropDown);
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(showMoreBut);
                    }
                    else if (value is WorldObjectScriptNodeParameter)
                    {
                        var label = new Label();
                        label.Name = value.Name;
                        label.Text = value.Name + ":";
                        label.Width = 65;
                        label.Location = new Point(0, boff + 2);
                        var button = new Button();
                        button.Name = value.Name;
                        // The button shows the parameter's ToString text, built when the panel is
                        // rebuilt.
                        button.Text = value.ToString();
                        button.Width = 100;
                        button.Location = new Point(65, boff);
                        heightOffset = button.Height;
                        var tmpPi = paramNum;
                        // Clicking starts picking mode with this parameter slot from each selected
                        // node. Update then routes world clicks to those slots until Escape.
                        button.Click += (s, e) =>
                        {
                            settingWorldObjectParam = new List<WorldObjectScriptNodeParameter>();
                            foreach (var item in selectedItems)
                                settingWorldObjectParam.Add((WorldObjectScriptNodeParameter)((BaseScriptNode)item).Parameters[tmpPi]);
                        };
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(button);
                    }
                    else if (value is BooleanScriptNodeParameter)
                    {
                        var label = new Label();
                        label.Name = value.Name;
                        label.Text = value.Name + ":";
                        label.Width = 65;
                        label.Location = new Point(0, boff + 2);
                        var checkBox = new CheckBox();
                        checkBox.Name = value.Name;
                        // Checked is set before the handler is attached, so the initial state is
                        // not written back.
                        checkBox.Checked = (bool)value.Value;
                        checkBox.Location = new Point(65, boff);
                        heightOffset = label.Height;
                        var tmp = value;
                        var tmpPi = paramNum;
                        checkBox.CheckedChanged += (s, e) =>
                        {
                            foreach (var item in selectedItems)
                                ((BaseScriptNode)item).Parameters[tmpPi].Value = checkBox.Checked;
                            TiltedEditorForm.Instance.AddHistory("Changed \"" + tmp.Name + "\"");
                        };
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(checkBox);
                    }
                    else if (value is FloatScriptNodeParameter)
                    {
                        var f = (FloatScriptNodeParameter)value;
                        var label = new Label();
                        label.Name = value.Name;
                        label.Text = value.Name + ":";
                        label.Width = 65;
                        label.Location = new Point(0, boff + 2);
                        var num = new NumericUpDown();
                        num.Name = value.Name;
                        // Minimum and Maximum are set before Value, because NumericUpDown rejects
                        // a Value outside its current range, which defaults to 0 to 100.
                        num.Minimum = Convert.ToDecimal(f.MinValue);
                        num.Maximum = Convert.ToDecimal(f.MaxValue);
                        num.Value = Convert.ToDecimal((float)value.Value);
                        num.Increment = new decimal(1);
                        // Two decimals and a step of 1; the value is stored back as a float.
                        num.DecimalPlaces = 2;
                        num.Width = 75;
                        num.Location = new Point(65, boff);
                        heightOffset = num.Height;
                        var tmpPi = paramNum;
                        num.ValueChanged += (s, e) =>
                        {
                            foreach (var item in selectedItems)
                                ((BaseScriptNode)item).Parameters[tmpPi].Value = (float)num.Value;
                            TiltedEditorForm.Instance.AddHistory("Changed \"" + f.Name + "\"");
                        };
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(num);
                    }
                    else if (value is IntegerScriptNodeParameter)
                    {
                        var i = (IntegerScriptNodeParameter)value;
                        var label = new Label();
                        label.Name = value.Name;
                        label.Text = value.Name + ":";
                        label.Width = 65;
                        label.Location = new Point(0, boff + 2);
                        var num = new NumericUpDown();
                        num.Name = value.Name;
                        num.Minimum = Convert.ToDecimal(i.MinValue);
                        num.Maximum = Convert.ToDecimal(i.MaxValue);
                        num.Value = Convert.ToDecimal((int)value.Value);
                        // Integer values step by 25 and show no decimals; the value is stored back
                        // as an int.
                        num.Increment = new decimal(25);
                        num.DecimalPlaces = 0;
                        num.Width = 75;
                        num.Location = new Point(65, boff);
                        heightOffset = num.Height;
                        var tmpPi = paramNum;
                        num.ValueChanged += (s, e) =>
                        {
                            foreach (var item in selectedItems)
                                ((BaseScriptNode)item).Parameters[tmpPi].Value = (int)num.Value;
                            TiltedEditorForm.Instance.AddHistory("Changed \"" + i.Name + "\"");
                        };
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(num);
                    }
                    else if (value is BitfieldScriptNodeParameter)
                    {
                        var bf = (BitfieldScriptNodeParameter)value;
                        var label = new Label();
                        label.Name = value.Name;
                        label.Text = value.Name + ":";
                        label.Width = 65;
                        label.Location = new Point(0, boff + 2);
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                        var tmpPi = paramNum;
                        // One checkbox per named bit, stacked under the label. heightOffset grows
                        // with each box, so the next row starts below the last one.
                        for (int j = 0; j < bf.Bits.Length; j++)
                        {
                            var bit = bf.Bits[j];
                            var checkbox = new CheckBox();
                            checkbox.Name = bit;
                            checkbox.Text = bit;
                            checkbox.Checked = bf.IsSet(j);
                            checkbox.Location = new Point(65, boff + heightOffset);
                            heightOffset += checkbox.Height;
                            // A for-loop variable is shared by all iterations, so each handler
                            // captures its own copy of the index.
                            var bitIndex = j;
                            checkbox.CheckedChanged += (s, e) =>
                            {
                                // Changes only this bit in every selected node's bitfield.
                                foreach (var item in selectedItems)
                                    ((BitfieldScriptNodeParameter)((BaseScriptNode)item).Parameters[tmpPi]).SetBit(bitIndex, checkbox.Checked);

                                TiltedEditorForm.Instance.AddHistory("Changed \"" + bf.Name + "/" + bit + "\"");
                            };
                            TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(checkbox);
                        }
                    }
                    else if (value is StringScriptNodeParameter)
                    {
                        var label = new Label();
                        label.Name = value.Name;
                        label.Text = value.Name + ":";
                        label.Width = 65;
                        label.Location = new Point(0, boff + 2);
                        var str = new TextBox();
                        str.Name = value.Name;
                        str.Text = (string)value.Value;
                        str.Width = 200;
                        str.Location = new Point(65, boff);
                        heightOffset = str.Height;
                        var tmpPi = paramNum;
                        var tmp = value;
                        // Each keystroke writes the full text to every selected node and adds a
                        // history entry.
                        str.TextChanged += (s, e) =>
                        {
                            foreach (var item in selectedItems)
                                ((BaseScriptNode)item).Parameters[tmpPi].Value = str.Text;
                            TiltedEditorForm.Instance.AddHistory("Changed \"" + tmp.Name + "\"");
                        };
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(str);
                    }
                    else if (value is InfoScriptNodeParameter)
                    {
                        // Read-only text aligned with the editors, with no handler.
                        var info = ((InfoScriptNodeParameter)value).Information;
                        var label = new Label();
                        label.Name = info;
                        label.Text = info;
                        label.Width = 200;
                        label.Location = new Point(65, boff + 2);
                        heightOffset = label.Height;
                        TiltedEditorForm.Instance.scriptPropertiesPanel.Controls.Add(label);
                    }

                    // paramNum advances for every parameter, even a type with no control, so
                    // indices stay aligned with the Parameters list. Rows are spaced 3 apart.
                    paramNum++;
                    boff = boff + heightOffset + 3;
                }
            }

            TiltedEditorForm.Instance.scriptPropertiesPanel.ResumeLayout(true);
            #endregion
        }

        public override WorldObject SpawnItem()
        {
            // Produces a new node at the origin from the chosen producer. It returns null when
            // nothing is chosen or the choice is not a BaseScriptProducer.
            var obj = TiltedEditorForm.Instance.scriptingListBox.SelectedItem as BaseScriptProducer;

            if (obj != null)
                return obj.Produce(Vector2.Zero);
            else
                return null;
        }

        public override void SelectItemType(IWorldItemProducer obj)
        {
            // If the producer is missing from the shown list, the filter text is cleared before it
            // is selected.
            if (!TiltedEditorForm.Instance.scriptingListBox.Items.Contains(obj))
                TiltedEditorForm.Instance.filterScripts.Text = "";
            TiltedEditorForm.Instance.scriptingListBox.SelectedItem = obj;
        }



        public override bool CheckIsValidItem(WorldObject obj)
        {
            // Any script node counts, including ones with a Prefab, which OnDraw skips.
            return obj is BaseScriptNode;
        }

        public override IWorldItemProducer GetItemProducer(string name)
        {
            // Linear search of the list box items by Name; the first match wins, and null is
            // returned when none match.
            foreach (IWorldItemProducer type in TiltedEditorForm.Instance.scriptingListBox.Items)
            {
                if (type.Name == name)
                    return type;
            }
            return null;
        }

        public void FillListbox(ListBox listBox, ScriptNodeTypeCollection nodeTypes)
        {
            // Kept for Load.
            this.nodeTypes = nodeTypes;

            foreach (var node in nodeTypes.GetTypes())
                listBox.Items.Add(node);
        }

        /// <summary>
        /// Moves or extends the selection one step forward. Without Shift it goes to the nodes the
        /// selection connects to; with Shift, to the static world objects its parameters reference.
        /// Example: if A is selected and connects to B and C, StepNext selects B and C.
        /// </summary>
        public void StepNext(bool ctrl, bool shift)
        {
            var newSel = new List<WorldObject>();

            if (!shift)
            {
                // Linked nodes
                foreach (var item in selectedItems)
                {
                    var node = item as BaseScriptNode;
                    if (node != null && node.Connections != null)
                        foreach (var conn in node.Connections)
                        {
                            // Skips anything already selected or already collected, so each object
                            // is added once.
                            if (!selectedItems.Contains(conn.ScriptNode) &&
                                !newSel.Contains(conn.ScriptNode))
                                newSel.Add(conn.ScriptNode);
                        }
                }
            }
            else
            {
                // Referenced world objects
                foreach (var item in selectedItems)
                {
                    var node = item as BaseScriptNode;
                    if (node != null && node.Parameters != null)
                        foreach (var _param in node.Parameters)
                        {
                            var param = _param as WorldObjectScriptNodeParameter;
                            if (param != null)
                                foreach (var obj in param.EnumerateStatic())
                                    if (!selectedItems.Contains(obj) &&
                                        !newSel.Contains(obj))
                                        newSel.Add(obj);
                        }
                }
            }

            // Without Ctrl the result replaces the selection; with Ctrl it is appended.
            if (!ctrl)
                selectedItems.Clear();
            selectedItems.AddRange(newSel);
        }

        /// <summary>
        /// Reverse step: scans the whole world for nodes that connect to, or with Shift reference,
        /// something selected.
        /// </summary>
        public void StepPrev(bool ctrl, bool shift)
        {
            var newSel = new List<WorldObject>();

            if (!shift)
            {
                // Linked nodes
                TiltedEditorForm.Instance.gameView.world.ExecuteOnAllChildLeafs((WorldNodeLeaf leaf) =>
                {
                    foreach (var item in leaf.AllItems())
                    {
                        var node = item as BaseScriptNode;
                        if (node != null && node.Connections != null)
                            foreach (var conn in node.Connections)
                            {
                                // A node qualifies once any of its connections targets a selected
                                // node; duplicates and already selected nodes are skipped.
                                if (selectedItems.Contains(conn.ScriptNode) &&
                                    !selectedItems.Contains(node) &&
                                    !newSel.Contains(node))
                                    newSel.Add(node);
                            }
                    }
                });
            }
            else
                // Referenced world objects
                TiltedEditorForm.Instance.gameView.world.ExecuteOnAllChildLeafs((WorldNodeLeaf leaf) =>
                {
                    foreach (var item in leaf.AllItems())
                    {
                        var node = item as BaseScriptNode;
                        if (node != null && node.Parameters != null)
                            foreach (var _param in node.Parameters)
                            {
                                var param = _param as WorldObjectScriptNodeParameter;
                                if (param != null)
                                    foreach (var obj in param.EnumerateStatic())
                                        if (selectedItems.Contains(obj) &&
                                            !selectedItems.Contains(node) &&
                                            !newSel.Contains(node))
                                            newSel.Add(node);
                            }
                    }
                });

            // Without Ctrl the result replaces the selection; with Ctrl it is appended.
            if (!ctrl)
                selectedItems.Clear();
            selectedItems.AddRange(newSel);
        }

        protected override void DoSave(SObject save, WorldNode world, WorldSaver.SaveFilter filter)
        {
            var saver = new WorldSaver(false);
            // Script nodes are stored under the "scripting" key of the save object.
            save["scripting"] = saver.SaveScriptNodes(world, filter, EnemyHiveMind.Instance.Camera);
        }

        public override void Load(WorldLoader loader, SObject save, WorldNode world)
        {
            // Loads with zero offset, using the types stored by FillListbox.
            loader.LoadScriptNodes(save, world, Vector2.Zero, nodeTypes, EnemyHiveMind.Instance.Camera, false);
            TiltedEditorForm.Instance.RefreshWorld();

            // Handle layer placement
            while (world.Parent != null)
                world = world.Parent;

            // After walking up to the root, this scan covers the whole tree and registers each
            // loaded script node with this layer.
            world.ExecuteOnAllChildLeafs((WorldNodeLeaf leaf) =>
            {
                foreach (var item in leaf.AllItems())
                {
                    var obj = item as BaseScriptNode;
                    if (obj != null)
                        WorldManagement.Instance.RegisterItem(this, obj);
                }
            });

        }
    }
}
