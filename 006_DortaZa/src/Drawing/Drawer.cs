/*
 * Batches 2D primitives (textured quads, colored triangles and colored lines) into fixed
 * client-side arrays and draws them through legacy OpenGL vertex arrays with GL.DrawArrays. Each
 * public Draw method first calls ConfigurePipe, which flushes the pending batch if the primitive
 * type, texture or line width changes or the batch is nearly full. The method then writes its
 * vertices at index pCount and increments pCount. FlushPipe picks the array layout for the batch
 * type, points GL at the arrays through SetGLStates and resets pCount. Begin sets blending and
 * binds an optional shader, and End draws what is still pending; the client-state and blend caches
 * are static, so every Drawer instance shares them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using OpenTK;

using OpenTK.Graphics.OpenGL;

using DortaZa.BitmapText;

namespace DortaZa.Drawing
{
    /// <summary>
    /// Each instance owns one pending batch. Queued primitives stay in the arrays until
    /// ConfigurePipe, DrawDashedArrow or End flushes them, so End must be called for the last batch
    /// to be drawn.
    /// </summary>
    public class Drawer
    {
        /// <summary>
        /// Number of entries in each vertex array. ConfigurePipe flushes once pCount*4 reaches
        /// pipeSz - 500 = 9500, which is pCount 2375. The 500 spare entries absorb the primitives a
        /// draw call adds after its single check.
        /// </summary>
        const int pipeSz = 10000;
        /// <summary>
        /// The data-carrying DrawSprite subtracts this from right and bottom source edges and adds
        /// it to left and top ones. At zero, texture coordinates fall exactly on the source
        /// rectangle's edges; the other DrawSprite overloads declare a local nudge with the same
        /// value.
        /// </summary>
        const float nudge = 0.0f;

        /// <summary>
        /// Allocates every array up front, so drawing itself never allocates. The starting state is
        /// an empty line batch at width 1, and because pCount is zero the first ConfigurePipe call
        /// does not flush.
        /// </summary>
        public Drawer()
        {
            v2_1 = new Vector2[pipeSz];
            v2_2 = new Vector2[pipeSz];
            v3_1 = new Vector3[pipeSz];
            v3_2 = new Vector3[pipeSz];
            v3_3 = new Vector3[pipeSz];
            v4_1 = new Vector4[pipeSz];
            pCount = 0;
            pType = PrimitiveType.PositionColorLines;
            lineWidth = 1.0f;

            // The switch counter is static, so only the first Drawer creates it and later
            // instances add to the same counts.
            if(textureSwitchData == null)
            {
                textureSwitchData = new Dictionary<TextureSwitchEntry, int>();
            }
        }

        /// <summary>
        /// Sets the blend function and shader for the calls that follow. Primitives still pending
        /// from earlier calls are drawn with whatever is bound when they are flushed, so End should
        /// come before a Begin that changes shader or blend mode. Only GL.BlendFunc is set here;
        /// this method does not enable blending itself.
        /// </summary>
        public void Begin(Shader shader = null, BlendMode blendMode = BlendMode.AlphaBlend)
        {
            // currentBlendMode is static, so the GL call is skipped if any Drawer already set this
            // mode. This relies on no other code changing the blend function.
            if (blendMode != currentBlendMode)
            {
                switch (blendMode)
                {
                    case BlendMode.AlphaBlend:
                        GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
                        break;
                    // Premultiplied: the source color already includes alpha, so it is added at
                    // full weight over dest * (1 - srcAlpha).
                    case BlendMode.PreMultiplied:
                        GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
                        break;
                    // Additive: src * srcAlpha is added to the destination, which is kept at full
                    // weight.
                    case BlendMode.Additive:
                        GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
                        break;
                    // Multiply: the result is dest * src color and the source term is zero, so
                    // source alpha has no effect.
                    case BlendMode.Multiply:
                        GL.BlendFunc(BlendingFactorSrc.Zero, BlendingFactorDest.SrcColor);
                        break;
                }

                currentBlendMode = blendMode;
            }

            // Stored so End knows whether to unbind. A null shader leaves whatever program is
            // bound untouched.
            currentShader = shader;
            if (shader != null) shader.Bind();
        }

        /// <summary>
        /// Flushes the remaining batch, even an empty one (DrawArrays with a count of zero). It
        /// unbinds the shader only if Begin was given one.
        /// </summary>
        public void End()
        {
            FlushPipe();

            if (currentShader != null) { Shader.Unbind(); currentShader = null; }
        }

        /// <summary>
        /// Saves both matrices, then sets an orthographic projection from 0 to 100 on both axes and
        /// an identity modelview. In that space DrawRenderTarget's quad from (0,0) to (100,100)
        /// covers the whole viewport. Modelview is left as the current mode, which StopDrawingRTs
        /// relies on.
        /// </summary>
        public void StartDrawingRTs()
        {
            GL.MatrixMode(MatrixMode.Projection);
            GL.PushMatrix();
            GL.LoadIdentity();
            GL.Ortho(0, 100.0, 0, 100.0, -1, 100.0);
            GL.MatrixMode(MatrixMode.Modelview);
            GL.PushMatrix();
            GL.LoadIdentity();
        }

        public void StopDrawingRTs()
        {
            // Pops in reverse order. The current mode is still Modelview from StartDrawingRTs, so
            // its matrix is restored first, then projection, and Modelview is made current again.
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Projection);
            GL.PopMatrix();
            GL.MatrixMode(MatrixMode.Modelview);
        }

        #region Implementation

        /// <summary>
        /// Draws every primitive written since the last flush, starting at index 0, then resets
        /// pCount so the next primitive overwrites the arrays from the start. It reads pType,
        /// currTex and lineWidth, so it must run before ConfigurePipe overwrites them.
        /// </summary>
        void FlushPipe()
        {
            // When currTex is null, texture id 0 is bound, which leaves no texture bound.
            uint textureId = currTex == null ? 0 : currTex.GLId;

            // Vertices per primitive depend on the type: 4 for quads, 3 for triangles and 2 for
            // lines, matching how each Draw method indexes the arrays.
            switch (pType)
            {
                case PrimitiveType.PositionTexCoordColorQuads:
                    SetGLStates(true, v2_1, v2_2, v4_1);
                    GL.BindTexture(TextureTarget.Texture2D, textureId);
                    GL.DrawArrays(BeginMode.Quads, 0, pCount * 4);
                    break;
                case PrimitiveType.PositionTexCoordColorColorColorQuads:
                    // Uses the Vector3 overload: v3_1 goes to the primary color array, v3_2 to the
                    // secondary color array and v3_3 to the normal array, giving three per-vertex
                    // vectors.
                    SetGLStates(true, v2_1, v2_2, v3_1, v3_2, v3_3);
                    GL.BindTexture(TextureTarget.Texture2D, textureId);
                    GL.DrawArrays(BeginMode.Quads, 0, pCount * 4);
                    break;
                case PrimitiveType.PositionTexCoordColorDataQuads:
                    // Colors stay RGBA in v4_1, and the Vector3 data in v3_1 is sent through the
                    // normal array slot.
                    SetGLStates(true, v2_1, v2_2, v4_1, v3_1);
                    GL.BindTexture(TextureTarget.Texture2D, textureId);
                    GL.DrawArrays(BeginMode.Quads, 0, pCount * 4);
                    break;
                case PrimitiveType.PositionColorTriangles:
                    // Untextured types pass a null texture-coordinate array, which turns that
                    // client state off if it was on.
                    SetGLStates(false, v2_1, null, v4_1);
                    GL.DrawArrays(BeginMode.Triangles, 0, pCount * 3);
                    break;
                case PrimitiveType.PositionColorLines:
                    SetGLStates(false, v2_1, null, v4_1);
                    // Line width is GL state set once per flush. ConfigurePipe flushes when the
                    // width changes, so each line batch has a single width.
                    GL.LineWidth(lineWidth);
                    GL.DrawArrays(BeginMode.Lines, 0, pCount * 2);
                    break;
            }

            pCount = 0;
        }

        public static void MergeTextures()
        {

        }

        /// <summary>
        /// Decides whether the pending batch can take the next primitive, flushing first if it
        /// cannot. The triggers are a texture appearing or disappearing, a different texture id, a
        /// different positive line width, a different primitive type, or the batch nearing
        /// capacity. Nothing flushes while pCount is zero, so the first primitive after a flush
        /// only records the new state.
        /// </summary>
        void ConfigurePipe(PrimitiveType type, Texture2D texture, float lineW = -1)
        {
            if (pCount > 0 && (
                (texture == null && currTex != null) ||
                (currTex == null && texture != null)))
            {
                // Switching between textured and untextured drawing always ends the batch, because
                // the texture binding and client arrays differ.
                FlushPipe();
            }
            else if (pCount > 0 && currTex != null && texture != null && currTex.GLId != texture.GLId)
            {
                // Counts each flush caused by moving from one texture to another, keyed by an
                // entry built from the old and new textures. A missing key starts at 0, so the
                // first switch stores 1.
                TextureSwitchEntry ent = new TextureSwitchEntry(currTex, texture);
                int val;
                if (!textureSwitchData.TryGetValue(ent, out val)) val = 0;
                textureSwitchData[ent] = val + 1;

                FlushPipe();
            }
            else if (pCount > 0 && ((lineWidth != lineW && lineWidth > 0) ||
                pType != type ||
                pCount * 4 >= pipeSz - 500))
            {
                // The width test needs the stored width to be positive. Non-line calls store
                // lineW's default of -1, so going from sprites back to lines is caught by the type
                // test instead. Capacity is measured as if every primitive were a quad: the flush
                // comes at pCount 2375 for any type, which for lines is only 4750 entries.
                FlushPipe();
            }

            // Stored even when nothing was flushed. If a new texture object has the same GLId,
            // currTex is replaced without a flush.
            lineWidth = lineW;
            pType = type;
            currTex = texture;
        }

        /// <summary>
        /// Queues one quad: pos is the destination rectangle and source is in texel pixels of tex.
        /// Texture coordinates are (source edge + tex.Offset) divided by the texture size. For
        /// example, source X 32 to 64 with Offset.X 0 and Width 256 gives u 0.125 to 0.25. Corners
        /// go bottom-right, top-right, top-left, bottom-left, with texture coordinates in the same
        /// order.
        /// </summary>
        public void DrawSprite(Texture2D tex, RectangleF pos, Rectangle source, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, tex);

            #region Render texture,coords,colors

            // Shadows the class field of the same name; at 0 the coordinates land exactly on the
            // source edges.
            const float nudge = 0;

            v2_1[pCount * 4] = new Vector2(pos.Right, pos.Bottom);
            v2_1[pCount * 4 + 1] = new Vector2(pos.Right, pos.Top);
            v2_1[pCount * 4 + 2] = new Vector2(pos.Left, pos.Top);
            v2_1[pCount * 4 + 3] = new Vector2(pos.Left, pos.Bottom);

            v2_2[pCount * 4] = new Vector2(
                (source.Right - nudge + tex.Offset.X) / (float)tex.Width,
                (source.Bottom - nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 1] = new Vector2(
                (source.Right - nudge + tex.Offset.X) / (float)tex.Width,
                (source.Top + nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 2] = new Vector2(
                (source.Left + nudge + tex.Offset.X) / (float)tex.Width,
                (source.Top + nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 3] = new Vector2(
                (source.Left + nudge + tex.Offset.X) / (float)tex.Width,
                (source.Bottom - nudge + tex.Offset.Y) / (float)tex.Height);

            // Byte channels are scaled to 0..1, so (255, 128, 0, 255) becomes about (1, 0.502, 0,
            // 1).
            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;
            v4_1[pCount * 4] = col;
            v4_1[pCount * 4 + 1] = col;
            v4_1[pCount * 4 + 2] = col;
            v4_1[pCount * 4 + 3] = col;

            #endregion

            pCount++;
        }
        /// <summary>
        /// Uses the same quad corners and texture coordinates as the Color overload. Instead of one
        /// RGBA color, it stores three RGB vectors per vertex, which FlushPipe sends as primary
        /// color, secondary color and normal.
        /// </summary>
        public void DrawSprite(Texture2D tex, RectangleF pos, Rectangle source, Vector3 color1, Vector3 color2, Vector3 color3)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorColorColorQuads, tex);

            #region Render texture,coords,colors

            const float nudge = 0;

            v2_1[pCount * 4] = new Vector2(pos.Right, pos.Bottom);
            v2_1[pCount * 4 + 1] = new Vector2(pos.Right, pos.Top);
            v2_1[pCount * 4 + 2] = new Vector2(pos.Left, pos.Top);
            v2_1[pCount * 4 + 3] = new Vector2(pos.Left, pos.Bottom);

            v2_2[pCount * 4] = new Vector2(
                (source.Right - nudge + tex.Offset.X) / (float)tex.Width,
                (source.Bottom - nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 1] = new Vector2(
                (source.Right - nudge + tex.Offset.X) / (float)tex.Width,
                (source.Top + nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 2] = new Vector2(
                (source.Left + nudge + tex.Offset.X) / (float)tex.Width,
                (source.Top + nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 3] = new Vector2(
                (source.Left + nudge + tex.Offset.X) / (float)tex.Width,
                (source.Bottom - nudge + tex.Offset.Y) / (float)tex.Height);

            v3_1[pCount * 4] = color1;
            v3_1[pCount * 4 + 1] = color1;
            v3_1[pCount * 4 + 2] = color1;
            v3_1[pCount * 4 + 3] = color1;

            v3_2[pCount * 4] = color2;
            v3_2[pCount * 4 + 1] = color2;
            v3_2[pCount * 4 + 2] = color2;
            v3_2[pCount * 4 + 3] = color2;

            v3_3[pCount * 4] = color3;
            v3_3[pCount * 4 + 1] = color3;
            v3_3[pCount * 4 + 2] = color3;
            v3_3[pCount * 4 + 3] = color3;

            #endregion

            pCount++;
        }
        /// <summary>
        /// Same as the Color overload, plus a Vector3 per vertex in v3_1 that FlushPipe passes to
        /// GL as normals. This overload uses the class-level nudge rather than a local one.
        /// </summary>
        public void DrawSprite(Texture2D tex, RectangleF pos, Rectangle source, Color color, Vector3 data)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorDataQuads, tex);

            #region Render texture,coords,colors

            v2_1[pCount * 4] = new Vector2(pos.Right, pos.Bottom);
            v2_1[pCount * 4 + 1] = new Vector2(pos.Right, pos.Top);
            v2_1[pCount * 4 + 2] = new Vector2(pos.Left, pos.Top);
            v2_1[pCount * 4 + 3] = new Vector2(pos.Left, pos.Bottom);

            v2_2[pCount * 4] = new Vector2(
                (source.Right - nudge + tex.Offset.X) / (float)tex.Width,
                (source.Bottom - nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 1] = new Vector2(
                (source.Right - nudge + tex.Offset.X) / (float)tex.Width,
                (source.Top + nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 2] = new Vector2(
                (source.Left + nudge + tex.Offset.X) / (float)tex.Width,
                (source.Top + nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 3] = new Vector2(
                (source.Left + nudge + tex.Offset.X) / (float)tex.Width,
                (source.Bottom - nudge + tex.Offset.Y) / (float)tex.Height);

            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;
            v4_1[pCount * 4] = col;
            v4_1[pCount * 4 + 1] = col;
            v4_1[pCount * 4 + 2] = col;
            v4_1[pCount * 4 + 3] = col;

            v3_1[pCount * 4] = data;
            v3_1[pCount * 4 + 1] = data;
            v3_1[pCount * 4 + 2] = data;
            v3_1[pCount * 4 + 3] = data;

            #endregion


            pCount++;
        }
        /// <summary>
        /// Rotates a pos.Width by pos.Height quad about origin and places origin at pos.X, pos.Y.
        /// Origin is measured in the quad's own units from its (0,0) corner. Each corner (x, y)
        /// maps to (x*a + y*c + tx, x*b + y*d + ty), which is (x, y) minus origin, rotated by
        /// radians, then offset by pos. For example, radians 0 with origin (w/2, h/2) centers the
        /// quad on pos.X, pos.Y.
        /// </summary>
        public void DrawSprite(Texture2D tex, RectangleF pos, float radians, Vector2 origin, Rectangle source, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, tex);

            #region Render texture,coords,colors

            const float nudge = 0;

            // The scale is fixed at one, so the transform below is only a rotation about origin
            // followed by a move to pos.X and pos.Y.
            Vector2 scale = new Vector2(1.0f, 1.0f);
            float a, b, c, d, tx, ty;
            float cos = (float)Math.Cos(radians), sin = (float)Math.Sin(radians);
            a = cos * scale.X; b = sin * scale.X; c = -sin * scale.Y; d = cos * scale.Y;
            tx = (-origin.X * cos) * scale.X + (origin.Y * sin) * scale.Y + pos.X;
            ty = (-origin.Y * cos) * scale.Y + (-origin.X * sin) * scale.X + pos.Y;

            // Corners are listed as (0,h), (w,h), (w,0), (0,0). The texture coordinates below use
            // the matching source corners: left-bottom, right-bottom, right-top, left-top.
            float x = pos.Width, y = pos.Height;
            v2_1[pCount * 4 + 0] = new Vector2(0 * a + y * c + tx, 0 * b + y * d + ty);
            v2_1[pCount * 4 + 1] = new Vector2(x * a + y * c + tx, x * b + y * d + ty);
            v2_1[pCount * 4 + 2] = new Vector2(x * a + 0 * c + tx, x * b + 0 * d + ty);
            v2_1[pCount * 4 + 3] = new Vector2(0 * a + 0 * c + tx, 0 * b + 0 * d + ty);

            v2_2[pCount * 4] = new Vector2(
                (source.Left + nudge + tex.Offset.X) / (float)tex.Width,
                (source.Bottom - nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 1] = new Vector2(
                (source.Right - nudge + tex.Offset.X) / (float)tex.Width,
                (source.Bottom - nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 2] = new Vector2(
                (source.Right - nudge + tex.Offset.X) / (float)tex.Width,
                (source.Top + nudge + tex.Offset.Y) / (float)tex.Height);
            v2_2[pCount * 4 + 3] = new Vector2(
                (source.Left + nudge + tex.Offset.X) / (float)tex.Width,
                (source.Top + nudge + tex.Offset.Y) / (float)tex.Height);

            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;
            v4_1[pCount * 4] = col;
            v4_1[pCount * 4 + 1] = col;
            v4_1[pCount * 4 + 2] = col;
            v4_1[pCount * 4 + 3] = col;

            #endregion

            pCount++;
        }
        /// <summary>
        /// Extrudes the outline in shadow.Positions along dir, scaled by shadow.ShadowLength times
        /// shadowLen. It fills the band between each edge and its moved copy with two triangles.
        /// ConfigurePipe runs once, before the loop, so every triangle of the shape goes into the
        /// current batch.
        /// </summary>
        public void DrawShadow(Vector2 origin, ShadowShape shadow, Vector2 dir, float shadowLen)
        {
            ConfigurePipe(PrimitiveType.PositionColorTriangles, null);

            #region Render shadow

            // Base vertices get green 0 and extruded vertices green 1, so after interpolation
            // green runs from 0 at the outline to 1 at the far edge. Red and alpha stay at 1
            // throughout.
            Vector4 baseColor = new Vector4(1, 0, 0, 1), extrudedColor = new Vector4(1, 1, 0, 1);
            dir *= shadow.ShadowLength * shadowLen;
            // Runs for i from 0 to Length - 3. For example, 5 positions give i = 0, 1, 2: three
            // edges and six triangles. With fewer than 3 positions nothing is added.
            for (int i = 0; i < shadow.Positions.Length - 2; i++)
            {
                // First triangle: extruded start, base start, extruded end. The second is base
                // start, base end, extruded end. Together they cover the quad between
                // Positions[i], Positions[i+1] and their extruded copies.
                v2_1[pCount * 3] = shadow.Positions[i] + origin + dir;
                v2_1[pCount * 3 + 1] = shadow.Positions[i] + origin;
                v2_1[pCount * 3 + 2] = shadow.Positions[i + 1] + origin + dir;
                v4_1[pCount * 3] = extrudedColor;
                v4_1[pCount * 3 + 1] = baseColor;
                v4_1[pCount * 3 + 2] = extrudedColor;
                pCount++;

                v2_1[pCount * 3] = shadow.Positions[i] + origin;
                v2_1[pCount * 3 + 1] = shadow.Positions[i + 1] + origin;
                v2_1[pCount * 3 + 2] = shadow.Positions[i + 1] + origin + dir;
                v4_1[pCount * 3] = baseColor;
                v4_1[pCount * 3 + 1] = baseColor;
                v4_1[pCount * 3 + 2] = extrudedColor;
                pCount++;
            }

            #endregion
        }
        /// <summary>
        /// Queues a quad over the whole 0 to 100 square set up by StartDrawingRTs, sampling the
        /// chosen texture of rt over its full 0..1 range and tinted by color. Texture v = 0 maps to
        /// y = 0 and v = 1 to y = 100.
        /// </summary>
        public void DrawRenderTarget(RenderTarget rt, Color color, int target = 0)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, rt.GetTexture(target));

            #region Render texture,coords,colors

            v2_1[pCount * 4] = new Vector2(100, 0);
            v2_1[pCount * 4 + 1] = new Vector2(100, 100);
            v2_1[pCount * 4 + 2] = new Vector2(0, 100);
            v2_1[pCount * 4 + 3] = new Vector2(0, 0);

            v2_2[pCount * 4] = new Vector2(1, 0);
            v2_2[pCount * 4 + 1] = new Vector2(1, 1);
            v2_2[pCount * 4 + 2] = new Vector2(0, 1);
            v2_2[pCount * 4 + 3] = new Vector2(0, 0);

            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;
            v4_1[pCount * 4] = col;
            v4_1[pCount * 4 + 1] = col;
            v4_1[pCount * 4 + 2] = col;
            v4_1[pCount * 4 + 3] = col;

            #endregion

            pCount++;
        }
        /// <summary>
        /// Same full-square quad and coordinates, for a Texture2D passed directly.
        /// </summary>
        public void DrawRenderTarget(Texture2D rt, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, rt);

            #region Render texture,coords,colors

            v2_1[pCount * 4] = new Vector2(100, 0);
            v2_1[pCount * 4 + 1] = new Vector2(100, 100);
            v2_1[pCount * 4 + 2] = new Vector2(0, 100);
            v2_1[pCount * 4 + 3] = new Vector2(0, 0);

            v2_2[pCount * 4] = new Vector2(1, 0);
            v2_2[pCount * 4 + 1] = new Vector2(1, 1);
            v2_2[pCount * 4 + 2] = new Vector2(0, 1);
            v2_2[pCount * 4 + 3] = new Vector2(0, 0);

            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;
            v4_1[pCount * 4] = col;
            v4_1[pCount * 4 + 1] = col;
            v4_1[pCount * 4 + 2] = col;
            v4_1[pCount * 4 + 3] = col;

            #endregion

            pCount++;
        }
        /// <summary>
        /// Queues four separate line segments (top, right, left, bottom), each with its own two
        /// vertices, so corner points are repeated. pos is one corner, and width and height extend
        /// it in +X and +Y.
        /// </summary>
        public void DrawRectangle(Vector2 pos, float width, float height, float thickness, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionColorLines, null, thickness);
            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;

            #region Top

            // Line batches use two entries per primitive, hence index pCount*2; pCount counts
            // segments, not vertices.
            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;

            v2_1[pCount * 2] = new Vector2(pos.X, pos.Y);
            v2_1[pCount * 2 + 1] = new Vector2(pos.X + width, pos.Y);
            pCount++;

            #endregion
            #region Right

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;

            v2_1[pCount * 2] = new Vector2(pos.X + width, pos.Y);
            v2_1[pCount * 2 + 1] = new Vector2(pos.X + width, pos.Y + height);
            pCount++;

            #endregion
            #region Left

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;

            v2_1[pCount * 2] = new Vector2(pos.X, pos.Y);
            v2_1[pCount * 2 + 1] = new Vector2(pos.X, pos.Y + height);
            pCount++;

            #endregion
            #region Bottom

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;

            v2_1[pCount * 2] = new Vector2(pos.X, pos.Y + height);
            v2_1[pCount * 2 + 1] = new Vector2(pos.X + width, pos.Y + height);
            pCount++;

            #endregion
        }
        /// <summary>
        /// Consecutive DrawLine calls with the same thickness share one batch, since ConfigurePipe
        /// flushes only on type, texture, width or capacity.
        /// </summary>
        public void DrawLine(Vector2 p1, Vector2 p2, float thickness, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionColorLines, null, thickness);
            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;

            #region Rendering

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;

            v2_1[pCount * 2] = p1;
            v2_1[pCount * 2 + 1] = p2;
            pCount++;

            #endregion
        }
        /// <summary>
        /// Approximates the circle with segments chords around pos, stepping 6.28 / segments
        /// radians. For example, segments 4 gives points at 0, 1.57, 3.14 and 4.71, with the last
        /// chord ending at 6.28. With segments 0 or less the loop adds nothing. Each chord computes
        /// both of its endpoints.
        /// </summary>
        public void DrawCircle(Vector2 pos, float radius, float thickness, int segments, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionColorLines, null, thickness);
            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;

            #region Render

            float x = 6.28f / (float)segments;
            for (int i = 0; i < segments; i++)
            {
                float a = x * ((float)i);
                Vector2 cp1 = new Vector2((float)Math.Cos(a), (float)Math.Sin(a)) * radius + pos;
                Vector2 cp2 = new Vector2((float)Math.Cos(a + x), (float)Math.Sin(a + x)) * radius + pos;

                #region Render Route/Colors

                v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;
                v2_1[pCount * 2] = cp1;
                v2_1[pCount * 2 + 1] = cp2;
                pCount++;

                #endregion
            }

            #endregion
        }
        /// <summary>
        /// Queues three segments: the shaft from p1 to p2, then two head strokes from points headSz
        /// away from p2 back to p2. ang is the shaft direction from Atan2. The head points lie at
        /// ang + 10 and ang - 10 radians, since Math.Cos and Math.Sin take radians.
        /// </summary>
        public void DrawArrow(Vector2 p1, Vector2 p2, float thickness, float headSz, Color color)
        {
            ConfigurePipe(PrimitiveType.PositionColorLines, null, thickness);
            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;

            #region Rendering

            float ang = (float)Math.Atan2(p2.Y - p1.Y, p2.X - p1.X);
            Vector2 ap1 = p2 + new Vector2((float)Math.Cos(ang + 10), (float)Math.Sin(ang + 10)) * headSz;
            Vector2 ap2 = p2 + new Vector2((float)Math.Cos(ang - 10), (float)Math.Sin(ang - 10)) * headSz;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;

            v2_1[pCount * 2] = p1;
            v2_1[pCount * 2 + 1] = p2;
            pCount++;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;
            v2_1[pCount * 2] = ap1;
            v2_1[pCount * 2 + 1] = p2;
            pCount++;

            v4_1[pCount * 2] = v4_1[pCount * 2 + 1] = col;
            v2_1[pCount * 2] = ap2;
            v2_1[pCount * 2 + 1] = p2;
            pCount++;

            #endregion
        }
        /// <summary>
        /// Draws a solid black arrow, then the same arrow stippled in color on top, so the gaps in
        /// the colored pass show black. Both explicit flushes are needed: ConfigurePipe would not
        /// flush between two arrows of the same type and width. Stipple is GL state read at draw
        /// time, so the black pass must be drawn before it is enabled and the colored pass before
        /// it is disabled.
        /// </summary>
        public void DrawDashedArrow(Vector2 p1, Vector2 p2, int dashLen, float thickness, float headSz, Color color)
        {
            DrawArrow(p1, p2, thickness, headSz, Color.Black);
            FlushPipe();

            GL.Enable(EnableCap.LineStipple);
            // Pattern 0x5555 alternates on and off bits, and the factor repeats each bit dashLen
            // times, so dashes and gaps are each dashLen pixels long.
            GL.LineStipple(dashLen, (short)0x5555);
            DrawArrow(p1, p2, thickness, headSz, color);
            FlushPipe();
            GL.Disable(EnableCap.LineStipple);
        }

        /// <summary>
        /// Lays out text with font.MakeText and queues one quad per glyph at pos plus the glyph's
        /// own position. Unlike DrawSprite, texture coordinates are q.Source divided by the texture
        /// size, with no tex.Offset.
        /// </summary>
        public void DrawString(BitmapFont font, string text, Vector2 pos, Color color)
        {
            Vector4 col = new Vector4(color.R, color.G, color.B, color.A) / 255;
            var toDraw = font.MakeText(int.MaxValue, text);

            // Glyphs are grouped by texture. ConfigurePipe runs for each glyph and flushes when
            // the texture changes or the batch is nearly full.
            foreach (var pair in toDraw.Data)
            {
                var tex = pair.Item1;

                foreach (var q in pair.Item2)
                {
                    ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, tex);

                    var r = new RectangleF(pos.X + q.Position.X, pos.Y + q.Position.Y, q.Position.Width, q.Position.Height);
                    #region Render texture,coords,colors

                    v2_1[pCount * 4] = new Vector2(r.Right, r.Bottom);
                    v2_1[pCount * 4 + 1] = new Vector2(r.Right, r.Top);
                    v2_1[pCount * 4 + 2] = new Vector2(r.Left, r.Top);
                    v2_1[pCount * 4 + 3] = new Vector2(r.Left, r.Bottom);

                    v2_2[pCount * 4 + 0] = new Vector2(
                        (q.Source.Right) / (float)tex.Width,
                        (q.Source.Bottom) / (float)tex.Height);
                    v2_2[pCount * 4 + 1] = new Vector2(
                        (q.Source.Right) / (float)tex.Width,
                        (q.Source.Top) / (float)tex.Height);
                    v2_2[pCount * 4 + 2] = new Vector2(
                        (q.Source.Left) / (float)tex.Width,
                        (q.Source.Top) / (float)tex.Height);
                    v2_2[pCount * 4 + 3] = new Vector2(
                        (q.Source.Left) / (float)tex.Width,
                        (q.Source.Bottom) / (float)tex.Height);

                    v4_1[pCount * 4] = col;
                    v4_1[pCount * 4 + 1] = col;
                    v4_1[pCount * 4 + 2] = col;
                    v4_1[pCount * 4 + 3] = col;

                    #endregion

                    pCount++;
                }
            }
        }
        /// <summary>
        /// Draws an already laid-out BitmapString in its own StringColor. scale multiplies glyph
        /// offsets and sizes but not pos, so the string grows away from pos. For example, scale 2,
        /// pos (100,50) and a glyph at (10,0) of size 8x12 give a rect at (120,50) of size 16x24.
        /// </summary>
        public void DrawString(BitmapString text, Vector2 pos, float scale = 1)
        {
            Vector4 col = new Vector4(text.StringColor.R, text.StringColor.G, text.StringColor.B, text.StringColor.A) / 255;

            foreach (var pair in text.Data)
            {
                var tex = pair.Item1;

                foreach (var q in pair.Item2)
                {
                    // Called for each glyph, so a texture change between groups, or a nearly full
                    // batch, flushes before the glyph is written.
                    ConfigurePipe(PrimitiveType.PositionTexCoordColorQuads, tex);

                    var r = new RectangleF(
                        pos.X + q.Position.X * scale,
                        pos.Y + q.Position.Y * scale,
                        q.Position.Width * scale,
                        q.Position.Height * scale);

                    #region Render texture,coords,colors

                    v2_1[pCount * 4] = new Vector2(r.Right, r.Bottom);
                    v2_1[pCount * 4 + 1] = new Vector2(r.Right, r.Top);
                    v2_1[pCount * 4 + 2] = new Vector2(r.Left, r.Top);
                    v2_1[pCount * 4 + 3] = new Vector2(r.Left, r.Bottom);

                    v2_2[pCount * 4 + 0] = new Vector2(
                        (q.Source.Right) / (float)tex.Width,
                        (q.Source.Bottom ) / (float)tex.Height);
                    v2_2[pCount * 4 + 1] = new Vector2(
                        (q.Source.Right ) / (float)tex.Width,
                        (q.Source.Top) / (float)tex.Height);
                    v2_2[pCount * 4 + 2] = new Vector2(
                        (q.Source.Left) / (float)tex.Width,
                        (q.Source.Top ) / (float)tex.Height);
                    v2_2[pCount * 4 + 3] = new Vector2(
                        (q.Source.Left) / (float)tex.Width,
                        (q.Source.Bottom ) / (float)tex.Height);

                    v4_1[pCount * 4] = v4_1[pCount * 4 + 1] = v4_1[pCount * 4 + 2] = v4_1[pCount * 4 + 3] = col;

                    #endregion

                    pCount++;
                }
            }
        }

        #region GL

        //Set the state for drawing
        static void SetGLStates(bool useTex = false, Vector2[] vertices = null, Vector2[] texC = null, Vector4[] color = null, Vector3[] normal = null)
        {
            #region Texture

            // Both SetGLStates overloads compare each requested array with the static cache and
            // call GL only on a change. Going from no array to an array enables its client state,
            // going from an array to none disables it, and any change repoints GL. The caches rely
            // on no other code changing these client states.
            if (currUseTex != useTex) { if (useTex) { GL.Enable(EnableCap.Texture2D); } else GL.Disable(EnableCap.Texture2D); }
            currUseTex = useTex;

            #endregion
            #region Vertex Determination

            // Comparison is by array reference: passing the same Drawer array again costs nothing,
            // while another Drawer's array is repointed.
            if (vertices != currVerts)
            {
                if (currVerts == null) GL.EnableClientState(ArrayCap.VertexArray);
                else if (vertices == null) GL.DisableClientState(ArrayCap.VertexArray);

                currVerts = vertices;
                if (currVerts != null) GL.VertexPointer(2, VertexPointerType.Float, 0, currVerts);
            }
            #endregion
            #region Texture Coordinates

            if (texC != currTexC)
            {
                if (currTexC == null) GL.EnableClientState(ArrayCap.TextureCoordArray);
                else if (texC == null) GL.DisableClientState(ArrayCap.TextureCoordArray);

                currTexC = texC;
                if (currTexC != null) GL.TexCoordPointer(2, TexCoordPointerType.Float, 0, currTexC);
            }
            #endregion
            #region Normal Vectors

            if (normal != currNormal)
            {
                if (currNormal == null) GL.EnableClientState(ArrayCap.NormalArray);
                else if (normal == null) GL.DisableClientState(ArrayCap.NormalArray);

                currNormal = normal;
                if (currNormal != null) GL.NormalPointer(NormalPointerType.Float, 0, currNormal);
            }

            #endregion
            #region Colors

            // This overload never uses a secondary color, so it turns that array off if the
            // three-color overload left it on.
            if (currColor2 != null) { GL.DisableClientState(ArrayCap.SecondaryColorArray); currColor2 = null; }

            // currColor (RGBA) and currColor1 (RGB) share the single GL color array. The array is
            // enabled only when neither is set, and setting one clears the other so the other
            // overload sees a change and repoints with its own component count.
            if (color != currColor)
            {
                if (currColor == null && currColor1 == null) GL.EnableClientState(ArrayCap.ColorArray);
                else if (color == null) GL.DisableClientState(ArrayCap.ColorArray);

                currColor = color;
                currColor1 = null;
                if (currColor != null) GL.ColorPointer(4, ColorPointerType.Float, 0, currColor);
            }
            #endregion
        }
        //Set the state for drawing
        static void SetGLStates(bool useTex = false, Vector2[] vertices = null, Vector2[] texC = null, Vector3[] color1 = null, Vector3[] color2 = null, Vector3[] normal = null)
        {
            #region Texture

            if (currUseTex != useTex) { if (useTex) { GL.Enable(EnableCap.Texture2D); } else GL.Disable(EnableCap.Texture2D); }
            currUseTex = useTex;

            #endregion
            #region Vertex Determination

            if (vertices != currVerts)
            {
                if (currVerts == null) GL.EnableClientState(ArrayCap.VertexArray);
                else if (vertices == null) GL.DisableClientState(ArrayCap.VertexArray);

                currVerts = vertices;
                if (currVerts != null) GL.VertexPointer(2, VertexPointerType.Float, 0, currVerts);
            }
            #endregion
            #region Texture Coordinates

            if (texC != currTexC)
            {
                if (currTexC == null) GL.EnableClientState(ArrayCap.TextureCoordArray);
                else if (texC == null) GL.DisableClientState(ArrayCap.TextureCoordArray);

                currTexC = texC;
                if (currTexC != null) GL.TexCoordPointer(2, TexCoordPointerType.Float, 0, currTexC);
            }
            #endregion
            #region Normal Vectors

            if (normal != currNormal)
            {
                if (currNormal == null) GL.EnableClientState(ArrayCap.NormalArray);
                else if (normal == null) GL.DisableClientState(ArrayCap.NormalArray);

                currNormal = normal;
                if (currNormal != null) GL.NormalPointer(NormalPointerType.Float, 0, currNormal);
            }

            #endregion
            #region Colors

            // The secondary color comes from color2, with three floats per vertex.
            if (color2 != currColor2)
            {
                if (currColor2 == null) GL.EnableClientState(ArrayCap.SecondaryColorArray);
                else if (color2 == null) GL.DisableClientState(ArrayCap.SecondaryColorArray);

                currColor2 = color2;
                if (currColor2 != null) GL.SecondaryColorPointer(3, ColorPointerType.Float, 0, currColor2);
            }
            // Mirrors the RGBA path with three components. Clearing currColor makes the next RGBA
            // call see a change and repoint the color array.
            if (color1 != currColor1)
            {
                if (currColor == null && currColor1 == null) GL.EnableClientState(ArrayCap.ColorArray);
                else if (color1 == null) GL.DisableClientState(ArrayCap.ColorArray);

                currColor1 = color1;
                currColor = null;
                if (currColor1 != null) GL.ColorPointer(3, ColorPointerType.Float, 0, currColor1);
            }
            #endregion
        }
        #endregion

        #endregion

        public delegate Vector2 Calc(Vector2 p);


        /// <summary>
        /// v2_1 holds positions and v2_2 texture coordinates for every type; v4_1 holds RGBA
        /// colors.
        /// </summary>
        Vector2[] v2_1, v2_2;
        /// <summary>
        /// v3_1 holds the primary color in three-color quads and the per-vertex data in data quads;
        /// v3_2 and v3_3 are used only by three-color quads.
        /// </summary>
        Vector3[] v3_1, v3_2, v3_3;
        Vector4[] v4_1;
        /// <summary>
        /// Counts primitives, not vertices, queued since the last flush.
        /// </summary>
        int pCount;
        enum PrimitiveType { PositionColorLines, PositionColorTriangles, PositionTexCoordColorQuads, PositionTexCoordColorColorColorQuads, PositionTexCoordColorDataQuads }
        PrimitiveType pType;
        Texture2D currTex;
        float lineWidth;

        /// <summary>
        /// Per texture-pair count of flushes caused by texture switches, written only by
        /// ConfigurePipe.
        /// </summary>
        static Dictionary<TextureSwitchEntry, int> textureSwitchData;

        Shader currentShader;
        /// <summary>
        /// Static record of the last blend mode Begin applied, shared by all instances.
        /// </summary>
        static BlendMode currentBlendMode;


        /// <summary>
        /// Static records of the GL texture enable and of the array each client pointer refers to;
        /// null means that client state is off.
        /// </summary>
        static bool currUseTex;
        static Vector2[] currVerts, currTexC;
        static Vector3[] currNormal;
        static Vector4[] currColor;
        static Vector3[] currColor1, currColor2;
    }

}
