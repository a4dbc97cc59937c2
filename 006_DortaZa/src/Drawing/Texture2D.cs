using System;
using System.Drawing;
using OpenTK.Graphics.OpenGL;

namespace DortaZa.Drawing
{
    /// <summary>
    /// A GL texture. Pixels given to the constructor (3 bytes a pixel for RGB, otherwise 4 for
    /// RGBA, rows top to bottom) are uploaded the first time GLId is read, so textures can be
    /// loaded before a GL context exists.
    /// </summary>
    public class Texture2D : IDisposable
    {
        private uint glId;
        private byte[] data;

        public string Name { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary> Where the image starts inside the GL texture, in pixels. </summary>
        public Point Offset { get; private set; }

        public uint GLId
        {
            get
            {
                if (data != null)
                    Upload();
                return glId;
            }
        }

        public Texture2D(int owner, int width, int height, byte[] data, string name)
        {
            Width = width;
            Height = height;
            Name = name;
            this.data = data;
        }

        public Texture2D(uint glId, int width, int height)
        {
            this.glId = glId;
            Width = width;
            Height = height;
        }

        private void Upload()
        {
            bool rgb = data.Length == Width * Height * 3;
            GL.GenTextures(1, out glId);
            GL.BindTexture(TextureTarget.Texture2D, glId);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
            // RGB rows are not 4-byte aligned for widths that are not a multiple of 4.
            GL.PixelStore(PixelStoreParameter.UnpackAlignment, 1);
            GL.TexImage2D(TextureTarget.Texture2D, 0, rgb ? PixelInternalFormat.Rgb : PixelInternalFormat.Rgba, Width, Height, 0,
                rgb ? PixelFormat.Rgb : PixelFormat.Rgba, PixelType.UnsignedByte, data);
            data = null;
        }

        public void Dispose()
        {
            if (glId != 0)
                GL.DeleteTextures(1, ref glId);
            glId = 0;
            data = null;
        }
    }

    public enum BlendMode
    {
        AlphaBlend,
        PreMultiplied,
        Additive,
        Multiply,
        Addition = Additive,
        Solid = AlphaBlend,
        NoBlending = AlphaBlend
    }
}
