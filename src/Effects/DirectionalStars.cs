/*
 * Fires count half-second stars in a fan around +Y, starting at -π/6 and stepping π/3 divided by
 * count, so with count 4 the angles are about -0.52, -0.26, 0 and 0.26; it removes itself on its
 * first Update.
 */
using Explosive;
using Microsoft.Xna.Framework;
using System;
namespace Explosive.Effects
{
    public class DirectionalStars : Effect
    {
        public DirectionalStars(Game1 g, Vector2 centre, int count, Stars.Theme theme) : base(g)
        {
            float angle = -0.5235988f;
            float angleStep = 1.0471975f / count;
            this.Centre = centre;
            for (int i = 0; i < count; i++)
            {
                Vector2 direction = new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)) * 8f;
                angle += angleStep;
                g.AddObject(new Stars.StarObject(base.game, Stars.Texture, centre, direction, 0.5f, theme));
            }
        }
        public override void Update(float dt)
        {
            base.Update(dt);
            base.game.RemoveEffect(this);
        }
    }
}
