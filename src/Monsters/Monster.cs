using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Storage;
using Explosive;
using Explosive.Effects;

namespace Explosive.Monsters
{
    public abstract class Monster : GameObject
    {
        int health;

        /// <summary>
        /// Monster's health
        /// </summary>
        public int MaxHealth;

        public int Health
        {
            get { return health; }
            set { health = value; }
        }

        /// <summary>
        /// Number of gems released when killed by a big bomb
        /// </summary>
        public int ReleaseGemsCount = 2;
        public bool BasicBombDamage = true;
        public bool ReleaseBonuses = true;
        public bool ReleaseBigBomb = true;

        /// <summary>
        /// This monster recovers health if damaged
        /// </summary>
        public bool RegenerateHealth;
        public const float RechargeTime = 5.0f;
        float rechargeTimer;

        protected Vector2 am;

        // ============================================
        // Internal state machine
        protected float Speed = 5.0f;

        /// <summary>
        /// Set to positive value if this monster is supposted to die in a set amount of time
        /// </summary>
        public float LifeTime = -1f;

        public float StartingDirection = 1f; // -1 for left, 1 for right

        Dictionary<string, AIState> states = new Dictionary<string, AIState>();
        AIState state;

        protected Dictionary<string, object> aiVars = new Dictionary<string, object>(); 

        // ============================================

        /// <summary>
        /// Character is doomed.
        /// Can't take any more damage, removed immediately after blinking ends.
        /// </summary>
        public bool Dying = false;
        Vector2 byeVector;

        /// <summary>
        /// eyes textures for each performance of the character
        /// </summary>
        protected static Texture2D _eyesTexture, _eyesTextureYellow, _sparklesTexture;
        protected static Animation sparklesAnim;
        protected Animation animEyes, animClosedEyes, animSufferEyes, animDieEyes,
            animDownEyes, animUpEyes, animBlinkEyes, animRolling;

        public MonsterGenerator generator;

        public abstract int SplashKillScore { get; }
        public abstract int DirectKillScore { get; }

        #region Constructors

        public Monster(Game1 g)
            : this(g, null)
        {
        }

        public Monster(Game1 g, Texture2D t)
            : base(g, t)
        {
            health = 1;

            // Set the eyes to the default texture.
            InitEyes();
            SetEyesAnimation(animEyes);
        }

        #endregion

        #region Accessors
        private const float HotSpotViewMultiplier = 1.5f;

        public bool IsInHotSpot()
        {
            return al.Map.IsInView(Centre, HotSpotViewMultiplier);
        }

        /// <summary>
        /// Hit score - when damaged, but no kill
        /// </summary>
        /// <value>The hit score.</value>
        public virtual int SplashHitScore
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Hit score while killing
        /// </summary>
        /// <value>The direct hit score.</value>
        public virtual int DirectHitScore
        {
            get
            {
                return 0;
            }
        }
        #endregion Accessors

        #region Updates
        private float blinkTime;
        private float puffdelay = MaxPuffDelay;
        private const float MaxPuffDelay = 0.05f;

        /// <summary>
        /// Updates the monster and damages the player on contact
        /// </summary>
        /// <param name="dt">The dt.</param>
        public override void Update(float dt)
        {
            base.Update(dt);

            // A dying monster only falls: AI state, contact damage, eye updates, regeneration and
            // lifetime are all skipped until UpdateDying removes it.
            if (Dying)
            {
                UpdateDying(dt);
                return;
            }

            if (state != null)
            {
                state.Update(dt);
            }

            // Contact damage is applied on every frame the bodies overlap, 1 point each time.
            if (CollidingWith(al.Player))
            {
                al.Player.TakeDamage(this, 1);
            }

            // Blinking timer
            blinkTime -= dt;

            // Eyes only blink or follow the player while idle
            Animation eyesAnim = GetEyesAnimation();
            // Only the idle, up and down eye animations are replaced here, so suffer, die and
            // blink animations play out undisturbed.
            if (eyesAnim == animEyes || eyesAnim == animUpEyes || eyesAnim == animDownEyes)
            {
                // Blinking
                if (blinkTime <= 0)
                {
                    SetEyesAnimation(animBlinkEyes);
                    // The next blink comes after 1.5 plus the random value from Utils.FRnd(1.0f).
                    blinkTime = Utils.FRnd(1.0f) + 1.5f;
                }
                // direction - if player is close
                else if (Vector2.Distance(Centre, al.Player.Centre) < 10)
                {
                    // A positive difference means the player is higher, so a band of ±3 keeps the
                    // eyes looking straight ahead.
                    float dir = al.Player.Centre.Y - Centre.Y;
                    if (dir > 3)
                        SetEyesAnimation(animUpEyes);
                    else if (dir < -3)
                        SetEyesAnimation(animDownEyes);
                    else
                        SetEyesAnimation(animEyes);
                }
            }

            // Check if health recharges over time
            if (RegenerateHealth && Health < MaxHealth)
            {
                rechargeTimer += dt;
                // One health point is regained per full RechargeTime of being damaged.
                if (rechargeTimer >= RechargeTime)
                {
                    // Subtracting rather than zeroing carries leftover time, e.g. 5.02 s
                    // accumulated leaves 0.02 s toward the next point.
                    rechargeTimer -= RechargeTime;
                    Health += 1;
                    al.AddEffect(new AnimatedSpriteEffect(al, sparklesAnim, Centre + new Vector2(0, 0.5f)));
                }
            }
            else
            {
                // Resetting here means a monster hit at full health waits a full 5 seconds before
                // its first regained point.
                rechargeTimer = 0;
            }

            // Check monster lifetime.
            if (LifeTime > 0)
            {
                // The negative default means no time limit. Expiry removes the monster with a
                // puff, with no score, bonuses or generator reset.
                LifeTime -= dt;
                if (LifeTime <= 0)
                {
                    al.AddEffect(new SmokePuff(al, SmokePuff.Kind.White, Centre));
                    al.RemoveObject(this);
                }
            }
        }
        #endregion Updates

        #region Collisions and hit
        /// <summary>
        /// Called when the character is hit.
        /// </summary>
        public virtual void OnHit(GameObject attacker)
        {
        }

        /// <summary>
        /// For bigbombs - call this instead when hit explicitly
        /// </summary>
        /// <param name="attacker">The attacker.</param>
        /// <param name="d">The d.</param>
        public void TakeDamage(GameObject attacker, int d, bool directHit)
        {
            if (Dying)
            {
                // Callers must not hit a monster whose Dying flag is set; the check comes before
                // any damage is applied.
                throw new InvalidOperationException("Collision with dying monster!");
            }

            // Score is awarded only if this damage brought health to zero or below.
            TakeDamage(attacker, d);
            if (health <= 0)
            {
                int score;
                if (directHit)
                {
                    // The kill score scales with damage, e.g. a PropMec direct kill with d = 3
                    // gives 300 × 3 = 900.
                    score = DirectKillScore * d;
                }
                else
                {
                    score = SplashKillScore * d;
                }
                al.Player.Score += score;
                al.AddEffect(new BonusPoints(al, Centre, score, Color.Aqua));
            }
        }
        #endregion Collisions and hit

        /// <summary>
        /// Check how close the character is to walls and, if
        /// necessary, update its position.
        /// </summary>
        /// <param name="pos">Character's position.</param>
        /// <param name="dist">Distance from walls.</param>
        /// <param name="normal">Normal vector to surface</param>
        /// <returns>true if a wall segment is within reach</returns>
        public virtual bool CheckBounds(ref Vector2 pos, ref float dist, ref Vector2 normal)
        {
            Segment s = al.Map.GetNearestSegment(pos, Radius, ref pos, ref dist);
            normal = Vector2.Normalize(Centre - pos);
            return s != null;
        }

        /// <summary>
        /// Take damage, removing health and calling OnHit.
        /// </summary>
        public override void TakeDamage(GameObject offender, int amount)
        {
            // Monsters that ignore basic bombs take no damage from amounts below 3, but the zero
            // amount is still passed to the base call.
            if (!BasicBombDamage && amount < 3)
            {
                amount = 0;
            }

            base.TakeDamage(offender, amount);

            // The Dying check runs after the base call, so a dying monster still goes through
            // base.TakeDamage but loses no more health.
            if (Dying) return;
            health -= amount;

            // And where there's no health left
            // OnKill is called.
            if (health <= 0)
            {
                // A killing blow calls OnKill only; OnHit is not called.
                OnKill(offender);
                return;
            }
            OnHit(offender);
        }

        /// <summary>
        /// Called when the character is hit for the last time.
        /// </summary>
        public virtual void OnKill(GameObject offender)
        {
            // Turning collisions off stops further hits, which would otherwise throw in the
            // three-argument TakeDamage.
            Dying = true;
            DrawAfterScene = true;
            RequestOnCollision = false;
            TriggersCollisions = false;

            // v = vector that shows the directions new velocity can be chosen from.
            // Like a pointer, poiting from offender to this.
            // Used to determine the direction in which character jumps when he's been killed
            // I found it's best to have it somewhat vertical-ish than being perfectly parallel
            // with the direction from offender to this. The offender is closer to the ground than the
            // center of the bomb when it explodes. 
            byeVector = (Utils.SafeNormalize(Centre - offender.Centre + Vector2.UnitY * 10f + Vector2.UnitX * Utils.FRnd(-10f, 10f))) * 15f;

            // Enlarge the sprite while it falls off screen
            ScaleSprite(1.6f);
            SetEyesAnimation(animDieEyes);

            // The character can roll backwards while super falling.
            if (animRolling != null)
            {
                // A rolling animation replaces the eyes entirely for the death fall.
                SetEyesAnimation(null);
                SetMainAnimation(animRolling);
                // The spin is 25 plus a random part whose sign follows the horizontal direction of
                // the fall.
                mainAnimation.RotationSpeed = 25.0f + Utils.FRnd(8f) * Math.Sign(byeVector.X);
            }

            // Bonuses spawn at the position of the kill, before the monster starts falling away.
            SpawnBonuses(offender);
        }

        // Called in OnKill
        public virtual void SpawnBonuses(GameObject offender)
        {
            if (offender is BigBombExplosion)
            {
                // Killer was big bomb - more gems
                SpawnBonuses(offender, true);
            }
            else if (offender is BasicExplosion && (offender as BasicExplosion).IsSpecialBombExplosion || offender is GreenBomb)
            {
                // killed with special bomb - more fruits + serial killer super bonus
                SpawnBonuses(offender, false);
                // Special-bomb kills also drop a serial-killer gem, on top of the normal fruit
                // drop.
                al.bonusManager.SpawnSpecialGem((int)GemBonus.SpecialGem.SerialKiller, Centre, 1);
            }
            else
            {
                // Everyone else
                SpawnBonuses(offender, false);
            }
        }

        public virtual void SpawnBonuses(GameObject offender, bool spawnGems)
        {
            if (ReleaseBonuses)
            {
                if (spawnGems)
                {
                    al.bonusManager.SpawnGems(Centre, ReleaseGemsCount);
                }
                else
                {
                    int fruitCount = 2;
                    if (offender is BasicExplosion && (offender as BasicExplosion).IsSpecialBombExplosion ||
                        offender is GreenBomb)
                    {
                        // Special-bomb kills drop 6 fruits instead of 2.
                        fruitCount = 6;
                    }
                    al.bonusManager.SpawnFruits(Centre, fruitCount);
                }
            }
            // The big bomb ignores ReleaseBonuses and is controlled only by ReleaseBigBomb.
            if (ReleaseBigBomb)
            {
                // Spawn a new big bomb, pushed upwards and sideways
                Vector2 bv = Velocity;
                bv.Y = 15;
                // Slow monsters get a fresh random sideways speed of 2–6, while faster ones keep
                // theirs plus 2–4. With Velocity.X of 3, that gives 5 to 7. At exactly 0,
                // Math.Sign is 0, so the bomb goes straight up.
                if (Math.Abs(bv.X) < 2f)
                {
                    float f = Utils.FRnd(2f, 6f);
                    bv.X = f * Math.Sign(bv.X);
                }
                else
                {
                    float f = Utils.FRnd(2f, 4f);
                    bv.X = bv.X + f * Math.Sign(bv.X);
                }
                al.AddObject(new BigBomb(al, Centre, bv, 1f));
            }
        }


        public void UpdateDying(float dt)
        {
            // Position is advanced before gravity is applied, so the first frame uses the launch
            // vector unchanged.
            Centre = Centre + byeVector * dt;
            byeVector.Y = byeVector.Y + Physics.Gravity * dt;
            // Remove if fallen below screen
            if ((this.al.Map.viewMatrix.Translation.Y - Centre.Y) > 20)
            {
                // Removal happens once the centre is more than 20 units below the view
                // translation. The generator, if any, is then reset so it can produce another
                // monster.
                al.RemoveObject(this);
                if (generator != null)
                {
                    generator.Reset();
                }
            }
        }

        /// <summary>
        /// Called when collided with a bomb of any kind
        /// </summary>
        /// <returns>true, if the bomb should bounce off</returns>
        public virtual bool OnBombCollision(Bomb b)
        {
            return true;
        }

        public virtual void SetBerserk(int level)
        {
            // Berserk always sets health to 3, whatever the monster's previous maximum.
            MaxHealth = 3;
            Health = 3;
            SetEyes(level);
        }

        #region Monster-specific Utilities
        /// <summary>
        /// Checks if a monster trajectory is free
        /// </summary>
        /// <param name="a">from point A</param>
        /// <param name="b">to point B</param>
        /// <param name="intersect">intersection vector (used by other objects</param>
        /// <returns></returns>
        protected bool CheckFlightSegment(Vector2 a, Vector2 b, ref Vector2 intersect)
        {
            Vector2 p2 = Vector2.Zero;
            float dist = 0.0f;
            float distFull = Vector2.Distance(a, b);
            // The path is sampled at half-radius steps, e.g. 3 units with radius 0.75 gives
            // ceil(8) = 8 samples 0.375 apart. Equal endpoints give 0 samples, so the method
            // returns true with intersect unchanged.
            int subdivideLevel = (int)Math.Ceiling(distFull / Radius * 2);
            float distPart = distFull / subdivideLevel;

            Vector2 step = Vector2.Normalize(b - a) * distPart;
            Vector2 probe = a;
            for (int i = 0; i < subdivideLevel; i++)
            {
                probe += step;
                if (this.al.Map.GetNearestSegment(probe, Radius, ref p2, ref dist) != null)
                {
                    return false;
                }
                // Intersect ends at the last sample found clear of walls before any blocked one.
                intersect = probe;
            }
            return true;
        }

        protected void AddState(AIState st)
        {
            // Dictionary.Add throws if two states share a name.
            states.Add(st.Name, st);
        }

        protected void SetState(string name)
        {
            if (state != null)
            {
                state.OnExit();
            }
            // An unknown name throws KeyNotFoundException after the old state's OnExit has already
            // run.
            state = states[name];
            if (state != null)
            {
                state.OnEnter();
            }
        }
        #endregion Monster-specific Utilities

        #region Eyes

        public static void Load(ContentManager content)
        {
            // This must run before any monster is constructed, or InitEyes throws.
            _eyesTexture = content.Load<Texture2D>("Images/Monsters/mobsEyes");
            _eyesTextureYellow = content.Load<Texture2D>("Images/Monsters/mobsEyesYellow");
            _sparklesTexture = content.Load<Texture2D>("Images/Monsters/sparkles");

            int size = _sparklesTexture.Height;
            sparklesAnim = new Animation(_sparklesTexture, new Rectangle(0, 0, size, size), 0);
            // The frame count is the texture width divided by its height, i.e. square frames laid
            // out side by side.
            sparklesAnim.AddSimpleSequence(_sparklesTexture.Width / size, 0.03f);
        }

        public void SetEyesScaleFactor(float f)
        {
            // The rolling animation is not scaled here.
            animEyes.ScaleFactor = f;
            animClosedEyes.ScaleFactor = f;
            animSufferEyes.ScaleFactor = f;
            animDieEyes.ScaleFactor = f;
            animDownEyes.ScaleFactor = f;
            animUpEyes.ScaleFactor = f;
            animBlinkEyes.ScaleFactor = f;
        }

        public void SetEyes(int level)
        {
            Texture2D t = _eyesTexture;
            // Level 1 uses the yellow eyes; any other level uses the default texture.
            if (level == 1)
                t = _eyesTextureYellow;
            animEyes.Texture = t;
            animClosedEyes.Texture = t;
            animSufferEyes.Texture = t;
            animDieEyes.Texture = t;
            animDownEyes.Texture = t;
            animUpEyes.Texture = t;
            animBlinkEyes.Texture = t;
        }

        protected void InitEyes()
        {
            if (_eyesTexture == null)
            {
                throw new InvalidOperationException("Mobs eyes texture not loaded.");
            }

            int size = _eyesTexture.Height;
            // Eye frames are square, sized by the texture height.
            animEyes = new Animation(_eyesTexture, new Rectangle(0, 0, size, size), Animation.Flags.Loop);
            animEyes.AddSimpleSequence(1, 0.1f);
            animClosedEyes = new Animation(animEyes, 0);
            animClosedEyes.AddSimpleSequence(1, 1.0f);
            // After a hit the eyes chain suffer (0.5 s), then closed (1 s), then back to idle. A
            // blink returns to idle after 0.1 s.
            animClosedEyes.Next = animEyes;
            animSufferEyes = new Animation(animClosedEyes, 0);
            animSufferEyes.AddSimpleSequence(1, 0.5f);
            animSufferEyes.Next = animClosedEyes;
            animBlinkEyes = new Animation(animEyes, 0);
            animBlinkEyes.AddSimpleSequence(1, 0.1f);
            animBlinkEyes.Next = animEyes;
            animDieEyes = new Animation(animSufferEyes, Animation.Flags.Loop);
            animDieEyes.AddSimpleSequence(1, 0.1f);
            animDownEyes = new Animation(animDieEyes, Animation.Flags.Loop);
            animDownEyes.AddSimpleSequence(1, 0.1f);
            animUpEyes = new Animation(animDownEyes, Animation.Flags.Loop);
            animUpEyes.AddSimpleSequence(1, 0.1f);
        }
        #endregion Eyes
    }
}
