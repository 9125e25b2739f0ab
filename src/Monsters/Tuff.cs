/*
 * Drives a simple walking monster that paces along the ground and reverses wherever the next step
 * is not walkable. It moves only while IsInHotSpot holds. After a blocked step or a hit it
 * restarts at a reduced speed and regains MaxSpeed at accel units per second. Once the monster is
 * flying, CheckStruggle takes over instead of walking.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Monsters {
    class Tuff : WalkingMonster {
        //CONSTANTS
        const bool CanTurnAround = false;

        //VARIABLES
        float accel = 3;
        protected float MaxSpeed;

        //ANIMATIONS
        Animation walk;
        Animation idle;

        //TEXTURES
        protected static Texture2D _texture;

        public Tuff(Game1 g, Vector2 pos) : base(g, _texture) {
            Texture2D t = _texture;
            Centre = pos;
            int height = t.Height, width = t.Width;

            idle = new Animation(t, new Rectangle(0, 0, height, height), Animation.Flags.FlipHorizontal | Animation.Flags.Loop);
            idle.AddSimpleSequence(1, 0.1f);

            // One walk cycle plays frames 0, 1, 2, 1 and lasts 0.35 seconds; each frame is a
            // square as tall as the texture.
            walk = new Animation(t, new Rectangle(0, 0, height, height), Animation.Flags.FlipHorizontal | Animation.Flags.Loop);
            walk.AddFrame(0, 0.15f);
            walk.AddFrame(1, 0.05f);
            walk.AddFrame(2, 0.1f);
            walk.AddFrame(1, 0.05f);

            // Set before SetDirection at the end of the constructor, which throws while
            // mainAnimation is null.
            SetMainAnimation(walk);

            animRolling = new Animation(idle, Animation.Flags.Loop);
            animRolling.AddFrame(3, 1.0f);

            Radius = 0.5f;
            MaxHealth = 1;
            Health = 1;


            // Top speed varies per instance around 6.
            MaxSpeed = 6 + Utils.FRnd(-0.5f, 0.5f);
            SplashEffectMultiplier = new Vector2(1.3f, 1.2f); //<-- x = damage from flying bomb, y = damage from explosion

            Speed = MaxSpeed;
            SlopeEffectRatio = 0.1f;
            SetDirection(Vector2.UnitX * Utils.RandomDir());
        }

        //LOAD METHOD
        public static void Load(ContentManager content) {
            _texture = content.Load<Texture2D>("Images/Monsters/Tuff");
        }

        //UPDATE METHOD
        public override void Update(float dt) {
            base.Update(dt);

            // A dying monster skips movement and facing updates.
            if (Dying) return;
            CheckFlying(dt);
            if (flying) {
                CheckStruggle(dt, walk, 8);
            } else if (IsInHotSpot()) {
                Vector2 stanceCentre = Vector2.Zero, stanceNormal = Vector2.Zero;
                if (IsWalkable(Centre, Centre + am * Speed * dt, ref stanceCentre, ref stanceNormal)) {
                    velocity = CalculateWalkVelocity(am, Speed, stanceNormal, SlopeEffectRatio);
                    Centre = stanceCentre;
                } else {
                    // Turning restarts at half speed; for example, MaxSpeed 6 restarts at 3, and
                    // with accel 3 it needs one second to recover.
                    Speed = MaxSpeed / 2;
                    SetDirection(-am);
                }

                if (Speed < MaxSpeed) {
                    Speed += accel * dt;
                    if (Speed > MaxSpeed) Speed = MaxSpeed;
                }
            }

            FlipSprite(am.X < 0);
        }

        public override void OnHit(GameObject attacker) {
            base.OnHit(attacker);
            // A hit cuts speed to a quarter, which the acceleration in Update then restores.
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
            // The texture is shared by every instance because the field is static; it stays null
            // until Load runs.
            get { return Tuff._texture; }
        }
        
    }
}
