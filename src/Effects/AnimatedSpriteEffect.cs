/*
 * Plays a sprite-sheet animation at a map position as a short-lived effect, optionally drifting by
 * a fixed velocity each update. It removes itself from the game when a non-looping animation
 * finishes or when a positive LifeTime runs out, then invokes OnEnd. Draw converts the centre to
 * screen space through the game's map.
 */
using Explosive;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Explosive.Effects
{
    internal class AnimatedSpriteEffect : Effect
    {
        public delegate void OnEndDelegate();
        /// <summary>
        /// Holds the same Animation instance the caller passed to the constructor that takes one,
        /// and MainAnimation exposes it, so outside changes affect what this effect draws.
        /// </summary>
        private Animation mainAnim;
        /// <summary>
        /// Zero, the default, means no time limit; the countdown only runs while the first removal
        /// condition in Update is false.
        /// </summary>
        private float lifeTime;
        private Vector2 velocity;
        public AnimatedSpriteEffect.OnEndDelegate OnEnd;
        public void SetRotation(float r)
        {
            this.mainAnim.Rotation = r;
        }
        public void SetRotationSpeed(float rs)
        {
            this.mainAnim.RotationSpeed = rs;
        }
        public Vector2 Velocity
        {
            set
            {
                this.velocity = value;
            }
        }
        public Animation MainAnimation
        {
            get
            {
                return this.mainAnim;
            }
        }
        public float LifeTime
        {
            set
            {
                this.lifeTime = value;
            }
        }
        public AnimatedSpriteEffect(Game1 g, Texture2D tex, Vector2 centre, float totalTime) : this(g, tex, centre, totalTime, Animation.Flags.None)
        {
        }
        /// <summary>
        /// Slices the texture into square frames as tall as the texture: a 256x64 sheet gives 4
        /// frames, and a total time of 1 gives each frame 0.25.
        /// </summary>
        public AnimatedSpriteEffect(Game1 g, Texture2D tex, Vector2 centre, float animationTotalTime, Animation.Flags animFlags) : base(g)
        {
            this.Centre = centre;
            int height = tex.Height;
            this.mainAnim = new Animation(tex, new Rectangle(0, 0, height, height), animFlags);
            int seqCount = tex.Width / height;
            this.mainAnim.AddSimpleSequence(seqCount, animationTotalTime / seqCount);
            this.mainAnim.Play();
        }
        public AnimatedSpriteEffect(Game1 g, Animation anim, Vector2 centre) : base(g)
        {
            this.Centre = centre;
            this.mainAnim = anim;
            anim.Play();
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            this.mainAnim.Update(dt);
            this.Centre += this.velocity * dt;
            // A looping animation never takes this branch, so such an effect is removed only by
            // LifeTime.
            if (this.mainAnim.Ended && (this.mainAnim.FlagsMask & Animation.Flags.Loop) == Animation.Flags.None)
            {
                base.game.RemoveEffect(this);
                if (this.OnEnd != null)
                {
                    this.OnEnd();
                    return;
                }
            }
            else if (this.lifeTime > 0f)
            {
                this.lifeTime -= dt;
                if (this.lifeTime <= 0f)
                {
                    base.game.RemoveEffect(this);
                    if (this.OnEnd != null)
                    {
                        this.OnEnd();
                    }
                }
            }
        }
        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            base.Draw(graphics, batch);
            this.mainAnim.Draw(batch, base.game.Map.GetScreenCoords(this.Centre), base.game.Map.SpriteScale);
        }
    }
}
