/*
 * Provides the base explosion that the bomb blasts share. Over MaxTime its radius grows from zero
 * to the full value. On its first update it plays a throttled sound and makes one collision pass
 * over the active objects. That pass damages monsters, the player and other objects, flings
 * bonuses, pushes and triggers unlinked big bombs, and counts kills for SpawnBonuses. Subclasses
 * draw the blast by calling SpawnBlob with the protected timers and radius, and they override
 * SpawnBonuses and OnExplosionTouch. Load fills the static textures used by the constructor and
 * the subclasses. Blob is a one-shot animated puff that may leave smoke, and ExplosionBit is
 * short-lived flying debris.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Explosive.Monsters;
using Explosive.Effects;

namespace Explosive
{
    public class BasicExplosion : GameObject
    {
        /// <summary>
        /// This field is static, so the sound throttle is shared by every explosion instance.
        /// </summary>
        private static float LastPlayTime = 0f;
        /// <summary>
        /// Lifetime in seconds; the radius grows to full size over exactly this span.
        /// </summary>
        protected const float MaxTime = 0.1f;
        protected const float BlobTime = 0.3f;
        protected const float SpawnBlobDelay = 0.03f;
        /// <summary>
        /// Sets how far blobs are pulled back from walls and, scaled by 0.25, the random inward
        /// jitter of their distance.
        /// </summary>
        protected const float BlobRadius = 0.5f;
        protected float time;
        protected float newBlobTime = 0f;
        protected float currentRadius;
        protected float deltaRadius;

        private bool firstUpdate;
        private Random random = new Random();

        //monster directly hit by the bomb, if any
        public Monster hitMonster;
        /// <summary>
        /// Passed to monsters as the damage amount. When it is zero, the player takes no damage and
        /// bonuses are not flung, but the collision pass still runs.
        /// </summary>
        protected int damageLevel;

        //how many gems we will get, that is the total sum of our
        //hit monsters gems
        protected int extraGemsCount = 0;

        protected List<Cue> explSnd = new List<Cue>();
        private static Texture2D explTexture;
        private static Texture2D flashTexture;
        protected static Texture2D fireballTexture;
        protected static Texture2D waveTexture;

        public bool DamagePlayer = true;
        public bool DamageMonsters = true;
        public bool AllowRocketJump;
        public GameObject bombObject;

        public BasicExplosion(Game1 g, GameObject bomb, Vector2 origin, float rad, int damage, Monster hit)
            : base(g, explTexture)
        {
            Centre = origin;
            Radius = rad;
            hitMonster = hit;
            damageLevel = damage;
            bombObject = bomb;
            time = MaxTime;
            // Growth rate: a radius of 2 over 0.1 s grows at 20 units per second, so currentRadius
            // reaches Radius as the lifetime ends.
            deltaRadius = Radius / time;
            firstUpdate = true;
        }

        public static void Load(ContentManager content)
        {
            explTexture = content.Load<Texture2D>("Images/Effects/ExplosionCartoon");
            flashTexture = content.Load<Texture2D>("Images/Effects/ExplosionFlash");
            fireballTexture = content.Load<Texture2D>("Images/Effects/ExplosionFireball");
            waveTexture = content.Load<Texture2D>("Images/Effects/ExplosionWave");
            ExplosionBit.Load(content);
        }

        protected void PlayExplosionSound()
        {
            // Plays at most one explosion sound per 0.05 of the sound timer across all explosions.
            // A random cue is chosen from explSnd, which the subclasses fill in their
            // constructors.
            if (al.soundTimer - LastPlayTime > 0.05f)
            {
                explSnd[Utils.Rnd(explSnd.Count)].Play();
                LastPlayTime = al.soundTimer;
            }
        }

        //spawns an cartoon effect explosion blob
        protected void SpawnBlob(int n, float maxRadius)
        {
            // The n blobs cover a full turn. Each slot is 2·da wide with da = π/n, and its angle
            // jitters by up to ±da. For n = 10 the slots are 36 degrees wide with ±18 degrees of
            // jitter.
            float da = (float)(Math.PI / n);
            float a = 0;
            for (int i = 0; i < n; ++i)
            {
                double rnda = a + (float)(da * random.NextDouble() * 2 - da);
                // Distance from the centre is maxRadius minus up to 0.125 units.
                float rndr = maxRadius - (float)random.NextDouble() * BlobRadius * 0.25f;
                Vector2 dir = new Vector2((float)Math.Cos(rnda), (float)Math.Sin(rnda));
                Vector2 blobpos = Centre + dir * rndr;

                Vector2 outintersect = Vector2.Zero;
                // blobpos is passed by ref to the wall check; on a hit it is pulled back
                // BlobRadius toward the centre.
                if (al.Map.CheckSegment(Centre, blobpos, ref blobpos, ref outintersect))
                    blobpos -= dir * BlobRadius;
                a += da * 2;
                // Each blob lives BlobTime plus up to 0.18 s, so between 0.3 and 0.48 s.
                al.AddObject(new Blob(al, explTexture, blobpos, BlobTime + (float)(random.NextDouble() * 0.3f * 0.6)));
            }
        }

        public override void Update(float dt)
        {
            base.Update(dt);

            time -= dt;
            newBlobTime += dt;

            currentRadius += deltaRadius * dt;
            if (currentRadius > Radius) currentRadius = Radius;

            // Sound and collisions run only on the first update. The collision pass uses the full
            // Radius, not the growing currentRadius.
            if (firstUpdate)
            {
                PlayExplosionSound();
                CheckCollisions();
            }

            // Removal is requested but the method carries on, so a subclass that calls base.Update
            // first still sees time <= 0 in the same frame.
            if (time <= 0)
                al.RemoveObject(this);

            firstUpdate = false;
        }

        /// <summary>
        /// Draws nothing itself; what shows on screen comes from the objects the blast spawns.
        /// </summary>
        public override void Draw(SpriteBatch batch)
        {
            
        }

        /// <summary>
        /// Hook called for every object in reach, before the type-specific handling.
        /// </summary>
        public virtual void OnExplosionTouch(GameObject o) {
        }

        private void CheckCollisions()
        {
            int additionalMonstersKilled = 0;

            for (int i = 0; i < al.ActiveObjects.Count; ++i)
            {
                GameObject o = al.ActiveObjects[i];

                if (o == this)
                    continue;

                // Rocket jump: a player within 2 units plus its own radius, with a clear segment,
                // can absorb the blast through CheckRocketJump. When that returns true the player
                // is skipped and takes no damage.
                if (o is Player && AllowRocketJump && Vector2.Distance(o.Centre, Centre) <= 2f + o.Radius &&
                    !al.Map.CheckSegment(Centre, o.Centre) && (o as Player).CheckRocketJump(this))
                    continue;

                // An object is in reach when the distance between centres is at most Radius plus
                // its radius and the map segment between the centres is clear.
                if (Vector2.Distance(o.Centre, Centre) <= Radius + o.Radius && !al.Map.CheckSegment(Centre, o.Centre))
                {
                    OnExplosionTouch(o);

                    if (o is Monster)
                    {
                        if (DamageMonsters)
                        {
                            Monster mon = o as Monster;
                            // Only monsters not already dying are counted. A monster that this hit
                            // leaves Dying, and that releases bonuses, adds one kill and its gem
                            // count to extraGemsCount.
                            if (!mon.Dying)
                            {
                                // True only for the monster the bomb struck directly.
                                bool hit = (mon == hitMonster);

                                mon.TakeDamage(this, damageLevel, hit);

                                if (mon.Dying)
                                {
                                    if (mon.ReleaseBonuses)
                                    {
                                        additionalMonstersKilled++;
                                        extraGemsCount += mon.ReleaseGemsCount;
                                    }
                                }
                            }
                        }
                    } else if (o is Player) {
                        // The player takes 1 damage when DamagePlayer is set and 0 otherwise, and
                        // only when the blast has damage.
                        if (damageLevel > 0) (o as Player).TakeDamage(this, DamagePlayer ? 1 : 0);
                    } else if (o is BigBomb) {
                        BigBomb bb = o as BigBomb;
                        if (!bb.Linked)
                        {
                            // The push direction is measured from a point half a unit lower in Y
                            // than the blast centre, which tilts it toward +Y. A bomb exactly at
                            // the centre is triggered without a push, since Normalize of a zero
                            // vector gives NaN.
                            if (o.Centre != Centre)
                            {
                                Vector2 referenceVector = this.Centre;
                                referenceVector.Y -= 0.5f;
                                bb.Velocity = Vector2.Normalize(o.Centre - referenceVector) * 25f;
                            }
                            bb.Trigger(this);
                        }
                    } else if ((o is BonusObject) && damageLevel > 0) {
                        if (o.Centre != Centre) {
                            // Bonuses are flung straight away from the centre at 20 units per
                            // second, and ApplyGravity(true) is called on them.
                            o.Velocity = Vector2.Normalize(o.Centre - Centre) * 20f;
                            o.ApplyGravity(true);
                        }
                    } else {
                        // Any object that is not a monster, player, big bomb or bonus takes 1
                        // damage.
                        o.TakeDamage(this, 1);
                    }
                }
            }

            // Called once per pass with the number of qualifying kills. The base version spawns
            // fruit; BigBombExplosion overrides it.
            if (additionalMonstersKilled > 0)
                SpawnBonuses(additionalMonstersKilled);
            
        }

        public virtual void SpawnBonuses(int hitMonstersCount) {
            al.bonusManager.SpawnFruitBonuses(Centre, hitMonstersCount);
        }

        //returns true when this explosion was triggered by another special bomb
        //use it to avoid cyclic explosion chain reactions
        public bool IsSpecialBombExplosion
        {
            get
            {
                // False when bombObject is null or not a Bomb.
                return ((bombObject is Bomb) && ((bombObject as Bomb).IsSpecialBomb)) ? true : false;
            }
        }

        #region Blob
        //An explosion blob
        class Blob : GameObject
        {
            /// <summary>
            /// Each of the framesCount frames plays for time / framesCount, so the whole blob lasts
            /// time seconds. The spin direction is picked at random.
            /// </summary>
            public Blob(Game1 g, Texture2D tex, Vector2 centre, float time)
                : base(g, tex)
            {
                this.Centre = centre;

                this.PixWidth = tex.Height;
                this.PixHeight = tex.Height;

                Animation anim = new Animation(tex, new Rectangle(0, 0, tex.Height, tex.Height));
                int framesCount = tex.Width / tex.Height;
                anim.AddSimpleSequence(framesCount, time / framesCount);
                anim.RotationSpeed = 7 * (Utils.FRnd() < 0.5f ? -1 : 1);

                SetMainAnimation(anim);
            }

            public override void Update(float dt)
            {
                base.Update(dt);

                // After its single run the blob removes itself and, when FRnd exceeds 0.6, leaves
                // a black smoke puff.
                if (mainAnimation.Ended)
                {
                    al.RemoveObject(this);
                    if (Utils.FRnd() > 0.6f) al.AddEffect(new SmokePuff(al, SmokePuff.Kind.Black, Centre));
                }
            }

        }
        #endregion
    }

    /// <summary>
    /// Debris launched in a random direction at 15 to 22 units per second, with LifeTime 1 and
    /// BounceFactor 0.5.
    /// </summary>
    class ExplosionBit : Projectile
    {
        private static Animation anim;

        private static Texture2D texture;

        public ExplosionBit(Game1 g, Vector2 c)
            : base(g, c, Vector2.Zero, 0.2f, 7u) {
            double angle = Utils.FRnd(-(float)Math.PI, (float)Math.PI);
            Velocity = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle)) * Utils.FRnd(15f, 22f);

            LifeTime = 1;
            BounceFactor = 0.5f;

            // anim is static but rebuilt in every constructor, so each new bit replaces the shared
            // reference. Load must have filled texture first.
            anim = new Animation(texture, new Rectangle(0, 0, texture.Height, texture.Height), Animation.Flags.Loop);
            anim.AddSimpleFrame(0.1f);
            anim.RotationSpeed = 4;

            SetAnimations(anim, null, null);
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // time comes from Projectile. Once it drops to 0.5 or less, the sprite scales to time
            // × 2: 0.25 gives 0.5.
            if (time <= 0.5f)
                ScaleSprite(time*2);
        }

        public static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Effects/ExplosionBit");
        }
    }
}
