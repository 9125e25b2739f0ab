/*
 * Fills the whole viewport with one stretched castle image each frame, with no screen clear needed
 * first; the shared texture must be set by Load before any instance draws.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Explosive.Backdrops
{
	class StaticCastleBackdrop : Backdrop
	{
		static Texture2D texture;
		public StaticCastleBackdrop(Game1 g) : base(g)
		{
			NeedsClear = false;
			Name = "Castle";
		}
		public override void Update(float dt)
		{
			base.Update(dt);
		}
		public override void Draw(GraphicsDeviceManager graphics, SpriteBatch batch)
		{
			base.Draw(graphics, batch);
			var v = graphics.GraphicsDevice.Viewport;
			batch.Begin();
			// The texture is stretched to the viewport's size, so it is scaled rather than tiled
			// or cropped.
			batch.Draw(texture, new Rectangle(0, 0, v.Width, v.Height), Color.White);
			batch.End();
		}
		public static void Load(ContentManager content)
		{
			texture = content.Load<Texture2D>("Images/Backdrops/background1_2");
		}
	}
}
