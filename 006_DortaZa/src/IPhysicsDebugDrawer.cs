using OpenTK;

namespace DortaZa
{
    /// <summary>
    /// Shows the ray casts the physics system makes, when physics debugging is on.
    /// </summary>
    public interface IPhysicsDebugDrawer
    {
        void DrawRaycast(Vector2 from, Vector2 to, bool hit);
        void DrawQuickRaycast(Vector2 from, Vector2 to, bool hit);
    }
}
