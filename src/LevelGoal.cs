/*
 * An animated level-goal marker placed at a given centre. The constructor cuts the shared texture
 * into square frames (width divided by height) and loops them at 0.1 s each. The class overrides
 * nothing and sets no Radius, so it adds no collision check of its own. Load must run before
 * construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
	class LevelGoal : GameObject
	{
	//*************************************************************************
	static Texture2D _texture;
	Animation mainAnim;

	//*************************************************************************
	public static void Load(ContentManager content)
	{
		_texture = content.Load<Texture2D>("Images/Objects/Goal");
	}

	//*************************************************************************
	public LevelGoal(Game1 g, Vector2 centre)
		: base(g, null)
	{
		Texture2D tex = _texture;
		int nFrames = tex.Width / tex.Height;

		mainAnim = new Animation(tex,
								new Rectangle(0, 0, tex.Height, tex.Height),
								Animation.Flags.Loop);
		mainAnim.AddSimpleSequence(nFrames, nFrames * 0.1f);
		SetMainAnimation(mainAnim);

		Centre = centre;
	}
 
    //*************************************************************************
    public static Texture2D MainTexture
    {
    get { return _texture; }
    }

	}
}
