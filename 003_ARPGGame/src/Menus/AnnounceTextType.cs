/*
 * Four styles of announcement text: Title, SubTitle, Text and SystemText.
 */
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;

using DortaZa;
using DortaZa.BitmapText;

namespace ARPGGame.Menus
{
    public enum  AnnounceTextType { Title, SubTitle, Text, SystemText }
}
