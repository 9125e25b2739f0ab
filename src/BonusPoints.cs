/*
 * Shows a score number at a world position that drifts along Y, then removes itself when its
 * lifetime runs out. The constructor formats the points and nudges the label if it spawns on top
 * of the previous one. It also takes a speed ratio from a static table shared by all labels, so
 * neighbouring labels separate. Update moves the label and counts down; on expiry it can hand the
 * points to a GemScoreGhostEffect. Draw centres the text on the position, and a flashing label
 * gets a random colour each frame.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using Explosive.Effects;
using Effect = Explosive.Effects.Effect;


namespace Explosive {
    class BonusPoints : Effect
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
        /// Every instance shares this table and counter, so successive labels move at 1, 0.8, 1.2,
        /// 0.9 and 1.1 times VerticalSpeed, then the cycle repeats.
        /// </summary>
        private static float[] speedRatios = new float[] { 1f, 0.8f, 1.2f, 0.9f, 1.1f };
        private static float NextSpeedRatio()
        {
            // Wraps before indexing: after five calls the counter is 5, so the sixth call resets
            // it and returns 1f again.
            if (speedRatioCount == speedRatios.Length)
                speedRatioCount = 0;
            return speedRatios[speedRatioCount++];
        }
        /// <summary>
        /// Holds the spawn position, after any nudge, of the most recently constructed label of
        /// this class.
        /// </summary>
        static Vector2 lastPos = new Vector2();

        private const int CharWidth = 24;
        private const int CharHeight = 32;
        private const float FCharWidth = 0.28f;
        private const float FCharHeight = 0.5f;

        private int points;
        private string pointsStr;
        private Color color;
        static Texture2D texture;
		
        private bool flashing = false;
        private Color colorBottom = Color.Black;
        private Color colorTop = Color.White;
	
        /// <summary>
        /// When true, the label creates a GemScoreGhostEffect carrying its points at its final
        /// position when it expires.
        /// </summary>
        public bool FlyToJackpot;

        public BonusPoints(Game1 g, Vector2 pos, int pt, Color col)
            : base(g)
        {
            points = pt;
            pointsStr = pt < 10000 ? pt.ToString() : Utils.FormatNumberString(pt);
            // Compares only with the previous label. A label spawned within 0.2 of it moves 0.2
            // along Y, so two labels at (3,4) end up at (3,4) and (3,4.2).
            if (Vector2.Distance(pos, lastPos) < 0.2f)
            {
                pos.Y += 0.2f;
            }
            lastPos = pos;

            Centre = pos;
            color = col;
            VerticalSpeedRatio = NextSpeedRatio();
        }

       
        public static void Load(ContentManager content)
        {
            texture = content.Load<Texture2D>("Images/Hud/bigFatNumbers");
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
            // Speed is VerticalSpeed times the cycled ratio; for example 1.5 × 0.8 moves 1.2 world
            // units per second.
            Centre = new Vector2(Centre.X, Centre.Y + VerticalSpeed * VerticalSpeedRatio * dt);
            // The time counts down from LifeTime (1 second by default). The effect is removed and
            // the ghost is added in the same frame.
            if ((time -= dt) <= 0) {
                game.RemoveEffect(this);
                if (FlyToJackpot)
                    game.AddEffect(new GemScoreGhostEffect(game, Centre, points));
            }
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
            // Each channel becomes the bottom colour plus Utils.Rnd of the top-minus-bottom
            // difference. This overwrites color, so the colour passed to the constructor is not
            // restored.
            if (flashing)
                color = new Color(colorBottom.R + (byte)Utils.Rnd(colorTop.R - colorBottom.R), colorBottom.G + (byte)Utils.Rnd(colorTop.G - colorBottom.G), colorBottom.B + (byte)Utils.Rnd(colorTop.B - colorBottom.B), 255);

            // The text is drawn at 80% of Scale. Subtracting half the scaled text size from
            // Centre's screen position centres the text on Centre before it is converted to
            // virtual coordinates.
            float scale = Scale * 0.8f;
            Vector2 pos = Video.GetVirtualCoords(game.Map.GetScreenCoords(Centre) - Hud.GetTextSizePixels(pointsStr) * scale / 2);
            Explosive.Hud.DrawText(batch, pointsStr, pos, color, scale);
        }
    }
}
