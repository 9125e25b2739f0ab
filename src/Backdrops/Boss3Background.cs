/*
 * Fills the viewport each frame with one shared image stretched to its width and height; Update
 * only defers to the base class.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Explosive.Backdrops {
    class Boss3Background : Backdrop {
        static Texture2D texture;

        public Boss3Background(Game1 g) : base(g) {
            NeedsClear = false;
            Name = "Boss3Background";
        }

        public override void Update(float dt) {
            base.Update(dt);
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
            base.Draw(graphics, batch);

            GraphicsDevice gd = graphics.GraphicsDevice;
            Viewport vp = gd.Viewport;
            batch.Begin();
            batch.Draw(texture, new Rectangle(0, 0, vp.Width, vp.Height), Color.White);
            batch.End();
        }

        /// <summary>
        /// The texture is static, so one Load call serves every instance and must come before any
        /// Draw.
        /// </summary>
        public static void Load(ContentManager content) {
            texture = content.Load<Texture2D>("Images/Backdrops/Orange_160_90");
        }
    }
}
