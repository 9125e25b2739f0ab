/*
 * A ground monster that patrols platforms, turns toward a nearby player, and breathes a line of
 * short-lived flames along the floor when the player is level with it. Update drives everything.
 * While airborne it only steers and struggles, and on landing it keeps its horizontal speed. On
 * the ground it either walks (swarm avoidance, hunting, ledge check, reload timer) or advances an
 * attack. CheckAttack fixes the trail's start and end once, then UpdateAttack spawns
 * TrailLittleFlame objects linked from firstFlame to lastFlame. Damage to the drake is passed down
 * that chain, which removes the flames and cuts the attack short.
 */
using Explosive.Monsters;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
namespace Explosive.Monsters
{
	internal class Drake : WalkingMonster
	{
		private const float BaseSpeed = 6f;
		private const float FlameLoadTime = 0.3f;
		private const float FlamingRange = 8f;
		private const float FlamesDelay = 0.04f;
		private const bool CanTurnAround = true;
		private const float AttackIdleTime = 0.4f;
		private const float AttackTotalTime = 1.2f;
		private const float SearchPlayerDelay = 1f;
		/// <summary>
		/// Per-instance top speed of 6 plus up to 0.6; TurnAround and AvoidSwarming drop Speed to
		/// 20% of it.
		/// </summary>
		private float MaxSpeed;
		private float searchPlayerTime;
		public bool attacking;
		/// <summary>
		/// Serves as the reload timer while walking and as the elapsed attack clock while
		/// attacking; both phases start it at 0.
		/// </summary>
		protected float attackTime;
		/// <summary>
		/// Set by CheckAttack; UpdateAttack moves trailCurrentPos 0.5 per flame until it meets or
		/// passes trailEndPos.
		/// </summary>
		private Vector2 trailEndPos;
		private Vector2 trailCurrentPos;
		private float newFlameTick;
		/// <summary>
		/// Ends of the flame chain built by the current attack; both are null again once the attack
		/// finishes.
		/// </summary>
		private Drake.TrailLittleFlame lastFlame;
		private Drake.TrailLittleFlame firstFlame;
		private bool sndPlayed;
		private Animation walk;
		private Animation idle;
		private Animation spit;
		private static Texture2D _texture;
		/// <summary>
		/// Reads the texture stored by Load, so Load must run before this constructor is used.
		/// </summary>
		public Drake(Game1 g, Vector2 pos) : this(g, Drake._texture, pos)
		{
		}
		/// <summary>
		/// Seconds of walking between attack checks; RedDrake raises it.
		/// </summary>
		protected float FlameReloadTime = 0.3f;
		private float Accel = 16f;
		public Drake(Game1 g, Texture2D tex, Vector2 pos) : base(g, tex)
		{
			this.Centre = pos;
			// Frames are squares of the texture's height laid out in a row, and the indices below
			// pick frames from that row.
			int size = tex.Height;
			this.idle = new Animation(tex, new Rectangle(0, 0, size, size), Animation.Flags.Loop | Animation.Flags.PixelAnchor);
			this.idle.AddSimpleSequence(1, 0.1f);
			this.walk = new Animation(this.idle, Animation.Flags.Loop | Animation.Flags.PixelAnchor);
			this.walk.AddFrame(1, 0.04f);
			this.walk.AddFrame(2, 0.04f);
			this.walk.AddFrame(3, 0.04f);
			this.walk.AddFrame(4, 0.04f);
			this.walk.AddFrame(5, 0.04f);
			this.walk.AddFrame(6, 0.04f);
			this.spit = new Animation(this.walk, Animation.Flags.MobEyesAnchor);
			this.spit.AddFrame(0, 0.15f);
			this.spit.AddFrame(7, 0.25f);
			this.spit.AddFrame(8, 0.5f);
			this.animRolling = new Animation(this.idle, Animation.Flags.Loop);
			this.animRolling.AddFrame(10, 0.1f);
			// Speed starts at the drake's own maximum, and the sprite is flipped to match a random
			// left or right start.
			this.MaxSpeed = BaseSpeed + Utils.FRnd(0f, 0.6f);
			this.Speed = this.MaxSpeed;
			this.SetDirection(new Vector2(Utils.RandomDir(), 0f));
			this.SetMainAnimation(this.walk);
			this.Radius = 0.5f;
			this.MaxHealth = 1;
			this.Health = 1;
			this.FlipSprite(this.am.X < 0f);
		}
		public void SetDirection(Vector2 v)
		{
			this.am = v;
			this.velocity = this.am * this.Speed;
			if (this.mainAnimation != null)
			{
				this.FlipSprite(this.am.X < 0f);
			}
		}
		public override void Update(float dt)
		{
			base.Update(dt);
			if (this.Dying)
			{
				return;
			}
			// Landing is detected by comparing the flying flag before and after CheckFlying.
			bool wasFlying = this.flying;
			this.CheckFlying(dt);
			if (this.flying)
			{
				this.attacking = false;
				if (this.velocity.X != 0f)
				{
					this.am.X = Math.Sign(this.velocity.X);
				}
				this.CheckStruggle(dt, this.walk, 8f);
			}
			else
			{
				if (wasFlying)
				{
					// Keeps the horizontal momentum from the flight, capped at MaxSpeed, and
					// postpones hunting turns by 1 s.
					this.Speed = Math.Abs(this.velocity.X);
					if (this.Speed > this.MaxSpeed)
					{
						this.Speed = this.MaxSpeed;
					}
					this.searchPlayerTime = SearchPlayerDelay;
				}
				if (!this.attacking)
				{
					if (this.GetMainAnimation() != this.walk)
					{
						this.SetMainAnimation(this.walk);
					}
					this.AvoidSwarming();
					this.HuntPlayer(dt);
					this.CheckLedge(dt);
					this.attackTime += dt;
					if (this.attackTime >= this.FlameReloadTime)
					{
						this.CheckAttack();
					}
				}
				else
				{
					this.UpdateAttack(dt);
				}
				// Regains speed at 16 units/s². After a turn at MaxSpeed 6, the drake goes from
				// 1.2 back to 6 in 0.3 s.
				if (this.Speed < this.MaxSpeed)
				{
					this.Speed += this.Accel * dt;
					if (this.Speed > this.MaxSpeed)
					{
						this.Speed = this.MaxSpeed;
					}
				}
			}
			this.FlipSprite(this.am.X < 0f);
		}
		private void HuntPlayer(float dt)
		{
			this.searchPlayerTime -= dt;
			// Turns only when the player is within 20 units, the drake faces away and the timer
			// has expired. The turn also needs either a walkable path or a mostly horizontal
			// offset that wins a 30% roll that frame.
			if (Vector2.Distance(this.Centre, this.al.Player.Centre) < 20f)
			{
				Vector2 v = this.al.Player.Centre - this.Centre;
				if (!this.IsFacingPlayer() && this.searchPlayerTime <= 0f && (this.CanWalkTo(this.al.Player.Centre) || (Math.Abs(v.X) > Math.Abs(v.Y) && Utils.FRnd() < 0.3f)) && this.TurnAround())
				{
					this.searchPlayerTime = SearchPlayerDelay;
				}
			}
		}
		public float Direction
		{
			get
			{
				// Returns 0 when am.X is 0, and AvoidSwarming compares this value between drakes.
				return Math.Sign(this.am.X);
			}
		}
		private void AvoidSwarming()
		{
			foreach (Monster current in this.al.ActiveMonsters)
			{
				if (current != this && current is Drake)
				{
					Drake drake = current as Drake;
					Vector2 toOther = current.Centre - this.Centre;
					// Slows to 20% when another non-attacking drake, on the same row and facing
					// the same way, is less than 2 units ahead. The acceleration in Update
					// restores speed once the gap opens.
					if (Math.Abs(current.Centre.Y - this.Centre.Y) < this.Radius && !drake.attacking && Math.Abs(toOther.X) < 2f && this.Direction == drake.Direction && Math.Sign(toOther.X) == (int)this.Direction)
					{
						this.Speed = this.MaxSpeed * 0.2f;
						break;
					}
				}
			}
		}
		private void CheckLedge(float dt)
		{
			Vector2 newPos = Vector2.Zero;
			Vector2 surfaceNormal = Vector2.Zero;
			Vector2 centre = this.Centre;
			// Tries one frame's step; if IsWalkable rejects it, the drake turns instead of moving.
			Vector2 to = this.Centre + this.am * this.Speed * dt;
			if (this.IsWalkable(centre, to, ref newPos, ref surfaceNormal))
			{
				this.velocity = this.CalculateWalkVelocity(this.am, this.Speed, surfaceNormal, this.SlopeEffectRatio);
				this.Centre = newPos;
				return;
			}
			this.TurnAround();
		}
		protected bool IsFacingPlayer()
		{
			// False when the player has exactly the same X, since one sign is then 0.
			return Math.Sign(this.am.X) == Math.Sign(this.al.Player.Centre.X - this.Centre.X);
		}
		protected bool TurnAround()
		{
			// Drops any vertical component and slows to 20%. The result is always true, so
			// callers' checks on it always pass.
			this.am = new Vector2(-this.am.X, 0f);
			this.FlipSprite(this.am.X < 0f);
			this.Speed = this.MaxSpeed * 0.2f;
			return true;
		}
		protected virtual void CheckAttack()
		{
			Player player = this.al.Player;
			Vector2 hitNormal = Vector2.Zero;
			if (Math.Abs(this.Centre.Y - player.Centre.Y) >= 0.5f)
			{
				return;
			}
			// A player behind gets a 24 reach here, but the check below rejects them beyond 3
			// units. The working ranges are therefore 8 ahead and 3 behind.
			float reach = this.IsFacingPlayer() ? FlamingRange : 24f;
			if (Math.Abs(this.Centre.X - player.Centre.X) >= reach)
			{
				return;
			}
			foreach (Monster current in this.al.ActiveMonsters)
			{
				if (current is Drake)
				{
					Drake drake = current as Drake;
					// Another attacking drake within 8 units blocks a second trail.
					if (drake.attacking && Vector2.Distance(drake.Centre, this.Centre) < FlamingRange)
					{
						return;
					}
				}
			}
			float playerSide = Math.Sign(player.Centre.X - this.Centre.X);
			if (playerSide != Math.Sign(this.am.X) && Math.Abs(player.Centre.X - this.Centre.X) > 3f)
			{
				return;
			}
			// The trail starts half a unit toward the player and is traced 8 units, shifted 0.2 in
			// Y. With the drake at X 10 and the player at 14, the trace runs from 10.5 to 18.5. A
			// wall hit at 13 lies 2.5 away, nearer than the player's 3.5, so no attack starts.
			this.trailCurrentPos = new Vector2(this.Centre.X + 0.5f * playerSide, this.Centre.Y);
			bool trailReachesPlayer = true;
			Vector2 traceOffset = new Vector2(0f, -0.2f);
			if (!this.al.Map.CheckSegment(this.trailCurrentPos + traceOffset, new Vector2(this.trailCurrentPos.X + FlamingRange * playerSide, this.Centre.Y) + traceOffset, ref this.trailEndPos, ref hitNormal))
			{
				this.trailEndPos = new Vector2(this.trailCurrentPos.X + FlamingRange * playerSide, this.trailCurrentPos.Y);
			}
			else if (Math.Abs(this.trailEndPos.X - this.trailCurrentPos.X) < Math.Abs(player.Centre.X - this.trailCurrentPos.X))
			{
				trailReachesPlayer = false;
			}
			if (!trailReachesPlayer)
			{
				return;
			}
			// Commits the attack: the drake faces the player and attackTime restarts as the attack
			// clock.
			this.am = new Vector2(playerSide, 0f);
			this.attacking = true;
			this.attackTime = 0f;
			this.newFlameTick = 0f;
			this.SetMainAnimation(this.spit);
			this.FlipSprite(this.am.X < 0f);
			this.sndPlayed = false;
		}
		public override void TakeDamage(GameObject offender, int amount)
		{
			base.TakeDamage(offender, amount);
			// Damage passed to the first flame walks the whole chain, removing each flame and
			// unlinking it.
			if (this.firstFlame != null)
			{
				this.firstFlame.TakeDamage(offender, amount);
			}
		}
		protected virtual void UpdateAttack(float dt)
		{
			if (this.firstFlame != null)
			{
				Drake.TrailLittleFlame nextFlame;
				// A link with no next before lastFlame means damage cut the chain. attackTime is
				// then pushed to the end, so the attack stops this frame.
				for (Drake.TrailLittleFlame flame = this.firstFlame; flame != this.lastFlame; flame = nextFlame)
				{
					if (flame.next == null)
					{
						this.attackTime = AttackTotalTime;
						break;
					}
					nextFlame = flame.next;
				}
			}
			this.attackTime += dt;
			// The fire sound plays once, after 0.5 s of the attack.
			if (this.attackTime > 0.5f && !this.sndPlayed)
			{
				this.al.PlaySound("FireTrail");
				this.sndPlayed = true;
			}
			// After 1.2 s the drake walks again. Flames already spawned stay until their own 0.8 s
			// lifetime runs out.
			if (this.attackTime > AttackTotalTime)
			{
				this.attacking = false;
				this.attackTime = 0f;
				this.SetMainAnimation(this.walk);
				this.lastFlame = null;
				this.firstFlame = null;
				return;
			}
			// Flames start after 0.4 s, one every 0.04 s, with leftover time carried over, so a
			// long frame spawns several.
			if (this.attackTime > AttackIdleTime)
			{
				this.newFlameTick += dt;
				while (this.newFlameTick >= FlamesDelay)
				{
					Drake.TrailLittleFlame newFlame = new Drake.TrailLittleFlame(this.al, this.lastFlame, this.trailCurrentPos, 0.8000001f);
					this.al.AddObject(newFlame);
					this.lastFlame = newFlame;
					if (this.firstFlame == null)
					{
						this.firstFlame = newFlame;
					}
					this.trailCurrentPos.X += this.am.X * 0.5f;
					// Once the position meets or passes trailEndPos, float.MinValue stops spawning
					// for the rest of the attack. From 10.5 toward an end of 18.5 this places 16
					// flames, from 10.5 to 18.0.
					if (Math.Sign(this.trailEndPos.X - this.trailCurrentPos.X) != this.am.X)
					{
						this.newFlameTick = float.MinValue;
					}
					this.newFlameTick -= FlamesDelay;
				}
			}
		}
		public override int SplashKillScore
		{
			get
			{
				return 100;
			}
		}
		public override int DirectKillScore
		{
			get
			{
				return 300;
			}
		}
		public static void Load(ContentManager content)
		{
			// Must run before either constructor, since both read this texture's height.
			Drake._texture = content.Load<Texture2D>("Images/Monsters/Drake1");
		}
		public static Texture2D MainTexture
		{
			get
			{
				return Drake._texture;
			}
		}
		private class TrailLittleFlame : LittleFlame
		{
			/// <summary>
			/// Forward link, set by the next flame's constructor and cleared once damage passes
			/// through.
			/// </summary>
			public Drake.TrailLittleFlame next;
			public TrailLittleFlame(Game1 g, Drake.TrailLittleFlame parent, Vector2 centre, float time) : base(g, centre, time)
			{
				if (parent != null)
				{
					parent.next = this;
				}
			}
			public override void TakeDamage(GameObject offender, int amount)
			{
				base.TakeDamage(offender, amount);
				if (this.next != null)
				{
					this.next.TakeDamage(offender, amount);
					this.next = null;
				}
			}
		}
	}
}
