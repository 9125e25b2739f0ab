/*
 * Defines a large fireball that falls under gravity and the smaller flames it scatters on impact.
 * FireBallBig trails black smoke and hurts the player on contact. When the segment from its
 * previous centre to its current one crosses the map, it spawns three FireBallLittleFlame objects
 * and a crash effect aligned to the surface. Each little flame also falls under gravity: landing
 * on a floor leaves a squash effect and up to three LittleFlame objects along the ground, while
 * hitting anything else or timing out plays a death effect. Both classes test the segment between
 * their previous and current centres against the map, so a fast move is checked along its whole
 * path.
 */
using System;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

using Explosive.Effects;
using Effect = Explosive.Effects.Effect;

namespace Explosive.Monsters
{
    class FireBallBig : GameObject
    {
        const float PuffDelay = 0.02f;
        Animation anim, expl;
        /// <summary>
        /// Centre at the end of the previous frame; together with the current centre it forms the
        /// segment traced against the map.
        /// </summary>
        Vector2 lastCentre;

        static Texture2D _texture, _explTexture;

        /// <summary>
        /// Countdown to the next smoke puff; a puff is added every PuffDelay seconds.
        /// </summary>
        float pufftime = PuffDelay;

        public FireBallBig(Game1 g, Vector2 pos, Vector2 dir)
            : base(g, _texture)
        {
            Centre = pos;
            Velocity = dir;


            lastCentre = Centre;

            ApplyGravity(true);
            Radius = 0.25f;

            int s = _texture.Height;

            anim = new Animation(_texture, new Rectangle(0, 0, s, s), Animation.Flags.Loop);


            anim.AddSimpleSequence(2, 0.1f);

            anim.RotationSpeed = 12;
            SetMainAnimation(anim);

            s = _explTexture.Height;

            expl = new Animation(_explTexture, new Rectangle(0, 0, s, s), Animation.Flags.None);
            expl.AddSimpleSequence(_explTexture.Width / s, 0.1f);
        }

        void Explode()
        {
            al.RemoveObject(this);
        }

        /// <summary>
        /// The rotation is acos(norm.Y), negated for a leftward normal, so the effect's up axis
        /// lines up with the surface normal: (0,1) gives 0, (1,0) gives π/2 and (-1,0) gives -π/2.
        /// </summary>
        void Explode(Vector2 pt, Vector2 norm)
        {
            Explode();
            pt += norm * Radius;
            {
                AnimatedSpriteEffect se = new AnimatedSpriteEffect(al, _explTexture, pt, 0.3f);
                float angle = (float)Math.Acos(norm.Y);
                if (norm.X < 0)
                    angle = -angle;
                se.SetRotation(angle);
                se.Layer = Effect.DrawLayer.AfterSprites;

                al.AddEffect(se);
            }
        }

        /// <summary>
        /// Any damage removes the fireball without a crash effect.
        /// </summary>
        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);
            Explode();
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            pufftime -= dt;
            if (pufftime <= 0)
            {
                pufftime = PuffDelay;
                al.AddEffect(new SmokePuff(al, SmokePuff.Kind.Black, Centre, Vector2.Zero, Utils.FRnd(MathHelper.TwoPi)));
            }


            // Touching the player deals 1 damage and removes the fireball with no crash effect;
            // the map check below still runs in the same frame.
            foreach (GameObject go in al.ActiveObjects)
                if (go is Player && CollidingWith(go))
                {
                    (go as Player).TakeDamage(this, 1);
                    Explode();
                }

            {
                Vector2 pt = Vector2.Zero;
                Vector2 norm = Vector2.Zero;

                if (al.Map.CheckSegment(lastCentre, Centre, ref pt, ref norm))
                {
                    // The centre is pushed out of the surface along the normal before the flames
                    // spawn. On a flat floor the contact point is raised by Radius here and by
                    // norm*Radius again in Explode, so the crash effect sits 0.5 above the
                    // contact.
                    Centre = pt + norm * Radius;

                    pt.Y += Radius;
                    SetFlames(Centre);
                    Explode(pt, norm);
                }
                lastCentre = Centre;
            }
        }

        /// <summary>
        /// Launches three flames fanned around straight up at angles -π/8, -π/24 and π/24. Each
        /// angle becomes (sin, cos), so 0 points straight up, with a speed of 10 plus a random
        /// amount and a lifetime of 1.1 to 1.3 seconds.
        /// </summary>
        void SetFlames(Vector2 origin)
        {
            float start = -MathHelper.PiOver4 / 2;
            float range = MathHelper.PiOver4;

            int n = 3;
            for (int i = 0; i < n; i++)
            {
                Vector2 vel = new Vector2((float)Math.Sin(start), (float)Math.Cos(start)) * (10 + Utils.FRnd());
                float life = 1.2f + Utils.FRnd(-0.1f, 0.1f);
                al.AddObject(new FireBallLittleFlame(al, origin, vel, life));

                start += range / n;
            }
        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/FireBall");
            _explTexture = content.Load<Texture2D>("Images/Monsters/FireBallCrash");
        }
    }

    class FireBallLittleFlame : GameObject
    {
        const float FlameSize = 0.5f;
        const float FlameRadius = 0.25f;
        const float PuffDelay = 0.05f;

        Animation anim;
        Vector2 lastCentre;



        float time;

        static Texture2D _texture, _squashTexture, _deathTexture;

        float pufftime = PuffDelay;

        public FireBallLittleFlame(Game1 g, Vector2 pos, Vector2 dir, float lifeTime)
            : base(g, _texture)
        {
            this.Centre = pos;
            this.Velocity = dir;


            lastCentre = Centre;

            ApplyGravity(true);
            Radius = FlameRadius;
            this.time = lifeTime;

            int s = _texture.Height;

            anim = new Animation(_texture, new Rectangle(0, 0, s, s), Animation.Flags.Loop);


            anim.AddSimpleSequence(_texture.Width / s, 0.1f);

            anim.RotationSpeed = 12;

            SetMainAnimation(anim);
        }

        /// <summary>
        /// Removes the flame and plays the death effect at a random rotation of 0 to 1.5 radians.
        /// </summary>
        void Die()
        {
            al.RemoveObject(this);
            AnimatedSpriteEffect se = new AnimatedSpriteEffect(al, _deathTexture, Centre, 0.3f);
            float angle = Utils.FRnd(0, 1.5f);
            se.SetRotation(angle);
            se.Layer = Effect.DrawLayer.AfterSprites;
            al.AddEffect(se);
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            pufftime -= dt;
            if (pufftime <= 0)
            {
                pufftime = PuffDelay;
                al.AddEffect(new SmokePuff(al, SmokePuff.Kind.LittleBlack, Centre, Vector2.Zero, Utils.FRnd(MathHelper.TwoPi)));
            }


            time -= dt;

            // Timing out ends the update at once, so no collision is tested in the frame the flame
            // dies.
            if (time <= 0)
            {
                Die();
                return;
            }


            // Player contact deals 1 damage and removes the flame silently, without the death
            // effect.
            foreach (GameObject go in al.ActiveObjects)
                if (go is Player && CollidingWith(go))
                {
                    (go as Player).TakeDamage(this, 1);
                    al.RemoveObject(this);
                }

            {
                Vector2 pt = Vector2.Zero;

                Vector2 norm = Vector2.Zero;

                if (al.Map.CheckSegment(lastCentre, Centre, ref pt, ref norm))
                {
                    // norm.Y above 0.707 (about cos 45°) means a floor within 45° of level;
                    // together with downward velocity, this counts as landing.
                    if (norm.Y > 0.707f && Velocity.Y < 0)
                    {
                        {
                            AnimatedSpriteEffect se = new AnimatedSpriteEffect(al, _squashTexture, pt, 0.3f);
                            float angle = (float)Math.Acos(norm.Y);
                            if (norm.X < 0)
                                angle = -angle;
                            se.SetRotation(angle);
                            se.Layer = Effect.DrawLayer.AfterSprites;
                            al.AddEffect(se);
                        }

                        // Samples x at Centre.X - 0.5, Centre.X and Centre.X + 0.5. Each sample
                        // traces from FlameRadius above the centre down to 0.75 below it to find
                        // the ground.
                        for (float xp = Centre.X - FlameSize; xp <= Centre.X + FlameSize; xp += 0.5f)
                        {
                            if (al.Map.CheckSegment(
                                new Vector2(xp, Centre.Y + FlameRadius),
                                new Vector2(xp, Centre.Y - 0.75f),
                                ref pt, ref norm))
                            {
                                pt.Y += FlameRadius;

                                // A ground flame is placed only if the straight line from above
                                // the centre to the raised hit point is clear, so flames do not
                                // appear behind a wall or step.
                                if (!al.Map.CheckSegment(new Vector2(Centre.X, Centre.Y + FlameRadius), pt))
                                {
                                    // Outer flames live longer: 0.1 s at the centre and 0.1 +
                                    // 0.5/8 = 0.1625 s at the ends. The third argument varies
                                    // between 0.75 and 1.25.
                                    float life = 0.1f + Math.Abs(Centre.X - xp) / 8;
                                    al.AddObject(new LittleFlame(al, pt, 1f + Utils.FRnd(-0.25f, FlameRadius), life));
                                }
                            }
                        }

                        // After landing, the flame is removed without the death effect; the squash
                        // effect and the ground flames take its place.
                        al.RemoveObject(this);
                    }
                    else
                    {
                        // Walls, ceilings, steep slopes or upward motion end the flame with the
                        // death effect.
                        Die();
                    }
                }
                lastCentre = Centre;
            }
        }

        /// <summary>
        /// Any damage removes the flame without an effect.
        /// </summary>
        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);
            al.RemoveObject(this);
        }

        /// <summary>
        /// Must run before any flame is constructed, because the constructor reads the main
        /// texture's size.
        /// </summary>
        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/FireBallLil");
            _squashTexture = content.Load<Texture2D>("Images/Monsters/FireballSquash");
            _deathTexture = content.Load<Texture2D>("Images/Monsters/FireballDeath");
        }
    }
}
