/*
 * Declares NetSync plus three NetSyncDo overloads taking nothing, a Vector2 position or an SValue.
 */
using DortaZa;

using OpenTK;

namespace ARPGGame.Behaviors.Enemies.Composite
{
    interface NetSyncableSkill
    {
        void NetSync();
        void NetSyncDo();
        void NetSyncDo(Vector2 pos);
        void NetSyncDo(SValue data);
    }
}
