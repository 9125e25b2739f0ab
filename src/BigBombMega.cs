/*
 * A larger, weaker BigBomb: red, drawn twice as big, with collision radius 0.4 * 2.5 = 1.0, blast
 * radius 5 * 1.5 = 7.5, DamageLevel 1 (giving a shake force of 1) and no bonuses.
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
    public class BigBombMega : BigBomb
    {
        public BigBombMega(Game1 g, Vector2 pos, Vector2 vel, float ftime)
            : base(g, pos, vel, ftime)
        {
            SpriteColor = Color.Red;
            ScaleSprite(2f);

            Radius *= 2.5f;
            ExplosionRadius *= 1.5f; 
            DamageLevel = 1;
            SpawnBonuses = false;
        }
    }
}
