/*
 * Spawns a ring of fading, spinning star objects at a point as soon as it is constructed, and does
 * no further work itself. The short constructor uses the texture from Load with a white tint.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using static Explosive.Effects.Stars;
using Microsoft.Xna.Framework.Content;

namespace Explosive.Effects
{
	class Sparkles : Effect
	{
		static Texture2D _texture;
		public static void Load(ContentManager content) 
		{
			_texture = content.Load<Texture2D>("Images/Effects/SpawnStar");
		}
		public Sparkles(Game1 game, Vector2 centre, int count, float scale) : this(game, _texture, centre, count, scale, Color.White)
		{
			
		}
		/// <summary>
		/// The constructor reads this while it still holds its default of 1, so assigning it
		/// afterwards does not change stars already spawned.
		/// </summary>
		public float SparksScale = 1;
		public Sparkles(Game1 game, Texture2D tex, Vector2 centre, int count, float scale, Color color) : base (game)
		{
			float angle = 0;
			float dAngle = (float)((2 * Math.PI) / count);
			for (int i = 0; i < count; i++) {
				// Each star gets a length-8 vector spread evenly over a full turn; a count of zero
				// spawns nothing.
				Vector2 o = new Vector2((float)Math.Sin(angle), (float)Math.Cos(angle)) * 8;
				angle += dAngle;
				StarObject s = new StarObject(game, tex, centre, o, 1.5f, Theme.Static);
				s.Velocity += new Vector2(0, 7 + Utils.FRnd(-5, 2));
				s.GetMainAnimation().RotationSpeed = Utils.FRnd(15, 25);
				s.Scale = SparksScale * scale * Utils.FRnd(0.5f, 1);
				s.GravityMultiplier = Utils.FRnd(0.8f, 1.2f);
				s.Fade = true;
				s.SpriteColor = color;
				game.AddObject(s);
			}
		}

	}
}
