/*
 * Draws one static boss-stage image stretched across the whole viewport each frame and keeps no
 * per-frame state; the shared texture is set by Load, which must run before the first Draw.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Explosive.Backdrops {
    class Boss2Background : Backdrop {
        static Texture2D texture;

        public Boss2Background(Game1 g)
            : base(g) {
            NeedsClear = false;
            Name = "Boss2Background";
        }

        public override void Update(float dt) {
            base.Update(dt);
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
            base.Draw(graphics, batch);
            Viewport vp = graphics.GraphicsDevice.Viewport;
            batch.Begin();
            // Stretching to the viewport rectangle ignores the image's own aspect ratio.
            batch.Draw(texture, new Rectangle(0, 0, vp.Width, vp.Height), Color.White);
            batch.End();
        }

        public static void Load(ContentManager content) {
            texture = content.Load<Texture2D>("Images/Backdrops/background_boss2");
        }
    }
}
