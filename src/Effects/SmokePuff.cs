/*
 * Shows a brief smoke animation in one of four textures, chosen by Kind, that plays its frames
 * once over 0.2 seconds while drifting by a velocity and spinning at RotationSpeed. The effect
 * removes itself from the game once the animation reports it has ended, and is drawn in the
 * AfterSprites layer at the map's sprite scale. Load must be called before any puff is built,
 * since the constructor reads the chosen texture's size.
 */
using Explosive;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Explosive.Effects
{
    public class SmokePuff : Effect
    {
        public enum Kind
        {
            Black,
            White,
            LittleBlack,
            LittleWhite
        }
        /// <summary>
        /// Total playing time of the whole frame sequence, not a per-frame time.
        /// </summary>
        private const float LifeTime = 0.2f;
        private float rotation;
        private float rotationSpeed;
        private Vector2 velocity;
        private SmokePuff.Kind kind;
        private Animation anim;
        /// <summary>
        /// Set from LifeTime in the constructor and only used to derive the frame duration; it is
        /// never counted down.
        /// </summary>
        private float lifetime;
        private static Texture2D _texture;
        private static Texture2D _textureWhite;
        private static Texture2D _textureLil;
        private static Texture2D _textureWhiteLil;
        private float startScaling = 1f;
        private float endScaling = 1f;
        public float RotationSpeed
        {
            get
            {
                return this.rotationSpeed;
            }
            set
            {
                this.rotationSpeed = value;
            }
        }
        public Animation Animation
        {
            get
            {
                return this.anim;
            }
        }
        public float StartScaling
        {
            get
            {
                return this.startScaling;
            }
            set
            {
                this.startScaling = value;
            }
        }
        public float EndScaling
        {
            get
            {
                return this.endScaling;
            }
            set
            {
                this.endScaling = value;
            }
        }
        public static void Load(ContentManager content)
        {
            SmokePuff._texture = content.Load<Texture2D>("Images/Effects/SmokePuffMed");
            SmokePuff._textureWhite = content.Load<Texture2D>("Images/Effects/WhiteSmokeNT");
            SmokePuff._textureLil = content.Load<Texture2D>("Images/Effects/SmokePuffLil");
            SmokePuff._textureWhiteLil = content.Load<Texture2D>("Images/Effects/WhiteSmokeLil");
        }
        /// <summary>
        /// Each wider constructor chains to this one, so texture choice, sequence setup and Play
        /// happen first and the extra arguments are applied afterwards.
        /// </summary>
        public SmokePuff(Game1 g, SmokePuff.Kind t, Vector2 centre) : base(g)
        {
            this.lifetime = LifeTime;
            this.Centre = centre;
            this.kind = t;
            Texture2D texture = null;
            // If Load has not run, or the kind matches no case, texture stays null and the Height
            // read below throws.
            switch (this.kind)
            {
                case SmokePuff.Kind.White:
                    texture = SmokePuff._textureWhite;
                    break;
                case SmokePuff.Kind.Black:
                    texture = SmokePuff._texture;
                    break;
                case SmokePuff.Kind.LittleBlack:
                    texture = SmokePuff._textureLil;
                    break;
                case SmokePuff.Kind.LittleWhite:
                    texture = SmokePuff._textureWhiteLil;
                    break;
            }
            int height = texture.Height;
            this.anim = new Animation(texture, new Rectangle(0, 0, height, height), Animation.Flags.None);
            // Frames are square: a 320x64 sheet gives 5 frames, each lasting 0.2 / 5 = 0.04
            // seconds.
            int seqCount = texture.Width / height;
            this.anim.AddSimpleSequence(seqCount, this.lifetime / seqCount);
            this.anim.Play();
            this.Layer = Effect.DrawLayer.AfterSprites;
        }
        public SmokePuff(Game1 g, SmokePuff.Kind t, Vector2 centre, Vector2 velocity) : this(g, t, centre)
        {
            this.velocity = velocity;
        }
        public SmokePuff(Game1 g, SmokePuff.Kind t, Vector2 centre, Vector2 velocity, float rotationSpeed, float startScale, float endScale) : this(g, t, centre, velocity)
        {
            this.rotationSpeed = rotationSpeed;
            this.startScaling = startScale;
            this.endScaling = endScale;
        }
        /// <summary>
        /// Applies a one-time starting rotation; continuing spin still comes from RotationSpeed,
        /// which stays 0 here.
        /// </summary>
        public SmokePuff(Game1 g, SmokePuff.Kind t, Vector2 centre, Vector2 velocity, float initialRotation) : this(g, t, centre, velocity)
        {
            this.anim.Rotate(initialRotation);
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            // Movement uses the velocity given at construction; the three-argument constructor
            // leaves it zero, so that puff stays in place.
            this.Centre += this.velocity * dt;
            // Rotation is applied here, not through the animation's own RotationSpeed.
            this.anim.Rotate(this.rotationSpeed * dt);
            this.anim.Update(dt);
            // The animation is built without the Loop flag, so Ended is what bounds the puff's
            // life.
            if (this.anim.Ended)
            {
                base.game.RemoveEffect(this);
            }
        }
        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            base.Draw(graphics, batch);
            this.anim.Draw(batch, base.game.Map.GetScreenCoords(this.Centre), base.game.Map.SpriteScale);
        }
    }
}
