/*
 * A fireball projectile. It runs a four-frame start sequence, then spins through a looping frame,
 * then plays frames 3 down to 0 when it explodes. Load must set the texture before the first one
 * is built.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters {
  internal class FlamerFireBall : FireProjectile {
    private static Animation anim;
    private static Animation initAnim;
    private static Animation explodeAnim;
    private static Texture2D texture;
    public FlamerFireBall(Game1 g, Vector2 pos, Vector2 dir)
      : base(g, pos, dir, 0.4f, 0U) {
      int height = FlamerFireBall.texture.Height;
      // The animations are static fields that each constructor call rebuilds, and the new ones go
      // to SetAnimations.
      initAnim = new Animation(FlamerFireBall.texture, new Rectangle(0, 0, height, height), Animation.Flags.None);
      initAnim.AddSimpleSequence(4, 0.05f);
      anim = new Animation(FlamerFireBall.texture, new Rectangle(0, 0, height, height), Animation.Flags.Loop);
      anim.AddFrame(4, 0.1f);
      anim.RotationSpeed = 24f;
      explodeAnim = new Animation(FlamerFireBall.texture, new Rectangle(0, 0, height, height), Animation.Flags.None);
      explodeAnim.AddFrame(3, 0.1f);
      explodeAnim.AddFrame(2, 0.1f);
      explodeAnim.AddFrame(1, 0.1f);
      explodeAnim.AddFrame(0, 0.1f);
      this.SetAnimations(anim, initAnim, explodeAnim);
      this.CollidesWithBasicExplosion = true;
    }
    public override void Explode() {
      base.Explode();
      // The crash sound plays after the base explosion logic has run.
      this.al.PlaySound("FireBallCrash");
    }
    public static void Load(ContentManager content) {
      FlamerFireBall.texture = content.Load<Texture2D>("Images/Monsters/Fireball1");
    }
  }
}
