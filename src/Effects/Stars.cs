/*
 * Spawns rings of short-lived star particles as game objects rather than drawing them itself. The
 * Stars effect adds count StarObjects around a point and removes itself on its first Update.
 * StarObject moves each star, pulls it down with reduced gravity, recolours it per theme,
 * optionally shrinks it in the second half of its life, and removes it from the game when its time
 * runs out. Load must run before the Stars constructor or any use of Texture.
 */
using Explosive;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Explosive.Effects
{
    public class Stars : Effect
    {
        public enum Theme
        {
            Blue,
            Red,
            Rainbow,
            Flash,
            Static
        }
        /// <summary>
        /// Its animation is a loop of square frames taken from the texture, the whole loop lasting
        /// 0.5 seconds, and it spins at RotationSpeed 12.
        /// </summary>
        public class StarObject : GameObject
        {
            private static Color[] colors = new Color[]
            {
                Color.Red,
                Color.Pink,
                Color.LightBlue,
                Color.Orange,
                Color.Yellow,
                Color.LightGreen,
                Color.CornflowerBlue
            };
            private static Color[] colorsBlue = new Color[]
            {
                Color.Blue,
                Color.LightBlue,
                Color.CornflowerBlue,
                Color.Aqua,
                Color.Aquamarine,
                Color.Azure
            };
            private Stars.Theme theme;
            private float lifeTime;
            private float totalTime;
            /// <summary>
            /// Written only by this class's Scale setter, so Fade shrinks from the last value set
            /// through it.
            /// </summary>
            private float originalScaling;
            public bool Fade;
            public float GravityMultiplier = 1f;
            /// <summary>
            /// Hides GameObject.Scale with a set-only property; assigning through a GameObject
            /// reference skips the stored original scale.
            /// </summary>
            public float Scale
            {
                set
                {
                    base.Scale = value;
                    this.originalScaling = value;
                }
            }
            public StarObject(Game1 g, Texture2D tex, Vector2 centre, Vector2 direction, float time, Stars.Theme theme) : base(g, tex)
            {
                this.Centre = centre;
                this.Velocity = direction;
                this.lifeTime = time;
                this.PixWidth = tex.Height;
                this.PixHeight = tex.Height;
                this.totalTime = time;
                Animation animation = new Animation(tex, new Rectangle(0, 0, tex.Height, tex.Height), Animation.Flags.Loop);
                int seqCount = tex.Width / tex.Height;
                animation.AddSimpleSequence(seqCount, 0.5f / seqCount);
                base.SetMainAnimation(animation);
                animation.RotationSpeed = 12f;
                this.DrawAfterScene = true;
                this.theme = theme;
                // Blue picks from the blue palette and Static stays white; every other theme,
                // Flash included, starts with a colour from the general palette.
                if (theme == Stars.Theme.Blue)
                {
                    this.SpriteColor = colorsBlue[Utils.Rnd(colorsBlue.Length - 1)];
                    return;
                }
                if (theme == Stars.Theme.Static)
                {
                    this.SpriteColor = Color.White;
                    return;
                }
                this.SpriteColor = colors[Utils.Rnd(colors.Length - 1)];
            }
            public override void Update(float dt)
            {
                base.Update(dt);
                this.Centre += this.Velocity * dt;
                // Stars fall at 0.8 of normal gravity times GravityMultiplier, independent of
                // ApplyGravity in the base class.
                this.velocity.Y += Physics.Gravity * 0.8f * this.GravityMultiplier * dt;
                this.lifeTime -= dt;
                // Removal is requested but the rest of this Update still runs on this step.
                if (this.lifeTime <= 0f)
                {
                    this.al.RemoveObject(this);
                }
                // Flash picks a new random colour on every update, which makes the star flicker
                // through the palette.
                if (this.theme == Stars.Theme.Flash)
                {
                    this.SpriteColor = colors[Utils.Rnd(colors.Length - 1)];
                }
                // Past half of its life the scale falls linearly to 0: with totalTime 1 and
                // lifeTime 0.25, lifeLeft is 0.25 and scale becomes half the original.
                if (this.Fade)
                {
                    float lifeLeft = this.lifeTime / this.totalTime;
                    if (lifeLeft < 0.5f)
                    {
                        base.Scale = this.originalScaling * lifeLeft * 2f;
                    }
                }
            }
        }
        /// <summary>
        /// Lifetime in seconds of the stars this effect spawns directly; the other star effects
        /// pass their own times.
        /// </summary>
        protected const float LifeTime = 1f;
        protected static Texture2D _texture;
        public static void Load(ContentManager content)
        {
            Stars._texture = content.Load<Texture2D>("Images/Effects/EffectStar");
        }
        public Stars(Game1 g, Vector2 centre, int count, Stars.Theme theme) : base(g)
        {
            float angle = 0f;
            float angleStep = MathHelper.TwoPi / count;
            this.Centre = centre;
            for (int i = 0; i < count; i++)
            {
                Vector2 direction = new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)) * 8f;
                angle += angleStep;
                g.AddObject(new Stars.StarObject(base.game, Stars._texture, centre, direction, LifeTime, theme));
            }
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            base.game.RemoveEffect(this);
        }
        public static Texture2D Texture
        {
            get
            {
                return Stars._texture;
            }
        }
    }
}
