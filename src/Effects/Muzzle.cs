/*
 * Short animated muzzle-flash sprite drawn after sprites; its shared texture must be set by Load
 * before construction, and SetScaling changes the animation's scale.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;

namespace Explosive.Effects
{
	class Muzzle : AnimatedSpriteEffect
	{
		static Texture2D _texture;
		public Muzzle(Game1 g, Vector2 c) : base(g, _texture, c, 0.2f)
		{
			Layer = DrawLayer.AfterSprites;
		}
		public static void Load(ContentManager content)
		{
			_texture = content.Load<Texture2D>("Images/Effects/Muzzle");
		}
		public void SetScaling(float f)
		{
			MainAnimation.ScaleFactor = f;
		}
	}
}
