using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters {
  /// <summary>
  /// Walking enemy that lobs big fireballs at the player when it is on the ground; they burst on
  /// the map and scatter little flames.
  /// </summary>
  internal class Volcano : WalkingMonster {
    private const float MinShootDelay = 2f;
    private const float MaxShootDelay = 3f;
    private static Texture2D _texture;
    private Animation walk;
    private float shootTime;

    public Volcano(Game1 g, Vector2 pos) : base(g, Volcano._texture) {
      this.Centre = pos;
      this.WalkableLimit = 0.3f;
      int height = Volcano._texture.Height;
      this.walk = new Animation(Volcano._texture, new Rectangle(0, 0, height, height), Animation.Flags.Loop | Animation.Flags.HotSpotAnchor);
      this.walk.AddSimpleSequence(5, 0.1f);
      this.SetMainAnimation(this.walk);
      this.animRolling = new Animation(Volcano._texture, new Rectangle(Volcano._texture.Width - height, 0, height, height), Animation.Flags.Loop);
      this.animRolling.AddSimpleFrame(1f);
      this.am = new Vector2(this.StartingDirection, 0f);
      this.Speed = 3f;
      this.MaxHealth = 1;
      this.Health = 1;
    }

    public static new void Load(ContentManager content) {
      Volcano._texture = content.Load<Texture2D>("Images/Monsters/Volcano");
      FireBallBig.Load(content);
      FireBallLittleFlame.Load(content);
    }

    public override void Update(float dt) {
      base.Update(dt);
      if (this.Dying)
        return;
      this.CheckFlying(dt);
      if (this.shootTime > 0f)
        this.shootTime -= dt;
      if (!this.flying && this.IsInHotSpot()) {
        Vector2 newPos = Vector2.Zero;
        Vector2 surfaceNormal = Vector2.Zero;
        if (this.IsWalkable(this.Centre, this.Centre + this.am * this.Speed * dt, ref newPos, ref surfaceNormal)) {
          this.Centre = newPos;
          if (this.shootTime <= 0f)
            this.Shoot();
        }
        else
          this.am = -this.am;
      }
      this.FlipSprite(this.am.X < 0f);
    }

    /// <summary>
    /// Lobs a fireball from the crater so that it comes down through the player's position. It
    /// shoots only at distances between 4 and 15 while on screen; otherwise, or when the player
    /// is too high for the lob, it checks again after 0.1 to 0.4 seconds.
    /// </summary>
    private void Shoot() {
      Vector2 crater = this.Centre + new Vector2(0f, 0.5f);
      Vector2 toPlayer = this.al.Player.Centre - crater;
      float dist = toPlayer.Length();
      float speedY = Utils.FRnd(10f, 12f);
      // Solves crater.Y + speedY * t + Gravity * t * t / 2 = player's Y for the falling branch.
      float disc = speedY * speedY + 2f * Physics.Gravity * toPlayer.Y;
      if (dist > 4f && dist < 15f && disc >= 0f && this.al.Map.IsInView(this.Centre)) {
        float t = (speedY + (float)Math.Sqrt(disc)) / -Physics.Gravity;
        this.al.AddObject(new FireBallBig(this.al, crater, new Vector2(toPlayer.X / t, speedY)));
        this.al.PlaySound("FireBallShot");
        this.shootTime = Utils.FRnd(MinShootDelay, MaxShootDelay);
      } else
        this.shootTime = Utils.FRnd(0.1f, 0.4f);
    }

    public override int SplashKillScore => 100;

    public override int DirectKillScore => 300;
  }
}
