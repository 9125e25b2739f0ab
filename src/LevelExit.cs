/*
 * A level-exit marker with a looping two-frame animation from a shared texture. Frame 0 holds for
 * 2 s, then frames 1, 0 and 1 flicker at 0.1 s each, for 2.3 s per cycle, while the sprite spins
 * at RotationSpeed π. Load must run before construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
	class LevelExit : GameObject
	{
	//*************************************************************************
	static Texture2D _texture;
	Animation spawn;
	Animation rotate;

	//*************************************************************************
	public static void Load(ContentManager content)
	{
		_texture = content.Load<Texture2D>("Images/Objects/LevelExit");
	}

	//*************************************************************************
	public LevelExit(Game1 g, Vector2 centre) : base(g, null)
	{
		// Each frame is a square one texture-height wide, so frames 0 and 1 are the first two
		// squares.
		rotate = new Animation(_texture,
								new Rectangle(0, 0, _texture.Height, _texture.Height),
								Animation.Flags.Loop);
		rotate.AddFrame(0, 2.0f);
		rotate.AddFrame(1, 0.1f);
		rotate.AddFrame(0, 0.1f);
		rotate.AddFrame(1, 0.1f);

		rotate.RotationSpeed = (float)Math.PI;
		SetMainAnimation(rotate);

		Centre = centre;
	}

    //*************************************************************************
    public static Texture2D MainTexture
    {
    get { return _texture; }
    }

	}
}
