/*
 * A level marker in one of two shapes. Target stays fixed, while DownArrow uses its own texture
 * and bobs vertically around its spawn point. Both cut their texture into square frames that loop
 * at 0.1 s each, and Load must run before construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Explosive
{
	class LevelTarget : GameObject
	{
	//*************************************************************************
	static Texture2D _texture;
	static Texture2D _textureDArrow;

	Animation mainAnim;

	public enum Shape
	{
		Target,
		DownArrow
	}

	Vector2 origin;
	Shape shape;
	float arrowang = 0;

	//*************************************************************************
	public static void Load(ContentManager content)
	{
		_texture = content.Load<Texture2D>("Images/Objects/Target");
		_textureDArrow = content.Load<Texture2D>("Images/Objects/TargetDArrow");
	}

	//*************************************************************************
	public LevelTarget(Game1 g, Vector2 centre, Shape shape)
		: base(g, null)
	{
		Texture2D tex = _texture;
		this.shape = shape;

		switch (shape)
		{
			case Shape.DownArrow:
				tex = _textureDArrow;
				break;
		}

		int nFrames = tex.Width / tex.Height;

		mainAnim = new Animation(tex,
								new Rectangle(0, 0, tex.Height, tex.Height),
								Animation.Flags.Loop);
		mainAnim.AddSimpleSequence(nFrames, nFrames * 0.1f);
		SetMainAnimation(mainAnim);

		Centre = centre;
		// origin keeps the spawn point, so the bob is always computed from a fixed base and never
		// drifts.
		origin = centre;
	}

	//*************************************************************************
	public override void Update(float dt)
	{
		base.Update(dt);

		if (shape == Shape.DownArrow)
		{
			// The offset is sin(arrowang) * 0.3, so the arrow moves 0.3 units each way. arrowang
			// grows by 1.8π per second, giving one full bob about every 1.11 s.
			Centre = origin + new Vector2(0, (float)Math.Sin(arrowang) * 0.3f);
			arrowang += (float)(Math.PI * 1.8 * dt);
		}
	}
    //*************************************************************************
    public static Texture2D MainTexture
    {
    get { return _texture; }
    }

	}

}
