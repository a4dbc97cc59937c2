/*
 * Adds the priest's visuals and sounds to the player husk: a shield flash and sound on every
 * network hit, smite impacts, a beam, an aura and a lifesteal area. The beam and the aura are
 * switched on and off by NetBeam and NetAura and stay active between those calls. While they are
 * active, DoUpdate re-aims the beam along the look direction each frame, cuts it at the nearest
 * obstacle, and moves the looping sounds with the actor. OnDestroy switches both off before the
 * base class cleans up.
 */
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;
using OpenTK;
using System;
using System.Collections.Generic;
using DortaZa;
using DortaZa.Audio;
using DortaZa.WorldObjects;

namespace ARPGGame.Behaviors.Players.Priest {
  class PlayerPriestActorHuskBehavior : PlayerActorHuskBehavior {
    private Sound smiteSnd;
    private Sprite smiteEffect;

    private float beamRange;
    private Sprite beamSpr;
    private Sprite beamStartSpr;
    private Sprite beamEndSpr;
    private Sound beamSnd;
    private SoundInstance beamSndI;
    private PriestBeam beamInstance;

    private int areaDur;
    private Sprite areaEffect;
    private Sound areaSnd;

    private Sprite auraEffect;
    private PlayerAttachedEffect auraEffectI;
    private Sound auraSnd;
    private SoundInstance auraSndI;

    private Sound shieldSnd;
    private Sprite shieldEffect;

    public PlayerPriestActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir) : base(player, resBank, lookDir) {
      beamSpr = resBank.GetResource<Sprite>("effects/priest_beam.xml:beam");
      beamStartSpr = resBank.GetResource<Sprite>("effects/priest_beam.xml:start");
      beamEndSpr = resBank.GetResource<Sprite>("effects/priest_beam.xml:end");
      smiteSnd = resBank.GetResource<Sound>("sound/players.xml:priest_smite");
      beamSnd = resBank.GetResource<Sound>("sound/players.xml:priest_beam");
      areaSnd = resBank.GetResource<Sound>("sound/players.xml:priest_area");
      auraSnd = resBank.GetResource<Sound>("sound/players.xml:priest_aura");
      shieldSnd = resBank.GetResource<Sound>("sound/players.xml:priest_shield");
    }

    /// <summary>
    /// This is called from the base constructor, so these fields are filled before this class's
    /// constructor loads its sounds.
    /// </summary>
    public override void RefreshTweakData(ResourceBank resBank) {
      base.RefreshTweakData(resBank);
      smiteEffect = resBank.GetResource<Sprite>(PlayerInfo.TweakData.GetString("smite-effect", null));
      beamRange = PlayerInfo.TweakData.GetFloat("beam-range", 1f);
      areaDur = PlayerInfo.TweakData.GetInteger("area-duration", 1);
      areaEffect = resBank.GetResource<Sprite>(PlayerInfo.TweakData.GetString("area-effect", null));
      auraEffect = resBank.GetResource<Sprite>(PlayerInfo.TweakData.GetString("aura-effect", null));
      shieldEffect = resBank.GetResource<Sprite>(PlayerInfo.TweakData.GetString("shield-effect", null));
    }

    public override void NetDamaged(IBuff buff) {
      var pos = actor.Position;
      // The shield flash and sound are played before the base class adds the blood, hurt sound and
      // buff.
      shieldSnd.Play3D(pos, false);
      EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, new PlayerAttachedEffect(actor, shieldEffect.Copy(), 21));

      base.NetDamaged(buff);
    }

    protected override bool DoUpdate(int ms) {
      if (beamInstance != null) {
        var pos = actor.Position;
        var endPos = pos + (lookDir * beamRange);
        var cross = new Vector2(-lookDir.Y, lookDir.X);
        // Five parallel rays are cast, spaced 0.1 units apart across the beam's width, so the beam
        // is cut by the closest thing in its path and not only by whatever lies on its centre
        // line.
        var sides = new[] { 0f, -0.1f, 0.1f, -0.2f, 0.2f };
        var results = new List<RaycastResult>();
        foreach (var a in sides) {
          var res = PhysicsSystem.RayCastToWithIgnore(pos.X + (cross.X * a), pos.Y + (cross.Y * a), endPos.X + (cross.X * a), endPos.Y + (cross.Y * a), PlayerPriestActorBehavior.BeamIgnoreFunc);
          if (res.Hit) {
            results.Add(res);
          }
        }
        results.Sort((a, b) => a.Dist.CompareTo(b.Dist));
        // Without any hit, an empty RaycastResult is used, and the beam keeps its full range
        // unless that result reports a hit.
        var result = results.Count == 0 ? new RaycastResult() : results[0];

        if (beamSndI != null)
          beamSndI.Position = pos;

        var len = beamRange;
        if (result.Hit) {
          // The length is measured from the actor to the hit point, even when an offset ray made
          // the hit.
          len = (pos - result.HitPosition).Length;
        }
        // The beam is drawn starting 0.2 units above the actor's position.
        beamInstance.Configure(pos + new Vector2(0, -0.2f), lookDir, len);
      }

      if (auraSndI != null)
        auraSndI.Position = actor.Position;

      return PlayerInfo.Dead;
    }

    public override void OnDestroy(WorldNodeLeaf worldNode) {
      // The looping beam and aura are stopped first, while the actor is still set.
      NetBeam(false);
      NetAura(false);
      base.OnDestroy(worldNode);
    }

    public void NetSmite(Vector2 pos) {
      EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, new WorldEffect(pos, smiteEffect.Copy(), 21));
      smiteSnd.Play3D(pos, false, -1f);
    }

    /// <summary>
    /// true creates the beam object and a looping sound, which DoUpdate then keeps aimed. false
    /// deactivates the beam and stops the sound.
    /// </summary>
    public void NetBeam(bool state) {
      if (state) {
        var pos = actor.Position;
        beamInstance = new PriestBeam(beamSpr.Copy(), beamStartSpr.Copy(), beamEndSpr.Copy());
        EnemyHiveMind.Instance.BaseWorld.Place(pos.X, pos.Y, beamInstance);
        beamSndI = beamSnd.Play3D(pos, true, -1f);
      } else {
        if (beamInstance != null) {
          beamInstance.Active = false;
          beamInstance = null;
        }
        if (beamSndI != null)
          beamSndI.Stop();
        if (beamSndI != null)
          beamSndI.Stop();
      }
    }

    public void NetAura(bool state) {
      if (state) {
        auraEffectI = new PlayerAttachedEffect(actor, auraEffect.Copy(), 19);
        // The aura is given the largest possible playtime, so it only ends when NetAura(false)
        // calls Stop.
        auraEffectI.SetPlaytime(int.MaxValue);
        EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, auraEffectI);

        attacking = 1;
        // Setting attacking to the sprite length and resetting the sprite replays the attack
        // animation from its first frame.
        attacking = Sprite.Length;
        Sprite.Reset();

        auraSndI = auraSnd.Play3D(actor.Position, true, -1f);
      } else {
        if (auraSndI != null)
          auraSndI.Stop();
        if (auraEffectI != null)
          auraEffectI.Stop();
      }
    }

    public void NetArea(Vector2 pos) {
      attacking = 1;
      attacking = Sprite.Length;
      Sprite.Reset();

      // The lifesteal area is placed at the given position and lasts for the tweak-data area
      // duration.
      var area = new PriestLifestealArea(actor, pos, areaEffect.Copy(), 0f, 0, 0f, areaDur, areaSnd);
      EnemyHiveMind.Instance.BaseWorld.Place(area.Position.X, area.Position.Y, area);
    }
  }
}
