namespace DortaZa
{
    /// <summary>
    /// Moves the camera each update: the game follows players, the editor follows the mouse.
    /// </summary>
    public interface ICameraBehaviour
    {
        void Update(int ms, Camera camera);
    }
}
