/*
 * Builds ProjectileShooter nodes, either with defaults or from saved parameters.
 */
using System;
using System.Text;
using DortaZa;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.ScriptNodes;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.ScriptNodes
{
    public class ProjectileShooterProducer : BaseScriptProducer
    {
        private ResourceBank res;
        public override string Name
        {
            get
            {
                return "ProjectileShooter";
            }
        }

        public ProjectileShooterProducer(Sprite sprite, Color color, ResourceBank res)
            : base(sprite, color)
        {
            this.res = res;
        }

        public override WorldObject DoProduce()
        {
            // Defaults: direction index 0 (Up) and an empty projectile path.
            return new ProjectileShooter(icon, color, res, 0, "");
        }

        public override WorldObject DoProduceWithParams(SValue param, WorldLoader loader)
        {
            SObject sobj = param.GetObject();
            SValue val;
            string proj;
            val = sobj.Get("projectile");
            // Saved data with a null projectile entry falls back to the fireball projectile path.
            proj = val.Type == SValueType.Null ? "projectiles/fireball.xml" : val.GetString();
            // The direction index must be 0–3, or the constructor's lookup into directions throws.
            return new ProjectileShooter(icon, color, res, sobj.Get("direction").GetInteger(), proj);
        }
    }
}
