/*
 * Pairs a chat line's name and message bitmap strings with a ShowName flag.
 */
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;

using DortaZa;
using DortaZa.BitmapText;

namespace ARPGGame.GUI
{
    struct ChatLine
    {
        public BitmapString Name, Message;
        public bool ShowName;
    }
}
