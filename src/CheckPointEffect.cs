/*
 * Floats a text message from a world position along Y and removes it once its countdown lifetime
 * ends. Spawn nudging, the cycled speed ratio, optional random flashing colour and centred drawing
 * all work as in BonusPoints. These use their own static counter and last position, so the two
 * classes do not affect each other's cycles. No follow-up effect is created on expiry.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Explosive.Effects;
using Effect = Explosive.Effects.Effect;


namespace Explosive {
    class CheckPointEffect : Effect
    {
        private float time = 1.0f;
        public float LifeTime
        {
            get { return time; }
            set { time = value; }
        }
        public float Scale = 1.0f;
        public float VerticalSpeed = 1.5f;
        public float VerticalSpeedRatio = 1f;
        private static int speedRatioCount = 0;
        /// <summary>
        /// Static to this class: consecutive messages move at 1, 0.8, 1.2, 0.9 and 1.1 times
        /// VerticalSpeed, then the cycle repeats.
        /// </summary>
        private static float[] speedRatios = new float[] { 1f, 0.8f, 1.2f, 0.9f, 1.1f };
        private static float NextSpeedRatio()
        {
            // After the fifth call the counter equals the table length, so it is reset before
            // indexing and the sixth call returns 1f.
            if (speedRatioCount == speedRatios.Length)
                speedRatioCount = 0;
            return speedRatios[speedRatioCount++];
        }
        private string message;
        private Color color;
        static Texture2D texture;
        private bool flashing = false;
        private Color colorBottom = Color.Black;
        private Color colorTop = Color.White;
        /// <summary>
        /// Only the latest message's position is kept, so the overlap check below looks at one
        /// earlier message.
        /// </summary>
        static Vector2 lastPos = new Vector2();
        public CheckPointEffect(Game1 g, Vector2 pos, string msg, Color col)
            : base(g)
        {
            message = msg;
            // A message created within 0.2 units of the previous one is shifted 0.2 along Y, so
            // stacked messages stay readable.
            if (Vector2.Distance(pos, lastPos) < 0.2f)
            {
                pos.Y += 0.2f;
            }
            lastPos = pos;
            Centre = pos;
            color = col;
            VerticalSpeedRatio = NextSpeedRatio();
        }

        public void SetFlashing()
        {
            flashing = true;
        }
        public void SetFlashing(Color top, Color bottom)
        {
            flashing = true;
            colorTop = top;
            colorBottom = bottom;
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // The distance per frame is VerticalSpeed × ratio × dt, for example 1.5 × 1.2 × 0.5 =
            // 0.9 units over half a second.
            Centre = new Vector2(Centre.X, Centre.Y + VerticalSpeed * VerticalSpeedRatio * dt);
            // LifeTime counts down here; the default of 1 removes the message after one second of
            // updates.
            if ((time -= dt) <= 0)
                game.RemoveEffect(this);
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
        {
            // Overwrites color with a random mix between colorBottom and colorTop on every draw
            // while flashing.
            if (flashing)
                color = new Color(colorBottom.R + (byte)Utils.Rnd(colorTop.R - colorBottom.R), colorBottom.G + (byte)Utils.Rnd(colorTop.G - colorBottom.G), colorBottom.B + (byte)Utils.Rnd(colorTop.B - colorBottom.B), 255);

            // Centring is done in screen pixels: the text's pixel size at 80% of Scale is halved
            // and subtracted from Centre's screen position.
            float scale = Scale * 0.8f;
            Vector2 pos = Video.GetVirtualCoords(game.Map.GetScreenCoords(Centre) - Hud.GetTextSizePixels(message) * scale / 2);
            Hud.DrawText(batch, message, pos, color, scale);
        }
    }
}
