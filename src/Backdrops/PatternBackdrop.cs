/*
 * Tiles a named pattern texture across the screen and scrolls it with the map view. Update turns
 * the view translation into pixel offsets and stores them; Draw then lays rows of tiles starting
 * from those offsets.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Backdrops {
    class PatternBackdrop : Backdrop {
        public const int RandomOffset = 1000000;

        string _cmdString;

        Texture2D pattern;
        Texture2D staticBackground;
        int offsetX;
        int offsetY;

        public PatternBackdrop(Game1 g, string patternName, int offsetX, int offsetY) : base(g) {
            pattern = game.Patterns.GetTexture(patternName);
        }

        public override void Update(float dt) {
            base.Update(dt);

            Vector2 v = Utils.GetSubVector2(game.Map.viewMatrix.Translation);
            float parallax = game.Map.DrawShadows ? 1.0f : game.Map.parallaxMultiplier;
            // The remainder keeps the dividend's sign, so the offset lies between minus two widths
            // and zero; with TileSize 64, v.X 2.5, parallax 1 and width 128: 160 % 128 = 32, then
            // 32 - 128 = -96.
            int ox = ((int)(v.X * parallax * Physics.TileSize)) % pattern.Width - pattern.Width;
            int oy = -((int)(v.Y * parallax * Physics.TileSize)) % pattern.Height - pattern.Height;

            this.offsetX = ox;
            this.offsetY = oy;
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
            base.Draw(graphics, batch);
            int ox = offsetX;
            int oy = offsetY;
            Viewport vp = graphics.GraphicsDevice.Viewport;

            
            batch.Begin();
            if (staticBackground != null) {
                batch.Draw(staticBackground, new Rectangle(0, 0, vp.Width, vp.Height), Color.White);
            }

            // Stepping one pixel less than the tile size overlaps neighbouring tiles by a pixel;
            // the loop bounds are fixed pixel limits, not the viewport size.
            for (; oy <= 1080; oy += pattern.Height - 1) {
                for (; ox <= 1920; ox += pattern.Width - 1) {
                    Hud.DrawSprite(batch, pattern, new Vector2(ox, oy), Color.White);
                }
                ox = offsetX;
            }
            batch.End();
        }
    }
}
