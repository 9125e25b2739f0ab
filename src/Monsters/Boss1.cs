/*
 * Boss1 is a boss monster that patrols sideways, firing three-way volleys of Blob shots every
 * AttackDelay seconds and dropping a BigBomb every DropDelay seconds while fewer than three exist.
 * Two Prop objects are held at fixed offsets from its centre each frame and are flung loose with
 * gravity when it dies. Blobs move in straight lines and explode on hitting map geometry or the
 * player. Once Dying, Update only spawns repeated small explosions. Load must run before any
 * Boss1, Prop or Blob is built, since their constructors read the static textures' sizes.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Explosive.Effects;

namespace Explosive.Monsters
{
    /// <summary>
    /// Ходит по платформе и стреляет.
    /// </summary>
    class Boss1 : Monster
    {
        public const float MinAttackDelay = 1.0f;
        public const float MaxAttackDelay = 2.5f;
        public const float ContactRadius = 0.5f;

        public const float MoveTime = 0.7f;
        /// <summary>
        /// Seconds between bomb drops. The timer is reset only after a bomb is actually dropped, so
        /// while three BigBombs exist the count is repeated every frame until one is gone.
        /// </summary>
        public const float DropDelay = 5.0f;
        /// <summary>
        /// Seconds between volleys; also the wait before the first one.
        /// </summary>
        public const float AttackDelay = 1.0f;
        /// <summary>
        /// Velocity length of each Blob; the diagonal directions use 0.707 components so all three
        /// shots travel at about this speed.
        /// </summary>
        const float BlobSpeedBase = 8.0f;

        protected static Texture2D _texture;

        /// <summary>
        /// Resting Y: each volley shifts Centre.Y by +0.25 and Update moves it back at 3 units per
        /// second, so the recoil settles in about 0.08 s.
        /// </summary>
        float defaultY;
        float attackTime;
        float dropTime;

        Vector2 shootOffset = new Vector2(0, -2);
        Vector2 propOffsetL = new Vector2(-1.5f, 1);
        Vector2 propOffsetR = new Vector2(1.5f, 1);
        /// <summary>
        /// Cleared on the first Update, so attacks, bomb drops and the return to defaultY start one
        /// frame later.
        /// </summary>
        bool isEntering = true;
        Prop propL;
        Prop propR;
        bool propsAdded = false;

        Animation idleAnim;
        Animation movingAnim;
        Animation attackAnim;
        /// <summary>
        /// Seconds left before SpriteColor goes back to white after a hit.
        /// </summary>
        float colorTime = 0;
        /// <summary>
        /// Starts at 0, so the first dying update spawns an explosion at once.
        /// </summary>
        float explDelay = 0;

        public Boss1(Game1 g) 
            : base(g, _texture)
        {
            MaxHealth = 24;
            RegenerateHealth = false;
            BasicBombDamage = false;
            ReleaseBigBomb = false;
            ReleaseBonuses = false;
            Centre = new Vector2(10, 12);
            defaultY = Centre.Y;
            idleAnim = new Animation(_texture, new Rectangle(0, 0, _texture.Width, _texture.Height), Animation.Flags.Loop | Animation.Flags.Idempotent);
            idleAnim.AddSimpleSequence(1, 0.05f);
            SetMainAnimation(idleAnim);
            Radius = 3;
            attackTime = AttackDelay;
            dropTime = DropDelay;
            // Horizontal speed of 4 units per second, starting leftward; negated whenever the boss
            // reaches the edge of its patrol range.
            am = new Vector2(-4, 0);
            Health = MaxHealth;
            // The props are only added to the scene in OnAddToScene, not here.
            propL = new Prop(al);
            propR = new Prop(al);

            Vector2 anchor = new Vector2(100, 97);
            foreach (Animation.Frame f in idleAnim.frames)
                f.SetAnchorPoint(anchor);

            SetEyes(1);
            SetEyesScaleFactor(3);
        }

        public static void Load(ContentManager content)
        {
            // Also loads the nested classes' textures, which is why only Boss1.Load needs calling.
            _texture = content.Load<Texture2D>("Images/Bosses/Boss1");
            Blob.Load(content);
            Prop.Load(content);
        }

        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);
            // Only hits above 1 turn the sprite red, but every hit restarts the 0.2 s timer and
            // the suffer eyes.
            if (amount > 1)
                SpriteColor = Color.Red;
            colorTime = 0.2f;
            SetEyesAnimation(animSufferEyes);
        }

        public override void Draw(SpriteBatch batch)
        {
            base.Draw(batch);
            if (!Dying)
            {
                Vector2 hstart = new Vector2(Centre.X - 2, defaultY + 3);
                al.Map.DrawLine(hstart, hstart + new Vector2(4, 0), 0.25f, Color.Black);
                al.Map.DrawLine(hstart, hstart + new Vector2(4f * Health / MaxHealth, 0), 0.2f, Color.Yellow);
            }
        }

        public Vector2 GetBonusSpawnPoint()
        {
            return Centre;
        }

        public override void OnKill(GameObject killer)
        {
            base.OnKill(killer);
            SpriteColor = Color.White;
            ScaleSprite(1);
            al.bonusManager.SpawnFruits(Centre, 32, (float)Math.PI / 3);
            // Each prop gets a random velocity, gravity, triple spin and a random scale; Update
            // returns early while Dying, so the props are no longer pinned to the boss and fall
            // freely.
            propL.Velocity = new Vector2(Utils.FRnd(-6, 6), Utils.FRnd(4, 16));
            propL.ApplyGravity(true);
            propL.anim.RotationSpeed *= 3.0f;
            propL.Scale = Utils.FRnd(1.2f, 1.4f);
            propR.Velocity = new Vector2(Utils.FRnd(-6, 6), Utils.FRnd(4, 16));
            propR.ApplyGravity(true);
            propR.anim.RotationSpeed *= 3.0f;
            propR.Scale = Utils.FRnd(1.2f, 1.4f);
            // убиваем все вражеские бомбы в уровне.
            foreach (GameObject g in al.ActiveObjects)
            {
                // All Blobs vanish, and all BigBombs except the one the player is carrying.
                if (g is Blob)
                    (g as Blob).Dissolve();
                if (g is BigBomb)
                {
                    BigBomb bomb = g as BigBomb;
                    if (al.Player.carriedObject != bomb)
                        bomb.Dissolve();
                }
            }
        }

        public override void OnAddToScene()
        {
            base.OnAddToScene();
            al.AddObject(propL);
            al.AddObject(propR);
        }

        public override void Update(float dt)
        {
            // The base update runs first, even while dying.
            base.Update(dt);
            if (Dying)
            {
                UpdateDying(dt);
                return;
            }
            // Props are repositioned every frame, so they follow recoil and patrol movement
            // exactly.
            propL.Centre = Centre + propOffsetL;
            propR.Centre = Centre + propOffsetR;

            // обновление цвета спрайта
            if (colorTime > 0)
            {
                colorTime -= dt;
                if (colorTime <= 0)
                    SpriteColor = Color.White;
            }

            // выпадение на нужную линию
            if (isEntering)
            {
                isEntering = false;
            }
            else
            {

                // Only moves in one direction and snaps to defaultY, so it never overshoots.
                if (Centre.Y > defaultY)
                {
                    Centre += new Vector2(0, -3 * dt);
                    if (Centre.Y < defaultY)
                        Centre = new Vector2(Centre.X, defaultY);
                }

                // стреляем
                if (attackTime > 0)
                    attackTime -= dt;
                else
                {
                    // A fan of three shots: straight along (0, -1) and at 45 degrees to either
                    // side, with a muzzle effect at each.
                    al.AddObject(new Blob(al, Centre + shootOffset, new Vector2(+0.707f, -0.707f) * BlobSpeedBase));
                    al.AddObject(new Blob(al, Centre + shootOffset, new Vector2(+0.000f, -1.000f) * BlobSpeedBase));
                    al.AddObject(new Blob(al, Centre + shootOffset, new Vector2(-0.707f, -0.707f) * BlobSpeedBase));
                    al.AddEffect(new Muzzle(al, Centre + shootOffset));
                    al.AddEffect(new Muzzle(al, Centre + shootOffset + new Vector2(-0.8f, 0.2f)));
                    al.AddEffect(new Muzzle(al, Centre + shootOffset + new Vector2(+0.8f, 0.2f)));
                    Centre += new Vector2(0, 1) * 0.25f;
                    // Blinks only when not already showing the suffer eyes, so a hit reaction
                    // isn't cut short by firing.
                    if (GetEyesAnimation() != animSufferEyes)
                        SetEyesAnimation(animBlinkEyes);
                    attackTime = AttackDelay;
                }
                // если бомб меньше 3, сбрасываем ещё одну
                if (dropTime > 0)
                    dropTime -= dt;
                else
                {
                    // Counting stops at three; with three or more BigBombs in the level no new one
                    // is dropped.
                    bool allowDrop = true;
                    int bombCount = 0;
                    foreach (GameObject go in al.ActiveObjects)
                        if (go is BigBomb)
                        {
                            bombCount++;
                            if (bombCount == 3)
                            {
                                allowDrop = false;
                                break;
                            }
                        }
                    if (allowDrop)
                    {
                        // Boss-dropped bombs give no bonuses and allow no combos.
                        BigBomb bomb = new BigBomb(al, Centre - new Vector2(0, 2), Vector2.UnitY, 1);
                        bomb.SpawnBonuses = false;
                        bomb.AllowCombos = false;
                        al.AddObject(bomb);
                        dropTime = DropDelay;
                    }
                }
            }
            // перемещение
            Centre += am * dt;
            // Patrol is clamped to X in [2, 20]; at 4 units per second a full crossing takes 4.5 s
            // before the direction flips again.
            if (Centre.X < 2)
            {
                Centre = new Vector2(2, Centre.Y);
                am = -am;
            }
                
            if (Centre.X > 20)
            {
                Centre = new Vector2(20, Centre.Y);
                am = -am;
            }
        }

        public void UpdateDying(float dt)
        {
            explDelay -= dt;
            if (explDelay <= 0)
            {
                // One zero-damage explosion every 0.1 s at a random point up to 2 units from the
                // centre on each axis.
                explDelay = 0.1f;
                al.AddObject(new SmallExplosion(al, null, Centre + new Vector2(Utils.FRnd(-2, 2), Utils.FRnd(-2, 2)), 1.5f, 0, null));
            }
        }

        public override int SplashKillScore
        {
            // Killing the boss awards no kill score through these properties.
            get { return 0; }
		}

        public override int DirectKillScore
        {
            get { return 0; }
		}

        public static Texture2D MainTexture
        {
            get { return _texture; }
        }

        /// <summary>
        /// Пропеллер 
        /// </summary>
        class Prop : GameObject
        {
            static Texture2D _texture;
            public Animation anim;

            public Prop(Game1 g)
                : base(g, _texture)
            {
                // A single square frame with sides equal to the texture height, taken from the
                // top-left corner.
                anim = new Animation(
                    _texture, 
                    new Rectangle(
                        0, 0,
                        _texture.Height,
                        _texture.Height),
                    Animation.Flags.Loop);

                anim.AddFrame(0, 1);
                // A random starting angle keeps the two props from spinning in step.
                anim.Rotation = Utils.FRnd((float)Math.PI);
                anim.RotationSpeed = 8;

                TriggersCollisions = false;
                SetMainAnimation(anim);

            }

            public static void Load(ContentManager content)
            {
                _texture = content.Load<Texture2D>("Images/Bosses/Boss1_Prop");
            }
        }
        /// <summary>
        /// Плюётся блюбами. блюбы взрываются при попадании в уровень.
        /// </summary>
        class Blob : GameObject
        {
            private const int ExplosionDamage = 1;
            private const float ExplosionRadius = 1.2f;

            Animation mainAnim;
            static Texture2D _texture;
            Vector2 lastCentre;

            public Blob(Game1 g, Vector2 pos, Vector2 dir)
                : base(g, _texture)
            {
                Centre = pos;
                Velocity = dir;
                lastCentre = Centre;
                Radius = 0.2f;
                RequestOnCollision = true;

                // Same square-frame layout as Prop, spinning at 25 per update unit.
                mainAnim = new Animation(_texture, new Rectangle(0, 0, _texture.Height, _texture.Height), Animation.Flags.Loop);
                mainAnim.AddSimpleSequence(1, 0.05f);
                mainAnim.RotationSpeed = 25;
                SetMainAnimation(mainAnim);
            }

            public override void Update(float dt)
            {
                base.Update(dt);

                Vector2 spot = Vector2.Zero, snorm = Vector2.Zero;

                // Moves first, then tests a segment one Radius ahead along the velocity; on a hit,
                // Explode uses lastCentre, the position before this frame's move.
                Centre += Velocity * dt;
                if (al.Map.CheckSegment(Centre, Centre + Vector2.Normalize(Velocity) * Radius, ref spot, ref snorm))
                    Explode();

                lastCentre = Centre;
            }

            private void Explode()
            {
                // Damage 1 in radius 1.2, then the blob removes itself.
                al.AddObject(new SmallExplosion(al, this, lastCentre, ExplosionRadius, ExplosionDamage, null));
                al.RemoveObject(this);
            }

            public void Dissolve()
            {
                // Removal with only a muzzle effect and no damage, used when the boss dies.
                al.AddEffect(new Muzzle(al, Centre));
                al.RemoveObject(this);
            }

            public override void OnCollision(GameObject g)
            {
                base.OnCollision(g);
				if (g is Player)
                {
                    // A player hit deals direct damage and then also explodes the blob.
                    g.TakeDamage(this, ExplosionDamage);
					Explode();
				}
            }

            public static void Load(ContentManager content)
            {
                _texture = content.Load<Texture2D>("Images/Bosses/Boss1Blob");
            }
        }
    }
}
