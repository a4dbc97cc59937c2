using SDL2;

namespace ARPGGame
{
    /// <summary>
    /// Which keys are held, written from SDL key events by scancode and read by key.
    /// </summary>
    public class KeyboardState
    {
        // SDL_NUM_SCANCODES
        private bool[] down = new bool[512];

        public bool this[SDL.SDL_Scancode scancode]
        {
            get { return down[(int)scancode]; }
            set { down[(int)scancode] = value; }
        }

        public bool this[Keys key]
        {
            get { return down[(int)key]; }
        }
    }
}
