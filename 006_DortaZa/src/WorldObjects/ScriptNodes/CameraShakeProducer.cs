/*
 * Builds CameraShake world objects, either with fixed default settings or from a parameter object
 * whose x-amount, y-amount, duration and speed fields set the shake.
 */
using OpenTK;

namespace DortaZa.WorldObjects.ScriptNodes
{
    public class CameraShakeProducer : BaseScriptProducer
    {
        public override string Name { get { return "CameraShake"; } }

        public CameraShakeProducer(Sprite sprite, Color color) : base(sprite, color)
        {
        }

        public override WorldObject DoProduce()
        {
            // Without parameters the shake gets duration 200, amount 1 on both axes and speed 33.
            return new CameraShake(icon, color, 200, new Vector2(1, 1), 33);
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject cameraShakeSObject = param.GetObject();
            // Both amounts are read as floats into one vector, while duration and speed are read
            // as integers.
            Vector2 amount = new Vector2(cameraShakeSObject.Get("x-amount").GetFloat(),
                cameraShakeSObject.Get("y-amount").GetFloat());
            CameraShake cameraShake =
                new CameraShake(icon, color, cameraShakeSObject.Get("duration").GetInteger(), amount,
                    cameraShakeSObject.Get("speed").GetInteger());
            return cameraShake;
        }
    }
}
