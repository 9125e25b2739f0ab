/*
 * A moving object that flies under optional gravity, hits the map through a swept test, and either
 * bounces or explodes. An optional intro animation holds it without collisions until the animation
 * ends, then releases the stored TargetVelocity. An optional explosion animation plays before
 * removal. A countdown set through LifeTime, a player hit or a matching explosion also calls
 * Explode.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Explosive.Monsters
{
	internal class Projectile : GameObject
	{
		/// <summary>
		/// Bit values, combined in the uint given to the constructor and tested by HasFlag.
		/// </summary>
		public enum Flags
		{
			Gravity = 1,
			Bounce,
			DontCollide = 4
		}
		private Animation initAnim;
		private Animation anim;
		private Animation explAnim;
		private uint flags;
		protected float time;
		private float lifeTime;
		public Vector2 TargetVelocity;
		public bool CollidesWithBigBombExplosion;
		public bool CollidesWithBasicExplosion;
		public float BounceFactor = 1f;
		public Projectile(Game1 g, Vector2 pos, Vector2 vel, float rad, uint flags) : base(g, null)
		{
			this.Centre = pos;
			this.Velocity = vel;
			this.Radius = rad;
			this.flags = flags;
			this.RequestOnCollision = true;
			// By default gravity projectiles keep 70% of their speed per bounce, and others keep
			// all of it.
			if ((flags & (uint)Projectile.Flags.Gravity) != 0u)
			{
				this.BounceFactor = 0.7f;
			}
			else
			{
				this.BounceFactor = 1f;
			}
			if (this.HasFlag(Projectile.Flags.DontCollide))
			{
				this.TriggersCollisions = false;
			}
		}
		public void SetAnimations(Animation anim, Animation initAnim, Animation explAnim)
		{
			this.initAnim = initAnim;
			this.anim = anim;
			this.explAnim = explAnim;
			// Velocity is held in TargetVelocity and zeroed during the intro; Update restores it
			// when initAnim ends.
			if (initAnim != null)
			{
				this.SetMainAnimation(initAnim);
				this.TriggersCollisions = false;
				this.TargetVelocity = this.Velocity;
				this.Velocity = Vector2.Zero;
				return;
			}
			this.SetMainAnimation(anim);
		}
		private bool HasFlag(Projectile.Flags fl)
		{
			return (this.flags & (uint)fl) != 0u;
		}
		public virtual void Explode()
		{
			if (this.explAnim != null)
			{
				// Clearing the flags stops gravity and bouncing while the explosion plays in
				// place.
				this.SetMainAnimation(this.explAnim);
				this.TriggersCollisions = false;
				this.Velocity = Vector2.Zero;
				this.flags = 0u;
				return;
			}
			this.al.RemoveObject(this);
		}
		public override void Update(float dt)
		{
			Vector2 startCentre = this.Centre;
			base.Update(dt);
			if (this.HasFlag(Projectile.Flags.Gravity))
			{
				this.velocity.Y = this.velocity.Y + Physics.Gravity * dt;
			}
			this.Centre += this.Velocity * dt;
			// time counts down only while above 0, so a projectile never given a LifeTime never
			// times out.
			if (this.time > 0f)
			{
				this.time -= dt;
				if (this.time <= 0f)
				{
					this.Explode();
				}
			}
			Animation mainAnimation = this.GetMainAnimation();
			if (mainAnimation == this.explAnim)
			{
				if (this.explAnim.Ended)
				{
					this.al.RemoveObject(this);
					return;
				}
			}
			else
			{
				if (mainAnimation == this.initAnim && this.initAnim.Ended)
				{
					if (!this.HasFlag(Projectile.Flags.DontCollide))
					{
						this.TriggersCollisions = true;
					}
					this.SetMainAnimation(this.anim);
					this.Velocity = this.TargetVelocity;
					return;
				}
				Vector2 hitPoint = Vector2.Zero;
				Vector2 hitNormal = Vector2.Zero;
				float hitAlpha = 0f;
				Vector2 dir = Utils.GetNormalized(this.Velocity);
				if (!this.al.Map.CheckSegmentSwept(startCentre, this.Centre, this.Radius, ref hitPoint, ref hitNormal, ref hitAlpha))
				{
					return;
				}
				// Places the centre just off the surface along the normal, so the next sweep does
				// not start inside it.
				this.Centre = hitPoint + hitNormal * (this.Radius + 0.0001f);
				if (this.HasFlag(Projectile.Flags.Bounce))
				{
					// Reflects about the normal with a random factor of 1.95–2.05 instead of
					// exactly 2, which scatters bounces. With dir (0.6, −0.8), normal (0, 1) and
					// factor 2, the result is (0.6, 0.8).
					dir = Vector2.Normalize(dir - hitNormal * Utils.FRnd(1.95f, 2.05f) * Vector2.Dot(dir, hitNormal));
					this.Velocity = dir * this.Velocity.Length() * Utils.GetRndVariant(this.BounceFactor, (this.BounceFactor == 1f) ? 0f : 0.05f);
					this.OnLevelTouch(hitPoint, hitNormal);
					return;
				}
				this.Explode();
			}
		}
		public override void OnCollision(GameObject g)
		{
			base.OnCollision(g);
			if (!this.HasFlag(Projectile.Flags.DontCollide) && g is Player)
			{
				g.TakeDamage(this, 1);
				this.Explode();
			}
		}
		public void SetFlag(Projectile.Flags fl)
		{
			this.flags |= (uint)fl;
		}
		public virtual void OnLevelTouch(Vector2 point, Vector2 normal)
		{
		}
		public override void TakeDamage(GameObject offender, int amount)
		{
			base.TakeDamage(offender, amount);
			// Only the explosion kinds enabled by the two public flags set it off.
			if ((this.CollidesWithBigBombExplosion && offender is BigBombExplosion) || (this.CollidesWithBasicExplosion && offender is BasicExplosion))
			{
				this.Explode();
			}
		}
		public float LifeTime
		{
			set
			{
				this.lifeTime = value;
				this.time = value;
			}
		}
	}
}
