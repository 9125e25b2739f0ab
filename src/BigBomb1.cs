/*
 * A BigBomb variant that changes only looks and blast size: orange, drawn 1.1 times larger, with
 * an explosion radius of 7 instead of the base 5.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Input.Touch;
using Explosive.Monsters;

namespace Explosive
{
    public class BigBomb1 : BigBomb
    {
        public BigBomb1(Game1 g, Vector2 pos, Vector2 vel, float ftime)
            : base(g, pos, vel, ftime)
        {
			SpriteColor = Color.Orange;
            ScaleSprite(1.1f);
            ExplosionRadius = 7f;
		}
    }
}
