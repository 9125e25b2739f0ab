/*
 * A flying enemy that patrols left and right at a fixed height, reverses at walls, bobs up and
 * down and puffs smoke. On a timer it fires a five-bullet fan at the player, but only when the
 * player lies far enough below it. Two spinning propeller objects are created with it, placed at
 * fixed offsets on every live update, and sent tumbling under gravity when it is killed. The
 * static Load must run before any instance is built, since both constructors read their texture's
 * height.
 */
using System;

using Explosive.Effects;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters
{
  internal class RoofPatrolMec: MonsterMec
  {
    /// <summary>
    /// Seconds between fans; a rejected shot retries after a fifth of this, 0.5 s.
    /// </summary>
    private const float ShootDelay = 2.5f;
    private const float FireDistance = 14.0f;
    /// <summary>
    /// Countdown to the next random change of bobbing speed, re-armed to between 0.8 and 1.2 s.
    /// </summary>
    private float changeSpeedTime = 1.0f;
    
    private const float BaseSpeed = 6.0f;
    private const float BasePhaseSpeed = (float)(Math.PI * 2);
    /// <summary>
    /// Propeller sprite: one square frame of its texture, a random start rotation between 0 and pi,
    /// and a steady spin; it raises no collisions.
    /// </summary>
    private class Prop: GameObject
    {
      private static Texture2D _texture;
      public Animation anim;
      
      public Prop(Game1 g)
        : base(g, _texture)
      {
        anim = new Animation(_texture,
          new Rectangle(0, 0, _texture.Height, _texture.Height),
          Animation.Flags.Loop);
        anim.AddFrame(0, 1.0f);
        anim.Rotation = Utils.FRnd((float)Math.PI);
        anim.RotationSpeed = 28.0f;

        TriggersCollisions = false;
        SetMainAnimation(anim);
      }
      
      public static void Load(ContentManager content)
      {
        _texture = content.Load<Texture2D>("Images/Monsters/PropBlurred");
      }
    }

    private Prop propL, propR;
    private bool propsAdded = false;
    
    private Vector2 propOffsetL = new Vector2(-0.875f, 0.4375f);
    private Vector2 propOffsetR = new Vector2(0.875f, 0.4375f);

    // Seems about right
    public override int DirectHitScore { get { return 1000; } }
    public override int DirectKillScore { get { return 1000; } }
    public override int SplashKillScore { get { return 1000; } }

    float shootTime;
    Animation anim;
    
    // For the hovering
    float phase;
    float phaseSpeed;
    /// <summary>
    /// Patrol height; the bob and the wall probe are both measured from it rather than from the
    /// current Y.
    /// </summary>
    float baseY;
    
    private Vector2 lastCentre;

    private static Texture2D texture;

    public RoofPatrolMec(Game1 g, Vector2 pos)
      : base(g, pos)
    {
      Centre = pos;
      shootTime = ShootDelay;
      Radius = 1.5f;
      // Starts at speed 6 in a random horizontal direction.
      Velocity = Vector2.UnitX * BaseSpeed * Utils.RandomDir();
      
      anim = new Animation(texture,
        new Rectangle(0, 0, texture.Height, texture.Height),
        Animation.Flags.Loop);
      anim.AddSimpleSequence(1, 0.1f);
      SetMainAnimation(anim);
      
      Health = 3;
      MaxHealth = 3;
      
      // For the hovering
      baseY = pos.Y;
      // A random bob rate between pi and 3 pi radians per second, which is 0.5 to 1.5 bobs per
      // second.
      phaseSpeed = Utils.GetRndVariant(BasePhaseSpeed, .5f);

      propL = new Prop(al);
      propR = new Prop(al);

      // Every frame is anchored at pixel (60, 30).
      const int AnchX = 60;
      const int AnchY = 30;
      Vector2 anch = new Vector2(AnchX, AnchY);
      foreach (Animation.Frame frame in anim.frames)
      {
        frame.SetAnchorPoint(anch);
      }
      
      SetEyes(1);
      SetEyesScaleFactor(1.5f);
    }
    
    public override void Update(float dt)
    {
      lastCentre = Centre;
      
      base.Update(dt);

      if (Dying)
        return;
      
      // Add prop here - not in the constructor! Otherwise they will Die() right away.
      if (propsAdded == false)
      {
        al.AddObject(propL);
        al.AddObject(propR);
        propsAdded = true;
      }

      Centre += Velocity * dt;
      // The wall probe runs from the patrol-height point one radius (1.5) ahead in the direction
      // of travel; a hit flips the whole velocity.
      Vector2 at = new Vector2(Centre.X, baseY);
      if (al.Map.CheckSegment(at, at + Vector2.UnitX * Radius * Math.Sign(Velocity.X)))
      {
        Velocity = -Velocity;
      }
      
      // Shoot
      shootTime -= dt;
      if (shootTime <= 0.0f)
      {
        Shoot();
      }
      
      // Hovering
      UpdateOscillation(dt);
      
      // Update props' positions
      propL.Centre = Centre + propOffsetL;
      propR.Centre = Centre + propOffsetR;
      
      FlipEyes = Velocity.X < 0.0f;
    }
    
    private void UpdateOscillation(float dt)
    {
      changeSpeedTime -= dt;
      
      if (changeSpeedTime <= 0.0f)
      {
        changeSpeedTime = Utils.FRnd(0.8f, 1.2f);
        phaseSpeed = Utils.GetRndVariant(BasePhaseSpeed, .5f);
      }
      
      phase += phaseSpeed * dt;
      // Sets Y outright each frame: (1 + cos) runs from 0 to 2, so the body moves between baseY
      // and baseY - 0.3.
      Centre = new Vector2(Centre.X, baseY - (float)((1.0 + Math.Cos(phase)) * 0.15));
      
      // Spawn smoke
      if (Utils.FRnd() < 0.03f) // Arbitrary value which looks right
        al.AddEffect(new SmokePuff(al, SmokePuff.Kind.Black, Centre));
    }
    
    private void Shoot()
    {
      // First, check if the player is in front of me or not
      Vector2 d = al.Player.Centre - Centre;
      // Centre.Y minus the player's Y.
      float h = Centre.Y - al.Player.Centre.Y;
      
      Vector2 v = Vector2.UnitX; // Not too early - "player is in front" check below
      if (d.Length() > 0.0f)
        v = Vector2.Normalize(d);
      
      // Check if we're in range
      if (h > FireDistance)
      {
        // With h over 14, wait 0.5 s and check again.
        shootTime = ShootDelay / 5.0f;
        return;
      }
      
      // Check if we're facing down
      if (v.Y > -0.4f)
      {
        // The direction to the player must have Y at or below -0.4: d = (2, -5) gives about -0.93
        // and fires, while d = (5, -1) gives about -0.2 and retries. A zero d keeps UnitX and
        // never passes.
        shootTime = ShootDelay / 5.0f;
        return;
      }
      
      // Check if the player's on screen (rough and innecurate but should do)
      if (al.Map.IsInView(Centre) == false)
      {
        shootTime = ShootDelay / 5.0f;
        return;
      }
      
      // Shoot
      const int BulletCount = 5;
      // SafeNormalize gives a direction even for a zero d; after a fan the full 2.5 s delay
      // restarts.
      ShootBulletFan(Centre, Utils.SafeNormalize(d), BulletCount, (float)Math.PI / 12, 6.0f);
      shootTime = ShootDelay;
    }
    
    public static void Load(ContentManager content)
    {
      texture = content.Load<Texture2D>("Images/Monsters/RoofPatrolMec");
      // Also loads the shared propeller texture.
      Prop.Load(content);
    }
    
    public override void OnKill(GameObject offender)
    {
      base.OnKill(offender);

      // Each prop gets a random X speed between -6 and 6 and a Y speed between 4 and 16, gravity,
      // three times its spin, and a scale between 1.4 and 1.6.
      propL.Velocity = new Vector2(Utils.FRnd(-6.0f, 6.0f), Utils.FRnd(4.0f, 16.0f));
      propL.ApplyGravity(true);
      propL.anim.RotationSpeed *= 3.0f;
      propL.Scale = Utils.FRnd(1.4f, 1.6f);
      
      propR.Velocity = new Vector2(Utils.FRnd(-6.0f, 6.0f), Utils.FRnd(4.0f, 16.0f));
      propR.ApplyGravity(true);
      propR.anim.RotationSpeed *= 3.0f;
      propR.Scale = Utils.FRnd(1.4f, 1.6f);
    }
  }
}
