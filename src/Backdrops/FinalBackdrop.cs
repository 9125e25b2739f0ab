/*
 * Draws a full-screen final-stage image with a black-hole sprite spinning over its centre. Update
 * advances the spin angle from elapsed time, and Draw uses that angle. Load must run before an
 * instance is constructed, because the constructor copies blackholeTex.
 */
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;

namespace Explosive.Backdrops {
    class FinalBackdrop : Backdrop {
        Vector2 bhPos = new Vector2(10,10);

        static Texture2D texture;
        static Texture2D blackholeTex;
        GameObject blackhole;
        Animation anim;

        Texture2D bhTexture;
        float bhRotation;

        public FinalBackdrop(Game1 g)
            : base(g) {
            
            NeedsClear = false;
            Name = "FinalBackdrop";
            this.bhTexture = blackholeTex;
        }

        public override void Update(float dt) {
            base.Update(dt);

            // Adds one radian per second of dt, so a full turn takes about 6.3 seconds.
            this.bhRotation += 1f * dt;
        }

        public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch) {
            base.Draw(graphics, batch);

            Viewport vp = graphics.GraphicsDevice.Viewport;
            batch.Begin();

            batch.Draw(texture, new Rectangle(0, 0, vp.Width, vp.Height), Color.White);

            int size = vp.Height / 2;
            int x = vp.Width / 2;
            int y = vp.Height / 2;
            // Because the origin is at the texture's centre, (x, y) marks the sprite's centre; on
            // a 1920x1080 viewport the sprite is a 540-pixel square centred at (960, 540).
            batch.Draw(bhTexture, new Rectangle(x, y, size, size), null,
                Color.White, bhRotation, new Vector2(bhTexture.Width / 2, bhTexture.Height / 2),
                SpriteEffects.None, 0.0f
            );
            batch.End();
        }

        public static void Load(ContentManager content) {
            texture = content.Load<Texture2D>("Images/Backdrops/FinalBG");
            blackholeTex = content.Load<Texture2D>("Images/Backdrops/Blackhole");
        }
    }
}
