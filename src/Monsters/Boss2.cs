/*
 * Second boss with four green plasma cannons at fixed map points. Each cannon has its own
 * countdown; when it runs out, the boss launches a horizontal Blob and plays the cannon's fire
 * animation with a muzzle flash. Cannon delays are scaled by timeMul, which shrinks over time.
 * Gears and a wheel are decoration added to the scene with the boss; on death they and the cannons
 * fall, live blobs and uncarried big bombs dissolve, and fruit spawns. Load loads every nested
 * type's texture and must run before construction.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Explosive.Monsters;
using System.Collections.Generic;
using Explosive.Effects;

namespace Explosive.Monsters
{
    class Boss2 : Monster
    {
		public const float ContactRadius = 0.5f;

		/// <summary>
		/// In seconds.
		/// </summary>
		public const float MinAttackDelay = 1;
		/// <summary>
		/// In seconds.
		/// </summary>
		public const float MaxAttackDelay = 2.5f;
		/// <summary>
		/// In seconds.
		/// </summary>
		public const float MoveTime = 0.7f;
		/// <summary>
		/// In seconds.
		/// </summary>
		public const float DropDelay = 5f;
		/// <summary>
		/// Default attack cooldown. In seconds.
		/// </summary>
		public const float AttackDelay = 1f;

		const float BlobSpeedBase = 8;
		const float SpeedupDelay = 20;

		/// <summary>
		/// Per-cannon countdowns to the next shot; the four arrays are indexed in step, and the
		/// different start values stagger the first volleys.
		/// </summary>
		float[] shotTime = new float[] { 1, 1.2f, 0.8f, 2 };
		float[] shotDelay = new float[] {
			2.5f, 1.8f, 2, 2.3f
		};
		/// <summary>
		/// Negative X speeds, so blobs travel from the cannons at X 22 toward smaller X.
		/// </summary>
		float[] shotVel = new float[] {
			-7, -6.5f, -7.2f, -5.8f	
		};

		Vector2[] shotPos = new Vector2[]{
			new Vector2(22, 1.5f),
			new Vector2(22, 5),
			new Vector2(22, 8.5f),
			new Vector2(22, 12)
		};

		PlasmaCannonGreen[] guns;
		Gear gearCW;
		Gear gearCCW;
		List<Gear> gears = new List<Gear>();

		Animation idleAnim;
		Animation movingAnim;
		Animation attackAnim;

		bool isEntering = true;
		/// <summary>
		/// Every SpeedupDelay seconds timeMul drops by 0.1 while it is above 0.7, so cannon
		/// delays shrink from 1.4x towards about 0.7x.
		/// </summary>
		float clock = SpeedupDelay;
		float timeMul = 1.4f;
		float colorTime;
		float attackTime;
		float dropTime;

		protected static Texture2D _texture;

        public Boss2(Game1 g, Vector2 pos) : base(g, _texture)
        {
			MaxHealth = 21;
			RegenerateHealth = false;
			BasicBombDamage = false;
			ReleaseBigBomb = false;
			ReleaseBonuses = false;
			Centre = pos;

			int h = _texture.Height;
			idleAnim = new Animation(_texture, new Rectangle(0, 0, h, h), Animation.Flags.Loop | Animation.Flags.PlaySpeed);
			idleAnim.AddSimpleSequence(1, 0.05f);
			SetMainAnimation(idleAnim);

			ScaleSprite(1.5f);
			Radius = 1.5f;
			attackTime = AttackDelay;
			dropTime = DropDelay;
			am = new Vector2(-4, 0);
			Health = MaxHealth;

			int count = shotPos.Length;
			guns = new PlasmaCannonGreen[count];
			for (int i = 0; i < count; i++) {
				// Each cannon sprite sits one unit to the right of its shot origin and is added to
				// the scene right away, unlike the gears.
				guns[i] = new PlasmaCannonGreen(al, shotPos[i] + Vector2.UnitX);
				al.AddObject(guns[i]);
			}

			// Puts a gear beside each cannon plus one between each neighbouring pair, flipping the
			// spin sign for every gear so that neighbours turn opposite ways; four cannons give
			// seven gears, and the wheel below makes eight.
			float sign = -1;
			for (int i = 0; i < count; i++) {
				Gear a = new Gear(al);
				a.SetRotationSpeed(3 * sign);
				a.Centre = shotPos[i] + Vector2.UnitX * 2.5f;
				a.DrawAfterScene = true;
				gears.Add(a);
				sign = -sign;
				if(i < count - 1) {
					a = new Gear(al);
					a.SetRotationSpeed(3 * sign);
					a.Centre = shotPos[i] + new Vector2(3.3f, 1.7f);
					a.DrawAfterScene = true;
					a.ScaleSprite(1.1f);
					gears.Add(a);
					sign = -sign;
				}
			}

			Vector2 centre = new Vector2(140, 101);
			foreach (var a in idleAnim.frames) {
				a.SetAnchorPoint(centre);
			}

			SetEyes(1);
			SetEyesScaleFactor(2);
			FlipEyes = true;

			Gear wheel = new Gear(al);
			wheel.SetRotation(15f * (float)Math.PI / 180);
			// The wheel's spin direction is whatever sign the gear loop left behind.
			wheel.SetRotationSpeed(3 * sign);
			wheel.Centre = new Vector2(25.9f, 13.1f);
			wheel.DrawAfterScene = true;
			gears.Add(wheel);
        }

		public static void Load(ContentManager content)
		{
			_texture = content.Load<Texture2D>("Images/Bosses/Boss2");
			Blob.Load(content);
		}
		public override void OnAddToScene()
		{
			base.OnAddToScene();
			// Gears wait until the boss itself joins the scene, while the cannons were added in
			// the constructor.
			foreach(var a in gears) {
				al.AddObject(a);
			}
		}

		public override void TakeDamage(GameObject offender, int amount)
		{
			base.TakeDamage(offender, amount);
			// Only hits larger than 1 tint the sprite red, but every hit restarts the 0.2 s timer
			// after which Update resets the sprite to white.
			if(amount > 1) {
				SpriteColor = Color.Red;
			}
			colorTime = 0.2f;
		}

		public override void Draw(SpriteBatch batch)
		{
			base.Draw(batch);
			if(!Dying) {
				// A 4-unit health bar offset from the centre: a black track with a yellow fill
				// scaled by Health / MaxHealth; for example, 7 of 21 gives a 1.33-unit fill.
				Vector2 pos = Centre + new Vector2(-3, 3);
				al.Map.DrawLine(pos, pos + new Vector2(4, 0), 0.4f, Color.Black);
				al.Map.DrawLine(pos, pos + new Vector2(4f * Health / MaxHealth, 0), 0.3f, Color.Yellow);
			}
		}

		public override void OnKill(GameObject killer)
		{
			base.OnKill(killer);
			foreach (var a in gears) {
				a.Velocity = new Vector2(Utils.FRnd(-10, 2), Utils.FRnd(15, 25));
				a.ApplyGravity(true);
				a.anim.RotationSpeed *= 3;
				a.Scale = Utils.FRnd(1.2f, 1.4f);
			}
			foreach(var a in guns) {
				a.ApplyGravity(true);
			}
			// Clears the boss's projectiles: blobs dissolve with a flash, and big bombs dissolve
			// unless the player is carrying one.
			foreach(var o in al.ActiveObjects) {
				if (o is Blob)
					(o as Blob).Dissolve();
				if(o is BigBomb) {
					BigBomb b = o as BigBomb;
					if (al.Player.carriedObject != o) {
						b.Dissolve();
					}
				}
			}
			SpriteColor = Color.White;
			al.bonusManager.SpawnFruits(GetBonusSpawnPoint(), 32, (float)Math.PI / 3);
		}

		public Vector2 GetBonusSpawnPoint()
		{
			return new Vector2(8, 14);
		}

		public override void Update(float dt)
		{
			base.Update(dt);
			if (Dying)
				return;
			// Every 20 seconds clock wraps back to SpeedupDelay, and timeMul steps down by 0.1.
			clock -= dt;
			if(clock <= 0) {
				clock = SpeedupDelay;
				if(timeMul > 0.7f) {
					timeMul -= 0.1f;
				}
			}
			for(int i = 0; i < 4; i++) {
				shotTime[i] -= dt;
				if(shotTime[i] <= 0) {
					// The reload time uses the current timeMul, so a speedup takes effect at each
					// cannon's next reload.
					shotTime[i] = shotDelay[i] * timeMul;
					al.AddObject(new Blob(al, shotPos[i], new Vector2(shotVel[i], 0)));
					guns[i].Fire();
				}
			}
			if(colorTime > 0) {
				colorTime -= dt;
				if(colorTime <= 0) {
					SpriteColor = Color.White;
				}
			}
		}

		public override int SplashKillScore {
			get {
				return 1000;
			}
		}

		public override int DirectKillScore {
			get {
				return 300;
			}
		}

		public static Texture2D MainTexture {
			get {
				return _texture;
			}
		}

		/// <summary>
		/// Single-frame spinning decoration that never triggers collisions; Blob.Load loads its
		/// texture.
		/// </summary>
		class Gear : GameObject
		{
			static Texture2D _texture;
			public Animation anim;
			public Gear(Game1 g) : base(g, _texture)
			{
				anim = new Animation(_texture, new Rectangle(0, 0, _texture.Height, _texture.Height), Animation.Flags.Loop);
				anim.AddFrame(0, 1);
				TriggersCollisions = false;
				SetMainAnimation(anim);
			}
			public static void Load(ContentManager content)
			{
				_texture = content.Load<Texture2D>("Images/Bosses/Boss2_Gear");
			}
			public void SetRotationSpeed(float r) 
			{
				GetMainAnimation().RotationSpeed = r;
			}
			public void SetRotation(float r)
			{
				GetMainAnimation().Rotation = r;
			}
		}

		class PlasmaCannonGreen : GameObject
		{
			static Texture2D _texture;
			Animation idleAnim, fireAnim;
			/// <summary>
			/// Passes no texture to the base and builds both animations from the shared static
			/// texture instead.
			/// </summary>
			public PlasmaCannonGreen(Game1 g, Vector2 pos) : base(g, (Texture2D)null)
			{
				var h = _texture;
				idleAnim = new Animation(h, new Rectangle(0, 0, h.Height, h.Height), Animation.Flags.Loop);
				idleAnim.AddSimpleFrame(0.1f);
				// The fire animation plays frames 1, 2, 1 once over 0.25 s, then returns to the
				// idle loop through Next.
				fireAnim = new Animation(idleAnim, Animation.Flags.None);
				fireAnim.AddFrame(1, 0.05f);
				fireAnim.AddFrame(2, 0.1f);
				fireAnim.AddFrame(1, 0.1f);
				fireAnim.Next = idleAnim;
				Centre = pos;
				SetMainAnimation(idleAnim);
			}
			public void Fire()
			{
				SetMainAnimation(fireAnim);
				al.AddEffect(new Muzzle(al, Centre + new Vector2(-0.5f, 0)));
			}
			public static void Load(ContentManager content)
			{
				_texture = content.Load<Texture2D>("Images/Bosses/PlasmaCannon");
			}
		}

		class Blob : GameObject
		{
			const float ExplosionRadius = 1.2f;
			const int ExplosionDamage = 1;
			static Texture2D _texture;
			Animation mainAnim;
			Vector2 lastCentre;

			public Blob(Game1 g, Vector2 pos, Vector2 dir) : base(g, _texture)
			{
				Centre = pos;
				Velocity = dir;
				lastCentre = Centre;
				Radius = 0.2f;
				RequestOnCollision = true;
				int w = _texture.Width;
				int h = _texture.Height;
				mainAnim = new Animation(_texture, new Rectangle(0, 0, h, h), Animation.Flags.Loop);
				mainAnim.AddSimpleSequence(w / h, 0.1f);
				mainAnim.RotationSpeed = 25;
				SetMainAnimation(mainAnim);
				// The sprite scale is set to the explosion radius value, 1.2.
				Scale = ExplosionRadius;
			}
			public override void Update(float dt)
			{
				base.Update(dt);
				Vector2 n = Vector2.Zero, it = Vector2.Zero;
				Centre += Velocity * dt;
				// After moving, the blob probes a segment one Radius long ahead in its direction
				// of travel. On a map hit, it explodes at lastCentre, which still holds the
				// position from before this move.
				if (al.Map.CheckSegment(Centre, Centre + Vector2.Normalize(Velocity) * Radius, ref n, ref it)) {
					Explode();
				}
				lastCentre = Centre;
			}
			void Explode()
			{
				al.AddObject(new SmallExplosion(al, this, lastCentre, ExplosionRadius, ExplosionDamage, null));
				al.RemoveObject(this);
			}
			public void Dissolve()
			{
				al.AddEffect(new Muzzle(al, Centre));
				al.RemoveObject(this);
			}
			/// <summary>
			/// Touching the player deals ExplosionDamage and triggers the blast; touching a bomb
			/// detonates that bomb, and the blob keeps flying.
			/// </summary>
			public override void OnCollision(GameObject g)
			{
				base.OnCollision(g);
				if (g is Player) {
					g.TakeDamage(this, ExplosionDamage);
					Explode();
				}
				if (g is Bomb) {
					(g as Bomb).Explode();
				}
			}
			/// <summary>
			/// Also loads the cannon and gear textures, so Boss2.Load covers every nested type.
			/// </summary>
			public static void Load(ContentManager content)
			{
				_texture = content.Load<Texture2D>("Images/Bosses/PlasmaBallGreen");
				Gear.Load(content);
				PlasmaCannonGreen.Load(content);
			}
		}
    }

}
