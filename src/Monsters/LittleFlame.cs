/*
 * A flame that lives for a set time: it grows in, harms the player while fully grown, then shrinks
 * out and is removed. Its sprite scale and a Y offset of up to 0.25 follow the remaining lifetime.
 * A black smoke puff may appear once, when it starts dying or is hit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Explosive.Monsters
{
	internal class LittleFlame : GameObject
	{
		public override string ClassName
		{
			get
			{
				return "LittleFlame";
			}
		}
		private float originalY;
		private float totalLifetime;
		private bool smoke;
		private float fadeinTime = 0.2f;
		private float lifetime;
		private static Texture2D tex;
		public LittleFlame(Game1 g, Vector2 centre, float time) : base(g, LittleFlame.tex)
		{
			this.Centre = centre;
			this.PixWidth = LittleFlame.tex.Height;
			this.PixHeight = LittleFlame.tex.Height;
			this.originalY = centre.Y;
			Animation animation = new Animation(LittleFlame.tex, new Rectangle(0, 0, LittleFlame.tex.Height, LittleFlame.tex.Height), Animation.Flags.Loop);
			// Frames are squares across the texture, so a texture four times as wide as it is tall
			// gives four frames.
			int frameCount = LittleFlame.tex.Width / LittleFlame.tex.Height;
			animation.AddSimpleSequence(frameCount, 0.05f);
			this.lifetime = time;
			this.totalLifetime = time;
			this.SetMainAnimation(animation);
			this.Radius = 0.25f;
			// Starts invisible, and Update grows it.
			this.ScaleSprite(0f);
		}
		public LittleFlame(Game1 g, Vector2 centre, float time, float fadeinT) : this(g, centre, time)
		{
			this.fadeinTime = fadeinT;
		}
		private void CheckSmoke()
		{
			// Runs at most once per flame, with a 70% chance of a puff.
			if (!this.smoke)
			{
				if (Utils.FRnd() > 0.3f)
				{
					this.al.AddEffect(new Explosive.Effects.SmokePuff(this.al, Explosive.Effects.SmokePuff.Kind.Black, this.Centre + new Vector2(0f, Utils.FRnd(0f, 0.2f)), new Vector2(0f, Utils.FRnd(0.1f, 0.2f)), 0.8f, 0f, 1f + Utils.FRnd(-0.3f, 0.2f)));
				}
				this.smoke = true;
			}
		}
		public override void Update(float dt)
		{
			base.Update(dt);
			this.lifetime -= dt;
			if (this.lifetime <= 0f)
			{
				this.al.RemoveObject(this);
			}
			// In the last 0.25 s the scale goes from 1 to 0 (lifetime × 4), and the centre sinks
			// up to 0.25 below originalY.
			if (this.lifetime < 0.25f)
			{
				float scale = this.lifetime * 4f;
				this.ScaleSprite(scale);
				this.Centre = new Vector2(this.Centre.X, this.originalY - 0.25f + scale / 4f);
				this.CheckSmoke();
				return;
			}
			// With a 0.8 s life and 0.2 s fade-in, the scale grows from 0 to 1 until 0.6 s remain.
			// Only between 0.6 and 0.25 s left does the flame hurt the player.
			if (this.lifetime > this.totalLifetime - this.fadeinTime)
			{
				float scale = (this.totalLifetime - this.lifetime) / this.fadeinTime;
				this.ScaleSprite(scale);
				this.Centre = new Vector2(this.Centre.X, this.originalY - 0.25f + scale / 4f);
				return;
			}
			if (Vector2.Distance(this.al.Player.Centre, this.Centre) < this.al.Player.Radius + this.Radius)
			{
				this.al.Player.TakeDamage(this, 1);
			}
		}
		public override void TakeDamage(GameObject offender, int amount)
		{
			base.TakeDamage(offender, amount);
			this.CheckSmoke();
			this.al.RemoveObject(this);
		}
		public static void Load(ContentManager content)
		{
			LittleFlame.tex = content.Load<Texture2D>("Images/Monsters/fiammella");
		}
	}
}
