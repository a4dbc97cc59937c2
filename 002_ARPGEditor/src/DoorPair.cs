/*
 * Holds one door item, its type and whether door grouping has reached it.
 */
using System;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldItemBehaviors;

namespace ARPGEditor
{
    class DoorPair
    {
        public bool Touched;
        public WorldItem Door;
        public int Type;
    }
}
