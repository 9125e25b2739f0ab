/*
 * Emits repeated rings of one-second stars near a point until maxTime runs out, one ring every
 * 0.15 seconds, each with countMin plus Utils.Rnd(countMax - countMin) stars evenly spaced and
 * launched at speed 8.
 */
using Explosive;
using Microsoft.Xna.Framework;
using System;
namespace Explosive.Effects
{
    public class StarBursts : Effect
    {
        private const float DeltaTimeMax = 0.15f;
        private Stars.Theme theme;
        private int countMin;
        private int countMax;
        private float time;
        /// <summary>
        /// Starts at 0, so the first Update launches a ring at once.
        /// </summary>
        private float deltaTime;
        public StarBursts(Game1 g, Vector2 centre, int countMin, int countMax, Stars.Theme theme, float maxTime) : base(g)
        {
            this.time = maxTime;
            this.Centre = centre;
            this.theme = theme;
            this.countMin = countMin;
            this.countMax = countMax;
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            this.time -= dt;
            // Removal does not stop this Update: a ring due on the same step is still launched.
            if (this.time <= 0f)
            {
                this.game.RemoveEffect(this);
            }
            this.deltaTime -= dt;
            if (this.deltaTime <= 0f)
            {
                this.deltaTime = DeltaTimeMax;
                float spread = 6f;
                float angle = 0f;
                int count = this.countMin + Utils.Rnd(this.countMax - this.countMin);
                float angleStep = MathHelper.TwoPi / count;
                // Each ring's centre is shifted on both axes by Utils.FRnd(6) minus 3, so
                // successive rings do not share one origin.
                Vector2 centre = new Vector2(this.Centre.X + Utils.FRnd(spread) - spread / 2f, this.Centre.Y + Utils.FRnd(spread) - spread / 2f);
                for (int i = 0; i < count; i++)
                {
                    Vector2 direction = new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)) * 8f;
                    angle += angleStep;
                    this.game.AddObject(new Stars.StarObject(this.game, Stars.Texture, centre, direction, 1f, this.theme));
                }
            }
        }
    }
}
