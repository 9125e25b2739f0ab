/*
 * A boss that drifts inside a fixed box, fires homing rockets at the player and scatters fruit
 * when killed. Update moves it by its velocity, clamps it to the bounds while reflecting velocity
 * off them, and counts down to Shoot, which picks the preset launch direction closest to the
 * player. The nested Rocket steers toward the player each frame and explodes on walls, on the
 * player or in a big bomb blast. When the boss's health reaches zero, TakeDamage detonates every
 * live rocket. Load must run before either constructor, since both read their static textures.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.GamerServices;
using Explosive.Effects;
namespace Explosive.Monsters
{
    class Boss3 : Monster
    {
        public const float MinAttackDelay = 1.0f;
        public const float MaxAttackDelay = 2.5f;
        public const float ContactRadius = 0.5f;
        public const float MoveTime = 0.7f;
		public const float DropDelay = 5.0f;
		public const float AttackDelay = 2.0f;
		private const float MinSpeed = 2.5f;
		private const float MaxSpeed = 3.5f;
		private const float BlobSpeedBase = 8f;
		
		/// <summary>
		/// The box the centre is clamped to; Y grows upward here, so TopBound is the larger value.
		/// </summary>
		private float LeftBound = 12f;
		private float RightBound = 18f;
		private float TopBound = 15f;
		private float BottomBound = 4f;
        private Animation idleAnim;
 		private Animation movingAnim;
		private Animation attackAnim;
 		
        /// <summary>
        /// Seconds left of the red damage tint; Update restores white when it runs out.
        /// </summary>
        float colorTime;
        float attackTime;
		private float dropTime;
		/// <summary>
		/// Countdown between death explosions; because it starts at zero, the first one goes off on
		/// the first dying frame.
		/// </summary>
		private float explDelay;
		
        private bool isEntering = true;
		/// <summary>
		/// Wall hits since the last redirect toward the player; a corner hit adds two.
		/// </summary>
		private int bounceCount = 0;

        protected static Texture2D _texture;

        public Boss3(Game1 g, Vector2 pos) :base(g, _texture)
        {
            MaxHealth = 21;
            RegenerateHealth = false;
            BasicBombDamage = false;
            ReleaseBigBomb = false;
            ReleaseBonuses = false;

			Centre = pos;  

            // The sheet is read as square frames as tall as the texture, and only the first frame
            // is used.
            int spriteSize = _texture.Height;

            idleAnim = new Animation(_texture, new Rectangle(0, 0, spriteSize, spriteSize), Animation.Flags.Own|Animation.Flags.Center|Animation.Flags.Loop);
            idleAnim.AddSimpleSequence(1, 0.05f);
            
			Vector2 anchor = new Vector2(140, 97f);
			foreach(Animation.Frame f in idleAnim.frames)
				f.SetAnchorPoint(anchor);
			
			SetMainAnimation(idleAnim);
			SetEyes(1);
			SetEyesScaleFactor(4f);
          
            Radius = 3f;

            attackTime = AttackDelay;
			dropTime = DropDelay;
			
			am = new Vector2(-4f, 0f);

            Health = MaxHealth;
            // Picks a random direction and normalises it. UnitY is the fallback when both
            // components come out zero, since a zero vector cannot be normalised. The direction is
            // then given a speed between 3 and 4.
            Velocity = new Vector2(Utils.FRnd(-1f,1f),Utils.FRnd(-1f,1f));
            if (Velocity.Length()==0f)
            {
            	Velocity = Vector2.UnitY;
         	}
            else
            {
            	Velocity = Vector2.Normalize(Velocity);
            }
            
			Velocity*=Utils.FRnd(3f,4f);
        }

        /// <summary>
        /// Also loads the rocket texture, because Shoot constructs rockets that read it.
        /// </summary>
        static public void Load(ContentManager content)
        {
            _texture = content.Load<Texture2D>("Images/Bosses/Boss3");
			Boss3.Rocket.Load(content);
        }

		public void UpdateDying(float dt)
		{
			// Every 0.1 s, an explosion of radius 1.5 with damage 0 appears up to 2 units from the
			// centre on each axis.
			explDelay -= dt;
			if (explDelay <= 0)
			{
				explDelay = 0.1f;
                al.AddObject(new SmallExplosion(al, null,
                    Centre + new Vector2(Utils.FRnd(-2f,2f), Utils.FRnd(-2f,2f)),1.5f, 
                    0, null));
			}
		}

        public override void TakeDamage(GameObject offender, int amount)
        {
            base.TakeDamage(offender, amount);
            // Only hits of more than one point tint the sprite red, but every hit restarts the 0.2
            // s timer.
            if (amount > 1)
            {
                SpriteColor = Color.Red;
            }
            
			colorTime = 0.2f;
			
			// On the killing blow every rocket still in play explodes, so none outlive the boss.
			if (Health <= 0)
			{
				foreach(GameObject obj in al.ActiveObjects)
				{
					if (obj is Boss3.Rocket)
					{
						(obj as Rocket).Explode();
					}
				}
			}
        }
		
		public override void Draw(SpriteBatch batch)
		{
			base.Draw (batch);
			if (!Dying)
			{
				// The bar sits 3.5 units above the centre.
				Vector2 p0 = Centre + new Vector2(-2f, 3.5f);
				// The black line is thicker than the yellow one, so it shows as an outline and as
				// the empty part of the bar. At 7 of 21 health, the yellow part is 4*7/21 ≈ 1.33
				// units long.
				al.Map.DrawLine(p0, p0 + new Vector2(4f, 0f), 0.4f, Color.Black);
				al.Map.DrawLine(p0, p0 + new Vector2(4f * Health / MaxHealth, 0f), 0.3f, Color.Yellow);			
			}
		}

        public override void OnKill(GameObject killer)
        {
            base.OnKill(killer);
            SpriteColor = Color.White;
            ScaleSprite(1f);

			// Spawns 40 fruits at the centre, passing a sixth of a full turn as the last argument.
			al.bonusManager.SpawnFruits(Centre, 40, (2f*(float)Math.PI)/ 6);

			
        }
		
		public Vector2 GetBonusSpawnPoint()
		{
			return Centre;
		}

        public override void Update(float dt)
        {
            base.Update(dt);
			
			// A dying boss only emits explosions; it stops moving and shooting.
			if (Dying)
			{
				UpdateDying(dt);
				return;
			}
			
			attackTime-=dt;
			if (attackTime<=0)
				Shoot();
				
			
			Centre+=Velocity*dt;
			CheckBounds();
			
			if (colorTime > 0)
			{
				colorTime -= dt;
				if (colorTime <=0)
					SpriteColor = Color.White;
			}
        }

		private Vector2[] ShootDirections = new Vector2[] 
		{
				new Vector2(-0.707f, 0.707f),
				new Vector2(-1f, 0f),
				new Vector2(-0.707f, -0.707f),
				new Vector2(0f, -1f),
				new Vector2(0.707f, 0.707f),
				new Vector2(1f, 0f),
				new Vector2(0.707f, -0.707f)
		};
		
		private void Shoot()
		{
			// The next attack comes 1 to 3 seconds later.
			attackTime = Utils.FRnd(1.0f, 3.0f);
			Vector2 target = Vector2.Normalize(al.Player.Centre - Centre);
			
			// The start value is below -1, the smallest dot product of two unit vectors, so the
			// first direction always beats it; the throw after the loop relies on that.
			float max=-1.1f;
			Vector2 shootDir = Vector2.Zero;

			// Chooses the preset with the largest dot product, which is the smallest angle to the
			// player; ties keep the earlier entry. The list has no straight-up entry, so when the
			// player is directly above, both upper diagonals score 0.707 and the up-left one wins.
			for(int i=0; i<ShootDirections.Length; i++)
			{
				float dot = Vector2.Dot(target, ShootDirections[i]);
				if (dot>max)
				{
					max = dot;
					shootDir = ShootDirections[i];
				}
			}
			
			if (max<-1.0f)
				throw new InvalidOperationException("???");
			
			// The rocket and the muzzle flash start on the boss's edge, Radius units out along the
			// chosen direction.
			al.AddObject(new Boss3.Rocket(al, Centre + shootDir*Radius, shootDir));
			
			Muzzle mz = new Muzzle(al, Centre + shootDir*Radius);
			mz.SetScaling(2f);
			al.AddEffect(mz);
		}
		
		private void CheckBounds()
		{
			bool bounceHor = false, bounceVert = false; 
			// Clamping back inside before reflecting keeps the boss from staying out of bounds and
			// flipping its velocity again on later frames.
			if (Centre.X<LeftBound)
			{
				Centre = new Vector2(LeftBound, Centre.Y);
				bounceHor = true;
			}
			
			if (Centre.X>RightBound)
			{
				Centre = new Vector2(RightBound, Centre.Y);
				bounceHor = true;
			}
			
			if (Centre.Y>TopBound)
			{
				Centre = new Vector2(Centre.X, TopBound);
				bounceVert = true;
			}

			if (Centre.Y<BottomBound)
			{
				Centre = new Vector2(Centre.X, BottomBound);
				bounceVert = true;
			}
			
			if (bounceHor)
			{
				Velocity = new Vector2(-Velocity.X, Velocity.Y);
				bounceCount++;
			}
			if (bounceVert)
			{
				Velocity = new Vector2(Velocity.X, -Velocity.Y);
				bounceCount++;
			}
			// Once more than two bounces have piled up, each call has a chance to aim the boss at
			// the player at 2.5 to 3.5 units per second and reset the count. The count stays above
			// two until that happens, so the check repeats every frame until it passes.
			if (bounceCount > 2)
			{
				if (Utils.FRnd() > 0.6f)
				{
					bounceCount = 0;
					Velocity = Vector2.Normalize(al.Player.Centre - Centre)*Utils.FRnd(MinSpeed,MaxSpeed);
				}
			}
		}
		
		public override int SplashKillScore 
		{
			get
			{
				return 1000;
			}
		}
		
		public override int DirectKillScore 
		{
			get
			{
				return 300;
			}
		}
		
		public static Texture2D MainTexture
		{
			get
			{
				return _texture;
			}
		}

		/// <summary>
		/// A homing rocket fired by Boss3.
		/// </summary>
		public class Rocket : GameObject
		{
			const float ExplosionRadius = 1f;
			const int ExplosionDamage = 1;
			
			const float ThrustVelocity = 10f;
			const float ThrustAccel =10f;
			const float SmokeDelay = 0.1f;
			
			/// <summary>
			/// Steering strength, rising from 0 to ThrustVelocity at ThrustAccel per second, so a
			/// fresh rocket turns slowly during its first second.
			/// </summary>
			float currentSpeed = 0f;
			/// <summary>
			/// A positive value is a fuse in seconds; the default of -1 disables it.
			/// </summary>
			public float LifeTime = -1f;
			
			Animation mainAnim;
			float smokeTime;
			Vector2 targetDirection;
			/// <summary>
			/// Position after the last wall check that passed; Explode uses it so the blast goes
			/// off where the rocket was before touching a wall.
			/// </summary>
			private Vector2 lastCentre;

			static Texture2D _texture;
			
			public Rocket(Game1 g, Vector2 pos, Vector2 dir) : base(g,_texture)
			{
				Centre = pos;
				Velocity = dir;
				lastCentre = Centre;
				Radius=0.2f;
				RequestOnCollision = true;
				
				int w = _texture.Width;
				int h = _texture.Height;
				// The strip is cut into square frames as tall as the texture, w/h of them, each
				// shown for SmokeDelay seconds.
				mainAnim = new Animation(_texture, new Rectangle(0, 0, h, h), Animation.Flags.Loop);
				mainAnim.AddSimpleSequence(w/h,SmokeDelay);
				mainAnim.RotationSpeed = 25f;
				SetMainAnimation(mainAnim);
			}
			
			public Vector2 Direction
			{
				set
				{
					targetDirection = value;
				}
			}
			
			public override void Update (float dt)
			{
				base.Update (dt);
				Vector2 normal=Vector2.Zero;
				Vector2 intPoint = Vector2.Zero;
				Centre+=Velocity*dt;
				
				// After moving, this probes one radius ahead along the direction of travel. On a
				// hit, the rocket explodes at lastCentre, the previous frame's position.
				if (al.Map.CheckSegment(Centre, Centre+Vector2.Normalize(Velocity)*Radius, ref normal, ref intPoint))
				{
					Explode ();
					return;
				}
				
				lastCentre = Centre;
				
				// Velocity is pulled toward the player by currentSpeed*3 per second and capped at
				// ThrustVelocity. At full thrust with dt 0.016, each frame adds 0.48 units per
				// second toward the player.
				targetDirection = Vector2.Normalize(al.Player.Centre-Centre); 
				Vector2 newVelocity = Velocity + targetDirection * currentSpeed * dt*3f;
				if (newVelocity.Length() > ThrustVelocity)
				{
					Velocity = Vector2.Normalize(newVelocity)*ThrustVelocity;
				}
				else
				{
					Velocity = newVelocity;
				}
				
				if (currentSpeed < ThrustVelocity)
				{
					currentSpeed += ThrustAccel*dt;
					if (currentSpeed > ThrustVelocity)
						currentSpeed = ThrustVelocity;
				}
				
				
				GetMainAnimation().Rotation = Utils.GetRotationFromVector2(Vector2.Normalize(Velocity));
				// If GetFreePosition returns a different point, the rocket overlaps map geometry,
				// and the check below detonates it.
				Vector2 newPos = al.Map.GetFreePosition(Centre, Radius);
				smokeTime-=dt;
				if (smokeTime<=0)
				{
					smokeTime = SmokeDelay;
				    // Puffs appear two radii behind the rocket, opposite its velocity.
				    al.AddEffect(new SmokePuff(al, SmokePuff.Kind.Black, Centre 
					- Vector2.Normalize(Velocity)* Radius *2f));
				}
				
				if (newPos!=Centre)
				{
					Explode();
					return;
				}
				
				if (LifeTime >0)
				{
					LifeTime -= dt;
					if (LifeTime <= 0)
						Explode();
				}
			}

			public void Explode()
			{
                // The blast deals 1 damage over radius 1 but cannot hurt monsters or give rocket
                // jumps.
                SmallExplosion se = 
                    new SmallExplosion(al, this, lastCentre, ExplosionRadius, ExplosionDamage, null);
                se.AllowRocketJump = false;
                se.DamageMonsters = false;

				al.AddObject(se);
				
				al.RemoveObject(this);
			}
			
			public override void OnCollision (GameObject g)
			{
				base.OnCollision (g);
				
				if (g is Player)
				{
					// A direct hit applies ExplosionDamage to the player on top of whatever the
					// blast then deals.
					g.TakeDamage(this, ExplosionDamage);
					Explode();
				}
				else if (g is BigBombExplosion)
				{
					Explode();
				}
					
			}
			
			public static void Load(ContentManager content)
			{
				_texture = content.Load<Texture2D>("Images/Bosses/Rocket");
			}
		}
    }
}
