/*
 * Base for all falling pickups: each frame it moves under gravity, resolves level hits with a
 * swept test, counts down its lifetime and checks for player contact. A pickup cannot be collected
 * while the spawn animation still plays; subclasses chain their idle animation after it.
 * Subclasses react through OnLevelContact, OnExpire and OnPlayerContact, and the object removes
 * itself after expiry or pickup. Load must run before any instance is built, since the constructor
 * reads the spawn texture.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;

namespace Explosive
{
    public abstract class BonusObject : GameObject
    {
        public Animation spawnAnim;
     
        static Texture2D _spawnTexture;

        /// <summary>
        /// Centre before this frame's move, used as the start of the swept test.
        /// </summary>
        Vector2 oldCentre;

        public float lifeTime;

        public static void Load(ContentManager content)
        {
                _spawnTexture = content.Load<Texture2D>("Images/Bonus/SpawnBonus");
        }

        public float TotalLifeTime = 10f; // Seconds
        public float UntouchableTime = 0.6f; // Seconds

        public bool Untouchable;

        public float BounceFactor = 0.4f;

        public BonusObject(Game1 g, Texture2D tex, Vector2 pos, Vector2 vel, float lifeTime)
            : base(g, tex)
        {
            Width = 1f;
            Height = 1f;
            Radius = 0.5f;

            Centre = pos;
            Velocity = vel;
            this.lifeTime = lifeTime;

            SetMainAnimation(null);

            ApplyGravity(true);

            RequestOnCollision = false;
            TriggersCollisions = false;

            Untouchable = false;

            int h = _spawnTexture.Height;
            spawnAnim = new Animation(_spawnTexture, new Rectangle(0, 0, h, h), Animation.Flags.None);
            // Spawn frames are square cells; the frame count is the texture width over its height.
            spawnAnim.AddSimpleSequence(_spawnTexture.Width / h, 0.05f);

            SetMainAnimation(spawnAnim);
        }


        public override void Update(float dt)
        {
            oldCentre = Centre;

            base.Update(dt);

            // Touchable only once the spawn animation has handed over to another one.
            Untouchable = GetMainAnimation() == spawnAnim;

            CheckBounds(dt);

            lifeTime -= dt;

            if (lifeTime <= 0)
            {
                OnExpire();
                al.RemoveObject(this);
            }

            CheckFlickering();

            if (Untouchable == false && CollidingWith(al.Player) == true)
            {
                OnPlayerContact();
                al.RemoveObject(this);
            }
        }

        /// <summary>
        /// Flicker changes over the last three seconds; the first matching threshold wins.
        /// </summary>
        protected void CheckFlickering()
        {
            if (lifeTime <= 1)
                SetFlickering(5, 5);
            else if (lifeTime <= 2)
                SetFlickering(15, 5);
            else if (lifeTime <= 3)
                SetFlickering(30, 5);
        }

        private void CheckBounds(float dt)
        {
            float f = 0;
            Vector2 p = Vector2.Zero;
            Vector2 n = Vector2.Zero;

            if (al.Map.CheckSegmentSwept(oldCentre, Centre, Radius, ref p, ref n, ref f) == true)
            {
                // Pushes the centre just off the hit point along the normal so the next sweep does
                // not start inside the level.
                Centre = p + (n * (Radius + 0.0001f));

                // Gem on the floor
                if (n.Y >= 0.71 && velocity.Y < 0 && velocity.Length() < 1)
                {
                    ApplyGravity(false);
                }
                else
                {
                    // Flipping
                    Vector2 newV = Vector2.Normalize(Velocity);
                    // Reflects the direction about the normal and scales by BounceFactor: (3, -4)
                    // on a floor with the default 0.4 becomes (1.2, 1.6).
                    Velocity = (newV - (2f * Vector2.Dot(newV, n)) * n) * Velocity.Length() * BounceFactor;
                }

                OnLevelContact(n);
            }
        }

        protected virtual void OnLevelContact(Vector2 normal)
        {
        }

        protected virtual void OnExpire()
        {
        }

        protected virtual void OnPlayerContact()
        {
        }

    }
}
