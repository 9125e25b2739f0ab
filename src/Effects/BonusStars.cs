/*
 * Fires one ring of count flashing stars from a point, spaced evenly by angle, each launched at
 * speed 8 plus an extra 5 along +Y, the axis StarObject adds gravity to. The effect removes itself
 * on its first Update; Load must run first so the texture is set.
 */
using Explosive;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;

namespace Explosive.Effects
{
    internal class BonusStars : Effect
    {
        private static Texture2D _texture;
        public static void Load(ContentManager content)
        {
            BonusStars._texture = content.Load<Texture2D>("Images/Effects/EffectStarBig");
        }
        public BonusStars(Game1 g, Vector2 centre, int count) : base(g)
        {
            float angle = 0f;
            float angleStep = MathHelper.TwoPi / count;
            this.Centre = centre;
            for (int i = 0; i < count; i++)
            {
                // Angle 0 points along +Y; with count 4 the step is a quarter turn.
                Vector2 direction = new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)) * 8f;
                angle += angleStep;
                Stars.StarObject starObject = new Stars.StarObject(base.game, BonusStars._texture, centre, direction, 1f, Stars.Theme.Flash);
                starObject.Velocity += new Vector2(0f, 5f);
                starObject.GetMainAnimation().RotationSpeed = 8f;
                g.AddObject(starObject);
            }
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            base.game.RemoveEffect(this);
        }
    }
}
