/*
 * Draws a named backdrop image stretched over the viewport, then tiles a pattern texture on top of
 * it and scrolls the pattern with the map view. Both names come from the level reader; Update
 * computes the tile offsets and Draw uses them.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive.Backdrops {
    class TransparentPatternBackdrop : Backdrop {
        public const int RandomOffset = 1000000;

        string _cmdString;

        Texture2D pattern;
        Texture2D staticBackground;
        int offsetX;
        int offsetY;

        public TransparentPatternBackdrop(Game1 g, FileReader f)
            : base(g) {

            // Tokens are read in order: the pattern name first, then the backdrop image name.
            string patternName = f.GetToken();
            string backdropName = f.GetToken();

            pattern = game.Patterns.GetTexture(patternName);
            staticBackground = game.Patterns.GetBackdropImage(backdropName);
        }

        public override void Update(float dt) {
            base.Update(dt);

            Vector2 v = Utils.GetSubVector2(game.Map.viewMatrix.Translation);
            float parallax = game.Map.DrawShadows ? 1.0f : game.Map.parallaxMultiplier;
            int ox = ((int)(v.X * parallax * Physics.TileSize)) % pattern.Width - pattern.Width;
            // Y is negated before the remainder, so with TileSize 64, v.Y 2.5, parallax 1 and
            // height 128 the result is -160 % 128 - 128 = -32 - 128 = -160.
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
            // It is drawn first inside the same batch, so the pattern tiles appear over it.
            if (staticBackground != null) {
                batch.Draw(staticBackground, new Rectangle(0, 0, vp.Width, vp.Height), Color.White);
            }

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
