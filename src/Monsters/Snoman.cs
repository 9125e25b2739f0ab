/*
 * Runs a snowman monster together with the snowballs it throws. The snowman faces the player and
 * throws Snoballs at random intervals while it is on screen. Each Snoball flies under gravity and
 * sweeps the segment from its last position against the map. When it hits, it creates an IceTrail,
 * reports it to its owner through AddIceTrail, removes itself and plays a squash effect. The
 * snowman periodically melts down, hides off-map for TranslocationTime and reappears on the latest
 * trail. The trail it leaves is given a short lifetime, and the one it moves to is kept alive.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;

using Explosive.Effects;
using Effect = Explosive.Effects.Effect;


namespace Explosive.Monsters
{
    class Snoball : GameObject
    {
        static Texture2D _texture;
        static Texture2D _squashTexture;

        /// <summary>
        /// Keeping the previous centre lets the map test cover the whole distance moved in a frame,
        /// so a fast ball cannot skip over thin walls.
        /// </summary>
        Vector2 lastCentre;
        /// <summary>
        /// The Snoman that threw this ball receives any ice trail it creates.
        /// </summary>
        Snoman puppet;

        public Snoball(Game1 g, Snoman owner, Vector2 pos, Vector2 dir)
            : base(g, _texture)
        {
            Centre = pos;
            Velocity = dir;
            lastCentre = Centre;
            ApplyGravity(true);
            Radius = 0.4f;
            RequestOnCollision = true;
            puppet = owner;
        }


        public override void Update(float dt)
        {
            base.Update(dt);

            Vector2 p1 = Vector2.Zero, p2 = Vector2.Zero;

            // p1 is used as the hit point, and p2 as a unit surface direction for both the trail
            // and the rotation of the squash effect.
            if (al.Map.CheckSegment(Centre, lastCentre, ref p1, ref p2))
            {
                IceTrail icy = GenerateIce(p1, p2);

                // Only a trail that passed its Valid check becomes a teleport target.
                if (icy != null)
                    puppet.AddIceTrail(icy);

                al.RemoveObject(this);

                // Effect data
                AnimatedSpriteEffect squash = new AnimatedSpriteEffect(al, _squashTexture, p1 + p2 * 0.5f, 0.3f);

                // Example: p2 = (0, 1) gives 0 rotation. (1, 0) gives π/2, and (-1, 0) gives -π/2,
                // because the sign follows p2.X.
                float angle = (float)Math.Acos(p2.Y);

                if (p2.X < 0.0f)
                    angle = -angle;

                squash.SetRotation(angle);
                squash.Layer = Effect.DrawLayer.AfterSprites;
                al.AddEffect(squash);
            }

            lastCentre = Centre;
        }

        public override void OnCollision(GameObject g)
        {
            base.OnCollision(g);

            // A hit on the player deals 1 damage and consumes the ball. Other objects are ignored.
            if (g is Player && CollidingWith(g))
            {
                (g as Player).TakeDamage(this, 1);
                            al.RemoveObject(this);
            }
        }

        IceTrail GenerateIce(Vector2 point, Vector2 v)
        {
            // An invalid trail is never added to the world and null is returned, so the owner is
            // not told about it.
            IceTrail icy = new IceTrail(al, puppet, point, v, 2.0f);

            if (icy.Valid)
            {
                al.AddObject(icy);
                return icy;
            }

            return null;
        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/SnowBall");
            _squashTexture = content.Load<Texture2D>("Images/Monsters/SnowBallSquash");
        }
    }


    class Snoman : Monster
    {
        /// <summary>
        /// MaxTravel serves twice: it limits how far a target trail may be from StartPoint, and how
        /// close the player must be before a throw.
        /// </summary>
        const float TranslocationTime = 0.5f;
        const float MaxMeltDownDelay = 4.0f;
        const float MaxShotDelay = 2.0f;

        const float TrailMeltdownDelay = 2.0f;
        const float MaxTravel = 20.0f;

        Animation idleAnim;
        Animation throwAnim;
        Animation meltdownAnim;
        Animation meltupAnim;

        /// <summary>
        /// currentTrail is the trail the snowman has moved to and keeps alive. targetTrail is the
        /// newest trail reported by one of its snowballs.
        /// </summary>
        IceTrail currentTrail = null;
        IceTrail targetTrail = null;

        bool translocating = false;
        float throwXDirection;
        float direction = 1.0f;

        /// <summary>
        /// meltDelay counts down to the next melt attempt, meltTime measures the time spent hidden,
        /// and shotDelay counts down to the next throw.
        /// </summary>
        float meltDelay = MaxMeltDownDelay;
        float meltTime = TranslocationTime;
        float shotDelay = MaxShotDelay;

        bool hidden = false;
        /// <summary>
        /// This is the point the snowman reappears at. AddIceTrail sets it to the trail's centre
        /// raised by Radius.
        /// </summary>
        Vector2 originalCentre;
        Vector2 StartPoint;

        protected static Texture2D _texture;


        public Snoman(Game1 g, Vector2 pos)
            : base(g, _texture)
        {
            Centre = pos;
            StartPoint = pos;

            // Frames are square, with the texture height as their side.
            int s = _texture.Height;

            // Defined from the left of the sprite to the right
            idleAnim = new Animation(_texture, new Rectangle(0, 0, s, s), Animation.Flags.MobEyesAnchor | Animation.Flags.Initialized);
            idleAnim.AddSimpleFrame(0.1f);

            throwAnim = new Animation(idleAnim, Animation.Flags.MobEyesAnchor);
            throwAnim.AddSimpleSequence(4, 0.03f);
            throwAnim.AddFrame(5, 0.06f);
            throwAnim.AddFrame(6, 0.06f);

            meltdownAnim = new Animation(throwAnim, Animation.Flags.MobEyesAnchor);
            meltdownAnim.AddSimpleSequence(4, 0.06f);

            // The melt-up plays frames 10 down to 7 in reverse order.
            meltupAnim = new Animation(throwAnim, Animation.Flags.MobEyesAnchor);
            float meltupTimes = 0.06f;
            meltupAnim.AddFrame(10, meltupTimes);
            meltupAnim.AddFrame(9, meltupTimes);
            meltupAnim.AddFrame(8, meltupTimes);
            meltupAnim.AddFrame(7, meltupTimes);
      
            // Defined from the right of the sprite to the left
            animRolling = new Animation(_texture, new Rectangle(_texture.Width - s, 0, s, s), Animation.Flags.Loop);
            animRolling.AddSimpleFrame(1.0f);

            originalCentre = Centre;
            SetMainAnimation(idleAnim);
        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Monsters/SnowMan");
            IceElement.Load(content);
            IceElementShadow.Load(content);
            Snoball.Load(content);
        }

        public void AddIceTrail(IceTrail tr)
        {
            // Each new trail replaces the previous target, so the snowman moves to the most
            // recently reported one.
            originalCentre = new Vector2(tr.Centre.X, tr.Centre.Y + Radius);
            targetTrail = tr;
        }

        public void RemoveIceTrail(IceTrail tr)
        {
            if (targetTrail == tr)
                targetTrail = null;
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            if (Dying)
                return;

            if (translocating)
            {
                if (hidden && currentTrail == null)
                {
                    Centre = originalCentre;
                    SetMainAnimation(idleAnim);
                    TakeDamage(null, 1);
                }

                Animation anim = GetMainAnimation();

                // Once the melt-down ends, a puff is shown and the snowman is parked far off the
                // map. After meltTime runs out, it reappears at originalCentre and melts back up.
                if (anim == meltdownAnim)
                {
                    if (anim.Ended)
                    {
                        if (!hidden)
                        {
                            al.AddEffect(new SmokePuff(al, SmokePuff.Kind.White, Centre));
                            Centre = new Vector2(-10000, -10000);
                            hidden = true;
                        }

                        meltTime -= dt;

                        if (meltTime <= 0.0f)
                        {
                            hidden = false;
                            Centre = originalCentre;
                            SetMainAnimation(meltupAnim);
                        }
                    }
                }
                else
                {
                    // When the melt-up ends, both timers reset, so the next attempt comes
                    // MaxMeltDownDelay later.
                    if (anim.Ended)
                    {
                        SetMainAnimation(idleAnim);
                        translocating = false;
                        meltDelay = MaxMeltDownDelay;
                        meltTime = TranslocationTime;
                    }
                }
            }
            else
            {
                CheckShoot(dt);

                meltDelay -= dt;

                if (meltDelay <= 0.0f)
                {
                    // A melt happens only when a target exists, that target is within MaxTravel of
                    // StartPoint, and no other Snoman is within 4 units. Otherwise the attempt is
                    // retried after a full delay.
                    if (targetTrail != null && Vector2.Distance(originalCentre, StartPoint) < MaxTravel
                        && CheckProximity())
                    {
                        SetMainAnimation(meltdownAnim);
                        translocating = true;

                        // The abandoned trail expires after 2 s, while the new one is given a
                        // lifetime so long that it effectively stays.
                        if (currentTrail != null && currentTrail != targetTrail)
                        {
                            currentTrail.SetLifeTime(TrailMeltdownDelay);
                        }

                        targetTrail.SetLifeTime(1e6f);
                        currentTrail = targetTrail;
                    }
                    else
                    {
                        meltDelay = MaxMeltDownDelay;
                    }
                }

                // This is 0 when the player is level in X. A throw then goes straight up or down.
                direction = Math.Sign(al.Player.Centre.X - Centre.X);

                Animation anim = GetMainAnimation();

                if (anim == idleAnim)
                {
                    FlipSprite(direction < 0);
                }
                else if (anim == throwAnim)
                {
                    FlipSprite(throwXDirection < 0);

                    if (anim.Ended)
                        SetMainAnimation(idleAnim);
                }
            }
        }

        void CheckShoot(float dt)
        {
            // While off screen the timer is held at half of a randomised delay, so the first throw
            // after coming into view comes sooner.
            if (!al.Map.IsInView(Centre, 1.1f))
            {
                shotDelay = Utils.GetRndVariant(MaxShotDelay, 0.1f) * 0.5f;
                return;
            }

            shotDelay -= dt;

            if (shotDelay <= 0.0f)
            {
                if (Vector2.Distance(Centre, al.Player.Centre) < MaxTravel)
                {
                    shotDelay = Utils.GetRndVariant(MaxShotDelay, 0.1f);
                    throwXDirection = direction;
                    SetMainAnimation(throwAnim);

                    // Angle from vertical between 0.5 and 2 radians; above pi/2 the throw is aimed
                    // slightly downward. The speed is always 20.
                    float angle = Utils.FRnd(0.5f, 2);
                    // Example: angle 0.5 gives about (9.6 × direction, 17.6), and angle 2 gives
                    // about (18.2 × direction, -8.3).
                    Vector2 dir = new Vector2((float)Math.Sin(angle) * direction, (float)Math.Cos(angle)) * 20.0f;

                    al.AddObject(new Snoball(al, this, Centre, dir));
                }
                else
                {
                    // When the player is too far away, the snowman checks again after 0.3 of a
                    // randomised delay.
                    shotDelay = Utils.GetRndVariant(MaxShotDelay, 0.1f) * 0.3f;
                }
            }
        }

        bool CheckProximity()
        {
            foreach (Monster mo in al.ActiveMonsters)
            {
                // Any other Snoman within 4 units blocks the melt, so two snowmen do not bunch up
                // together.
                if (mo != this && mo is Snoman && Vector2.Distance(Centre, mo.Centre) < 4.0f)
                    return false;
            }

            return true;
        }

        public override void OnKill(GameObject killer)
        {
            base.OnKill(killer);

            // The trail the snowman was using is left to expire after TrailMeltdownDelay.
            if (currentTrail != null)
            {
                currentTrail.SetLifeTime(TrailMeltdownDelay);
            }
        }

        public override int SplashKillScore
        {
            get { return 100; }
        }

        public override int DirectKillScore
        {
            get { return 300; }
        }

        public static Texture2D MainTexture
        {
            get { return _texture; }
        }
    }
}
