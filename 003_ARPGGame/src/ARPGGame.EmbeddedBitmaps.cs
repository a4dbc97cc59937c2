using System;
using System.Linq;
using SDL2;

namespace ARPGGame
{
    partial class ARPGGame
    {
        IntPtr cursor;

        /// <summary>
        /// Builds the arrow cursor with every pixel blown up to scale x scale, so it matches the
        /// menu pixels, and frees the cursor it replaces.
        /// </summary>
        public unsafe void SetCursor(int scale)
        {
            string[] shape = EmbeddedBitmaps.Cursor;
            int w = shape[0].Length * scale;
            int h = shape.Length * scale;
            uint[] pixels = new uint[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    char c = shape[y / scale][x / scale];
                    pixels[y * w + x] = c == 'X' ? 0xFF000000 : (c == '#' ? 0xFFFFFFFF : 0);
                }
            }

            fixed (uint* buffer = pixels)
            {
                IntPtr surface = SDL.SDL_CreateRGBSurfaceFrom((IntPtr)buffer, w, h, 32, w * 4, 0x00FF0000, 0x0000FF00, 0x000000FF, 0xFF000000);
                IntPtr newCursor = SDL.SDL_CreateColorCursor(surface, 0, 0);
                SDL.SDL_FreeSurface(surface);
                SDL.SDL_SetCursor(newCursor);
                if (cursor != IntPtr.Zero)
                    SDL.SDL_FreeCursor(cursor);
                cursor = newCursor;
            }
        }

        static class EmbeddedBitmaps
        {
            /// <summary>
            /// 16x16 RGB565 window icon: a light diamond on black.
            /// </summary>
            public static readonly ushort[] Icon = Enumerable.Range(0, 16 * 16)
                .Select(i => Math.Abs(i % 16 * 2 - 15) + Math.Abs(i / 16 * 2 - 15) < 16 ? (ushort)0xC618 : (ushort)0)
                .ToArray();

            /// <summary>
            /// Arrow with its tip at the top left: X outline, # fill, . transparent.
            /// </summary>
            public static readonly string[] Cursor = {
                "X.......",
                "XX......",
                "X#X.....",
                "X##X....",
                "X###X...",
                "X####X..",
                "X#####X.",
                "X###XXXX",
                "X#X#X...",
                "XX.X#X..",
                "X...X#X.",
                ".....XX."
            };
        }
    }
}
