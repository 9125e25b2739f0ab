/*
 * A drake variant that throws bouncing fireballs instead of breathing a flame trail. It reuses
 * Drake's walking, hunting and reload timer, but with a 2.5 s reload. Its CheckAttack needs the
 * player in sight, turns around first if facing away, and throws only within 15 horizontal units.
 * It never sets attacking, and its UpdateAttack is empty, so the flame trail goes unused.
 * RedDrakeBall is the fireball: a short intro, then gravity-driven bouncing at a fixed horizontal
 * speed until its 3 s lifetime or an explosion ends it.
 */
using Explosive.Monsters;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Explosive.Monsters
{
	internal class RedDrake : Drake
	{
		private const bool CanTurnAround = true;
		private float AttackRange = 15f;
		private float AttackRangeX = 20f;
		private float AttackRangeY = 12f;
		/// <summary>
		/// Cooldown after turning toward the player; Update counts it down, and CheckAttack does
		/// nothing while it is above 0.
		/// </summary>
		private float attackDelay;
		private static Texture2D _texture;
		public RedDrake(Game1 g, Vector2 pos) : base(g, RedDrake._texture, pos)
		{
			this.FlameReloadTime = 2.5f;
			int height = RedDrake._texture.Height;
			// The rolling sprite is the last square frame of the texture.
			this.animRolling = new Animation(RedDrake._texture, new Rectangle(RedDrake._texture.Width - height, 0, height, height), Animation.Flags.Loop);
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
		/// line may be replaced by a path that rises 2 units, runs across and comes back down.
		/// </summary>
		private bool SeePlayer()
		{
			Player player = this.al.Player;
			Vector2 playerPos = player.Centre;
			Vector2 pos = this.Centre;
			float dx = Math.Abs(pos.X - playerPos.X);
			float dy = Math.Abs(pos.Y - playerPos.Y);
			// The X limit is exclusive and the Y limit inclusive.
			if (dx >= this.AttackRangeX || dy > this.AttackRangeY)
			{
				return false;
			}
			if (!this.al.Map.IsInView(this.Centre))
			{
				return false;
			}
			// A true result is treated as a blocked segment.
			if (!this.al.Map.CheckSegment(pos, playerPos))
			{
				return true;
			}
			Vector2 raised = new Vector2(pos.X, pos.Y + 2f);
			Vector2 raisedAtPlayer = new Vector2(playerPos.X, raised.Y);
			return !this.al.Map.CheckSegment(pos, raised) && !this.al.Map.CheckSegment(raised, raisedAtPlayer) && !this.al.Map.CheckSegment(raisedAtPlayer, playerPos);
		}
		protected override void CheckAttack()
		{
			if (this.attackDelay > 0f)
			{
				return;
			}
			Player player = this.al.Player;
			Utils.SafeNormalize(this.al.Player.Centre, this.Centre);
			if (!this.SeePlayer())
			{
				return;
			}
			if (!this.IsFacingPlayer())
			{
				// Turning sets a 0.3 s delay. attackTime is not reset, so the check runs again as
				// soon as the delay ends.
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
				// Resets even when the player is too far to throw at, so the next check waits a
				// full 2.5 s.
				this.attackTime = 0f;
			}
		}
		protected override void UpdateAttack(float dt)
		{
		}
		public static void Load(ContentManager content)
		{
			RedDrake._texture = content.Load<Texture2D>("Images/Monsters/RedDrake");
			// The ball texture is loaded together with the drake's.
			RedDrake.RedDrakeBall.Load(content);
		}
		public static Texture2D MainTexture
		{
			get
			{
				return RedDrake._texture;
			}
		}
		public class RedDrakeBall : FireProjectile
		{
			private const float MaxVelocityX = 6f;
			private static Animation anim;
			private static Animation initAnim;
			private static Animation explodeAnim;
			private static Texture2D texture;
			/// <summary>
			/// The base velocity (7·dir.X, 12) becomes TargetVelocity through SetAnimations and
			/// applies once the intro ends. During the intro the ball moves at (4·dir.X, 1) under
			/// gravity, still colliding with the map.
			/// </summary>
			public RedDrakeBall(Game1 g, Vector2 pos, Vector2 dir) : base(g, pos, new Vector2(dir.X * 7f, 12f), 0.4f, 0u)
			{
				int height = RedDrake.RedDrakeBall.texture.Height;
				RedDrake.RedDrakeBall.initAnim = new Animation(RedDrake.RedDrakeBall.texture, new Rectangle(0, 0, height, height), Animation.Flags.None);
				RedDrake.RedDrakeBall.initAnim.AddSimpleSequence(4, 0.03f);
				RedDrake.RedDrakeBall.anim = new Animation(RedDrake.RedDrakeBall.texture, new Rectangle(0, 0, height, height), Animation.Flags.Loop);
				RedDrake.RedDrakeBall.anim.AddFrame(4, 0.1f);
				RedDrake.RedDrakeBall.anim.RotationSpeed = 24f;
				RedDrake.RedDrakeBall.explodeAnim = new Animation(RedDrake.RedDrakeBall.texture, new Rectangle(0, 0, height, height), Animation.Flags.None);
				// The explosion plays frames 3 down to 0 at 0.1 s each.
				RedDrake.RedDrakeBall.explodeAnim.AddFrame(3, 0.1f);
				RedDrake.RedDrakeBall.explodeAnim.AddFrame(2, 0.1f);
				RedDrake.RedDrakeBall.explodeAnim.AddFrame(1, 0.1f);
				RedDrake.RedDrakeBall.explodeAnim.AddFrame(0, 0.1f);
				this.SetAnimations(RedDrake.RedDrakeBall.anim, RedDrake.RedDrakeBall.initAnim, RedDrake.RedDrakeBall.explodeAnim);
				this.Velocity = new Vector2(dir.X * 4f, 1f);
				this.SetFlag(Projectile.Flags.Bounce);
				this.SetFlag(Projectile.Flags.Gravity);
				this.BounceFactor = 1f;
				this.LifeTime = 3f;
				this.CollidesWithBasicExplosion = true;
			}
			public override void OnLevelTouch(Vector2 point, Vector2 normal)
			{
				base.OnLevelTouch(point, normal);
				// Each touch keeps 80% of the vertical speed, but never less than TargetVelocity.Y
				// (12), and keeps its sign; horizontal speed is reset to 6. For example, 13
				// becomes 10.4, which is then raised to 12.
				this.velocity.Y = this.velocity.Y * 0.8f;
				if (Math.Abs(this.velocity.Y) < this.TargetVelocity.Y)
				{
					this.velocity.Y = this.TargetVelocity.Y * Math.Sign(this.velocity.Y);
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
