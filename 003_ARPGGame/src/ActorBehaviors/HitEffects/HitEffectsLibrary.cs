using OpenTK;
using System.Drawing;
using DortaZa;
using Color = DortaZa.Color;
using DortaZa.WorldObjects;

namespace ARPGGame.ActorBehaviors.HitEffects
{
    /// <summary>
    /// The numeric values are fixed explicitly, so integer ids stay stable across builds.
    /// </summary>
    public enum HitEffects { 
        None=0,
        Burn=1,
        Frost=2,
        Snare=3,
        Stun=4,
        Poison=5,
        LifestealPoison=6
    }

    public interface IHitEffect
    {
        Color ColorModifier { get; }
        /// <summary>
        /// Speedmodifier that is applied on top of all other speedchanges
        /// </summary>
        float SpeedModifier { get; }
        /// <summary>
        /// If true, actor can't carry out commands (move or attack)
        /// </summary>
        bool Stunned { get; }
        /// <summary>
        /// Identifies which kind of effect this is, as one of the HitEffects values.
        /// </summary>
        int EffectId { get; }
        /// <summary>
        /// Advances the effect by ms for the given actor.
        /// </summary>
        bool Update(int ms, WorldActor worldActor);
        void Add(WorldActor actor);
        void Remove(WorldActor actor);

    }
}
