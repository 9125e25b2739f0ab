using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters {
  /// <summary>
  /// Turret that moves horizontally, reversing at walls, and fires rockets straight down when the
  /// player is below it.
  /// </summary>
  internal class MissileTurretMec : MonsterMec {
    private const float ShootDelay = 2f;
    private const float FireDistance = 14f;
    private const float BasePhaseSpeed = 6.28318548f;
    private float shootTime;
    private Animation anim;
    private float phase;
    private float phaseSpeed;
    private float baseY;
    private float changeSpeedTime = 1f;
    private Vector2 fireDirection = -Vector2.UnitY;
    private Vector2 ShootPoint;
    private Vector2 lastCentre;
    private static Texture2D texture;
    public override int DirectHitScore {
      get {
        return 1000;
      }
    }
    public override int DirectKillScore {
      get {
        return 1000;
      }
    }
    public override int SplashKillScore {
      get {
        return 1000;
      }
    }
    public MissileTurretMec(Game1 g, Vector2 pos)
      : base(g, pos) {
      this.Centre = pos;
      // Random first delay of 1 to 2 seconds.
      this.shootTime = 1f + Utils.FRnd(1f);
      this.Radius = 1f;
      this.anim = new Animation(MissileTurretMec.texture, new Rectangle(0, 0, MissileTurretMec.texture.Height, MissileTurretMec.texture.Height), Animation.Flags.Loop);
      this.anim.AddSimpleSequence(1, 0.1f);
      this.SetMainAnimation(this.anim);
      this.Health = 3;
      this.MaxHealth = 3;
      this.baseY = pos.Y;
      this.phaseSpeed = Utils.GetRndVariant(BasePhaseSpeed, 0.5f);
      Vector2 anchor = new Vector2(60f, 35f);
      foreach (Animation.Frame frame in this.anim.frames) {
        frame.SetAnchorPoint(anchor);
      }
      this.ShootPoint = new Vector2(0f, -0.375f);
      this.SetEyes(1);
      this.SetEyesScaleFactor(1.5f);
    }
    public override void Update(float dt) {
      // Stored before the base update so the previous position is available this frame.
      this.lastCentre = this.Centre;
      base.Update(dt);
      if (this.Dying) {
        return;
      }
      this.Centre += this.Velocity * dt;
      Vector2 probe = new Vector2(this.Centre.X, this.baseY);
      // Wall probe runs at baseY one radius ahead in the direction of travel; with zero horizontal
      // velocity the segment has no length.
      if (this.al.Map.CheckSegment(probe, probe + Vector2.UnitX * this.Radius * Math.Sign(this.Velocity.X))) {
        this.Velocity = -this.Velocity;
      }
      this.shootTime -= dt;
      if (this.shootTime <= 0f) {
        this.Shoot();
      }
      this.FlipSprite(this.al.Player.Centre.X < this.Centre.X);
    }
    private void UpdateRotation(float dt) {
    }
    private void Shoot() {
      Vector2 toPlayer = this.al.Player.Centre - this.Centre;
      float heightAbovePlayer = this.Centre.Y - this.al.Player.Centre.Y;
      Vector2 dir = Vector2.UnitX;
      if (toPlayer.Length() > 0f) {
        dir = Vector2.Normalize(toPlayer);
      }
      // Holds fire, retrying in 1 second, if the player is more than 14 units below, not steeply
      // below (normalized Y above -0.4), the 2 units below the muzzle are blocked, or the turret
      // is off screen.
      if (heightAbovePlayer > FireDistance || dir.Y > -0.4f || this.al.Map.CheckSegment(this.Centre, this.Centre + this.fireDirection * 2f) || !this.al.Map.IsInView(this.Centre)) {
        this.shootTime = 1f;
      } else {
        // Rockets always go in fireDirection (down), not toward the player; ShootPoint is the
        // muzzle's offset from the turret's current centre.
        this.al.AddObject(new Boss3.Rocket(this.al, this.Centre + this.ShootPoint, this.fireDirection));
        this.shootTime = ShootDelay;
      }
    }
    public static void Load(ContentManager content) {
      MissileTurretMec.texture = content.Load<Texture2D>("Images/Monsters/MissileTurretMec");
    }
  }
}
