/*
 * Shows one named backdrop image stretched over the viewport each frame; the image is looked up
 * once, when the backdrop is constructed.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Explosive.Backdrops {
    class StaticBitmap : Backdrop {
        string _cmdString;

        Texture2D texture;

        public StaticBitmap(Game1 g, string bitmapName)
            : base(g) {
            NeedsClear = false;
            Name = "StaticBitmap";
            // SaveFileString returns this value, the keyword bitmap followed by the image name, so
            // the backdrop can be written out in save data.
            _cmdString = "bitmap " + bitmapName;
            this.texture = game.Patterns.GetBackdropImage(bitmapName);
        }

        public override string SaveFileString {
            get { return _cmdString; }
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
    }
}
