/*
 * Lets a caller render into up to four textures of one size and read them back as Texture2D
 * objects. Setup runs BeginBuildingRenderTarget, then AddRenderTarget once per texture, then
 * FinalizeRenderTarget. Drawing runs Bind, then any SetRenderTarget calls, then Unbind. When a
 * framebuffer object is available, each texture is a colour attachment and SetRenderTarget picks
 * the draw buffer. Otherwise drawing goes to the currently bound framebuffer, and the pixels are
 * copied into the active texture whenever the target changes or rendering ends.
 */
using System;
using OpenTK.Graphics.OpenGL;

namespace DortaZa.Drawing
{
	/// <summary>
	/// Provides computational capabilities via a render buffers.
	/// </summary>
	public class RenderTarget : IDisposable
	{
		/// <summary>
		/// Size in pixels of every texture created here and of the viewport that Bind sets.
		/// </summary>
		public readonly int Width;
		public readonly int Height;
		/// <summary>
		/// Chooses RGBA over RGB both when textures are allocated and when pixels are copied into
		/// them in the copy-based path.
		/// </summary>
		private bool alpha;

		/// <summary>
		/// Framebuffer object name. It is 0 before BeginBuildingRenderTarget and -1 when the
		/// copy-based path is in use.
		/// </summary>
		private int fbo;
		private uint numTextures;
		private Texture2D[] textures;
		/// <summary>
		/// Texture that receives the next copy in the copy-based path; Bind resets it to 0.
		/// </summary>
		private int currTarget;

		public Texture2D GetTexture(int target)
		{
			return textures[target];
		}

		public RenderTarget(int width, int height, bool hasAlpha = true)
		{
			Width = width;
			Height = height;
			alpha = hasAlpha;
			textures = new Texture2D[4];
			numTextures = 0;
			fbo = 0;
			currTarget = -1;
		}

		public void Dispose()
		{
			if (fbo > 0)
			{
				GL.DeleteFramebuffers(1, ref fbo);
				for (int i = 0; i < numTextures; i++)
					textures[i].Dispose();
			}
		}

		/// <summary>
		/// noFbo forces the copy-based path. The same path is taken when the framebuffer entry
		/// points cannot be found.
		/// </summary>
		public void BeginBuildingRenderTarget(bool noFbo = false)
		{
			if (noFbo)
			{
				fbo = -1;
				return;
			}
			try
			{
				GL.GenFramebuffers(1, out fbo);
				GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
			}
			catch (System.EntryPointNotFoundException)
			{
				fbo = -1;
			}
		}

		/// <summary>
		/// Each texture is attached at the colour attachment equal to its index, so the third call
		/// attaches its texture to ColorAttachment2.
		/// </summary>
		public void AddRenderTarget(bool clampToBorder = false)
		{
			textures[numTextures] = MakeTexture(Width, Height, clampToBorder);
			if (fbo > -1)
			{
				var attachment = FramebufferAttachment.ColorAttachment0;
				switch (numTextures) {
				case 0:
					attachment = FramebufferAttachment.ColorAttachment0;
					break;
				case 1:
					attachment = FramebufferAttachment.ColorAttachment1;
					break;
				case 2:
					attachment = FramebufferAttachment.ColorAttachment2;
					break;
				case 3:
					attachment = FramebufferAttachment.ColorAttachment3;
					break;
				default:
					numTextures += 1;
					return;
				}
				GL.FramebufferTexture2D(FramebufferTarget.Framebuffer, attachment, TextureTarget.Texture2D, textures[numTextures].GLId, 0);
			}
			numTextures += 1;
		}

		/// <summary>
		/// Returns true when the target is usable. In the copy-based path there is nothing to
		/// check. Binding framebuffer 0 afterwards ends the building sequence.
		/// </summary>
		public bool FinalizeRenderTarget()
		{
			if (fbo == -1) return true;
			bool r = false;
			FramebufferErrorCode ec = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);
			if (ec != FramebufferErrorCode.FramebufferComplete)
				r = true;
			if (numTextures > 4)
				r = true;
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			return !r;
		}

		/// <summary>
		/// Allocates an empty texture with nearest filtering, so texels are read back without
		/// blending. The texture is left bound to Texture2D.
		/// </summary>
		private Texture2D MakeTexture(int width, int height, bool clampToBorder)
		{
			uint glTexID;
			GL.GenTextures(1, out glTexID);
			GL.BindTexture(TextureTarget.Texture2D, glTexID);
			if (clampToBorder)
			{
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToBorder);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToBorder);
			}
			else
			{
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, (int)TextureWrapMode.ClampToEdge);
				GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, (int)TextureWrapMode.ClampToEdge);
			}
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (int)TextureMagFilter.Nearest);
			GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (int)TextureMinFilter.Nearest);
			GL.TexImage2D(TextureTarget.Texture2D, 0, alpha ? PixelInternalFormat.Rgba : PixelInternalFormat.Rgb, width, height, 0, alpha ? PixelFormat.Rgba : PixelFormat.Rgb, PixelType.UnsignedByte, IntPtr.Zero);

			return new Texture2D(glTexID, width, height);
		}

		public void Bind()
		{
			if (fbo > -1)
				GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
			// Saves the viewport so that Unbind can restore it with PopAttrib, which means every
			// Bind must be paired with an Unbind.
			GL.PushAttrib(AttribMask.ViewportBit);
			GL.Viewport(0, 0, Width, Height);
			SetRenderTarget(0, true);
		}
		/// <summary>
		/// With a framebuffer, the draw buffer becomes ColorAttachment0 plus target, so target 1
		/// selects ColorAttachment1. Without one, switching first copies what was drawn into the
		/// previous target's texture. Bind passes first=true because nothing has been drawn yet at
		/// that point.
		/// </summary>
		public void SetRenderTarget(int target, bool first=false)
		{
			if (fbo == -1)
			{
				if (!first)
				{
					GL.BindTexture(TextureTarget.Texture2D, textures[currTarget].GLId);
					GL.CopyTexImage2D(TextureTarget.Texture2D, 0, alpha ? PixelInternalFormat.Rgba : PixelInternalFormat.Rgb, 0, 0, Width, Height, 0);
					GL.BindTexture(TextureTarget.Texture2D, 0);
				}
				currTarget = target;
			}
			else GL.DrawBuffer((DrawBufferMode)((int)DrawBufferMode.ColorAttachment0 + target));
		}

		public void Unbind()
		{
			GL.PopAttrib();

			// In the copy-based path, the last selected texture is filled only here.
			if (fbo == -1)
			{
				GL.BindTexture(TextureTarget.Texture2D, textures[currTarget].GLId);
				GL.CopyTexImage2D(TextureTarget.Texture2D, 0, alpha ? PixelInternalFormat.Rgba : PixelInternalFormat.Rgb, 0, 0, Width, Height, 0);
				GL.BindTexture(TextureTarget.Texture2D, 0);
			}
			else
				GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
		}
	}
}
