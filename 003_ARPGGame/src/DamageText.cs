/*
 * Holds a text's world position, its BitmapString and a pair of int timers.
 */
#region Using Statements


using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

using DortaZa;
using DortaZa.WorldObjects;

using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics;
using DortaZa.BitmapText;
#endregion

namespace ARPGGame
{
    public class DamageText
    {
        public Vector2 Position;
        public BitmapString BitmapString;
        public int Time, MaxTime;

        public DamageText(Vector2 pos, BitmapString bmpString, int ttl)
        {
            Position = pos;
            BitmapString = bmpString;
            // Time and MaxTime both start at ttl, so Time / MaxTime starts at 1.
            Time = MaxTime = ttl;
        }
    }
}
