/*
 * Respawns a BigBomb at a fixed point. A bomb it spawned calls Reset when it explodes; Update then
 * counts down RespawnDelay seconds and plays a spawn animation there, and the animation's end
 * spawns a new bomb linked back to this generator. Load must run before construction, because the
 * constructor sizes the animation from the texture.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Explosive.Effects;

namespace Explosive
{
    public class BigBombGenerator
    {
        #region Constants

        const float RespawnDelay = 25f;

        #endregion

        private Animation spawnAnim;
        #region Texture
        private static Texture2D _texture;

        #endregion 


        private bool newBomb = false;               // don't respawn if a bomb has already spawned and we haven't collected it
        private float timer = RespawnDelay;
        private Vector2 Centre;
        private Game1 game;

        public BigBombGenerator(Game1 g, Vector2 p)
        {
            game = g;
            Centre = p;
            // Frames are squares as tall as the texture, laid side by side, so the frame count is
            // width divided by height, and each frame shows for 0.05 seconds.
            int w = _texture.Height;
            spawnAnim = new Animation(_texture, new Rectangle(0, 0, w, w), Animation.Flags.None);
            spawnAnim.AddSimpleSequence(_texture.Width / w, 0.05f);
        }

        public void Update(float dt)
        {
            if (newBomb)
            {
                timer -= dt;
                if (timer <= 0)
                {
                    // Cleared before spawning so the countdown fires once per Reset.
                    newBomb = false;
                    AnimatedSpriteEffect ef = new AnimatedSpriteEffect(game, spawnAnim, Centre);
                    ef.OnEnd = SpawnBomb;
                    game.AddEffect(ef);
                }
            }
        }

        public void Reset()
        {
            newBomb = true;
            timer = RespawnDelay;
        }

        private void SpawnBomb()
        {
            BigBomb bomb = new BigBomb(game, Centre, Vector2.Zero, BigBomb.DefaultFuseTime);
            bomb.Generator = this;
            bomb.SpawnBonuses = false;

            game.AddObject(bomb);
        }

        public static void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Bonus/SpawnBonus");
        }
    }
}
