/*
 * A projectile that also explodes when a big-bomb explosion damages it, and that may leave a black
 * smoke puff where it bursts.
 */
using Microsoft.Xna.Framework;
namespace Explosive.Monsters
{
	internal class FireProjectile : Projectile
	{
		public FireProjectile(Game1 g, Vector2 pos, Vector2 vel, float rad, uint flags) : base(g, pos, vel, rad, flags)
		{
			this.CollidesWithBigBombExplosion = true;
		}
		public override void Explode()
		{
			// Half of the explosions add the rising smoke puff.
			if (Utils.FRnd() > 0.5f)
			{
				this.al.AddEffect(new Explosive.Effects.SmokePuff(this.al, Explosive.Effects.SmokePuff.Kind.Black, this.Centre + new Vector2(0f, Utils.FRnd(0f, 0.2f)), new Vector2(0f, Utils.FRnd(0.1f, 0.2f)), 0.8f, 0f, 1f + Utils.FRnd(-0.3f, 0.2f)));
			}
			base.Explode();
		}
	}
}
