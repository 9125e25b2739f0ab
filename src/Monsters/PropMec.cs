/*
 * Flying armoured monster that drifts diagonally, bounces off walls and corners, and carries two
 * spinning propellers that are repositioned beside it every frame. On a timer it fires one purple
 * bullet at the player, but only when no wall lies between them. When it dies, the propellers are
 * released with their own velocity and gravity. PropMec.Load must run before any instance is
 * built, because the constructor reads the texture size.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;



namespace Explosive.Monsters
{
    internal class PropMec : MonsterMec
    {
        protected static Texture2D _texture;

        float BulletSpeed = 5.0f;
        float AttackTime = 2.0f;
        public const float MinAttackDelay = 1.0f; // он может стрелять только каждые 1-2.5 секунды..
        public const float MaxAttackDelay = 2.5f;
        public const float ContactRadius = 1.2f;
        Vector2 startPos;
        float attackDelay;

        Vector2 propOffsetL = new Vector2(-0.5f, 0.5f);
        Vector2 propOffsetR = new Vector2(0.5f, 0.5f);
        Prop propL;
        Prop propR;

        bool propsAdded;

        Animation idleAnim;
        Animation movingAnim;
        Animation attackAnim;
        float currentSpeed;
        float topSpeed;
        float accel;
        bool slowingDown;

        public PropMec(Game1 g, Vector2 pos)
            : base(g, pos)
        {
            Centre = pos;

            int size = _texture.Height;

            idleAnim = new Animation(_texture, new Rectangle(0, 0, size, size), Animation.Flags.YoYo | Animation.Flags.Loop); 
            idleAnim.AddSimpleSequence(1, 0.05f);
            SetMainAnimation(idleAnim);

            // Picks one of four diagonal directions at random; normalizing (±0.8, ±1) keeps the
            // direction a unit vector, so currentSpeed alone sets how fast it moves.
            velocity = Vector2.Normalize(new Vector2(0.8f * (Utils.FRnd() > 0.5 ? -1 : 1),
                1.0f * (Utils.FRnd() > 0.5 ? -1 : 1)));
            Speed = 6.0f;
            currentSpeed = Speed;
            topSpeed = currentSpeed;
            accel = Speed;
            startPos = pos;
            Health = 3;
            MaxHealth = 3;
            Radius = 0.75f;

            // Randomizes the delay before the first shot.
            attackDelay = Utils.FRnd(AttackTime, 0.5f);

            propL = new Prop(this.al);
            propR = new Prop(this.al);

            // Every idle frame gets the same anchor point, so all frames are placed around one
            // shared pivot.
            Vector2 anchorPoint = new Vector2(64, 60);
            foreach (Animation.Frame f in idleAnim.frames)
            {
                f.SetAnchorPoint(anchorPoint);
            }

            // Level 1 selects the yellow eye texture; the eyes are also drawn at 1.5 times their
            // size.
            SetEyes(1);
            SetEyesScaleFactor(1.5f);
        }

        /// <summary>
        /// This hides Monster.Load instead of extending it, so Monster.Load must also have run
        /// first, or InitEyes throws when the base constructor runs.
        /// </summary>
        public static new void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/PropMec");
            Prop.Load(content);
        }

        public override void Update(float dt)
        {
            Vector2 oldpos = Centre;
            base.Update(dt);

            // Once dying, movement, shooting and prop tracking all stop; the props keep whatever
            // OnKill gave them.
            if (Dying) return;

            // Add props
            if (!propsAdded)
            {
                // The props are put into the level on the first Update, and propsAdded stops them
                // from being added again.
                this.al.AddObject(propL);
                this.al.AddObject(propR);
                propsAdded = true;
            }
            propL.Centre = Centre + propOffsetL;
            propR.Centre = Centre + propOffsetR;


            // Attack Logic
            if (attackDelay >= 0)
            {
                attackDelay -= dt;
            }
            else
            {
                attackDelay = Utils.GetRndVariant(AttackTime, 0.5f);
                // When CheckSegment reports a wall between the monster and the player, no bullet
                // is fired and the next try comes after half the newly drawn delay.
                if(this.al.Map.CheckSegment(Centre, this.al.Player.Centre))
                {
                    attackDelay = attackDelay * 0.5f;
                }
                else
                {
                    Vector2 muzzle = Centre + new Vector2(0, -0.8f);
                    Vector2 trajectory = Utils.SafeNormalize(this.al.Player.Centre - muzzle) * BulletSpeed;

                    PurpleBullet b = new PurpleBullet(this.al, muzzle, trajectory);

                    PlayBlobSound(muzzle);

                    this.al.AddObject(b);
                }
            }

            // Move Logic
            Centre += this.velocity * currentSpeed * dt;
            // Speed is halved on every wall contact and climbs back at accel per second; with
            // accel 6 and top speed 6, going from 3 back to 6 takes 0.5 s.
            if (!slowingDown && currentSpeed < topSpeed)
            {
                currentSpeed += accel * dt;
                if (currentSpeed > topSpeed) currentSpeed = topSpeed;
            }

            // Bounds
            Vector2 contactPoint = this.al.Map.GetFreePosition(Centre, ContactRadius);
            // GetFreePosition returns a point moved out of any wall; if it differs from Centre,
            // the monster overlapped something.
            if (contactPoint != Centre)
            { 
                // Not a free position
                Vector2 contactPointTry = this.al.Map.GetFreePosition(contactPoint, ContactRadius);
                // If a second push still moves the point, the first result is also blocked, which
                // is a corner; the monster then goes back to its last position and reverses.
                if (contactPointTry != contactPoint)
                {
                    // It is a corner
                    Centre = oldpos;
                    this.velocity = -this.velocity;
                }
                else
                {
                    // n points from the monster toward where it was pushed; each component above
                    // 0.707 in size (about 45 degrees) flips that velocity axis, so a wall on the
                    // left gives n = (1, 0) and only X flips.
                    Vector2 n = Vector2.Normalize(contactPoint - Centre);
                    if (n.X > 0.707 || n.X < -0.707)
                    {
                        this.velocity.X = -this.velocity.X;
                    }
                    if (n.Y > 0.707 || n.Y < -0.707)
                    {
                        this.velocity.Y = -this.velocity.Y;
                    }
                    Centre = contactPoint;                  
                }
                currentSpeed = topSpeed / 2;
            }

            // Mirrors the sprite while moving left.
            this.FlipSprite(velocity.X < 0);
        }

        #region class Prop
        /// <summary>
        /// Decorative spinning propeller sprite that does not trigger collisions; its texture comes
        /// from Prop.Load, which PropMec.Load calls.
        /// </summary>
        class Prop : GameObject
        {
            static Texture2D _texture;
            public Animation anim;

            public Prop(Game1 g) : base(g, _texture)
            {
                anim = new Animation(_texture, new Rectangle(0, 0, _texture.Height, _texture.Height), Animation.Flags.Loop);
                anim.AddFrame(0, 1.0f);
                // A random starting rotation keeps the two propellers from spinning in step.
                anim.Rotation = Utils.FRnd(MathHelper.Pi);
                anim.RotationSpeed = 28.0f;

                TriggersCollisions = false;
                SetMainAnimation(anim);

                ScaleSprite(0.8f);
            }

            public static new void Load(ContentManager content)
            {
                _texture = content.Load<Texture2D>("Images/Monsters/PropBlurred");
            }
        }
        #endregion class Prop

        public override void OnKill(GameObject killer)
        {
            // The base OnKill runs first to set Dying and spawn the bonuses, then the props are
            // flung.
            base.OnKill(killer);

            // Each prop gets a random sideways speed in [-6, 6] and an upward speed in [4, 16],
            // then falls under gravity while spinning three times faster and drawn 1.2 to 1.4
            // times larger.
            propL.Velocity = new Vector2(Utils.FRnd(-6.0f, 6.0f), Utils.FRnd(4f, 16.0f));
            propL.ApplyGravity(true);
            propL.anim.RotationSpeed *= 3f;
            propL.Scale = Utils.FRnd(1.2f, 1.4f);

            propR.Velocity = new Vector2(Utils.FRnd(-6.0f, 6.0f), Utils.FRnd(4f, 16.0f));
            propR.ApplyGravity(true);
            propR.anim.RotationSpeed *= 3f;
            propR.Scale = Utils.FRnd(1.2f, 1.4f);
        }

        /// <summary>
        /// Monster.TakeDamage multiplies this by the damage, so a splash kill with 3 damage scores
        /// 3000, and a direct kill with 3 damage scores 900.
        /// </summary>
        public override int SplashKillScore
        {
            get { return 1000; }
        }

        public override int DirectKillScore
        {
            get { return 300; }
        }

        public static Texture2D MainTexture
        {
            get
            {
                return _texture;
            }
        }
    }
}
