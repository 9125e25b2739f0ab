/*
 * A walking fire monster. While it is on the ground and inside its hot spot, it steps along
 * walkable surface at speed 4 and leaves a LittleFlame behind every 0.4 units. Where the next step
 * is not walkable it reverses. Between steps it may fire a FlamerFireBall at the player. Load has
 * to run before construction, because the constructor reads the static textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters {
  internal class Flamer : WalkingMonster {
    private const float MinShootDelay = 1f;
    private const float MaxShootDelay = 2f;
    protected static Texture2D _texture;
    protected static Texture2D _littleFlameTexture;
    private static Texture2D fireballTex;
    private Animation walk;
    private float traveled;
    private float velocityY;
    private float shootTime;

    public Flamer(Game1 g, Vector2 pos) : base(g, Flamer._texture) {
      this.Centre = pos;
      this.WalkableLimit = 0.3f;
      int height = Flamer._texture.Height;
      // Animation cells are squares as wide as the texture is tall, so the frame numbers index
      // those squares.
      this.walk = new Animation(Flamer._texture, new Rectangle(0, 0, height, height), Animation.Flags.Loop | Animation.Flags.HotSpotAnchor);
      float speed = 0.08f;
      this.walk.AddFrame(3, speed);
      this.walk.AddFrame(0, speed);
      this.walk.AddFrame(2, speed);
      this.walk.AddFrame(4, speed);
      this.walk.AddFrame(1, speed);
      this.walk.AddFrame(2, speed);
      this.walk.AddFrame(4, speed);
      this.walk.AddFrame(2, speed);
      this.walk.AddFrame(0, speed);
      this.walk.AddFrame(3, speed);
      this.walk.AddFrame(4, speed);
      this.walk.AddFrame(1, speed);
      this.SetMainAnimation(this.walk);
      // The rolling animation uses the last square of the strip.
      this.animRolling = new Animation(Flamer._texture, new Rectangle(Flamer._texture.Width - height, 0, height, height), Animation.Flags.Loop);
      this.animRolling.AddSimpleFrame(1f);
      this.am = new Vector2(this.StartingDirection, 0f);
      this.Speed = 4f;
      this.MaxHealth = 1;
      this.Health = 1;
    }
    public static void Load(ContentManager content) {
      Flamer._texture = content.Load<Texture2D>("Images/Monsters/Fire");
      Flamer._littleFlameTexture = content.Load<Texture2D>("Images/Monsters/fiammella");
      LittleFlame.Load(content);
      FlamerFireBall.Load(content);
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
          this.traveled += Vector2.Distance(this.Centre, newPos);
          // The distance walked builds up across frames. Each time it passes 0.4, one flame is
          // dropped a quarter unit above the centre and the count restarts from zero.
          if (this.traveled >= 0.4f) {
            this.traveled = 0.0f;
            this.al.AddObject(new LittleFlame(this.al, this.Centre - new Vector2(0.0f, 0.25f), 1.5f));
          }
          this.Centre = newPos;
          if (this.shootTime <= 0f) {
            Vector2 centre = this.Centre;
            // Range and line of sight are measured from a point half a unit below the centre,
            // which is also where the fireball starts.
            centre.Y += 0.5f;
            float dist = Vector2.Distance(centre, this.al.Player.Centre);
            // It fires only when the player is more than 4 and less than 15 units away, the
            // monster is on screen and the map segment to the player is clear.
            if (dist > 4f && dist < 15f && (this.al.Map.IsInView(this.Centre) && !this.al.Map.CheckSegment(centre, this.al.Player.Centre))) {
              Vector2 dir = Vector2.Normalize(this.al.Player.Centre - centre);
              // The fireball flies along the unit direction to the player at a random speed of 6.5
              // to 7.5.
              this.al.AddObject(new FlamerFireBall(this.al, centre, dir * Utils.FRnd(6.5f, 7.5f)));
              this.al.PlaySound("FireBallShot");
              this.shootTime = Utils.FRnd(MinShootDelay, MaxShootDelay);
            } else
              this.shootTime = Utils.FRnd(0.1f, 0.4f);
          }
        }
        else
          this.am = -this.am;
      }
      this.FlipSprite(this.am.X < 0f);
    }

    public override int SplashKillScore => 100;

    public override int DirectKillScore => 300;

    public static Texture2D MainTexture => Flamer._texture;
  }
}
