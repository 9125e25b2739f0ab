/*
 * Implements the thrown bomb: a gravity-driven object that rolls, bounces off the map, burns a
 * fuse and ends in a SmallExplosion. Update drives all of it. It spins the sprite, keeps the Fire
 * sprite at the rim and advances the fuse unless Linked. When the fuse runs out, it either puffs
 * smoke if Frozen, or calls the OnExplosion hook and spawns the blast, then removes itself.
 * Collision handlers only call Explode, which jumps currentTime to fuseTime so a later Update
 * takes the expiry path. The Fire object enters and leaves the scene with the bomb, and Marker
 * draws a blinking diamond over a bomb near its end.
 */
using System;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
    public class Bomb : GameObject
    {
        public const int PowerBombDamage = 1;
        private const float SmokeDelay = 0.1f;

        private static Texture2D _bombTexture;
        private static Texture2D _reflTexture;

        public bool IsSpecialBomb;
        /// <summary>
        /// Set when a big bomb set this one off. At expiry it shrinks the blast to radius 0.5 with
        /// no damage.
        /// </summary>
        public bool TouchedBigBomb;
        /// <summary>
        /// While true, Update does not spin the sprite, advance the fuse, or run bounce and monster
        /// checks.
        /// </summary>
        public bool Linked;
        public bool Tracked;

        private bool _frozen;
        private Animation frozenAnim;

        public bool DamagePlayer;
        public bool PlayerContact;
        /// <summary>
        /// Seconds left before CheckMonsterCollision may react. Update counts it down.
        /// </summary>
        public float NeutralTime;

        public float ExplosionRadius = 1.5f;
        public int DamageLevel = 1;
        public bool DamageMonsters = true;
        public bool MonsterCollision = true;
        public bool AllowRocketJump = true;
        public bool TriggerSpecial = true;

        private Animation rollL;
        private Animation rollR;
        private Animation reflAnim;
        private float rotationSpeed;
        private Fire fireObject;
        protected Marker marker;
        private Vector2 oldCentre;
        private Animation flashAnim;
        private float currentTime;
        private float fuseTime;
        private float direction;
        private float smokeTime = SmokeDelay;

        /// <summary>
        /// Set only for a monster touched before the first bounce, and passed to the
        /// SmallExplosion. touchingMonster is set on any touch.
        /// </summary>
        protected Monsters.Monster hitMonster;
        protected Monsters.Monster touchingMonster;

        private bool bounced;

        /// <summary>
        /// Fraction of speed kept per bounce, randomised by ±10% of itself. Subclasses and freezing
        /// change it.
        /// </summary>
        protected float dampFactor = 0.75f;
        protected bool FireBomb;
        protected bool IceBomb;

        public override string ClassName { get { return "Bomb"; } }

        /// <summary>
        /// Setting true takes the Fire sprite out of the scene and setting false puts it back. At
        /// fuse expiry a frozen bomb only puffs white smoke and deals no damage.
        /// </summary>
        public bool Frozen
        {
            get { return _frozen; }
            set
            {
                _frozen = value;
                if (value)
                    al.RemoveObject(fireObject);
                else
                    al.AddObject(fireObject);
            }
        }

        public float FuseTime
        {
            get { return fuseTime; }
            set { fuseTime = value; }
        }

        public float CurrentTime { get { return currentTime; } }

        /// <summary>
        /// Also loads the Fire texture that Fire's constructor needs, so this must run before any
        /// bomb is built.
        /// </summary>
        public static void Load(ContentManager content)
        {
            _bombTexture = content.Load<Texture2D>("Images/Objects/Bomb1");
            _reflTexture = content.Load<Texture2D>("Images/Objects/reflex");
            Fire.Load(content);
        }

        public Bomb(Game1 g, Vector2 pos, Vector2 vel, float ftime)
            : this(g, _bombTexture, _reflTexture, pos, vel, ftime)
        {
        }

        public Bomb(Game1 g, Texture2D bombTexture, Texture2D reflTexture, Vector2 pos, Vector2 vel, float ftime)
            : base(g, bombTexture)
        {
            PixWidth = 20;
            PixHeight = 20;
            Width = 0.3f;
            Height = 0.3f;
            Radius = 0.24f;
            RequestOnCollision = true;

            Centre = pos;
            Velocity = vel;

            currentTime = 0;
            fuseTime = ftime;
            direction = Math.Sign(vel.X);

            // Frames are square, with a side equal to the texture height. flashAnim alternates
            // frames 1 and 0, and frozenAnim shows frame 2.
            int size = bombTexture.Height;

            rollL = new Animation(bombTexture, new Rectangle(0, 0, size, size), Animation.Flags.Loop);
            rollL.AddSimpleSequence(1, 0.1f);
            // Both rolling directions share one animation instance.
            rollR = rollL;

            // Five 0.2 s frames alternating 1 and 0. Update switches to this once a second or less
            // of fuse remains.
            flashAnim = new Animation(rollL, Animation.Flags.Loop);
            flashAnim.AddFrame(1, 0.2f);
            flashAnim.AddFrame(0, 0.2f);
            flashAnim.AddFrame(1, 0.2f);
            flashAnim.AddFrame(0, 0.2f);
            flashAnim.AddFrame(1, 0.2f);

            frozenAnim = new Animation(flashAnim, Animation.Flags.Loop);
            frozenAnim.AddFrame(2, 1f);

            if (Velocity.X >= 0)
                SetMainAnimation(rollR);
            else
                SetMainAnimation(rollL);

            reflAnim = new Animation(reflTexture, new Rectangle(0, 0, size, size), Animation.Flags.Loop);
            reflAnim.AddSimpleSequence(1, 0.1f);
            SetEyesAnimation(reflAnim);

            // The Fire object is created here but only enters the scene through OnAddToScene.
            fireObject = new Fire(al, Centre);

            rotationSpeed = Math.Sign(velocity.X) * velocity.Length() * 0.5f;

            ApplyGravity(true);
        }

        public override void OnAddToScene()
        {
            base.OnAddToScene();
            al.AddObject(fireObject);
        }

        public override void OnRemoveFromScene()
        {
            base.OnRemoveFromScene();
            al.RemoveObject(fireObject);
        }

        public override void Update(float dt)
        {
            if (!Linked)
                mainAnimation.Rotate(Math.Sign(Velocity.X) * Velocity.Length() * 0.1f);

            // Saved before base.Update so the swept test below covers this frame's movement.
            oldCentre = Centre;

            if (!Frozen)
            {
                float angle = mainAnimation.Rotation;
                // Places the flame 1.2 radii from the centre along the sprite's rotation, so it
                // turns with the rolling bomb.
                fireObject.Centre = new Vector2(Centre.X + Radius * 1.2f * (float)Math.Sin(angle),
                                                Centre.Y + Radius * 1.2f * (float)Math.Cos(angle));

                smokeTime -= dt;
                if (smokeTime <= 0)
                    smokeTime = SmokeDelay;

                // The check against flashAnim stops it restarting every frame. With a fuse of 3
                // the switch happens at currentTime 2.
                if (flashAnim != null && GetMainAnimation() != flashAnim && fuseTime - currentTime <= 1f)
                    SetMainAnimation(flashAnim);
            }

            base.Update(dt);

            if (NeutralTime > 0)
                NeutralTime -= dt;

            if (!Linked)
            {
                currentTime += dt;

                if (currentTime >= fuseTime)
                {
                    if (Frozen)
                    {
                        al.AddEffect(new Explosive.Effects.SmokePuff(al, Explosive.Effects.SmokePuff.Kind.White, Centre));
                    }
                    else
                    {
                        // Shrunk before OnExplosion, so subclasses see these values and may still
                        // change them.
                        if (TouchedBigBomb)
                        {
                            ExplosionRadius = 0.5f;
                            DamageLevel = 0;
                        }

                        // Runs before the SmallExplosion is built, so a subclass can still change
                        // DamageLevel or ExplosionRadius for it.
                        OnExplosion();

                        var exp = new SmallExplosion(al, this, Centre, ExplosionRadius, DamageLevel, hitMonster);
                        exp.DamageMonsters = DamageMonsters;
                        exp.DamagePlayer = DamagePlayer;
                        exp.AllowRocketJump = AllowRocketJump;
                        al.AddObject(exp);
                    }

                    // Removal also takes the Fire sprite out through OnRemoveFromScene. The return
                    // skips bounce and collision checks for an object that has left the scene.
                    al.RemoveObject(this);
                    return;
                }

                Vector2 contact = Vector2.Zero;
                Vector2 normal = Vector2.Zero;
                Vector2 dir = Utils.GetNormalized(Velocity);
                float t = 0;

                // Sweeps a circle of Radius from last frame's centre to the new one. On a hit it
                // fills in contact, normal and t.
                if (al.Map.CheckSegmentSwept(oldCentre, Centre, Radius, ref contact, ref normal, ref t))
                {
                    // Pushed 0.0001 beyond the radius along the normal, so the next sweep does not
                    // start inside the wall.
                    Centre = contact + normal * (Radius + 0.0001f);

                    // A louder sound plays above speed 4, a softer one between 1 and 4, and none
                    // below.
                    if (Velocity.Length() > 4f)
                        al.PlaySound("GemContact1");
                    else if (Velocity.Length() > 1f)
                        al.PlaySound("GemContactLo");

                    // Reflects the direction about the normal. A factor of exactly 2 gives a
                    // mirror bounce, and 1.9 to 2.1 adds slight randomness. Normalize keeps the
                    // result at unit length.
                    dir = Vector2.Normalize(dir - normal * Utils.FRnd(1.9f, 2.1f) * Vector2.Dot(dir, normal));
                    float spread = dampFactor * 0.1f;
                    // Example with dampFactor 0.75: spread is 0.075, so speed 10 becomes something
                    // between 6.75 and 8.25.
                    Velocity = dir * Velocity.Length() * Utils.FRnd(dampFactor - spread, dampFactor + spread);

                    // Once this is set, later monster touches no longer count as direct hits.
                    bounced = true;
                }

                CheckMonsterCollision();
            }
        }

        /// <summary>
        /// A monster qualifies when it triggers collisions, lies within its radius plus 0.8, is in
        /// line of sight and accepts the hit through OnBombCollision. Each qualifying monster sets
        /// touchingMonster and calls Explode. The loop carries on, so the last match wins.
        /// </summary>
        private void CheckMonsterCollision()
        {
            if (DamageMonsters && MonsterCollision && NeutralTime <= 0)
            {
                foreach (var mon in al.ActiveMonsters)
                {
                    if (mon.TriggersCollisions &&
                        Vector2.Distance(Centre, mon.Centre) < mon.Radius + 0.8f &&
                        !al.Map.CheckSegment(Centre, mon.Centre) &&
                        mon.OnBombCollision(this))
                    {
                        touchingMonster = mon;
                        if (!bounced)
                            hitMonster = mon;
                        Explode();
                    }
                }
            }
        }

        /// <summary>
        /// The branches are exclusive and checked in this order: big bomb, fire, ice, explosion,
        /// player. The 0.2 s guards make the bomb ignore those contacts early in its life.
        /// </summary>
        public override void OnCollision(GameObject obj)
        {
            base.OnCollision(obj);

            if (obj is BigBomb)
            {
                if (DamageMonsters)
                {
                    var bigBomb = obj as BigBomb;
                    if (!bigBomb.Linked && currentTime > 0.2f)
                    {
                        TouchedBigBomb = true;
                        Explode();
                    }
                }
            }
            else if (!FireBomb && Monsters.StaticLoader.IsFireObject(obj))
            {
                // Any fire object sets off a bomb that is not flagged FireBomb.
                Explode();
            }
            else if (!Frozen && !IceBomb && obj is Monsters.IceElement && currentTime > 0.2f)
            {
                // Freezing removes the flame and makes bounces keep only about 40% of speed. It
                // also removes any marker, so no countdown diamond is drawn.
                Frozen = true;
                dampFactor = 0.4f;
                SetMainAnimation(frozenAnim);

                al.AddEffect(new Explosive.Effects.SmokePuff(al, Explosive.Effects.SmokePuff.Kind.LittleBlack, Centre));
                al.AddEffect(new Explosive.Effects.SmokePuff(al, Explosive.Effects.SmokePuff.Kind.LittleBlack, Centre + new Vector2(0.2f, 0.2f)));

                if (marker != null)
                {
                    al.RemoveEffect(marker);
                    marker = null;
                }
            }
            else if (obj is BasicExplosion)
            {
                if (currentTime > 0.2f)
                    Explode();
            }
            else if (obj is Player && PlayerContact)
            {
                Explode();
            }
        }

        /// <summary>
        /// Jumps the fuse to its end so a later Update explodes the bomb. Within the first 0.05 s
        /// it does nothing, so contacts that early are ignored.
        /// </summary>
        public void Explode()
        {
            if (currentTime > 0.05f)
                currentTime = fuseTime;
        }

        protected virtual void OnExplosion()
        {
        }

        /// <summary>
        /// Flame sprite that follows the bomb. The frame count is width over height: a 128×32 sheet
        /// gives 4 frames at 0.05 s each.
        /// </summary>
        private class Fire : GameObject
        {
            private static Texture2D _texture;
            private Animation anim;

            public static void Load(ContentManager content)
            {
                _texture = content.Load<Texture2D>("Images/Objects/BombFire");
            }

            public Fire(Game1 g, Vector2 centre)
                : base(g, _texture)
            {
                anim = new Animation(_texture, new Rectangle(0, 0, _texture.Height, _texture.Height), Animation.Flags.Loop);
                anim.AddSimpleSequence(_texture.Width / _texture.Height, 0.05f);
                SetMainAnimation(anim);

                Centre = centre;
            }
        }

        protected class Marker : Explosive.Effects.Effect
        {
            private Bomb bomb;

            public Marker(Game1 g, Bomb b)
                : base(g)
            {
                bomb = b;
                Layer = Explosive.Effects.Effect.DrawLayer.AfterScene;
            }

            public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
            {
                // Removes itself once the bomb has left the scene.
                if (!game.ActiveObjects.Contains(bomb))
                {
                    game.RemoveEffect(this);
                    return;
                }

                base.Draw(graphics, batch);

                // blink is ceil(remaining × 5). Remaining 0.9 gives 5 (odd, drawn), 0.7 gives 4
                // (skipped) and 1.1 gives 6 (skipped). The diamond therefore shows in alternating
                // 0.2 s slots during the last second.
                int blink = (int)Math.Ceiling((bomb.FuseTime - bomb.CurrentTime) * 10f / 2f);
                if (blink < 7 && (blink & 1) == 1)
                {
                    // Four points 0.1 from the centre, joined into a diamond outline.
                    Vector2 top = bomb.Centre;
                    top.Y += 0.1f;
                    Vector2 right = bomb.Centre;
                    right.X += 0.1f;
                    Vector2 bottom = bomb.Centre;
                    bottom.Y -= 0.1f;
                    Vector2 left = bomb.Centre;
                    left.X -= 0.1f;

                    game.Map.DrawLine(top, right, 0.2f, Color.White);
                    game.Map.DrawLine(right, bottom, 0.2f, Color.White);
                    game.Map.DrawLine(bottom, left, 0.2f, Color.White);
                    game.Map.DrawLine(left, top, 0.2f, Color.White);
                }
            }
        }
    }
}
