/*
 * A cloud monster that switches between an Idle AI state and a Moving AI state. Idle waits 0.5 to
 * 1.5 s, counting only while the cloud is in its hot spot, and checks for an attack during that
 * time. Moving picks one axis direction, glides 2 to 4 units at speed 8, stops short where a swept
 * map check hits something, then snaps to the target and goes back to Idle. An attack runs a chain
 * of animations whose end launches a Whirlwind.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters {
  internal class Windwaker : Monster {
    public const float MinAttackDelay = 1.5f;
    public const float MaxAttackDelay = 3f;
    public const float ContactRadius = 0.5f;
    private Animation idleAnim;
    private Animation movingAnim;
    private Animation attackAnim;
    private Animation cooldownAnim;
    protected static Texture2D _texture;
    private float attackTime;
    private bool faceLeft;
    public Windwaker(Game1 g, Vector2 pos) : base(g, Windwaker._texture) {
      this.Centre = pos;
      int height = Windwaker._texture.Height;
      this.idleAnim = new Animation(Windwaker._texture, new Rectangle(0, 0, height, height), Animation.Flags.Loop | Animation.Flags.HotSpotAnchor);
      this.idleAnim.AddSimpleSequence(1, 0.2f);
      this.attackAnim = new Animation(this.idleAnim, Animation.Flags.MobEyesAnchor);
      this.attackAnim.AddFrame(1, 0.3f);
      this.attackAnim.AddFrame(2, 0.1f);
      this.attackAnim.AddFrame(3, 0.1f);
      // FireWhirl runs when the attack frames end, which is 0.3 + 0.1 + 0.1 = 0.5 s after the
      // attack begins.
      this.attackAnim.OnEnd = new Animation.EventDelegate(this.FireWhirl);
      this.cooldownAnim = new Animation(this.attackAnim, Animation.Flags.MobEyesAnchor);
      this.cooldownAnim.AddFrame(3, 0.2f);
      this.cooldownAnim.AddFrame(2, 0.1f);
      // The chain goes attack, then cooldown, then idle, so after 0.3 s of cooldown frames the
      // cloud is back on its idle loop without any code calling it.
      this.attackAnim.Next = this.cooldownAnim;
      this.cooldownAnim.Next = this.idleAnim;
      this.animRolling = new Animation(Windwaker._texture, new Rectangle(Windwaker._texture.Width - height, 0, height, height), Animation.Flags.Loop);
      this.animRolling.AddSimpleFrame(1f);
      this.SetMainAnimation(this.idleAnim);
      this.AddState(new IdleState(this));
      this.AddState(new MovingState(this));
      this.SetState("Idle");
    }
    public static void Load(ContentManager content) {
      Windwaker._texture = content.Load<Texture2D>("Images/Monsters/WindWaker");
      Whirlwind.Load(content);
    }
    public override void Update(float dt) {
      base.Update(dt);
      // attackTime is the cooldown set by CheckAttack, and it counts down in every state.
      if (this.attackTime > 0f)
        this.attackTime -= dt;
      this.FlipSprite(this.faceLeft);
    }

    public override int SplashKillScore => 1000;

    public override int DirectKillScore => 300;

    public static Texture2D MainTexture => Windwaker._texture;

    private void CheckAttack() {
      // It attacks only after the cooldown has run out, when its Y is more than 3 greater than the
      // player's and the player is within 15 units. It then waits a random 1.5 to 3 s before the
      // next attack.
      if (this.attackTime <= 0f && this.Centre.Y - this.al.Player.Centre.Y > 3f && Vector2.Distance(this.Centre, this.al.Player.Centre) < 15f) {
        this.attackTime = Utils.FRnd(MinAttackDelay, MaxAttackDelay);
        this.SetMainAnimation(this.attackAnim);
      }
    }

    /// <summary>
    /// The horizontal speed of 3 to 6 points the way the cloud faces, and faceLeft changes only on
    /// horizontal moves.
    /// </summary>
    private void FireWhirl() => this.al.AddObject(new Whirlwind(this.al, this.Centre, new Vector2((this.faceLeft ? -1f : 1f) * Utils.FRnd(3f, 6f), -5f + Utils.FRnd(10f))));

    private class IdleState : AIState {
      private Windwaker cloud;
      private float waitTime;

      public IdleState(Windwaker c)
        : base("Idle") {
        this.cloud = c;
      }

      public override void OnEnter() {
        base.OnEnter();
        this.waitTime = Utils.FRnd(0.5f, 1.5f);
      }

      public override void Update(float dt) {
        base.Update(dt);
        // Outside the hot spot both the wait and the attack checks stop, so a cloud off to the
        // side stays idle.
        if (!this.cloud.IsInHotSpot())
          return;
        this.waitTime -= dt;
        this.cloud.CheckAttack();
        if (this.waitTime <= 0f)
          this.cloud.SetState("Moving");
      }
    }

    private class MovingState : AIState {
      private const float MovingSpeed = 8f;
      private Windwaker cloud;
      private float pathLen;
      private Game1 game;
      private Vector2 direction;
      private Vector2 destinationPoint;
      private Vector2[] dirVec = new Vector2[4] { Vector2.UnitX, Vector2.UnitY, -Vector2.UnitX, -Vector2.UnitY };
      private List<Vector2> vectors = new List<Vector2>();

      public MovingState(Windwaker c)
        : base("Moving") {
        this.cloud = c;
        this.game = this.cloud.al;
      }

      private float AbsDistanceX() => Math.Abs(this.game.Player.Centre.X - this.cloud.Centre.X);

      private float DistanceY() => this.cloud.Centre.Y - this.game.Player.Centre.Y;

      private Vector2 GetDirVector() {
        int max = 4;
        // -UnitY is the last entry of dirVec, so limiting the pick to 3 leaves it out while the
        // player is near.
        if (this.AbsDistanceX() < 10f && this.DistanceY() < 6f)
          max = 3;
        return this.dirVec[Utils.Rnd(max)];
      }

      private Vector2 PickRandom(List<Vector2> vecs) => vecs.Count != 1 ? vecs[Utils.Rnd(vecs.Count)] : vecs[0];

      public override void OnEnter() {
        base.OnEnter();
        bool picked = false;
        this.vectors.Clear();
        this.vectors.Add(Vector2.UnitX);
        this.vectors.Add(Vector2.UnitY);
        this.vectors.Add(-Vector2.UnitX);
        // The same nearness test as in GetDirVector: -UnitY is a choice only when the player is at
        // least 10 units away horizontally or DistanceY is 6 or more.
        if (this.AbsDistanceX() >= 10f || this.DistanceY() >= 6f)
          this.vectors.Add(-Vector2.UnitY);
        while (!picked) {
          Vector2 intersect = Vector2.Zero;
          Vector2 normal = Vector2.Zero;
          float hitAlpha = 0;
          Vector2 dir = this.PickRandom(this.vectors);
          Vector2 dest = this.cloud.Centre + dir * Utils.FRnd(2f, 4f);
          // The swept test uses a radius of 1. On a hit, the target moves back to the contact
          // point and 1.0001 along the surface normal, so the cloud ends just outside the
          // obstacle.
          if (this.cloud.al.Map.CheckSegmentSwept(this.cloud.Centre, dest, 1f, ref intersect, ref normal, ref hitAlpha))
            dest = intersect + normal * 1.0001f;
          // The path length is the distance actually walked. For example, a 3-unit path at speed 8
          // lasts 3 / 8 = 0.375 s in Update.
          this.pathLen = Vector2.Distance(dest, this.cloud.Centre);
          this.direction = dir * MovingSpeed;
          // am is set to the full velocity here.
          this.cloud.am = this.direction;
          this.destinationPoint = dest;
          // picked is set on the first pass, so a single direction is always chosen; the removal
          // below is used only by that one pass.
          picked = true;
          if (dir == -Vector2.UnitX)
            this.cloud.faceLeft = true;
          else if (dir == Vector2.UnitX)
            this.cloud.faceLeft = false;
          this.vectors.Remove(dir);
          if (this.vectors.Count == 0)
            return;
        }
      }

      public override void Update(float dt) {
        base.Update(dt);
        this.cloud.Centre += this.direction * dt;
        // The length of direction is always MovingSpeed, because dir is a unit axis vector.
        this.pathLen -= this.direction.Length() * dt;
        if (this.pathLen > 0f)
          return;
        // The last frame usually carries the cloud a little past the target, so snapping to
        // destinationPoint removes that overshoot before Idle starts.
        this.cloud.Centre = this.destinationPoint;
        this.cloud.SetState("Idle");
      }
    }
  }
}
