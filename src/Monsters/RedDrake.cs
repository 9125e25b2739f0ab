using Explosive.Monsters;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Explosive.Monsters
{
	/// <summary>
	/// Drake variant that throws bouncing fireballs instead of breathing flames; it fires only
	/// every 2.5 s.
	/// </summary>
	internal class RedDrake : Drake
	{
		private const bool CanTurnAround = true;
		private float AttackRange = 15f;
		private float AttackRangeX = 20f;
		private float AttackRangeY = 12f;
		private float attackDelay;
		private static Texture2D _texture;
		public RedDrake(Game1 g, Microsoft.Xna.Framework.Vector2 pos) : base(g, RedDrake._texture, pos)
		{
			this.FlameReloadTime = 2.5f;
			int height = RedDrake._texture.Height;
			this.animRolling = new Animation(RedDrake._texture, new Microsoft.Xna.Framework.Rectangle(RedDrake._texture.Width - height, 0, height, height), Animation.Flags.Loop);
			this.animRolling.AddSimpleFrame(1f);
			this.MaxHealth = 1;
			this.Health = 1;
		}
		public override void Update(float dt)
		{
			base.Update(dt);
			if (this.attackDelay > 0f)
			{
				this.attackDelay -= dt;
			}
		}
		/// <summary>
		/// Sight needs the player within 20 by 12 units and the drake on screen. A blocked straight
		/// line may be replaced by a path that drops 2 units, runs across and comes back up.
		/// </summary>
		private bool SeePlayer()
		{
			Player player = this.al.Player;
			Vector2 v = player.Centre;
			Vector2 v2 = this.Centre;
			float num = Vector2.Distance(this.al.Player.Centre, this.Centre);
			float num2 = Math.Abs(v2.X - v.X);
			float num3 = Math.Abs(v2.Y - v.Y);
			if (num2 >= this.AttackRangeX || num3 > this.AttackRangeY)
			{
				return false;
			}
			if (!this.al.Map.IsInView(this.Centre))
			{
				return false;
			}
			if (!this.al.Map.CheckSegment(v2, v))
			{
				return true;
			}
			Vector2 v3 = new Vector2(v2.X, v2.Y + 2f);
			Vector2 v4 = new Vector2(v.X, v3.Y);
			return !this.al.Map.CheckSegment(v2, v3) && !this.al.Map.CheckSegment(v3, v4) && !this.al.Map.CheckSegment(v4, v);
		}
		protected override void CheckAttack()
		{
			if (this.attackDelay > 0f)
			{
				return;
			}
			Player player = this.al.Player;
			Vector2 vector = Vector2.Zero;
			Utils.SafeNormalize(this.al.Player.Centre, this.Centre);
			if (!this.SeePlayer())
			{
				return;
			}
			// Facing away only turns the drake and holds off the next check for 0.3 s; the throw
			// comes on a later check.
			if (!this.IsFacingPlayer())
			{
				this.TurnAround();
				if (this.attackDelay <= 0f)
				{
					this.attackDelay = 0.3f;
					return;
				}
			}
			else
			{
				if (Math.Abs(this.Centre.X - player.Centre.X) < this.AttackRange)
				{
					RedDrake.RedDrakeBall obj = new RedDrake.RedDrakeBall(this.al, this.Centre, this.am);
					this.al.AddObject(obj);
				}
				// Resets the reload timer even when the player is too far to throw at.
				this.attackTime = 0f;
			}
		}
		protected override void UpdateAttack(float dt)
		{
		}
		public static void Load(ContentManager content)
		{
			RedDrake._texture = content.Load<Texture2D>("Images/Monsters/RedDrake");
			RedDrake.RedDrakeBall.Load(content);
		}
		public static Texture2D MainTexture
		{
			get
			{
				return RedDrake._texture;
			}
		}
		/// <summary>
		/// Gravity-bound fireball that keeps bouncing at a fixed horizontal speed for 3 seconds.
		/// </summary>
		public class RedDrakeBall : FireProjectile
		{
			private const float MaxVelocityX = 6f;
			private static Animation anim;
			private static Animation initAnim;
			private static Animation explodeAnim;
			private static Texture2D texture;
			public RedDrakeBall(Game1 g, Microsoft.Xna.Framework.Vector2 pos, Microsoft.Xna.Framework.Vector2 dir) : base(g, pos, new Microsoft.Xna.Framework.Vector2(dir.X * 7f, 12f), 0.4f, 0u)
			{
				int height = RedDrake.RedDrakeBall.texture.Height;
				// The animations are static and rebuilt by every new ball, so all balls share the
				// latest instances.
				RedDrake.RedDrakeBall.initAnim = new Animation(RedDrake.RedDrakeBall.texture, new Microsoft.Xna.Framework.Rectangle(0, 0, height, height), default(Animation.Flags));
				RedDrake.RedDrakeBall.initAnim.AddSimpleSequence(4, 0.03f);
				RedDrake.RedDrakeBall.anim = new Animation(RedDrake.RedDrakeBall.texture, new Microsoft.Xna.Framework.Rectangle(0, 0, height, height), Animation.Flags.Loop);
				RedDrake.RedDrakeBall.anim.AddFrame(4, 0.1f);
				RedDrake.RedDrakeBall.anim.RotationSpeed = 24f;
				RedDrake.RedDrakeBall.explodeAnim = new Animation(RedDrake.RedDrakeBall.texture, new Microsoft.Xna.Framework.Rectangle(0, 0, height, height), default(Animation.Flags));
				RedDrake.RedDrakeBall.explodeAnim.AddFrame(3, 0.1f);
				RedDrake.RedDrakeBall.explodeAnim.AddFrame(2, 0.1f);
				RedDrake.RedDrakeBall.explodeAnim.AddFrame(1, 0.1f);
				RedDrake.RedDrakeBall.explodeAnim.AddFrame(0, 0.1f);
				this.SetAnimations(RedDrake.RedDrakeBall.anim, RedDrake.RedDrakeBall.initAnim, RedDrake.RedDrakeBall.explodeAnim);
				// The velocity passed to the base constructor becomes TargetVelocity when the
				// intro animation runs, and the ball launches with that after the intro; this
				// value only covers the intro.
				this.Velocity = new Microsoft.Xna.Framework.Vector2(dir.X * 4f, 1f);
				this.SetFlag(Projectile.Flags.Bounce);
				this.SetFlag(Projectile.Flags.Gravity);
				this.BounceFactor = 1f;
				this.LifeTime = 3f;
				this.CollidesWithBasicExplosion = true;
			}
			public override void OnLevelTouch(Microsoft.Xna.Framework.Vector2 point, Microsoft.Xna.Framework.Vector2 normal)
			{
				base.OnLevelTouch(point, normal);
				// Each bounce loses 20% vertical speed but never drops below TargetVelocity.Y
				// (12), so the ball keeps bouncing.
				this.velocity.Y = this.velocity.Y * 0.8f;
				if (Math.Abs(this.velocity.Y) < this.TargetVelocity.Y)
				{
					this.velocity.Y = this.TargetVelocity.Y * (float)Math.Sign(this.velocity.Y);
				}
				this.velocity.X = MaxVelocityX * Math.Sign(this.velocity.X);
			}
			public static void Load(ContentManager content)
			{
				RedDrake.RedDrakeBall.texture = content.Load<Texture2D>("Images/Monsters/RedDrakeFireball");
			}
		}
	}
}
