/*
 * Drives a walking monster that patrols the ground, turns back where the next step is not
 * walkable, and periodically lobs a purple bomb at the player. Update moves it only while it is in
 * view, then counts down the shoot timer. When the timer expires with the player between 3 and 10
 * units away, CheckShoot switches to the hurl animation and stops the monster. HurlBomb runs as
 * that animation's OnEnd callback, and hurl.Next returns the monster to walking, where it
 * accelerates back to MaxSpeed.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters {
    class BomberTuff : WalkingMonster {
        protected float MaxSpeed;
        float accel = 3;

        float shootTime;
        float MaxShootTime = 1.0f;

        Animation walk;
        Animation idle;
        Animation hurl;

        static Texture2D _texture;

        public BomberTuff(Game1 g, Vector2 pos) : base(g, _texture) {
            Texture2D t = _texture;
            Centre = pos;
            int height = t.Height, width = t.Width;

            idle = new Animation(t, new Rectangle(0, 0, height, height), Animation.Flags.FlipHorizontal | Animation.Flags.Loop);
            idle.AddSimpleSequence(1, 0.1f);

            walk = new Animation(t, new Rectangle(0, 0, height, height), Animation.Flags.FlipHorizontal | Animation.Flags.Loop);
            walk.AddFrame(0, 0.1f);
            walk.AddFrame(1, 0.1f);
            walk.AddFrame(2, 0.1f);
            walk.AddFrame(3, 0.1f);

            // Built from walk; HurlBomb is attached as OnEnd, so the bomb is thrown by the
            // animation rather than by CheckShoot, and Next hands control back to walk.
            hurl = new Animation(walk, Animation.Flags.MobEyesAnchor);
            hurl.AddFrame(4, 0.1f);
            hurl.AddFrame(5, 0.1f);
            hurl.AddFrame(6, 0.08f);
            hurl.Next = walk;
            hurl.OnEnd = HurlBomb;


            animRolling = new Animation(idle, Animation.Flags.Loop);
            animRolling.AddFrame(8, 0.1f);

            // Must come before SetDirection below, which throws while mainAnimation is null.
            SetMainAnimation(walk);

            Radius = 0.5f;
            MaxHealth = 1;
            Health = 1;


            // Each instance gets a slightly different top speed around 6.
            MaxSpeed = 6 + Utils.FRnd(-0.5f, 0.5f);
            SplashEffectMultiplier = new Vector2(1.3f, 1.2f); //<-- x = damage from flying bomb, y = damage from explosion

            Speed = MaxSpeed;
            SlopeEffectRatio = 0.1f;
            SetDirection(Vector2.UnitX * Utils.RandomDir());

            shootTime = NewShootTime();
            // This replaces the multiplier set above, so (0.8, 1.2) is the value that applies.
            SplashEffectMultiplier = new Vector2(0.8f, 1.2f);
        }

        //Sets new timer for shooting
        private float NewShootTime() {
            return MaxShootTime + Utils.FRnd(MaxShootTime * 0.5f);
        }

        //Checks to see if he should hurl a bomb and if so then hurl a bomb
        private void CheckShoot(float dt) {
            shootTime -= dt;
            // When the player is out of range, the check retries after half a new interval, so a
            // distant player is checked more often.
            if (shootTime <= 0) {
                float dist = Vector2.Distance(Centre, al.Player.Centre);
                if (dist > 3 && dist < 10) {
                    SetMainAnimation(hurl);
                    shootTime = NewShootTime();
                    // Speed stays at zero through the hurl, because Update only accelerates while
                    // walk is the main animation.
                    Speed = 0.0f;
                } else
                    shootTime = NewShootTime() * 0.5f;
            }
        }

        //Hurl b o m b
        private void HurlBomb() {
            Vector2 velocity;
            Vector2 dif = al.Player.Centre - Centre;
            // When dif is zero the normalized vector is unusable, but in that case only the last
            // branch is reached, and it does not read normDif.
            Vector2 normDif = Vector2.Normalize(dif);
            // A dif.Y over 4 or under -4 gets a vertical speed of 15 or 6 with 8 times the X
            // direction; an X gap beyond 6 gets 12 times the X direction with 8 vertical;
            // otherwise the horizontal speed is the raw X gap, so dif (3, 1) gives (3, 10).
            if (dif.Y > 4) {
                velocity = new Vector2(normDif.X * 8, 15);
            } else if (dif.Y < -4) {
                velocity = new Vector2(normDif.X * 8, 6);
            } else if (Math.Abs(dif.X) > 6) {
                velocity = new Vector2(normDif.X * 12, 8);
            } else {
                velocity = new Vector2(al.Player.Centre.X - this.Centre.X, 10);
            }
            Bomb bomb = new PurpleBomb(al, Centre + Vector2.UnitY * 0.6f, velocity, 1.0f);
            al.AddObject(bomb);
        }

        //LOAD METHOD
        public static void Load(ContentManager content) {
            _texture = content.Load<Texture2D>("Images/Monsters/BruteNew1");
        }

        //UPDATE METHOD
        public override void Update(float dt) {
            base.Update(dt);

            if (Dying) return;
            CheckFlying(dt);
            if (flying) {
                CheckStruggle(dt, walk, 8);
            } else if (al.Map.IsInView(this.Centre, 1.2f)){
                Vector2 stanceCentre = Vector2.Zero, stanceNormal = Vector2.Zero;
                if (IsWalkable(Centre, Centre + am * Speed * dt, ref stanceCentre, ref stanceNormal)) {
                    velocity = CalculateWalkVelocity(am, Speed, stanceNormal, SlopeEffectRatio);
                    Centre = stanceCentre;
                } else {
                    Speed = MaxSpeed / 2;
                    SetDirection(-am);
                }

                if (Speed < MaxSpeed && GetMainAnimation() == walk) {
                    // For example, speed 3 with accel 3 and dt 0.5 gives 4.5, which is then
                    // clamped to MaxSpeed.
                    Speed += accel * dt;
                    if (Speed > MaxSpeed) Speed = MaxSpeed;
                }
            }

            CheckShoot(dt);

            FlipSprite(am.X < 0);
        }

        public override void OnHit(GameObject attacker) {
            base.OnHit(attacker);
            this.Speed = MaxSpeed / 4;
            this.SetEyesAnimation(animSufferEyes);
        }

        private void SetDirection(Vector2 d) {
            if (mainAnimation == null)
                throw new InvalidOperationException();


            am = d;
            FlipSprite(am.X < 0);
        }

        //SPLASH DAMAGE POINTS FROM EACH BOMB
        public override int SplashKillScore {
            get {
                return 100;
            }
        }

        public override int DirectKillScore {
            get {
                return 300;
            }
        }

        public static Texture2D MainTexture {
            get { return _texture; }
        }
    }
}
