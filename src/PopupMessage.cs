/*
 * Shows a texture at a fixed world point with a three-phase pop: a quadratic grow over 0.2 s, a
 * 0.5 s hold, then a quadratic shrink over 0.2 s. Update accumulates elapsed time and removes the
 * effect at 0.9 s. Draw turns that time into the sprite's scale. Here bounceRadius and bounceAngle
 * never change, so the hold phase draws at exactly 1 + 0.2 × sin 0 = 1.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

using Explosive.Effects;
using Effect = Explosive.Effects.Effect;


namespace Explosive {
    class PopupMessage : Effect
    {
        private float time;
        public float LifeTime
        {
            get { return time; }
            set { time = value; }
        }
        public float Scale = 1.0f;

        public Texture2D texture;
        private Rectangle texRect;

        public PopupMessage(Game1 g, Texture2D tex, Vector2 centre) : base(g)
        {
            Centre = centre;
            texture = tex;
            // The texture must be non-null, and the full texture is drawn.
            texRect = new Rectangle(0, 0, texture.Width, texture.Height);
        }

        private const float ExpansionTime = 0.2f;
        private const float BounceTime = 0.5f;
        private const float ContractionTime = 0.2f;
        private const float MaxBounceRadius = 0.2f;

        private float bounceRadius = MaxBounceRadius;
        private float bounceAngle;

        public override void Update(float dt) {
            base.Update(dt);
            // time counts up from zero as elapsed time, and the same value drives both removal and
            // the Draw phases.
            time += dt;
            float phasesTime = ExpansionTime + BounceTime + ContractionTime;
            if (time >= phasesTime){ game.RemoveEffect(this);}
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
            float expansionFactor = 1f;
            // Ease-in example: at 0.05 s the factor is (0.25)² = 0.0625; at 0.8 s in the shrink
            // phase it is (0.1/0.2)² = 0.25.
            if(time < ExpansionTime) {
                expansionFactor = time/ExpansionTime; //x
                expansionFactor = expansionFactor*expansionFactor; //x^2
            }
            else if(time>=(ExpansionTime+BounceTime)) {
                expansionFactor = (ExpansionTime + BounceTime + ContractionTime - time)/ExpansionTime;  //(1-x)
                expansionFactor = expansionFactor * expansionFactor; //(1-x)^2
            }
            else {
                expansionFactor = 1f + bounceRadius*(float) System.Math.Sin(bounceAngle);
            }
            game.Map.DrawSprite(batch, texture, Centre, texRect, Color.White, 0f, expansionFactor);
        }
    }
}
