/*
 * Drives a monster that moves only up and down and bounces off whatever the map pushes it out of.
 * Every three seconds it fires a three-pellet fan at the player. It holds fire while the player is
 * more than 15 units away and the monster is on screen. The shoot animation hands back to the idle
 * loop when it finishes. On death the monster switches to its death animation, and it turns to
 * face the player each frame.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters
{
	class YoyoMec : MonsterMec
	{
        const float ShootDelay = 3;
        const float FireRadius = 15;
        const float FireUberRadius = 20;
        const float BaseSpeed = 4;
        static Texture2D texture;
        float shootTime = 0;
        Animation anim;
        Animation shootAnim;
        Animation deathAnim;

        public override int DirectHitScore { get { return 1000; } }
        public override int DirectKillScore { get { return 1000; } }
        public override int SplashKillScore { get { return 1000; } }

        public YoyoMec(Game1 g, Vector2 pos) : base(g, pos)
        {
            Centre = pos;
            shootTime = ShootDelay;
            Radius = 1.5f;
            // Moves only vertically at 4 units per second, up or down at random.
            Velocity = Vector2.UnitY * BaseSpeed * Utils.RandomDir() ;

            // Frames are squares the height of the texture. The shoot sequence holds for 0.3 s,
            // then hands back to the loop through Next.
            anim = new Animation(texture, new Rectangle(0, 0, texture.Height, texture.Height), Animation.Flags.Loop);
            anim.AddSimpleSequence(1, 0.1f);

            shootAnim = new Animation(anim);
            shootAnim.AddSimpleSequence(1, 0.3f);
            shootAnim.Next = anim;

            SetMainAnimation(anim);

            deathAnim = new Animation(anim, Animation.Flags.Loop);
            deathAnim.AddSimpleSequence(1, 0.1f);

            Health = 3;
            MaxHealth = 3;

            // All three animations share the same 48-pixel anchor offset.
            Vector2 dp = new Vector2(48, 0);
            foreach (Animation.Frame f in anim.frames)
                f.SetAnchorPoint(dp);
            foreach (Animation.Frame f in shootAnim.frames)
                f.SetAnchorPoint(dp);
            foreach (Animation.Frame f in deathAnim.frames)
                f.SetAnchorPoint(dp);

            SetEyes(1);
            SetEyesScaleFactor(1.5f);
        }

        public override void OnKill(GameObject offender)
        {
            base.OnKill(offender);

            SetMainAnimation(deathAnim);
        }        

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Dying)
                return;
            Centre += Velocity * dt;

            // A result that differs from Centre is taken as a collision: the monster is put at the
            // free spot and reverses.
            var pos = al.Map.GetFreePosition(Centre, Radius);
            if (pos != Centre)
            {
                Centre = pos;
                Velocity = -Velocity;
            }

            // time to shoot?
            shootTime -= dt;
            if (shootTime <= 0)
            {
                Shoot();
            }

            FlipSprite(al.Player.Centre.X < Centre.X);
        }     

        void Shoot()
        {
            var goAt = al.Player.Centre - Centre;
            var dist = goAt.Length();

            // Holds fire while the player is more than 15 units away and the monster is in view,
            // retrying in 1.5 s instead of the full 3.
            if (dist > FireRadius && al.Map.IsInView(Centre))
            {
                shootTime = 1.5f;
                return;
            }

            int noOfPellets = 3;

            // Fires three pellets at 6 units per second toward the player, with a fan angle
            // parameter of π/12.
            ShootBulletFan(Centre, Utils.SafeNormalize(goAt), noOfPellets, MathHelper.Pi / 12, BaseSpeed * 1.5f);

            shootTime = ShootDelay;

            SetMainAnimation(shootAnim);
        }

        /// <summary>
        /// Must run before any YoyoMec is built, because the constructor reads the texture's
        /// height.
        /// </summary>
        public static new void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Monsters/YoyoMec");
        }
	}
}
