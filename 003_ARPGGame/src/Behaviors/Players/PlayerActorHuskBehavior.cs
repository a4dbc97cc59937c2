/*
 * Shows a player actor whose actions are driven from outside: hits, attacks, moves and facing
 * arrive through the Net methods and SetPosition, while Damaged only reports whether the player is
 * dead. Initialize must run before Update or any Net method, because they all use the actor it
 * stores. Each Update first checks that the PlayerInfo still points at this actor. It then runs
 * the low-health indicator, the combo nova timer, movement interpolation, the red hit fade,
 * animation, potion particles and the buff list, and finally calls DoUpdate unless a buff stuns
 * the actor. Subclasses add class-specific effects by overriding NetDamaged, RefreshTweakData and
 * DoUpdate.
 */
using System;
using System.Collections.Generic;
using FarseerPhysics.Dynamics;
using OpenTK;
using DortaZa;
using DortaZa.Audio;
using DortaZa.WorldObjects;
using DortaZa.WorldObjects.WorldObjectProducers;

namespace ARPGGame.Behaviors.Players {
  public class PlayerActorHuskBehavior : PassiveActorBehaviour {
    protected float hitColor;
    protected Vector2 lookDir;

    private Sprite deathSprite;
    private Sprite hitEffect;
    private Sprite hitParticle;
    private Sound hurtSnd;
    private Sound potionSnd;
    private int idleCounter;

    protected WorldActor actor;
    private PlayerInfo player;

    private int potionTimer;
    private ParticleSpawner potionParticles;

    /// <summary>
    /// Buffs currently on the actor. AddHitEffect keeps one entry per EffectId, Update ticks them
    /// and drops expired ones, and OnDestroy removes all of them.
    /// </summary>
    private List<IBuff> _activeHitEffects;
    private WorldEffect currDmgIndicator;
    /// <summary>
    /// Index into PlayerActorBehavior.damageIndicators of the indicator now shown; it is set to -1
    /// when the indicator is removed.
    /// </summary>
    private int currDmgIndicatorIndex = 0;

    public override bool AllowDeactivate {
      get {
        return false;
      }
    }

    public override ActorCategory Category {
      get {
        return ActorCategory.Player;
      }
    }

    public override Color SpriteColor {
      get {
        // The buff-modified white is blended toward red by hitColor, which is 1 right after
        // NetDamaged and fades to 0 over 200 ms in Update.
        return BaseEnemyBehavior.ColorLerp(BaseEnemyBehavior.ModifiedColor(Color.White, _activeHitEffects), Color.Red, hitColor);
      }
    }

    public PlayerInfo PlayerInfo { get { return player; } }

    /// <summary>
    /// A buff whose EffectId is already active refreshes the existing entry instead of being added
    /// and applied a second time.
    /// </summary>
    public virtual void AddHitEffect(IBuff effect) {
      foreach (var item in _activeHitEffects) {
        if (item.EffectId == effect.EffectId) {
          item.Refresh(effect);
          return;
        }
      }

      _activeHitEffects.Add(effect);
      effect.Add(actor);
    }

    /// <summary>
    /// Milliseconds left in the combo window; zero or less means the combo is off.
    /// </summary>
    private int comboActive;
    private Sprite comboIndEffect;
    private PlayerAttachedEffect comboIndicator;
    private int comboNovaDamage;
    private int comboNovaParts;
    private int comboNovaTick;
    private ProjectileType comboNovaProjectile;
    private Sound comboNovaSnd;
    private Sound comboActivate;
    private Sound comboDeactivate;
    private int _comboCount;
    public int ComboCount { get {
        return _comboCount;
      } set {
        _comboCount = value;
        if (_comboCount >= 10) {
          if (comboActive <= 0) {
            // A tick of 0 makes the first nova fire on the next Update.
            comboNovaTick = 0;
            comboActivate.Play3D(actor.Position, false, -1f);
            comboIndicator = new PlayerAttachedEffect(actor, comboIndEffect.Copy(), 21);
            EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, comboIndicator);
          }
          comboActive = 4000;
          comboIndicator.SetPlaytime(comboActive);
        }
      }
    }

    /// <summary>
    /// Counts down from 100 by the elapsed milliseconds in each Update.
    /// </summary>
    public int noSave = 100;
    private Vector2? moveTarget;
    private Vector2? moveSrc;
    private int moveTimer;

    public PlayerActorHuskBehavior(PlayerInfo player, ResourceBank resBank, Vector2 lookDir) : base(1) {
      this.player = player;
      this.lookDir = lookDir;
      // RefreshTweakData is virtual, so an override runs here, before the derived constructor's
      // own body.
      RefreshTweakData(resBank);

      potionSnd = resBank.GetResource<Sound>("sound/players.xml:drink_potion");
      hitEffect = resBank.GetResource<Sprite>("effects/particles.xml:blood");
      hitParticle = resBank.GetResource<Sprite>("effects/particles.xml:blood-particle");
      hurtSnd = resBank.GetResource<Sound>("sound/players.xml:hurt");
      comboIndEffect = resBank.GetResource<Sprite>("effects/player_effects.xml:combo_overlay");
      comboActivate = resBank.GetResource<Sound>("sound/players.xml:combo_activate");
      comboDeactivate = resBank.GetResource<Sound>("sound/players.xml:combo_deactivate");
      comboNovaSnd = resBank.GetResource<Sound>("sound/players.xml:combo_nova");

      _activeHitEffects = new List<IBuff>();

      SetLookDir(lookDir);
      hitColor = 0;
    }

    public virtual void RefreshTweakData(ResourceBank resBank) {
      PlayerInfo.RefreshTweakData();

      comboNovaDamage = PlayerInfo.TweakData.GetInteger("combo-nova-dmg", 1);
      comboNovaParts = PlayerInfo.TweakData.GetInteger("combo-nova-parts", 1);
      comboNovaProjectile = resBank.GetResource<ProjectileType>(PlayerInfo.TweakData.GetString("combo-nova-projectile", null));
    }

    /// <summary>
    /// No health is changed here; the hit feedback comes from NetDamaged.
    /// </summary>
    public override bool Damaged(WorldObject attacker, int dmg, IBuff buff, bool canKill) {
      return player.Dead;
    }

    public virtual void NetDamaged(IBuff buff) {
      hitColor = 1;

      // Blood is placed half a unit above the actor, and its particles are thrown opposite to the
      // look direction.
      var blood = new Vector2(actor.Position.X, actor.Position.Y - 0.5f);
      EnemyHiveMind.Instance.BaseWorld.Place(blood.X, blood.Y, new WorldEffect(blood, hitEffect.Copy(), 25));
      ParticleSystem.Instance.SpawnParticles(blood, hitParticle, -lookDir, 4, 8, 0.75f, 0.33f, 3);

      hurtSnd.Play3D(actor.Position, false, -1f);

      if (buff != null)
        AddHitEffect(buff);
    }

    public override void Initialize(WorldActor actor, Dictionary<string, Sprite> sprites) {
      base.Initialize(actor, sprites);
      this.actor = actor;

      player.Actor = actor;

      deathSprite = sprites["death"];
    }

    public override void OnDestroy(WorldNodeLeaf worldNode) {
      base.OnDestroy(worldNode);

      // Cleared only if PlayerInfo still points at this actor, so a newer actor already assigned
      // to the player is kept.
      if (player.Actor == actor)
        player.Actor = null;
      if (potionParticles != null)
        potionParticles.Stop();
      if (comboIndicator != null)
        comboIndicator.Stop();
      foreach (var item in _activeHitEffects) {
        item.OnDestroy(actor);
        item.Remove(actor);
      }
      _activeHitEffects.Clear();
    }

    public override bool Update(int ms, WorldActor worldActor, Body body) {
      // Returns the same value as the death branch once this actor no longer belongs to the player
      // or the player has disconnected.
      if (PlayerInfo.Actor != worldActor || PlayerInfo.Disconnected)
        return true;

      if (PlayerInfo.Dead) {
        EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, new WorldEffect(actor.Position, deathSprite.Copy(), 20));
        // The death delay is the death sprite's length plus 100 ms.
        GameBase.Instance.PlayerDeath(PlayerInfo.PeerID, deathSprite.Length + 100);
        return true;
      }

      if (noSave > 0)
        noSave -= ms;

      #region Indicators
      float healthPercent = ((float)PlayerInfo.Health / (float)PlayerInfo.MaxHealth);
      if(healthPercent < 0.33f && healthPercent > 0) {
        if (PlayerActorBehavior.damageIndicators != null) {
          // Lower health gives a higher index. With 4 indicators: 10% health gives 4 -
          // (int)(0.303*4) - 1 = 2, 1% gives 3, and 32% gives 0. A new effect is only created when
          // the index changes.
          var index = PlayerActorBehavior.damageIndicators.Length - (int)((healthPercent / 0.33f) * PlayerActorBehavior.damageIndicators.Length) - 1;
          if(index != currDmgIndicatorIndex || currDmgIndicator == null) {
            if (currDmgIndicator != null)
              currDmgIndicator.Stop();
            currDmgIndicatorIndex = index;
            currDmgIndicator = new WorldEffect(actor.Position, PlayerActorBehavior.damageIndicators[currDmgIndicatorIndex].Copy(), 21);
            EnemyHiveMind.Instance.BaseWorld.Place(actor.Position.X, actor.Position.Y, currDmgIndicator);
          }
        }
      } else if (currDmgIndicator != null) {
        currDmgIndicator.Stop();
        currDmgIndicatorIndex = -1;
        currDmgIndicator = null;
      }
      if (currDmgIndicator != null) {
        var p = actor.Position;
        currDmgIndicator.Position = p;
        // The playtime is renewed to 250 ms on every frame while the indicator follows the actor,
        // so it expires shortly after these updates stop.
        currDmgIndicator.SetPlaytime(250);
      }
      #endregion

      #region Combo
      if (comboActive > 0) {
        comboActive -= ms;
        if(comboNovaDamage > 0) {
          comboNovaTick -= ms;
          if (comboNovaTick <= 0) {
            // Adding 1000 rather than setting it keeps any overshoot, so novas stay one second
            // apart on average.
            comboNovaTick += 1000;

            var cont = EnemyHiveMind.Instance.BaseWorld.GetContainerAtDepth(actor.Position.X, actor.Position.Y, 0);
            for (var i = 0; i < comboNovaParts; ++i) {
              // The projectiles are spread evenly around a circle. With 4 parts the angles are 0,
              // π/2, π and 3π/2.
              var a = ((float)Math.PI * 2.0f) / comboNovaParts * i;
              var proj = comboNovaProjectile.Produce(actor, actor.Position, 1f, true, comboNovaDamage);
              proj.SetDirection((float)Math.Cos(a), (float)Math.Sin(a));
              cont.Place(proj.Position.X, proj.Position.Y, proj);
            }

            comboNovaSnd.Play3D(actor.Position, false);
          }
        }
        if (comboActive <= 0) {
          comboDeactivate.Play3D(actor.Position, false, -1f);
          comboIndicator.Stop();
        }
      }
      #endregion

      #region Movement
      if (moveTarget != null) {
        moveTimer -= ms;
        // Interpolates from moveSrc to moveTarget over 50 ms. At moveTimer 50 the actor is at the
        // source, at 25 it is halfway, and at 0 or less it has reached the target.
        actor.Position = Vector2.Lerp(moveTarget.Value, moveSrc.Value, Math.Max(0, moveTimer / 50.0f));
        if (moveTimer <= 0)
          moveTarget = null;
      }
      #endregion

      // The body gets zero velocity, so the actor's position changes only through SetPosition.
      PhysicsSystem.ApplyLinearVelocity(body, 0, 0);

      // Fades hitColor from 1 to 0 over 200 ms.
      hitColor = Math.Max(0, hitColor - ms / 200.0f);

      idleCounter -= ms;
      // The actor counts as idle once the 100 ms set by SetPosition has run out.
      idle = idleCounter <= 0;

      if (Sprite != null && Sprite.Update(ms))
        RefreshSize();
      if (Attacking)
        attacking -= ms;
      if (potionTimer > 0) {
        potionTimer -= ms;
        if (potionParticles != null)
          potionParticles.Position = worldActor.Position;
      }

      bool stunned = false;
      // Walks backwards so that RemoveAt does not skip the next buff. A buff's Stunned flag is
      // read before its Update, so it still counts on the frame it expires.
      for(int i = _activeHitEffects.Count - 1; i >= 0; --i) {
        stunned |= _activeHitEffects[i].Stunned;
        if(!_activeHitEffects[i].Update(ms, worldActor)) {
          _activeHitEffects[i].Remove(worldActor);
          _activeHitEffects.RemoveAt(i);
        }
      }
      // A stunned actor skips DoUpdate for this frame.
      if (stunned)
        return false;

      return DoUpdate(ms);
    }

    public void ActivatePotion(global::ARPGGame.WorldItemBehaviors.PotionType potion) {
      // Rejuvenation produces no effect here. Any other potion stops the previous particles and
      // restarts a 10 s timer, during which Update keeps the particles on the actor. Only
      // Immortality and Damage spawn particles.
      if (potion == global::ARPGGame.WorldItemBehaviors.PotionType.Rejuvenation)
        return;

      if (potionParticles != null)
        potionParticles.Stop();
      potionTimer = 10000;
      potionSnd.Play3D(actor.Position, false, -1f);

      Sprite potParticle = null;
      if (potion == global::ARPGGame.WorldItemBehaviors.PotionType.Immortality) {
        potParticle = GameBase.Instance.resources.GetResource<Sprite>("effects/particles.xml:potion_immortality");
      } else if (potion == global::ARPGGame.WorldItemBehaviors.PotionType.Damage) {
        potParticle = GameBase.Instance.resources.GetResource<Sprite>("effects/particles.xml:potion_damage");
      }
      if (potParticle != null) {
        potionParticles = ParticleSystem.Instance.SpawnParticleSpawner(actor.Position, 0.33f, potParticle, -Vector2.UnitY, 0.0f, 0.2f, potionTimer, 15);
      }
    }

    protected virtual bool DoUpdate(int ms) {
      return player.Dead;
    }

    public override bool Kill() {
      return false;
    }

    public override void Attack(WorldActor actor) {
    }

    /// <summary>
    /// A jump of more than 1.5 units snaps the actor there directly. Shorter moves are interpolated
    /// over 50 ms in Update and keep the actor out of idle for 100 ms.
    /// </summary>
    public void SetPosition(float x, float y) {
      moveSrc = actor.Position;
      moveTarget = new Vector2(x, y);
      SetLookDir(moveTarget.Value - actor.Position);
      if ((actor.Position - moveTarget.Value).Length > 1.5f) {
        actor.Position = moveTarget.Value;
        moveTarget = null;
      } else
        idleCounter = 100;
      moveTimer = 50;
    }

    public override bool OnCollision(WorldObject obj, Vector2 normal) {
      // Returns false for other player-category actors and true for every other object.
      var actor = obj as WorldActor;
      if (actor != null && actor.Category == ActorCategory.Player)
        return false;
      return true;
    }

    public void NetAttack(Vector2 dir) {
      SetLookDir(dir);
      this.actor.Attack();
    }

    public void SetLookDir(Vector2 dir) {
      // A zero vector leaves the facing unchanged. The angle is shifted into (0, 2π] and split
      // into eight 45° sectors. For (1,0) the angle is π, giving 4.5, so the direction is 4. For
      // (-1,0) the angle is 2π, giving 8.5, and 8 % 8 gives 0.
      if (dir.LengthSquared > 0) {
        dir.Normalize();
        lookDir = dir;
        var ang = (float)Math.Atan2(lookDir.Y, lookDir.X) + (float)Math.PI;
        direction = (int)(ang / ((float)Math.PI * 0.25f) - 0.5f + 1) % 8;
      }
    }

    public virtual IBuff GetHitEffect(uint effectId) {
      return null;
    }
  }
}
